using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.Views;

/// <summary>One file of a torrent in the Add list, with a box to include it.</summary>
public sealed partial class AddFileItem : ObservableObject
{
    private readonly int index;
    private readonly string path;
    private readonly long bytes;

    /// <summary>
    /// The generated Included property raises change notifications for the include box.
    /// </summary>
    [ObservableProperty] private bool included;

    public AddFileItem(int index, string path, long bytes)
    {
        this.index = index;
        this.path = path;
        this.bytes = bytes;
        // Every file starts included, so the whole torrent is taken unless boxes are cleared.
        included = true;
    }

    public int Index => index;

    public string Path => path;

    public string Size => ByteFormatter.Format(bytes, 1);
}
