// STAND-IN for the CommunityToolkit.WinUI settings controls (SettingsCard, SettingsExpander),
// which NuGet does not serve here. Only the members the app's XAML sets:
// each is a ContentControl that shows its Content and keeps Header, Description, icons,
// alignment, IsExpanded and Items as plain properties; none draws its own chrome.
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace CommunityToolkit.WinUI.Controls;

public enum ContentAlignment
{
    Right,
    Left,
    Vertical,
}

public partial class SettingsCard : ContentControl
{
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(object), typeof(SettingsCard), new PropertyMetadata(null));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(object), typeof(SettingsCard), new PropertyMetadata(null));

    public static readonly DependencyProperty HeaderIconProperty =
        DependencyProperty.Register(nameof(HeaderIcon), typeof(IconElement), typeof(SettingsCard), new PropertyMetadata(null));

    public static readonly DependencyProperty ContentAlignmentProperty =
        DependencyProperty.Register(nameof(ContentAlignment), typeof(ContentAlignment), typeof(SettingsCard), new PropertyMetadata(ContentAlignment.Right));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

    public object? Description { get => GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }

    public IconElement? HeaderIcon { get => (IconElement?)GetValue(HeaderIconProperty); set => SetValue(HeaderIconProperty, value); }

    public ContentAlignment ContentAlignment { get => (ContentAlignment)GetValue(ContentAlignmentProperty); set => SetValue(ContentAlignmentProperty, value); }
}

[ContentProperty(Name = nameof(Content))]
public partial class SettingsExpander : SettingsCard
{
    public static readonly DependencyProperty IsExpandedProperty =
        DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(SettingsExpander), new PropertyMetadata(false));

    public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

    /// <summary>The cards shown under the header while expanded.</summary>
    public IList<object> Items { get; } = new ObservableCollection<object>();
}
