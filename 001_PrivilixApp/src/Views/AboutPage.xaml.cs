/*
 * Builds the About screen by filling one AboutInfo with fixed product text, accent colours,
 * component credits and privacy lines, then placing a shared AboutView in the Host panel. The
 * licence text, update check and details lines are delegates that capture the PlatformService, so
 * they read its current state each time they are called rather than when the page is built.
 * Sentence tidies the licence headline and detail so they join as two sentences.
 */
using Privilix.App.Services;
using Microsoft.UI.Xaml.Controls;
using BelviRa.Shared;

namespace Privilix.App.Views;

/// <summary>
/// The About screen. The shared page paints version, software, changelog,
/// licence, privacy, components and links from one block of text.
/// </summary>
public sealed partial class AboutPage : Page
{
    public AboutPage()
    {
        // Host is created by the XAML load, so this call must come before Host.Children is
        // touched.
        InitializeComponent();

        // Resolved once here and captured by the Licence, CheckForUpdates and Details delegates
        // below.
        var platform = App.GetService<PlatformService>();
        var version = typeof(AboutPage).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

        Host.Children.Add(new AboutView(new AboutInfo
        {
            Product = "VM GEM",
            Version = version,
            Tagline = "Hyper-V operations for the enterprise: every virtual machine, its copies, its storage and its network in one place.",
            IconPath = System.IO.Path.Combine("Assets", "Privilix-256.png"),
            Accent = Windows.UI.Color.FromArgb(255, 0x37, 0x30, 0xa3),
            AccentOnDark = Windows.UI.Color.FromArgb(255, 0xa5, 0xb4, 0xfc),
            WhatsNew = new[]
            {
                "Move to another drive: Virtual Machines › Move…, or Move to another drive… in a VM's right-click menu. Pick a drive card (or type a folder); the VM keeps its ID, name, MAC addresses and vTPM.",
                "Verified move (VM off): the disks are copied once with VM GEM's copy engine, every byte is read back and compared, the VM is switched over, and only then are the originals deleted. On the same drive it simply renames, in seconds.",
                "Live move: Hyper-V's own storage migration while the VM keeps running, checkpoints and their disk chain included. Both run on Mission Control with live progress, and a Recommended line picks the drive and the way for you to confirm.",
            },
            Licence = () => Sentence(platform.LicenseState.Headline) + " " + Sentence(platform.LicenseState.Detail),
            Privacy = new[]
            {
                "Virtual machines, disks and files are handled on this PC and its Hyper-V host only.",
                "The licence check sends this PC's anonymous device code and the app version, never names of machines or files.",
                "With the VPN-only rule on, torrents travel only through the BelviRa VPN app's tunnel. VM GEM has no VPN of its own.",
                "Telegram alerts go only to the chat you connect, and only for the events you choose.",
            },
            Components = new[]
            {
                new AboutComponent(".NET", "MIT", "https://github.com/dotnet/runtime", "The runtime the app is built on"),
                new AboutComponent("Windows App SDK (WinUI 3)", "MIT", "https://github.com/microsoft/WindowsAppSDK", "The windows, buttons and animations"),
                new AboutComponent("Windows Community Toolkit", "MIT", "https://github.com/CommunityToolkit/Windows", "Settings cards and animations"),
                new AboutComponent("CommunityToolkit.Mvvm", "MIT", "https://github.com/CommunityToolkit/dotnet", "How screens and data stay in step"),
                new AboutComponent("Win2D", "MIT", "https://github.com/microsoft/Win2D", "The live charts and the USB Lab's block map"),
                new AboutComponent("Serilog", "Apache-2.0", "https://github.com/serilog/serilog", "The app's diagnostic log"),
            },
            CheckForUpdates = async () =>
            {
                // A non-null Manifest in the result is treated as a newer version being available.
                var result = await platform.Updates.CheckAsync(true);
                // The empty property pattern matches only a non-null manifest and binds it to m
                // for the message.
                return result.Manifest is { } m
                    ? $"VM GEM {m.Version} is available. It downloads in the background; the Updates page installs it."
                    : $"VM GEM {version} is the newest version.";
            },
            Details = () => new[]
            {
                "Licence: " + platform.ChipText,
                "Device: " + platform.DeviceIdPretty,
            },
        }, showVersionHistory: true));
    }

    /// <summary>Ends a status line with a full stop so the pair reads as two sentences.</summary>
    private static string Sentence(string text)
    {
        // Trimming first lets trailing spaces not hide an existing full stop.
        text = text.Trim();
        // An empty or blank line stays empty rather than becoming a lone full stop.
        if (text.Length == 0)
            return text;
        // For example, "Licence active" becomes "Licence active.", while "Checking…" or "Expired!"
        // are left as they are.
        return text.EndsWith('.') || text.EndsWith('…') || text.EndsWith('!') || text.EndsWith('?') ? text : text + ".";
    }
}
