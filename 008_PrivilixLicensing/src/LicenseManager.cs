/*
 * Turns a persisted licensing record into a LicenseState that callers query through IsEnabled and
 * State. The record is loaded and evaluated in the constructor. InitializeAsync then starts a
 * trial, runs a heartbeat or just republishes, and repeats that choice every 15 minutes on a
 * timer. Every call to the license server goes through PostAsync, which stamps the last contact,
 * applies any accepted policy and turns transport failures into ServerUnreachable answers. Results
 * then pass through Accept, Persist and Publish, and the trial, activate, deactivate and heartbeat
 * server paths hold one semaphore around their record changes.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Privilix.Licensing.Api;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using RequestAlias = Privilix.Licensing.Api.OfflineRequest;

namespace Privilix.Licensing;

/// <summary>
/// The state machine behind licensing. It answers a single question for the rest of
/// the application — <c>IsEnabled("feature")</c> — and hides every mechanical
/// decision: whether the local trial is running, whether the server blocked the
/// device, whether the clock was turned back, whether the machine has drifted far
/// enough from the one the license was issued to that the entitlement should lapse.
/// </summary>
/// <remarks>
/// Deliberately conservative about service errors: a network failure or a brief
/// server outage never closes the door on a paying customer. They keep the last
/// verified entitlement until its grace period runs out.
/// </remarks>
public sealed class LicenseManager : IDisposable
{
    /// <summary>
    /// Indented JSON, used only by ExportOfflineRequest so the exported request is readable text.
    /// </summary>
    private static readonly JsonSerializerOptions Pretty = new() { WriteIndented = true };

    private readonly LicenseOptions _options;
    private readonly ISecureStore _store;
    private readonly IFingerprintProvider _fingerprint;
    private readonly HttpClient _http;
    private readonly ILogger _logger;
    /// <summary>
    /// Eight random bytes as 16 lowercase hex characters. The value is fixed for the lifetime of
    /// this instance and sent only in heartbeat requests.
    /// </summary>
    private readonly string _runtimeNonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
    /// <summary>
    /// Single permit. It is held around the server call and record updates in StartTrialAsync
    /// (platform path), ActivateAsync, DeactivateAsync and HeartbeatAsync; TouchClock, Publish and
    /// the offline import run without it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Loaded once in the constructor, then mutated in place and written back through Persist.
    /// </summary>
    private LicenseRecord _record;
    private Timer? _timer;
    /// <summary>
    /// Kept in memory only, since LicenseRecord has no such field, so a new instance starts with it
    /// false. It is set by a TrialUsed answer, by deactivation and by a heartbeat that invalidates
    /// the key, and it blocks both the local trial and the timer's trial retry.
    /// </summary>
    private bool _trialAlreadyUsed;
    /// <summary>
    /// Kept across answers that carry no version, because each update is `response.LatestVersion ??
    /// _latestVersion`.
    /// </summary>
    private string? _latestVersion;

    public LicenseManager(LicenseOptions options, ISecureStore store, IFingerprintProvider fingerprint,
        HttpClient? http = null, ILogger? logger = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _fingerprint = fingerprint ?? throw new ArgumentNullException(nameof(fingerprint));
        // When no client is passed in, a timeout on this default client surfaces as
        // TaskCanceledException, which PostAsync reports as "did not answer in time".
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        _logger = logger ?? NullLogger.Instance;
        _record = _store.Load();
        // State is valid before InitializeAsync runs, but Changed is not raised for this first
        // evaluation.
        State = Evaluate();
    }

    public LicenseState State { get; private set; }
    public string? LatestVersion => _latestVersion;
    public ClientPolicy? Policy { get; private set; }
    /// <summary>
    /// A whitespace-only BaseUrl counts as no platform. Each path that reaches PostAsync checks
    /// this first, which is what the `!` on BaseUrl there depends on.
    /// </summary>
    public bool HasPlatform => !string.IsNullOrWhiteSpace(_options.BaseUrl);

    /// <summary>Which release channel the customer follows — <c>stable</c> by default.</summary>
    /// <remarks>Persisted with the rest of the licensing state, the same place the key itself lives.</remarks>
    public string Channel => _record.Channel;

    /// <summary>
    /// Raised on every Publish, even when the state is unchanged, and also from the timer's
    /// thread-pool callback.
    /// </summary>
    public event EventHandler<LicenseState>? Changed;

    /// <summary>
    /// Raised after an answer from the license server carried a policy that was
    /// accepted — the one that is now in effect on this host.
    /// </summary>
    public event EventHandler<ClientPolicy>? PolicyChanged;

    /// <summary>True when the current entitlement includes the named feature.</summary>
    public bool IsEnabled(string feature) => State.Has(feature);

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        // Runs first so a rolled-back clock is flagged before any trial start, heartbeat or
        // evaluation.
        TouchClock();
        // A missing token means no license or server trial was ever accepted, or it was dropped,
        // so a trial start is attempted (on the server or locally).
        if (string.IsNullOrEmpty(_record.Token))
        {
            await StartTrialAsync(ct).ConfigureAwait(false);
        }
        else if (DueForHeartbeat())
        {
            await HeartbeatAsync(ct).ConfigureAwait(false);
        }
        else Publish();

        // The first tick comes 15 minutes after start, not immediately, because InitializeAsync
        // has just done the same work.
        _timer = new Timer(async _ =>
        {
            try
            {
                TouchClock();
                // With no token and the trial not yet refused, each tick retries the trial start
                // whether or not a heartbeat is due. Once the trial is used, ticks only republish
                // until a token exists.
                if (DueForHeartbeat() || (string.IsNullOrEmpty(_record.Token) && !_trialAlreadyUsed))
                {
                    if (string.IsNullOrEmpty(_record.Token)) await StartTrialAsync().ConfigureAwait(false);
                    else await HeartbeatAsync().ConfigureAwait(false);
                }
                else Publish();
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
            {
                // Network, cancellation and I/O failures are logged at debug level only; the next
                // tick simply tries again.
                _logger.LogDebug(ex, "Scheduled license check failed");
            }
        }, null, TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(15));
    }

    public async Task<LicenseResponse> StartTrialAsync(CancellationToken ct = default)
    {
        // Without a server the local trial starts (once), and the call still reports
        // ServerUnreachable so callers see that no server trial began.
        if (!HasPlatform)
        {
            BeginLocalTrialIfNeeded("No platform configured");
            Publish();
            return LicenseResponse.Fail(LicenseStatus.ServerUnreachable, "No license server is configured.");
        }

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var response = await PostAsync("v1/trial/start",
                new Api.TrialStartRequest(_fingerprint.Collect(), _record.InstallId, Host()), ct).ConfigureAwait(false);
            switch (response.Status)
            {
                // The `when` guard covers both statuses, so an Ok or TrialStarted answer without a
                // token falls to the default branch. If Accept rejects the token it throws out of
                // the method, and the finally still releases the gate.
                case LicenseStatus.Ok or LicenseStatus.TrialStarted when response.Token is not null:
                    Accept(response.Token, "Trial started");
                    break;
                // The server refused a second trial. Any local trial is cleared and the message is
                // stored as the error with a contact time, so Evaluate reports the Free edition
                // with the server's text.
                case LicenseStatus.TrialUsed:
                    _trialAlreadyUsed = true;
                    _record.LocalTrialStarted = null;
                    _record.LastHeartbeatError = response.Message;
                    _record.LastHeartbeat = DateTimeOffset.UtcNow;
                    Persist();
                    break;
                // Every other status, including ServerUnreachable produced by PostAsync, falls
                // back to the local trial unless the trial is already marked used.
                default:
                    BeginLocalTrialIfNeeded(response.Message);
                    break;
            }
            _latestVersion = response.LatestVersion ?? _latestVersion;
            Publish();
            return response;
        }
        finally { _gate.Release(); }
    }

    public async Task<LicenseResponse> ActivateAsync(string key, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(key);
        // Online activation has no local fallback; the offline path is ExportOfflineRequest
        // followed by ImportOfflineToken.
        if (!HasPlatform) return LicenseResponse.Fail(LicenseStatus.ServerUnreachable, "No license server is configured. Use offline activation.");

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var response = await PostAsync("v1/license/activate",
                new Api.ActivateRequest(key.Trim(), _fingerprint.Collect(), _record.InstallId, Host()), ct).ConfigureAwait(false);
            // Other statuses leave the stored token untouched. PostAsync may still have stamped
            // LastHeartbeat or an error, and those are saved at the next Persist.
            if (response.Status == LicenseStatus.Ok && response.Token is not null)
                Accept(response.Token, "Activated");
            Publish();
            return response;
        }
        finally { _gate.Release(); }
    }

    /// <summary>Releases this seat so the key can move to another machine.</summary>
    public async Task<LicenseResponse> DeactivateAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The answer returned when no server call is made, meaning there is no platform or no
            // stored token.
            var response = LicenseResponse.Fail(LicenseStatus.Ok, "This host no longer uses a seat.");
            // The server is told only when there is both a platform and a token. The local token
            // is dropped afterwards whatever the server answered, including an unreachable server.
            if (HasPlatform && _record.Token is { } token)
            {
                response = await PostAsync("v1/license/deactivate",
                    new Api.DeactivateRequest(token, _record.InstallId), ct).ConfigureAwait(false);
            }
            _record.Token = null;
            _record.LastHeartbeatError = null;
            // deliberately do NOT revive the trial — a lapsed license should say so
            _trialAlreadyUsed = true;
            Persist();
            Publish();
            return response;
        }
        finally { _gate.Release(); }
    }

    public async Task<LicenseResponse> HeartbeatAsync(CancellationToken ct = default)
    {
        if (!HasPlatform || _record.Token is not { } token)
        {
            Publish();
            return LicenseResponse.Fail(LicenseStatus.ServerUnreachable, "Nothing to refresh.");
        }

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var response = await PostAsync("v1/license/heartbeat",
                new Api.HeartbeatRequest(token, _fingerprint.Collect(), _record.InstallId, _runtimeNonce, Host()), ct).ConfigureAwait(false);
            switch (response.Status)
            {
                // A confirmed heartbeat is the only place the clock-rollback flag is cleared, so a
                // flagged host stays Free until the server answers Ok.
                case LicenseStatus.Ok when response.Token is not null:
                    Accept(response.Token, "Heartbeat");
                    _record.ClockRollbackDetected = false;
                    break;
                // These answers end the key on this host. The token is dropped, the server's
                // message becomes the shown detail, and the trial flag stops a local trial from
                // replacing the lapsed license.
                case LicenseStatus.Revoked or LicenseStatus.SeatLimit or LicenseStatus.Expired or LicenseStatus.DeviceMismatch
                    or LicenseStatus.Blocked or LicenseStatus.InvalidToken:
                    _logger.LogWarning("License no longer valid: {Status} {Message}", response.Status, response.Message);
                    _record.Token = null;
                    _record.LastHeartbeat = DateTimeOffset.UtcNow;
                    _record.LastHeartbeatError = response.Message;
                    _trialAlreadyUsed = true;
                    break;
                default:
                    // a key that simply could not be refreshed right now — the last good
                    // entitlement carries on until the grace period goes
                    _record.LastHeartbeatError = response.Message;
                    break;
            }
            _latestVersion = response.LatestVersion ?? _latestVersion;
            // Saved on every branch so the dropped token or the new error survives a restart.
            Persist();
            Publish();
            return response;
        }
        finally { _gate.Release(); }
    }

    public string ExportOfflineRequest(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // Builds the request entirely offline from the trimmed key, the device fingerprint, the
        // install id, host details and the current Unix time in seconds. No state is changed.
        var request = new RequestAlias(key.Trim(), _fingerprint.Collect(), _record.InstallId, Host(),
            DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        return JsonSerializer.Serialize(request, Pretty);
    }

    public void ImportOfflineToken(string tokenText)
    {
        ArgumentNullException.ThrowIfNull(tokenText);
        var token = tokenText.Trim();
        // Verified here to read the device id before anything is stored. Accept verifies the token
        // again before storing it.
        var claims = JwsCodec.Verify<LicenseClaims>(token, _options.TrustedKeys);
        var device = _fingerprint.Collect();
        // A token bound to another device id is rejected before the record is touched.
        if (claims.DeviceId != device.DeviceId)
            throw new TokenException("This activation file was made for a different host.");
        Accept(token, "Offline activation");
        Publish();
    }

    public void SetChannel(string channel)
    {
        // No validation or Publish. Channel reads straight from the record, so the new value is
        // visible at once.
        _record.Channel = channel;
        Persist();
    }

    /// <summary>
    /// Asks the platform which address the request arrived from, through the caller's own client,
    /// so the answer shows the way that client's traffic leaves this PC.
    /// </summary>
    public async Task<VpnLeakResponse> VpnLeakAsync(HttpClient http, CancellationToken ct = default)
    {
        // Uses the caller's client rather than _http and never touches the licensing record.
        ArgumentNullException.ThrowIfNull(http);
        if (!HasPlatform) return new VpnLeakResponse(false, "No license server is configured, so nothing outside can report the exit address.");
        try
        {
            // Built the same way as the server URLs in PostAsync.
            var target = new Uri(new Uri(_options.BaseUrl!.TrimEnd('/') + "/"), "api/vpn/leak");
            // A JSON null body becomes an explicit negative answer instead of null.
            return await http.GetFromJsonAsync<VpnLeakResponse>(target, ct).ConfigureAwait(false)
                ?? new VpnLeakResponse(false, "The server gave an empty answer.");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or UriFormatException)
        {
            _logger.LogWarning(ex, "VPN leak check failed");
            // Failures come back as an answer carrying the exception message rather than being
            // thrown.
            return new VpnLeakResponse(false, "Could not reach the server for the leak check (" + ex.Message + ").");
        }
    }

    // ------------------------------------------------------------------------

    private Api.HostInfo Host() => new(Environment.MachineName, _options.AppVersion, Environment.OSVersion.VersionString);

    private async Task<LicenseResponse> PostAsync<TBody>(string path, TBody body, CancellationToken ct)
    {
        try
        {
            var target = new Uri(new Uri(_options.BaseUrl!.TrimEnd('/') + "/"), path);
            using var response = await _http.PostAsJsonAsync(target, body, ct).ConfigureAwait(false);
            // There is no status-code check, so an error status whose body parses as a
            // LicenseResponse is handled like any other answer.
            var parsed = await response.Content.ReadFromJsonAsync<LicenseResponse>(ct).ConfigureAwait(false);
            if (parsed is null)
                return LicenseResponse.Fail(LicenseStatus.ServerUnreachable, $"The license server answered {(int)response.StatusCode} without details.");

            // Stamped for any parsed answer from any endpoint, so DueForHeartbeat counts from the
            // last contact. It is written to the store only when the caller persists.
            _record.LastHeartbeat = DateTimeOffset.UtcNow;
            // Given the current policy, AcceptPolicy returns non-null only for a policy that
            // should take effect. PolicyChanged is then raised while the caller still holds the
            // gate.
            var accepted = UpdateManager.AcceptPolicy(parsed.Policy, _options.TrustedKeys, Policy, _logger);
            if (accepted is not null)
            {
                Policy = accepted;
                PolicyChanged?.Invoke(this, accepted);
            }
            return parsed;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or UriFormatException)
        {
            _logger.LogWarning(ex, "License server call {Path} failed", path);
            // Unlike the success path, a failure is stored and persisted here at once, and the
            // same text becomes the returned message.
            _record.LastHeartbeatError = ex is TaskCanceledException
                ? "The license server did not answer in time."
                : "Could not reach the license server (" + ex.Message + ").";
            Persist();
            return LicenseResponse.Fail(LicenseStatus.ServerUnreachable, _record.LastHeartbeatError);
        }
    }

    /// <summary>
    /// If verification throws, no field has been changed yet. On success the token replaces any
    /// local trial and clears the last error.
    /// </summary>
    private void Accept(string token, string why)
    {
        // verify before storing — we never write a token we wouldn't accept back
        var claims = JwsCodec.Verify<LicenseClaims>(token, _options.TrustedKeys);
        _record.Token = token;
        _record.LocalTrialStarted = null;
        _record.LastHeartbeat = DateTimeOffset.UtcNow;
        _record.LastHeartbeatError = null;
        Persist();
        _logger.LogInformation("{Why}: {Edition} token for device {Device} until {Until}",
            why, claims.Edition, claims.DeviceId, claims.UntilUtc);
    }

    private void BeginLocalTrialIfNeeded(string reason)
    {
        // The start time is stamped once only, so later failures do not extend the local trial.
        if (_record.LocalTrialStarted is null && !_trialAlreadyUsed)
        {
            _record.LocalTrialStarted = DateTimeOffset.UtcNow;
            _logger.LogInformation("Local trial started ({Reason})", reason);
        }
        // The reason replaces the last error and is saved even when no trial was started.
        _record.LastHeartbeatError = reason;
        Persist();
    }

    private bool DueForHeartbeat()
    {
        // A host that never reached the server is always due.
        if (_record.LastHeartbeat is not { } last) return true;
        // After a failed contact the shorter retry interval applies. For example, a last contact
        // two hours ago with an error recorded is due when RetryInterval is two hours or less.
        var interval = string.IsNullOrEmpty(_record.LastHeartbeatError) ? _options.HeartbeatInterval : _options.RetryInterval;
        return DateTimeOffset.UtcNow - last >= interval;
    }

    /// <summary>
    /// Notices the system clock going backwards: a moved clock must never re-open a
    /// lapsed trial or an expired license.
    /// </summary>
    private void TouchClock()
    {
        var now = DateTimeOffset.UtcNow;
        // One hour of tolerance. With LastSeen at 12:00, a clock reading 11:30 passes, but 10:30
        // sets the flag.
        if (now < _record.LastSeen - TimeSpan.FromHours(1))
        {
            _record.ClockRollbackDetected = true;
            _logger.LogWarning("Clock rolled back: now {Now}, last seen {Last}", now, _record.LastSeen);
        }
        // LastSeen only moves forward, so a clock set back is still compared with the highest time
        // seen.
        if (now > _record.LastSeen) _record.LastSeen = now;
        // Saves on every call, which includes every timer tick.
        Persist();
    }

    private void Persist()
    {
        // Only I/O, access and cryptographic failures are swallowed. The in-memory record keeps
        // the change even when saving fails.
        try { _store.Save(_record); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException)
        {
            _logger.LogWarning(ex, "Could not save the license state");
        }
    }

    private void Publish()
    {
        State = Evaluate();
        // Handlers run synchronously on the thread that called Publish.
        Changed?.Invoke(this, State);
    }

    // ------------------------------------------------------------------------

    internal LicenseState Evaluate()
    {
        var now = DateTimeOffset.UtcNow;
        // If the fingerprint cannot be collected the id is empty, which also skips the
        // device-mismatch check below.
        var deviceId = Safe(() => _fingerprint.Collect().DeviceId) ?? string.Empty;

        if (string.IsNullOrEmpty(_record.Token))
        {
            // A rolled-back clock disables the local trial, and evaluation falls through to the
            // Free-edition branches.
            if (_record.LocalTrialStarted is { } started && !_record.ClockRollbackDetected)
            {
                var ends = started + _options.LocalTrial;
                if (now < ends)
                {
                    // Partial days round up: 1.2 days remaining shows as 2 days.
                    var days = (int)Math.Ceiling((ends - now).TotalDays);
                    return ProState($"Trial · {days} day{(days == 1 ? string.Empty : "s")} left",
                        "Connect to the internet once so the full 14-day trial can start.", days, deviceId, trial: true);
                }
                return Free("Free edition", "The offline trial ended. Connect to the internet to start the full trial, or enter a license key.");
            }

            var error = _record.LastHeartbeatError;
            // After a contact, an error whose text mentions "trial" is treated like a used trial,
            // case-insensitively.
            if (_trialAlreadyUsed || (!string.IsNullOrEmpty(error) && _record.LastHeartbeat is not null &&
                                      error.Contains("trial", StringComparison.OrdinalIgnoreCase)))
                return Free("Free edition", _record.LastHeartbeatError ?? "The trial has been used on this host. Enter a license key to unlock Pro features.");

            if (_record.LastHeartbeat is not null)
                return Free("Free edition", _record.LastHeartbeatError ?? "Enter a license key to unlock Pro features.");

            // Never contacted and no local trial running: a transitional Free state shown while
            // the first server call is pending.
            return new LicenseState(LicenseStanding.Free, Edition.Free, Features.ForEdition(Edition.Free),
                "Checking license…", "Contacting the license server.", null, string.Empty, deviceId,
                _record.InstallId, null, _record.LastHeartbeatError, false);
        }

        LicenseClaims claims;
        // The stored token is verified again on every evaluation. A failed verification downgrades
        // to Free with the reason.
        try { claims = JwsCodec.Verify<LicenseClaims>(_record.Token, _options.TrustedKeys); }
        catch (TokenException ex) { return Free("Free edition", "The stored license is not valid: " + ex.Message); }

        if (claims.DeviceId != deviceId && !string.IsNullOrEmpty(deviceId))
        {
            // A different device id alone does not end the license while the server keeps
            // confirming it — only once the grace period has elapsed without a confirmation.
            var collected = Safe(() => _fingerprint.Collect());
            var offlineTooLong = _record.LastHeartbeat is { } heartbeat &&
                                 now - heartbeat > _options.GracePeriod;

            // Drift ends the license only when the fingerprint yielded parts and the last contact
            // is older than the grace period. With no recorded contact, offlineTooLong is false.
            if (collected is { Parts.Count: > 0 } && offlineTooLong)
                return Free("Free edition", "This host's hardware changed too much to keep its license. Activate it again.");
        }

        // Checked before any expiry, so even a valid paid token shows Free while the flag is set.
        if (_record.ClockRollbackDetected)
            return Free("Free edition", "The system clock was moved backwards. The license is checked again at the next connection to the license server.");

        if (claims.IsTrial)
        {
            // A trial token without an end date counts as ended.
            if (claims.UntilUtc is { } trialUntil && now < trialUntil)
            {
                var days = (int)Math.Ceiling((trialUntil - now).TotalDays);
                return ProState(
                    $"Trial · {days} day{(days == 1 ? string.Empty : "s")} left",
                    $"Every Pro feature until {trialUntil.LocalDateTime:d}. Enter a license key any time.",
                    days,
                    deviceId, claims);
            }
            return Free("Free edition", "The trial has ended. Enter a license key to keep using Pro features.");
        }

        if (claims.UntilUtc is { } until && now > until)
            return Free("Free edition", $"The {claims.Edition} license expired on {until.LocalDateTime:d}. Renew it in the customer portal.");

        // The token's own expiry, separate from the license end date. Up to it the state is
        // Licensed, for GracePeriod after it the state is Grace, and beyond that it is Free.
        var hardExpiry = claims.ExpiresAtUtc;
        // Only the hint's tail is shown, behind a mask prefix.
        var hint = string.IsNullOrEmpty(claims.KeyHint) ? string.Empty : "····-" + claims.KeyHint;
        // No end date means a perpetual license, so there is no day count.
        int? daysLeft = claims.UntilUtc is { } endsAt ? (int)Math.Ceiling((endsAt - now).TotalDays) : null;

        if (now <= hardExpiry)
        {
            return new LicenseState(
                LicenseStanding.Licensed,
                claims.Edition,
                claims.Features,
                $"{claims.Edition} edition",
                claims.UntilUtc is { } limit ? $"Licensed until {limit.LocalDateTime:d}" : "Perpetual license",
                daysLeft,
                hint,
                deviceId,
                _record.InstallId,
                _record.LastHeartbeat,
                _record.LastHeartbeatError,
                TrialMode: false);
        }
        if (now <= hardExpiry + _options.GracePeriod)
        {
            // For example, 2.5 days left of grace shows "Connect within 3 days".
            var graceDays = (int)Math.Ceiling((hardExpiry + _options.GracePeriod - now).TotalDays);
            return new LicenseState(
                LicenseStanding.Grace,
                claims.Edition,
                claims.Features,
                $"{claims.Edition} edition · offline",
                $"Not confirmed with the license server for a while. Connect within {graceDays} day{(graceDays == 1 ? string.Empty : "s")}.",
                daysLeft,
                hint,
                deviceId,
                _record.InstallId,
                _record.LastHeartbeat,
                _record.LastHeartbeatError);
        }

        return Free("Free edition", "The license could not be confirmed for more than 30 days. Connect to the license server to restore it.");

        // Local function that captures deviceId and the record, so each Free result still reports
        // install and contact details.
        LicenseState Free(string headline, string detail) =>
            new(LicenseStanding.Free, Edition.Free, Features.ForEdition(Edition.Free),
                headline, detail, null, string.Empty,
                deviceId,
                _record.InstallId, _record.LastHeartbeat, _record.LastHeartbeatError, false);
    }

    /// <summary>
    /// Reports Pro features under the Trial standing. Claims supply the feature set for server
    /// trials; without them the Pro defaults apply, and trial=true is passed only by the
    /// local-trial path.
    /// </summary>
    private LicenseState ProState(string headline, string detail, int? days, string deviceId,
        LicenseClaims? claims = null, bool trial = false) =>
        new(LicenseStanding.Trial,
            Edition.Pro,
            claims?.Features ?? Features.ForEdition(Edition.Pro),
            headline, detail, days,
            string.Empty,
            deviceId, _record.InstallId, _record.LastHeartbeat, _record.LastHeartbeatError, trial);

    /// <summary>
    /// Turns any exception except OutOfMemoryException into default, which is null for reference
    /// types.
    /// </summary>
    private static T? Safe<T>(Func<T> f)
    {
        try { return f(); }
        catch (Exception ex) when (ex is not OutOfMemoryException) { return default; }
    }

    public void Dispose()
    {
        // Stops the periodic checks before releasing the gate they and the server calls share.
        _timer?.Dispose();
        _gate.Dispose();
    }
}
