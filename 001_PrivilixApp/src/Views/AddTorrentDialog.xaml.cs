/*
 * Builds the add-torrent dialog's bound state from a parsed metainfo and the download settings,
 * and turns the user's choices back into AddOptions. The constructor copies the defaults, composes
 * the summary line and adds one AddFileItem per non-padding file, keeping each file's position in
 * meta.Files. A change on any item recomputes the files header, and setting the folder recomputes
 * the free space on its drive. Bindings.Update then refreshes the view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.Core.Utilities;
using Privilix.Torrent;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace Privilix.App.Views;

/// <summary>
/// The add-torrent dialog: the parsed metainfo — name, size, pieces,
/// version — the folder it will be downloaded into, the opening toggles, and
/// every file of it in one list to leave out wholesale or per file.
/// </summary>
public sealed partial class AddTorrentDialog : ContentDialog
{
    private readonly Metainfo _meta;
    private string _folder = string.Empty;

    /// <param name="settings">The downloads settings — the folder and toggle defaults.</param>
    public AddTorrentDialog(Metainfo meta, TorrentSettings settings)
    {
        // This has to come before the Folder assignment below, because the Folder setter runs
        // UpdateFreeSpace, which reads _meta.TotalLength.
        _meta = meta;

        Folder = settings.DownloadFolder;
        RecommendedFolder = TorrentSettings.RecommendedFolder;
        Sequential = settings.Sequential;
        TorrentName = meta.Name;

        var userFiles = meta.Files.Where(f => !f.Padding).ToList();
        Summary = $"{ByteFormatter.Format(meta.TotalLength)} · "
            + $"{Formatters.Count(userFiles.Count, "file", "files")} · {meta.PieceCount:N0} pieces · {meta.Version}"
            + (meta.Private ? " · private" : "");

        for (var i = 0; i < meta.Files.Count; i++)
        {
            var file = meta.Files[i];
            if (file.Padding) continue;

            // A multi-file torrent's files sit under its name — show them from there;
            // a single-file torrent's one file is just its own name.
            var shown = string.Join('/', file.Path.Skip(meta.IsMultiFile != false ? 1 : 0));
            // The index counts padding files too, so it stays a true index into meta.Files for the
            // excluded list and for UpdateHeader's size lookup.
            var item = new AddFileItem(i, shown, file.Length);
            item.PropertyChanged += (_, _) => UpdateHeader();
            Files.Add(item);
        }

        InitializeComponent();
        // This runs after InitializeComponent because UpdateHeader calls Bindings.Update without
        // checking IsLoaded.
        UpdateHeader();
        UpdateFreeSpace();
    }

    public ObservableCollection<AddFileItem> Files { get; } = [];

    public string TorrentName { get; }

    public string Summary { get; }

    public string RecommendedFolder { get; }

    public string Folder
    {
        get => _folder;
        set
        {
            _folder = value;
            UpdateFreeSpace();
        }
    }

    public bool StartPaused { get; set; }

    public bool Sequential { get; set; }

    public string Category { get; set; } = string.Empty;

    public string FreeSpace { get; private set; } = string.Empty;

    public string FilesHeader { get; private set; } = "FILES";

    /// <summary>The chosen folder, toggles and excluded indices — what the torrent is added with.</summary>
    public AddOptions Options => new(
        string.IsNullOrWhiteSpace(Folder) ? null : Folder.Trim(),
        StartPaused,
        Sequential,
        [.. Files.Where(f => !f.Included).Select(f => f.Index)],
        string.IsNullOrWhiteSpace(Category) ? null : Category.Trim());

    private void UpdateHeader()
    {
        var included = Files.Where(f => f.Included).ToList();
        // Each size is read from the metainfo through the stored index, not kept on the item.
        var size = included.Sum(f => _meta.Files[f.Index].Length);
        FilesHeader = $"FILES · {included.Count} OF {Files.Count} · {ByteFormatter.Format(size)}";
        Bindings.Update();
    }

    private void UpdateFreeSpace()
    {
        try
        {
            // A blank folder falls back to the recommended one, and GetFullPath resolves relative
            // paths before the root is taken. For example, D:\Downloads\x gives the root D:\.
            var root = Path.GetPathRoot(Path.GetFullPath(string.IsNullOrWhiteSpace(Folder) ? RecommendedFolder : Folder));
            if (root is not null)
            {
                var free = new DriveInfo(root).AvailableFreeSpace;
                // The warning appears only when the drive's free space is below the torrent's
                // total length.
                FreeSpace = free < _meta.TotalLength
                    ? $"only {ByteFormatter.Format(free)} free on {root} — not enough"
                    : $"{ByteFormatter.Format(free)} free on {root}";
            }
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
        {
            // If the path is unusable or access is denied, the text is cleared instead of
            // throwing.
            FreeSpace = string.Empty;
        }

        // Before the dialog has loaded, such as during construction, the bindings are not
        // refreshed.
        if (IsLoaded) Bindings.Update();
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        var window = App.Current.MainWindow;
        // If there is no main window, the picker gets a zero owner handle.
        var chosen = FolderPicker.Pick(window is null ? nint.Zero : WindowNative.GetWindowHandle(window),
            "Download folder", Folder);
        if (chosen is not null)
        {
            Folder = chosen;
            FolderBox.Text = chosen;
        }
    }

    private void OnAllClick(object sender, RoutedEventArgs e)
    {
        // Each item that raises PropertyChanged triggers a separate header recompute.
        foreach (var file in Files) file.Included = true;
    }

    private void OnNoneClick(object sender, RoutedEventArgs e)
    {
        foreach (var file in Files) file.Included = false;
    }
}
