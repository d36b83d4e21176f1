using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Privilix.Licensing.Api;

namespace Privilix.Licensing;

/// <summary>The check, the resumable download and the hand-back of a ready state.</summary>
public sealed partial class UpdateManager
{
    /// <summary>
    /// Asks the server whether a newer build exists for this channel; a signed manifest that
    /// verifies against the pinned keys is the only thing that makes an update available. With
    /// <paramref name="autoDownload"/> the package then downloads and verifies in the background.
    /// </summary>
    /// <returns>The state after the check; its manifest is set when an update is available.</returns>
    public async Task<UpdateState> CheckAsync(bool autoDownload = false, CancellationToken ct = default)
    {
        // One check or download at a time: a second caller gets the state as it stands.
        if (!HasServer || !await _gate.WaitAsync(0, ct).ConfigureAwait(false)) return State;
        UpdateManifest? download = null;
        try
        {
            if (State.Phase is UpdatePhase.Downloading or UpdatePhase.Verifying or UpdatePhase.Installing) return State;
            var previous = State;
            Set(new UpdateState(UpdatePhase.Checking, null, 0, "Checking for updates…", null, StartedAt: DateTimeOffset.UtcNow));
            UpdateCheckResponse? response;
            try
            {
                var query = $"v1/update/check?version={Uri.EscapeDataString(_options.CurrentVersion.ToString())}" +
                            $"&channel={Uri.EscapeDataString(_channel())}&device={Uri.EscapeDataString(_deviceId())}";
                response = await _http.GetFromJsonAsync<UpdateCheckResponse>(Url(query), ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or UriFormatException)
            {
                _logger.LogWarning(ex, "Update check failed");
                // A package already downloaded and verified stays ready when the server cannot be reached.
                Set(previous.IsReady ? previous : new UpdateState(UpdatePhase.Failed, null, 0,
                    "Could not reach the update server (" + ex.Message + ").", null));
                return State;
            }
            LastCheckedAt = DateTimeOffset.UtcNow;

            var policy = AcceptPolicy(response?.Policy, _options.TrustedKeys, Policy, _logger);
            if (policy is not null)
            {
                Policy = policy;
                PolicyChanged?.Invoke(this, policy);
            }

            if (response is not { Available: true, Manifest: { } signed })
            {
                Set(new UpdateState(UpdatePhase.UpToDate, null, 0, response?.Message ?? "Privilix is up to date.", null));
                return State;
            }

            UpdateManifest manifest;
            try { manifest = JwsCodec.Verify<UpdateManifest>(signed, _options.TrustedKeys)!; }
            catch (TokenException ex)
            {
                _logger.LogWarning("Refusing an update manifest: {Reason}", ex.Message);
                Set(new UpdateState(UpdatePhase.Failed, null, 0, "The update was refused: " + ex.Message, null));
                return State;
            }

            var path = PackagePath(manifest);
            if (previous.IsReady && previous.PackagePath == path && File.Exists(path))
            {
                Set(previous);
                return State;
            }
            Set(new UpdateState(UpdatePhase.Available, manifest, 0, $"Privilix {manifest.Version} is available.", null));
            if (autoDownload) download = manifest;
        }
        finally
        {
            if (download is null) _gate.Release();
        }
        // The gate stays taken until the download ends, so checks do not overlap it.
        _ = Task.Run(async () =>
        {
            try { await DownloadAsync(download!).ConfigureAwait(false); }
            finally { _gate.Release(); }
        });
        return State;
    }

    /// <summary>Puts back a ready state after a handover to the installer failed.</summary>
    public void RestoreReady(UpdateState ready, string message)
    {
        ArgumentNullException.ThrowIfNull(ready);
        Set(ready with { Phase = UpdatePhase.Ready, Message = message });
    }

    /// <summary>Opens the verified package's own setup wizard, for the user to click through.</summary>
    public void OpenSetupWizard()
    {
        var package = State.PackagePath;
        if (package is null || !File.Exists(package))
            throw new InvalidOperationException("No verified package is ready.");
        Process.Start(new ProcessStartInfo("msiexec.exe", $"/i \"{package}\"") { UseShellExecute = true });
        Set(State with { Phase = UpdatePhase.Installing, Message = "The setup wizard is open; Privilix closes now." });
    }

    /// <summary>
    /// Downloads into a <c>.part</c> file, resuming one left by an earlier attempt, then checks size,
    /// SHA-256 and (when required) the signer before the package is called ready.
    /// </summary>
    private async Task DownloadAsync(UpdateManifest manifest)
    {
        _downloadCts?.Dispose();
        var cts = _downloadCts = new CancellationTokenSource();
        var ct = cts.Token;
        var path = PackagePath(manifest);
        var part = path + ".part";
        var started = DateTimeOffset.UtcNow;
        try
        {
            Directory.CreateDirectory(_options.DownloadFolder);
            if (!File.Exists(path))
            {
                long done = File.Exists(part) ? new System.IO.FileInfo(part).Length : 0;
                Set(new UpdateState(UpdatePhase.Downloading, manifest, Fraction(done), "Downloading…", null, done, 0, started));
                using var request = new HttpRequestMessage(HttpMethod.Get, Url("v1/update/download/" + Uri.EscapeDataString(manifest.Sha256)));
                if (done > 0) request.Headers.Range = new RangeHeaderValue(done, null);
                using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
                // A part that is already whole gets 416 from the server; it is verified as it is.
                if (!(done > 0 && response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable))
                {
                    response.EnsureSuccessStatusCode();
                    // A server that ignores the range sends the whole file again.
                    if (response.StatusCode != HttpStatusCode.PartialContent) done = 0;
                    await using var body = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
                    await using var file = new FileStream(part, done > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16, true);
                    var buffer = new byte[1 << 16];
                    var clock = Stopwatch.StartNew();
                    long sinceStart = 0, reported = 0;
                    int read;
                    while ((read = await body.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
                    {
                        await file.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                        done += read;
                        sinceStart += read;
                        if (clock.ElapsedMilliseconds - reported >= 250)
                        {
                            reported = clock.ElapsedMilliseconds;
                            Set(State with { Progress = Fraction(done), BytesDone = done, BytesPerSecond = sinceStart / Math.Max(0.001, clock.Elapsed.TotalSeconds) });
                        }
                    }
                }
                File.Move(part, path, overwrite: true);
            }

            Set(new UpdateState(UpdatePhase.Verifying, manifest, 1, "Verifying…", null, manifest.SizeBytes, 0, started));
            var problem = await VerifyPackageAsync(path, manifest, ct).ConfigureAwait(false);
            if (problem is not null)
            {
                _logger.LogWarning("Refusing downloaded package {Path}: {Problem}", path, problem);
                File.Delete(path);
                Set(new UpdateState(UpdatePhase.Failed, manifest, 0, problem, path, 0, 0, started));
                return;
            }
            Set(new UpdateState(UpdatePhase.Ready, manifest, 1, $"Privilix {manifest.Version} is downloaded and verified.", path, manifest.SizeBytes, 0, started));
        }
        catch (OperationCanceledException)
        {
            Set(new UpdateState(UpdatePhase.Available, manifest, State.Progress, "Download paused; it resumes at the next check.", null, State.BytesDone));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Update download failed");
            Set(new UpdateState(UpdatePhase.Failed, manifest, State.Progress, "The download stopped (" + ex.Message + ").", null, State.BytesDone));
        }

        double Fraction(long bytes) => manifest.SizeBytes > 0 ? Math.Min(1, (double)bytes / manifest.SizeBytes) : 0;
    }

    private Uri Url(string path) => new(new Uri(_options.BaseUrl.TrimEnd('/') + "/"), path);
}
