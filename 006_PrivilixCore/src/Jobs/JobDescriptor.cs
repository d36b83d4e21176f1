namespace Privilix.Core.Jobs;

/// <summary>
/// Describes a job: its kind, title, and creation time.
/// </summary>
public sealed record JobDescriptor
{
    public required Guid Id { get; init; }
    public required JobKind Kind { get; init; }
    public required string Title { get; init; }
    public string Subtitle { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to the UTC time the record is built, unless an initializer supplies another value.
    /// </summary>
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Null when the job is tied to no virtual machine.
    /// </summary>
    public Guid? VirtualMachineId { get; init; }
}
