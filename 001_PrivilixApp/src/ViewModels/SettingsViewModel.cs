using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privilix.App.Services;
using Privilix.Licensing;
using Privilix.Licensing.Api;

namespace Privilix.App.ViewModels;

/// <summary>
/// The licence card of the Settings page: activation with a key, the trial, deactivation, and
/// offline activation (a request to carry to the portal, the signed token brought back). Every
/// step goes through <see cref="PlatformService.License"/>; the state it shows is the platform's.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    public SettingsViewModel(PlatformService platform) => Platform = platform;

    public PlatformService Platform { get; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand), nameof(ExportOfflineRequestCommand))]
    public partial string LicenseKey { get; set; } = string.Empty;

    /// <summary>The activation token pasted back from the portal.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ImportOfflineTokenCommand))]
    public partial string OfflineToken { get; set; } = string.Empty;

    /// <summary>The request made for offline activation, to copy to the portal.</summary>
    [ObservableProperty]
    public partial string OfflineRequest { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string Message { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsError { get; private set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand), nameof(StartTrialCommand), nameof(DeactivateCommand))]
    public partial bool IsBusy { get; private set; }

    private bool HasKey => !string.IsNullOrWhiteSpace(LicenseKey);

    private bool CanActivate() => HasKey && !IsBusy;

    private bool CanRun() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private Task ActivateAsync() => RunAsync(() => Platform.License.ActivateAsync(LicenseKey), "This host is activated.");

    [RelayCommand(CanExecute = nameof(CanRun))]
    private Task StartTrialAsync() => RunAsync(() => Platform.License.StartTrialAsync(), "The trial is running.",
        _ => Platform.License.State.IsTrial);

    /// <summary>Releases the seat; the page asks first.</summary>
    [RelayCommand(CanExecute = nameof(CanRun))]
    private Task DeactivateAsync() => RunAsync(() => Platform.License.DeactivateAsync(), "This host no longer uses a seat.");

    [RelayCommand(CanExecute = nameof(HasKey))]
    private void ExportOfflineRequest()
    {
        OfflineRequest = Platform.License.ExportOfflineRequest(LicenseKey);
        Say("Copy this request to the customer portal; it answers with an activation token to paste below.");
    }

    private bool HasToken() => !string.IsNullOrWhiteSpace(OfflineToken);

    [RelayCommand(CanExecute = nameof(HasToken))]
    private void ImportOfflineToken()
    {
        try
        {
            Platform.License.ImportOfflineToken(OfflineToken);
            OfflineToken = string.Empty;
            Say("Activated offline.");
        }
        catch (TokenException ex)
        {
            Say(ex.Message, error: true);
        }
    }

    /// <summary>Runs one licence call; it succeeded when the server said so, or when <paramref name="ok"/> finds it did.</summary>
    private async Task RunAsync(Func<Task<LicenseResponse>> call, string success, Func<LicenseResponse, bool>? ok = null)
    {
        IsBusy = true;
        Say("Contacting " + Platform.ServerHost + "…");
        try
        {
            var response = await call();
            if (ok?.Invoke(response) ?? response.Status is LicenseStatus.Ok or LicenseStatus.TrialStarted)
            {
                LicenseKey = string.Empty;
                Say(success);
            }
            else
            {
                Say(response.Message ?? response.Status.ToString(), error: true);
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException or TokenException)
        {
            Say(ex.Message, error: true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void Say(string text, bool error = false)
    {
        Message = text;
        IsError = error;
    }
}
