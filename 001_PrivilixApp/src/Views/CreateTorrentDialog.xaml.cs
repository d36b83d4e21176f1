/*
 * Builds a torrent from a chosen file or folder by collecting settings, passing them to the
 * creation function supplied at construction, and showing hashing progress. Picking a path sets
 * Source, which refreshes a summary line and re-evaluates CanCreate, so creation is enabled only
 * for an existing path while no work is running. The primary button keeps the dialog open, awaits
 * the creation function while progress reports update the status, then swaps to a single Done
 * button on success. Each state change calls Bindings.Update explicitly so that the bound controls
 * refresh.
 */
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.Core.Utilities;
using Privilix.Torrent;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

public sealed partial class CreateTorrentDialog : ContentDialog
{
    private readonly Func<CreateRequest, IProgress<double>, CancellationToken, Task<string>> _create;
    private string _source = string.Empty;

    public CreateTorrentDialog(Func<CreateRequest, IProgress<double>, CancellationToken, Task<string>> create)
    {
        _create = create;
        InitializeComponent();
    }

    public string Source
    {
        get => _source;
        // Refreshing bindings here also re-evaluates CanCreate for the new path.
        set { _source = value; SourceLine = Describe(value); Bindings.Update(); }
    }

    public string SourceLine { get; private set; } = "Recommended: a folder for a release with several files, a single file for just one.";
    public bool Private { get; set; }
    public int VersionIndex { get; set; }
    public string Trackers { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public bool StartSeeding { get; set; } = true;
    public double Progress { get; private set; }
    public bool IsWorking { get; private set; }
    public string StatusText { get; private set; } = string.Empty;
    public bool CanCreate => !IsWorking && (File.Exists(Source) || Directory.Exists(Source));
    public string? CreatedPath { get; private set; }

    private static string Describe(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                return "One file, " + ByteFormatter.Format(new FileInfo(path).Length, 1) + ".";
            }

            if (Directory.Exists(path))
            {
                // Taking 20001 items is enough to detect more than 20,000 files without walking
                // the whole tree. With 25,000 files the list holds 20,001 and the summary reads
                // "More than 20,000 files."
                var files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Take(20001).ToList();
                var size = files.Take(20000).Sum(f => new FileInfo(f).Length);
                return files.Count > 20000 ? "More than 20,000 files." : $"{Formatters.Count(files.Count, "file", "files")}, {ByteFormatter.Format(size, 1)}.";
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // I/O and access errors become the summary text instead of being thrown.
            return ex.Message;
        }

        return "Recommended: a folder for a release with several files, a single file for just one.";
    }

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var deferral = args.GetDeferral();
        // Setting Cancel keeps the dialog open for progress and results. The deferral holds the
        // dialog's decision until Complete runs in finally.
        args.Cancel = true;
        try
        {
            IsWorking = true;
            StatusText = "Hashing…";
            Bindings.Update();

            // The field holds one tracker per line. Blank lines are dropped, and lines that are
            // not absolute URIs are skipped without a message.
            var trackers = Trackers.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(t => Uri.IsWellFormedUriString(t, UriKind.Absolute)).ToList();
            // Index 1 maps to V1 and 2 maps to V2. Index 0 or any other value maps to Hybrid.
            var version = VersionIndex switch { 1 => TorrentVersion.V1, 2 => TorrentVersion.V2, _ => TorrentVersion.Hybrid };
            var request = new CreateRequest(Source, trackers, Private, version, string.IsNullOrWhiteSpace(Comment) ? null : Comment.Trim(), StartSeeding);
            // Progress reports a fraction: 0.5 shows "Hashing… 50%".
            CreatedPath = await _create(request, new Progress<double>(p => { Progress = p; StatusText = $"Hashing… {p * 100:0}%"; Bindings.Update(); }), CancellationToken.None);
            StatusText = "Created " + CreatedPath + (StartSeeding ? " and seeding it from here." : ".");
            // An empty primary text hides that button, so the same request cannot be submitted
            // again.
            PrimaryButtonText = string.Empty;
            CloseButtonText = "Done";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            StatusText = ex.Message;
        }
        finally
        {
            IsWorking = false;
            Bindings.Update();
            deferral.Complete();
        }
    }

    private void OnPickFileClick(object sender, RoutedEventArgs e)
    {
        var path = FolderPicker.PickFile(Owner, "File to share", null, "All files", "*.*");
        if (path is not null)
        {
            Source = path;
            SourceBox.Text = path;
        }
    }

    private void OnPickFolderClick(object sender, RoutedEventArgs e)
    {
        var path = FolderPicker.Pick(Owner, "Folder to share", null);
        if (path is not null)
        {
            Source = path;
            SourceBox.Text = path;
        }
    }

    /// <summary>
    /// Falls back to a zero handle when there is no main window.
    /// </summary>
    private static IntPtr Owner => App.Current.MainWindow is { } window ? WinRT.Interop.WindowNative.GetWindowHandle(window) : IntPtr.Zero;
}
