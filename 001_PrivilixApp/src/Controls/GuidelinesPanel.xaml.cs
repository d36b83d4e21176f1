/*
 * A WinUI control whose two dependency properties feed named XAML elements: each change to Lines
 * is split on "|" into the list's items, and each change to Header is copied into HeaderText.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Controls;

/// <summary>
/// Multi-line guideline panel: takes "|"-separated lines and renders a
/// header plus a bulleted list of short tips.
/// </summary>
public sealed partial class GuidelinesPanel : UserControl
{
    /// <summary>
    /// Change callbacks do not fire for the default value, so the list keeps no items source until
    /// Lines is first assigned.
    /// </summary>
    public static readonly DependencyProperty LinesProperty =
        DependencyProperty.Register(nameof(Lines), typeof(string), typeof(GuidelinesPanel),
            new PropertyMetadata(string.Empty, (d, _) => ((GuidelinesPanel)d).Apply()));
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(string), typeof(GuidelinesPanel),
            new PropertyMetadata("GUIDELINES", (d, e) => ((GuidelinesPanel)d).HeaderText.Text = (string)e.NewValue));
    public GuidelinesPanel() => InitializeComponent();
    public string Lines
    {
        get => (string)GetValue(LinesProperty);
        set => SetValue(LinesProperty, value);
    }
    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }
    private void Apply()
    {
        // Blank and whitespace-only pieces are dropped, so " a | |b " yields ["a", "b"], and null
        // yields an empty list.
        List.ItemsSource = (Lines ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }
}
