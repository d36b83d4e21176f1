/*
 * Page code-behind that builds its view model and exposes static mapping helpers that x:Bind can
 * call. The constructor gives the view model a USB diagnostic service over a Windows enumerator, a
 * report service, a dispatcher and the shared messenger. The helpers turn a result kind into a
 * glyph and a tool stage into a themed brush.
 */
using Privilix.App.Controls.Mission;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Usb;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views;

public sealed partial class UsbLabPage : Page
{
    public UsbLabPage()
    {
        // The view model is created before InitializeComponent, so it already exists when the
        // page's bindings are set up. The dispatcher wraps the queue of the thread that runs this
        // constructor.
        ViewModel = new UsbLabViewModel(
            new UsbDiagnosticService(new WindowsUsbEnumerator()),
            new UsbReportService(),
            new DispatcherQueueDispatcher(DispatcherQueue.GetForCurrentThread()),
            WeakReferenceMessenger.Default);

        InitializeComponent();
    }

    // ------------------------------------------------------------------------
    // Bindable visibility / brush helpers (x:Bind — no converters).
    // ------------------------------------------------------------------------

    public static string ResultGlyph(string? kind) => kind switch
    {
        "healthy" => "", // ToggleSwitch
        Kind.Success => "\uE73E", // CheckMark
        Kind.Warning => "", // Warning
        Kind.Error => "", // ErrorBadge
        _ => "" // Info
    };

    public static Brush StageBrush(UsbToolStage stage)
    {
        // The application's requested theme decides each brush: dark takes the first palette name
        // and light takes the second. Stages not listed get the same muted colour as Idle.
        var isDark = Application.Current.RequestedTheme == ApplicationTheme.Dark;
        return ThemePalette.GetNamed(stage switch
        {
            UsbToolStage.Idle => isDark ? ThemePalette.OnSurfaceMuted : ThemePalette.OnSurfaceMutedLight,
            UsbToolStage.Preflight => isDark ? ThemePalette.Secondary : ThemePalette.SecondaryStrong,
            UsbToolStage.Running => isDark ? ThemePalette.Info : ThemePalette.InfoStrong,
            UsbToolStage.Completed => isDark ? ThemePalette.Success : ThemePalette.SuccessStrong,
            _ => isDark ? ThemePalette.OnSurfaceMuted : ThemePalette.OnSurfaceMutedLight
        });
    }
}
