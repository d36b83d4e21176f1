using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine.Transfer;

public sealed record TargetOptions
{
    /// <summary>This target is removable; losing it is recoverable rather than fatal.</summary>
    public bool WaitForDevice { get; init; } = true;

    /// <summary>How long to wait for the device to come back, or null to wait forever
    /// (the right answer for a flash drive the user is going to replug).</summary>
    public TimeSpan? DeviceTimeout { get; init; } = null;

    /// <summary>A write slower than this marks the device as busy; the engine backs off.</summary>
    public TimeSpan SlowWrite { get; init; } = TimeSpan.FromMilliseconds(1500);

    /// <summary>Per-write retry cap for transient errors, before declaring the write dead.</summary>
    public int MaxRetries { get; init; } = 5;

    /// <summary>How long to wait after the drive vanishes before touching it again — the
    /// controller needs it, and poking it immediately is how a slot-sized scare becomes a
    /// bus-reset scare.</summary>
    public TimeSpan SettleDelay { get; init; } = TimeSpan.FromMilliseconds(1500);
}

/// <summary>
/// A writable destination file with the two things a removable drive makes
/// unavoidable:
///
///  - it can vanish mid-write;
///  - it can slow down, and writing at full link speed into a saturated controller
///    is what *causes* the resets.
///
/// Write-through + explicit flush, because for this engine "finished" means "on the
/// medium", and a device can lose power the instant after we decide it was done. The
/// sidecar journal records only what a flush has confirmed.
/// </summary>
public sealed class TargetFile : IDisposable
{
    private readonly string _root;
    private readonly uint _serial;
    private readonly TargetOptions _options;
    private readonly ILogger _logger;
    private SafeFileHandle? _handle;
    private double _latencyEma;
    private int _slowStreak;

    private TargetFile(string path, string root, uint serial,
                       TargetOptions options, ILogger? logger)
    {
        Path = path;
        _root = root;
        _serial = serial;
        _options = options;
        _logger = logger ?? NullLogger.Instance;
    }

    public string Path { get; }
    public long CommittedLength { get; private set; }
    public TargetCondition Condition { get; private set; }
    public double LatencyMs => _latencyEma;
    public int Retries { get; private set; }
    public int Reconnects { get; private set; }

    /// <summary>
    /// Test builds only: supplies an IOException for the given offset, as hardware would.
    /// Internal, not public — there is no legitimate reason for a release build to
    /// fabricate device loss, and a shipped hook is one that gets found and misused.
    /// </summary>
    internal Func<long, IOException?>? FaultInjector { get; set; }

    public event EventHandler<TargetCondition>? ConditionChanged;

    public static TargetFile Create(string path, long preallocate, TargetOptions? options = null,
                                    ILogger? logger = null)
    {
        ArgumentNullException.ThrowIfNull(path);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        var root = System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path)) ?? string.Empty;

        // CreateNew fails if the file already exists, so an earlier partial target is never
        // silently overwritten; continuing one goes through Resume.
        var handle = File.OpenHandle(path, FileMode.CreateNew, FileAccess.ReadWrite,
            FileShare.Read, FileOptions.Asynchronous | FileOptions.WriteThrough,
            preallocationSize: Math.Max(0, preallocate));

        // The drive serial is captured at open so a different medium later mounted at the same
        // root counts as the device being gone.
        return new TargetFile(path, root, RemovableDrives.SerialOf(root),
                              options ?? new(), logger) { _handle = handle };
    }

    public static TargetFile Resume(string path, long committed,
                                    TargetOptions? options = null, ILogger? logger = null)
    {
        ArgumentNullException.ThrowIfNull(path);
        var root = System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path)) ?? string.Empty;
        // CommittedLength comes from the caller and is checked only against the file length, never
        // against the content.
        var file = new TargetFile(path, root, RemovableDrives.SerialOf(root),
                                  options ?? new(), logger) { CommittedLength = committed };

        file._handle = File.OpenHandle(path, FileMode.Open, FileAccess.ReadWrite,
            FileShare.Read, FileOptions.Asynchronous | FileOptions.WriteThrough);

        // The file must actually be at least as long as the journal claims it is, or the
        // journal is lying and resuming would leave a hole. Refuse to guess.
        if (RandomAccess.GetLength(file._handle) < committed)
        {
            file.Dispose();
            throw new IOException($"{path} is shorter than the journal says; it cannot be resumed.");
        }
        return file;
    }

    /// <summary>
    /// Write one block at an absolute offset, retrying transient errors with backoff and
    /// reporting a vanished drive as <see cref="DeviceLostException"/>.
    /// </summary>
    public async Task WriteAsync(ReadOnlyMemory<byte> data, long offset, CancellationToken ct)
    {
        var attempt = 1;
        while (true)
        {
            // The handle is re-read on each attempt because Dispose can null it between retries.
            var handle = _handle ?? throw new DeviceLostException($"{Path} is not open.");
            var watch = Stopwatch.StartNew();

            try
            {
                var injected = FaultInjector?.Invoke(offset);
                if (injected is not null)
                    throw new DeviceLostException($"Simulated device loss at {offset:N0}.", injected);

                await RandomAccess.WriteAsync(handle, data, offset, ct).ConfigureAwait(false);
                // Pacing runs after a successful write, so the elapsed time measures only the
                // write itself, never the backoff delay.
                await PaceAsync(watch.Elapsed, data.Length, ct).ConfigureAwait(false);
                return;
            }
            catch (IOException ex) when (ex is not DeviceLostException)
            {
                if (IsDeviceLoss(ex))
                    throw new DeviceLostException(
                        $"The drive holding {Path} stopped responding ({ex.Message}).", ex);

                // Retries stop once attempt reaches MaxRetries, so MaxRetries 5 allows five writes
                // in total; non-transient errors are rethrown on the first attempt.
                if (attempt >= _options.MaxRetries || !FileCopyEngine.IsTransient(ex))
                    throw;

                Retries++;
                _logger.LogWarning(ex, "Transient write error on {Path} at {Offset} (attempt {Attempt})",
                    Path, offset, attempt);
                // Backoff doubles from 250 ms per attempt and is capped at 8 s: 250, 500, 1000,
                // 2000 ms for attempts one to four.
                await Task.Delay(TimeSpan.FromMilliseconds(
                    Math.Min(8000, 250 * Math.Pow(2, attempt - 1))), ct).ConfigureAwait(false);
            }
            catch (ObjectDisposedException ex)
            {
                // The handle went away under us — almost always an unplug.
                throw new DeviceLostException($"The drive holding {Path} was removed.", ex);
            }

            attempt++;
        }
    }

    /// <summary>Make everything written so far durable, then advance the committed
    /// length. Called at chunk boundaries, never per-write — a flush is expensive.</summary>
    public void Commit(long length)
    {
        var handle = _handle ?? throw new DeviceLostException($"{Path} is not open.");
        if (!NativeMethods.FlushFileBuffers(handle))
        {
            var error = Marshal.GetLastPInvokeError();
            var ex = new IOException($"Flushing {Path} failed (Win32 error {error}).",
                                     unchecked((int)0x80070000 | error));
            throw IsDeviceLoss(ex)
                ? new DeviceLostException($"The drive holding {Path} stopped responding while flushing.", ex)
                : ex;
        }
        // CommittedLength advances only after the flush succeeds, so a failed flush leaves it at
        // the last durable length.
        CommittedLength = length;
    }

    public void Finish(long length)
    {
        // Setting the length before the flush trims any preallocated space past the data and makes
        // the final size durable together with it.
        RandomAccess.SetLength(_handle ?? throw new DeviceLostException($"{Path} is not open."), length);
        Commit(length);
    }

    /// <summary>How long a small write such as the journal keeps retrying on a flaky drive before it fails.</summary>
    public static readonly TimeSpan RecoveryBudget = TimeSpan.FromMinutes(2);

    /// <summary>
    /// After a device loss: waits for the same drive and the file to be back (for ever unless
    /// DeviceTimeout is set), lets the controller settle, reopens the file and checks that the
    /// committed bytes are still there. <paramref name="waiting"/> hears true while it waits and
    /// false once the file is open again.
    /// </summary>
    public async Task RecoverAsync(Action<bool>? waiting, CancellationToken ct)
    {
        _handle?.Dispose();
        _handle = null;
        if (!_options.WaitForDevice)
            throw new DeviceLostException($"The drive holding {Path} went away.");

        SetCondition(TargetCondition.WaitingForDevice);
        waiting?.Invoke(true);
        var watch = Stopwatch.StartNew();
        while (!RemovableDrives.IsPresent(_root, _serial) || !File.Exists(Path))
        {
            if (_options.DeviceTimeout is { } limit && watch.Elapsed > limit)
                throw new DeviceLostException($"The drive holding {Path} did not come back within {limit.TotalSeconds:0} s.");
            await Task.Delay(1000, ct).ConfigureAwait(false);
        }
        await Task.Delay(_options.SettleDelay, ct).ConfigureAwait(false);

        _handle = File.OpenHandle(Path, FileMode.Open, FileAccess.ReadWrite,
            FileShare.Read, FileOptions.Asynchronous | FileOptions.WriteThrough);
        if (RandomAccess.GetLength(_handle) < CommittedLength)
        {
            Dispose();
            throw new IOException($"{Path} is shorter than what was committed before the drive went away; it cannot be resumed.");
        }
        Reconnects++;
        _slowStreak = 0;
        SetCondition(TargetCondition.Normal);
        waiting?.Invoke(false);
    }

    public void Dispose()
    {
        _handle?.Dispose();
        _handle = null;
    }

    /// <summary>Did the device go away?</summary>
    private bool IsDeviceLoss(IOException ex)
    {
        // Only the low 16 bits of the HResult hold the Win32 code; a drive that is no longer
        // present, or no longer has the same serial, also counts as loss whatever the code.
        return DeviceGoneErrors.Contains(ex.HResult & 0xFFFF)
            || !RemovableDrives.IsPresent(_root, _serial);
    }

    // Win32 error codes that mean the device itself is gone, not that one write failed.
    private static readonly HashSet<int> DeviceGoneErrors =
    [
        0x2,    // ERROR_FILE_NOT_FOUND
        0x3,    // ERROR_PATH_NOT_FOUND
        0x6,    // ERROR_INVALID_HANDLE
        0xF,    // ERROR_INVALID_DRIVE
        0x15,   // ERROR_NOT_READY
        0x1F,   // ERROR_GEN_FAILURE
        0x37,   // ERROR_DEV_NOT_EXIST
        0x1B1,  // ERROR_NO_SUCH_DEVICE
        0x3EE,  // ERROR_FILE_INVALID
        0x45D,  // ERROR_IO_DEVICE
        0x48F,  // ERROR_DEVICE_NOT_CONNECTED
        0x1E3,  // ERROR_DEVICE_HARDWARE_ERROR
    ];

    /// <summary>
    /// Slow down when the device is struggling.
    ///
    /// This is the *fix* for controller-saturation resets, not a nicety.
    /// </summary>
    private async Task PaceAsync(TimeSpan elapsed, int bytes, CancellationToken ct)
    {
        var ms = elapsed.TotalMilliseconds;
        // The first sample seeds the average directly; after that each write moves it 20% toward
        // the new latency, so a 1000 ms write against a 100 ms average gives 280 ms.
        _latencyEma = _latencyEma <= 0 ? ms : _latencyEma * 0.8 + ms * 0.2;

        // A slow write raises the streak by one, capped at 8; only a write under a third of
        // SlowWrite (500 ms by default) lowers it, so middling writes hold the current pace.
        if (elapsed > _options.SlowWrite)
            _slowStreak = Math.Min(_slowStreak + 1, 8);
        else if (_slowStreak > 0 && ms < _options.SlowWrite.TotalMilliseconds / 3)
            _slowStreak--;

        if (_slowStreak > 0)
        {
            SetCondition(TargetCondition.Pacing);
            // Delay is 150 ms per streak step, scaled per whole 4 MiB of the block and capped at 2
            // s: streak 3 with an 8 MiB block gives 900 ms.
            await Task.Delay(TimeSpan.FromMilliseconds(
                Math.Min(2000, 150 * _slowStreak * Math.Max(1, bytes / (4 << 20)))), ct).ConfigureAwait(false);
        }
        else if (Condition == TargetCondition.Pacing)
        {
            SetCondition(TargetCondition.Normal);
        }
    }

    private void SetCondition(TargetCondition condition)
    {
        // The event is raised only on an actual change, so repeated slow writes do not flood
        // subscribers.
        if (Condition == condition) return;
        Condition = condition;
        ConditionChanged?.Invoke(this, condition);
    }
}
