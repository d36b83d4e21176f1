/*
 * Maps job and step states to brushes, labels, glyphs and fonts for job progress templates, with
 * every brush resolved by key through Res. StepGlyphOrNumber and StepFont split states the same
 * way: Done and Failed get a glyph and the icon font, and every other state gets a number and the
 * text font. Changing that split in one method needs the same change in the other.
 */
using System.Globalization;
using Privilix.App.ViewModels;
using Privilix.Core.Jobs;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Helpers;

public static class JobFormatters
{
    // === Job state ===

    public static Brush StateBrush(JobState state) => Res(state switch
    {
        JobState.Completed => "AgtSuccessBrush",
        JobState.Failed => "AgtCriticalBrush",
        JobState.Paused or JobState.Cancelled => "AgtCautionBrush",
        JobState.Verifying => "AgtVioletBrush",
        _ => "AgtInfoBrush",
    });

    public static Brush StateSoftBrush(JobState state) => Res(state switch
    {
        JobState.Completed => "AgtSuccessSoftBrush",
        JobState.Failed => "AgtCriticalSoftBrush",
        JobState.Paused or JobState.Cancelled => "AgtCautionSoftBrush",
        JobState.Verifying => "AgtVioletSoftBrush",
        _ => "AgtInfoSoftBrush",
    });

    /// <summary>
    /// A state that is not listed falls back to the enum member's own name.
    /// </summary>
    public static string StateText(JobState state) => state switch
    {
        JobState.Queued => "Queued",
        JobState.Preparing => "Preparing",
        JobState.Copying => "Copying",
        JobState.Verifying => "Verifying",
        JobState.Registering => "Registering",
        JobState.Paused => "Paused",
        JobState.Completed => "Completed",
        JobState.Failed => "Failed",
        JobState.Cancelled => "Cancelled",
        _ => state.ToString(),
    };

    // === Step list ===

    public static Brush StepFill(StepState state) => Res(state switch
    {
        StepState.Done => "AgtSuccessBrush",
        StepState.Active => "AgtInfoSoftBrush",
        StepState.Failed => "AgtCriticalSoftBrush",
        _ => "AgtTrackBrush",
    });

    /// <summary>
    /// Done uses the card brush as foreground over the success fill that StepFill returns.
    /// </summary>
    public static Brush StepForeground(StepState state) => Res(state switch
    {
        StepState.Done => "AgtCardBrush", // dark glyph on green
        StepState.Active => "AgtInfoBrush",
        StepState.Failed => "AgtCriticalBrush",
        _ => "AgtMutedBrush",
    });

    public static Brush StepRing(StepState state) => Res(state switch
    {
        StepState.Active => "AgtInfoBrush",
        StepState.Failed => "AgtCriticalBrush",
        StepState.Done => "AgtSuccessBrush",
        _ => "AgtCardStrokeBrush",
    });

    /// <summary>Done = check, Failed = cross, otherwise the step number.
    /// Segoe MDL2/Fluent E73E is the check; E711 the cross.</summary>
    public static string StepGlyphOrNumber(StepState state, int number) => state switch
    {
        StepState.Done => "\uE73E",   // CheckMark
        StepState.Failed => "\uE711", // Cancel
        _ => number.ToString(CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Each family string names a fallback font after the comma, and a new FontFamily is created on
    /// every call.
    /// </summary>
    public static FontFamily StepFont(StepState state) =>
        state is StepState.Done or StepState.Failed
            ? new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets")
            : new FontFamily("Segoe UI Variable Text, Segoe UI");

    /// <summary>
    /// Only a Done step gets the success brush, while active, failed and pending steps all share
    /// the card stroke brush.
    /// </summary>
    public static Brush StepLine(StepState state) =>
        Res(state == StepState.Done ? "AgtSuccessBrush" : "AgtCardStrokeBrush");

    /// <summary>
    /// The element is hidden only for the last item and shown for every other one.
    /// </summary>
    public static Visibility NotLast(bool isLast) => isLast ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Unlike Formatters.Resource, a missing key or a non-brush resource gives a plain gray
    /// SolidColorBrush instead of an exception.
    /// </summary>
    private static Brush Res(string key) =>
        Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Colors.Gray);
}
