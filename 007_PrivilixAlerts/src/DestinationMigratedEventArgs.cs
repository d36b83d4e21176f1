namespace Privilix.Alerts;

/// <summary>A chat destination moved to a new chat id.</summary>
public sealed class DestinationMigratedEventArgs : EventArgs
{
    /// <summary>
    /// No null or equality check is made here. Handlers receive the two ids exactly as given, so a
    /// handler that re-keys stored destinations should not assume the old and new ids differ.
    /// </summary>
    public DestinationMigratedEventArgs(string oldChatId, string newChatId)
    {
        // The old id is kept alongside the new one so a handler can find the existing destination
        // entry and replace it.
        OldChatId = oldChatId;
        NewChatId = newChatId;
    }

    /// <summary>The chat id used until now.</summary>
    public string OldChatId { get; }

    /// <summary>The chat id to use from now on.</summary>
    public string NewChatId { get; }
}
