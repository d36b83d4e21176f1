/*
 * Picks theme brushes from the application resources by activity kind: a strong accent and a soft
 * badge fill. Any kind other than Success, Warning or Error uses the info keys.
 */
using Privilix.App.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Helpers;

/// <summary>
/// When the looked-up resource is not a Brush, the accent falls back to gray and the fill to
/// transparent.
/// </summary>
public static class ActivityFormatters
{
	/// <summary>Maps an activity kind to its severity accent brush.</summary>
	public static Brush Brush(ActivityKind kind) => (Application.Current.Resources[kind switch
	{
		ActivityKind.Success => "AgtSuccessBrush",
		ActivityKind.Warning => "AgtCautionBrush",
		ActivityKind.Error => "AgtCriticalBrush",
		_ => "AgtInfoBrush",
	}] as Brush) ?? new SolidColorBrush(Colors.Gray);

	/// <summary>The icon-badge fill for an activity kind.</summary>
	public static Brush SoftBrush(ActivityKind kind) => (Application.Current.Resources[kind switch
	{
		ActivityKind.Success => "AgtSuccessSoftBrush",
		ActivityKind.Warning => "AgtCautionSoftBrush",
		ActivityKind.Error => "AgtCriticalSoftBrush",
		_ => "AgtInfoSoftBrush",
	}] as Brush) ?? new SolidColorBrush(Colors.Transparent);
}
