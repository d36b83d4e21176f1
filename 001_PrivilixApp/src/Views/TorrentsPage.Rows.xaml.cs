/*
 * Builds the Torrents page's row templates in code: each factory creates a Grid, appends one
 * auto-width column per element through AddColumn, and binds each element to a property of the
 * row's data context through Bind. Peer and event rows bind with OneTime, so later changes to
 * those items never reach the row. Torrent rows use OneWay for everything except the name, so they
 * follow the view model as it changes. Colours come from two shared converters fed with the row's
 * Kind, and the state glyph, which depends on two properties, is kept current by event handlers
 * instead of a binding.
 */
using System;
using System.ComponentModel;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

namespace Privilix.App.Views;

/// <summary>Row layouts of the Torrents page: peers, recent events and the
/// torrent list itself, each tinted by the row's kind.</summary>
public sealed partial class TorrentsPage
{
    /// <summary>
    /// One converter instance per mapping is shared by every row, since it holds nothing but the
    /// mapping function.
    /// </summary>
    private static readonly IValueConverter KindBrushConverter = new KindConverter(Formatters.KindBrush);
    private static readonly IValueConverter KindSoftBrushConverter = new KindConverter(Formatters.KindSoftBrush);

    /// <summary>Peer row: address, client, flags, progress tinted by kind,
    /// then down and up rates. All values are read once.</summary>
    private static Grid CreatePeerRow()
    {
        var root = new Grid();
        AddColumn(root, Text(nameof(PeerRow.Address), BindingMode.OneTime));
        AddColumn(root, Text(nameof(PeerRow.Client), BindingMode.OneTime));
        AddColumn(root, Text(nameof(PeerRow.Flags), BindingMode.OneTime));

        var progress = new ProgressBar();
        Bind(progress, RangeBase.ValueProperty, nameof(PeerRow.Progress), BindingMode.OneTime);
        Bind(progress, Control.ForegroundProperty, nameof(PeerRow.Kind), BindingMode.OneTime, KindBrushConverter);
        AddColumn(root, progress);

        AddColumn(root, Text(nameof(PeerRow.Down), BindingMode.OneTime));
        AddColumn(root, Text(nameof(PeerRow.Up), BindingMode.OneTime));
        return root;
    }

    /// <summary>Event row: a kind-coloured marker, the time and the text.</summary>
    private static Grid CreateEventRow()
    {
        var root = new Grid();

        var marker = new Border();
        Bind(marker, Border.BackgroundProperty, nameof(EventRow.Kind), BindingMode.OneTime, KindBrushConverter);
        AddColumn(root, marker);

        AddColumn(root, Text(nameof(EventRow.Time), BindingMode.OneTime));
        AddColumn(root, Text(nameof(EventRow.Text), BindingMode.OneTime));
        return root;
    }

    /// <summary>Torrent row: kind accent, progress, name, rates, detail and a
    /// state pill with its glyph. Everything but the name follows the item.</summary>
    private static Grid CreateTorrentRow()
    {
        var root = new Grid();

        var accent = new Border();
        // The accent and the state pill use the soft brush as a background, while the bar, text
        // and icon use the full brush, so one Kind drives both shades.
        Bind(accent, Border.BackgroundProperty, nameof(TorrentItemViewModel.Kind), BindingMode.OneWay, KindSoftBrushConverter);
        AddColumn(root, accent);

        var progress = new ProgressBar();
        Bind(progress, RangeBase.ValueProperty, nameof(TorrentItemViewModel.Progress), BindingMode.OneWay);
        Bind(progress, Control.ForegroundProperty, nameof(TorrentItemViewModel.Kind), BindingMode.OneWay, KindBrushConverter);
        AddColumn(root, progress);

        AddColumn(root, Text(nameof(TorrentItemViewModel.Name), BindingMode.OneTime));
        AddColumn(root, Text(nameof(TorrentItemViewModel.Rates), BindingMode.OneWay));
        AddColumn(root, Text(nameof(TorrentItemViewModel.Detail), BindingMode.OneWay));

        var stateText = Text(nameof(TorrentItemViewModel.StateText), BindingMode.OneWay);
        Bind(stateText, TextBlock.ForegroundProperty, nameof(TorrentItemViewModel.Kind), BindingMode.OneWay, KindBrushConverter);
        var statePill = new Border { Child = stateText };
        Bind(statePill, Border.BackgroundProperty, nameof(TorrentItemViewModel.Kind), BindingMode.OneWay, KindSoftBrushConverter);
        AddColumn(root, statePill);

        var stateIcon = new FontIcon();
        Bind(stateIcon, IconElement.ForegroundProperty, nameof(TorrentItemViewModel.Kind), BindingMode.OneWay, KindBrushConverter);
        // The glyph is set when the row receives an item and again when Kind or IsPaused changes.
        BindStateGlyph(root, stateIcon);
        AddColumn(root, stateIcon);

        return root;
    }

    /// <summary>The glyph depends on both the kind and the paused flag, so it
    /// is refreshed whenever the item or either of those properties changes.</summary>
    private static void BindStateGlyph(FrameworkElement root, FontIcon icon)
    {
        // The item currently subscribed to, kept so its handler can be detached when the row gets
        // another item; otherwise an earlier item could keep rewriting this icon's glyph.
        INotifyPropertyChanged? tracked = null;

        void Refresh()
        {
            // A context that isn't a TorrentItemViewModel, null included, leaves the previous
            // glyph in place.
            if (root.DataContext is TorrentItemViewModel item)
            {
                icon.Glyph = StateGlyph(item.Kind, item.IsPaused);
            }
        }

        void OnItemChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so it refreshes too;
            // changes to other properties such as Rates or Detail are ignored.
            if (string.IsNullOrEmpty(e.PropertyName)
                || e.PropertyName == nameof(TorrentItemViewModel.Kind)
                || e.PropertyName == nameof(TorrentItemViewModel.IsPaused))
            {
                Refresh();
            }
        }

        root.DataContextChanged += (_, args) =>
        {
            if (tracked is not null) { tracked.PropertyChanged -= OnItemChanged; }
            // Any INotifyPropertyChanged context is subscribed, but Refresh still acts only on a
            // TorrentItemViewModel.
            tracked = args.NewValue as INotifyPropertyChanged;
            if (tracked is not null) { tracked.PropertyChanged += OnItemChanged; }
            Refresh();
        };
    }

    private static TextBlock Text(string path, BindingMode mode)
    {
        var text = new TextBlock();
        Bind(text, TextBlock.TextProperty, path, mode);
        return text;
    }

    /// <summary>
    /// No Source is set, so each binding reads from the target's DataContext; with a null
    /// converter, values pass through unchanged.
    /// </summary>
    private static void Bind(FrameworkElement target, DependencyProperty property, string path, BindingMode mode, IValueConverter? converter = null)
        => target.SetBinding(property, new Binding { Path = new PropertyPath(path), Mode = mode, Converter = converter });

    private static void AddColumn(Grid grid, FrameworkElement child)
    {
        // Columns are appended in call order, so the order of AddColumn calls sets the
        // left-to-right layout; for example, the third call lands in column index 2.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(child, grid.ColumnDefinitions.Count - 1);
        grid.Children.Add(child);
    }

    /// <summary>Maps a row's kind to a value, e.g. its brush.</summary>
    private sealed class KindConverter(Func<string, object> map) : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language) => map(value as string);

        /// <summary>
        /// Rows only display values, so UnsetValue tells the binding not to write anything back to
        /// the item.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language) => DependencyProperty.UnsetValue;
    }
}
