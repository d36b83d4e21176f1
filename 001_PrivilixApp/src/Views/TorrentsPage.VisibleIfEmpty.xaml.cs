/*
 * Converts an item count into a visibility value for the page's bindings.
 */
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views;

public sealed partial class TorrentsPage : Page
{
    /// <summary>
    /// Only a count of exactly zero gives Visible; any other value, negatives included, collapses
    /// the element.
    /// </summary>
    public static Visibility VisibleIfEmpty(int count) =>
        count == 0 ? Visibility.Visible : Visibility.Collapsed;
}
