/*
 * Draws a disk map from two bound values: a DiskResizeInfo through Info and, optionally, a
 * DiskResizePlan through Plan. A change to either property, or to the control's size, calls
 * Render. Render clears the Bar, ScaleRow and Legend children and rebuilds every element, so
 * nothing drawn carries over between renders. All positions come from one byte-to-pixel mapping
 * sized to the larger of the current and target sizes. The only state kept between renders is the
 * staged band's last width, which is where its next width animation starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privilix.App.Services;
using Privilix.Core.DiskResize;
using Privilix.Core.Utilities;
using Privilix.Licensing;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Foundation;

namespace Privilix.App.Controls;

/// <summary>
/// The GParted-style strip for a disk: the volume's partitions in guest-colour coding, the
/// provisioned extent on the shared scale, the staged growth or shrink as its own band, and
/// below it the size scale — "now" and "new" laid on their shared axis.
/// </summary>
public sealed partial class DiskLayoutBar : UserControl
{
    /// <summary>
    /// Info is typed as object; Render draws nothing unless the value is a DiskResizeInfo. A new
    /// Info re-renders without animation.
    /// </summary>
    public static readonly DependencyProperty InfoProperty =
        DependencyProperty.Register(nameof(Info), typeof(object), typeof(DiskLayoutBar), new PropertyMetadata(null, (d, _) => ((DiskLayoutBar)d).Render(animate: false)));

    /// <summary>
    /// A new Plan re-renders with animation, so a staged size change tweens its band.
    /// </summary>
    public static readonly DependencyProperty PlanProperty =
        DependencyProperty.Register(nameof(Plan), typeof(object), typeof(DiskLayoutBar), new PropertyMetadata(null, (d, _) => ((DiskLayoutBar)d).Render(animate: true)));

    /// <summary>
    /// Full height of partition rectangles; an inset shortens a rectangle by twice the inset.
    /// </summary>
    private const double BarHeight = 58;

    public DiskLayoutBar()
    {
        InitializeComponent();
        // Every position is derived from ActualWidth, so any resize needs a full redraw.
        SizeChanged += (_, _) => Render(animate: false);
    }

    public object? Info { get => GetValue(InfoProperty); set => SetValue(InfoProperty, value); }

    public object? Plan { get => GetValue(PlanProperty); set => SetValue(PlanProperty, value); }

    /// <summary>The staged band's last width, where its next tween starts.</summary>
    private double _lastDeltaWidth;

    private void Render(bool animate)
    {
        Bar.Children.Clear();
        ScaleRow.Children.Clear();
        Legend.Children.Clear();

        var width = ActualWidth;
        // The panels are already cleared, so returning here leaves the control empty. It returns
        // before layout, when width is 0, and on a non-positive size, which also keeps the scale
        // below from being zero.
        if (Info is not DiskResizeInfo info || width <= 0 || info.CurrentSizeBytes <= 0) return;

        var current = info.CurrentSizeBytes;
        // A plan is used only if it can run, has a positive target and refers to the same Path as
        // Info. Otherwise it is ignored and target falls back to current, so no band or "new"
        // marker is drawn.
        var plan = Plan is DiskResizePlan p && p.CanRun && p.TargetBytes > 0 && p.Info.Path == info.Path ? p : null;
        var target = plan?.TargetBytes ?? current;
        // ONE scale for both strips, so the top strip and the scale under it read as the
        // same space — the volume's used space inside the provisioned extent, and the growth
        // sitting past "now" on the scale below.
        double scale = Math.Max(current, target);

        // Example: current 100 GiB, target 150 GiB, width 600 gives a scale of 150 GiB, so
        // X(current) = 400 and X(target) = 600. The clamp keeps anything past the scale inside the
        // strip.
        double X(long bytes) => Math.Clamp(bytes / scale * width, 0, width);

        // === Disk strip: the provisioned extent, empty =====================================
        Add(Rect(0, X(current), Res("AgtTrackBrush"), null));

        // Distinct partition kinds seen, used later to build the legend.
        var kinds = new HashSet<GuestPartitionKind>();
        var layout = info.Layout;
        if (layout is not null && layout.Partitions.Count > 0)
        {
            var last = layout.Last;
            foreach (var part in layout.Partitions)
            {
                kinds.Add(part.Kind);
                // The last partition is the one that takes the new space — segment and
                // label both follow it.
                var size = part.SizeBytes;
                // Only one partition takes the planned size. It must be the same object as
                // layout.Last, compared by reference, and the plan must resize the volume, grow,
                // and have a positive partition target.
                var grows = plan is { ResizeVolume: true, Direction: DiskResizeDirection.Grow, PartitionTargetBytes: > 0 } && ReferenceEquals(part, last);
                var segLen = grows ? plan!.PartitionTargetBytes : size;
                var x = X(part.OffsetBytes);
                // A minimum width of 2 px keeps tiny partitions visible, even though it may
                // overlap the next one.
                var w = Math.Max(2, X(part.OffsetBytes + segLen) - x);
                var (fill, ink) = Colours(part.Kind);
                Add(Rect(x, w, fill, ink));
                // The used-space overlay is drawn only for Data partitions. An inset of 18 makes
                // it 22 px tall at top 18, and its width stays between 1 px and the segment width.
                if (part.UsedBytes > 0 && part.Kind == GuestPartitionKind.Data)
                    Add(Rect(x, Math.Max(1, Math.Min(w, X(part.OffsetBytes + part.UsedBytes) - x)), ink, null, inset: 18)); // used space, fuller colour
                // For the growing partition, the Data label shows segLen, which is the planned
                // size rather than the current one.
                Label(x, w, part.Kind == GuestPartitionKind.Data ? $"{part.DisplayName} · {ByteFormatter.Format(segLen, 0)}" : Short(part.Kind), Res("TextFillColorPrimaryBrush"));
            }
        }
        else
        {
            kinds.Add(GuestPartitionKind.Data);
            var (fill, ink) = Colours(GuestPartitionKind.Data);
            Add(Rect(0, X(current), fill, ink));
            // A null layout means partitions were not read; an empty partition list means an empty
            // disk. Both draw one Data-coloured block over the whole extent.
            Label(0, X(current), layout is null ? "Guest data · partitions not read" : "Empty disk", Res("TextFillColorPrimaryBrush"));
        }

        // The staged growth: where the provisioned extent ends today → where it will end.
        if (plan is not null && target != current)
        {
            // Grow uses the success brushes and shrink the maroon brushes. The band always spans
            // from the smaller of the two ends to the larger, with a minimum of 3 px.
            var grows = target > current;
            var x = X(Math.Min(current, target));
            var w = Math.Max(3, X(Math.Max(current, target)) - x);
            var band = Rect(x, w, Res(grows ? "AgtSuccessSoftBrush" : "AgtMaroonSoftBrush"), Res(grows ? "AgtSuccessBrush" : "AgtMaroonBrush"));
            Add(band);
            var verb = grows
                ? $"+{ByteFormatter.Format(target - current, 0)}" + (plan.ResizeVolume ? $" to {plan.Partition?.DisplayName ?? "the volume"}" : " new")
                : $"−{ByteFormatter.Format(current - target, 0)} back";
            // On growth the text names the receiving partition, falls back to "the volume", or
            // says "new" when the volume is not resized. On shrink it shows the bytes returned.
            Label(x, w, verb, Res(grows ? "AgtSuccessBrush" : "AgtMaroonBrush"), bold: true);

            // The start width is min(last, w), so growth tweens from the previous width. When the
            // band gets narrower, from equals to and AnimateWidth does nothing, so the band just
            // jumps.
            if (animate && MotionService.Level != MotionLevel.Off)
                AnimateWidth(band, Math.Min(_lastDeltaWidth, w), w);
            // Resets to 0 when no band is shown, so the next band to appear animates from nothing.
            // Resize renders also update this width without animating.
            _lastDeltaWidth = w;
        }
        else _lastDeltaWidth = 0;

        // === Scale: the same axis, with its units ==========================================
        Tick(0, "0");
        var nowTag = $"now {ByteFormatter.Format(current, 1)}";
        // With no plan or when shrinking, "now" sits at or near the right edge, so its label goes
        // to the left of the marker. When growing, it goes to the right of the marker.
        var nowLabel = Marker(X(current), Res("AgtMutedBrush"), nowTag, alignRight: plan is null || target < current);

        if (plan is not null && target != current)
        {
            // When growing, "new" lies at the right edge and its label goes to the left of the
            // marker. This faces the "now" label, which is why they are checked for overlap.
            var newLabel = Marker(X(target), Res("AgtBrandBrush"), $"new {ByteFormatter.Format(target, 1)}", target > current);
            // Only the two labels are replaced; both marker lines stay in Bar.
            if (Overlap(nowLabel, newLabel))
            {
                // Two markers crossing reads as garbage — fold them into one in order.
                ScaleRow.Children.Remove(nowLabel);
                ScaleRow.Children.Remove(newLabel);
                // The combined text lists the smaller size first, matching left-to-right order on
                // the axis.
                var combined = new TextBlock
                {
                    Text = target < current ? $"new {ByteFormatter.Format(target, 1)} · {nowTag}" : $"{nowTag} · new {ByteFormatter.Format(target, 1)}",
                    FontSize = 11,
                    Foreground = Res("AgtBrandBrush"),
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                };
                combined.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The combined label is placed flush with the right edge, and never left of 0.
                Canvas.SetLeft(combined, Math.Max(0, width - combined.DesiredSize.Width));
                ScaleRow.Children.Add(combined);
            }
        }

        // === Legend ========================================================================
        foreach (var kind in kinds.OrderBy(k => k))
            LegendItem(Colours(kind).ink, Short(kind));
        LegendItem(Res("AgtTrackBrush"), "Unallocated");
        if (plan is not null && target > current) LegendItem(Res("AgtSuccessBrush"), "New space");
        else if (plan is not null && target < current) LegendItem(Res("AgtMaroonBrush"), "Given back to the host");
    }

    private void Add(UIElement element) => Bar.Children.Add(element);

    private static Rectangle Rect(double x, double w, Brush? fill, Brush? stroke, double inset = 0)
    {
        var rect = new Rectangle
        {
            Width = Math.Max(0, w),
            Height = BarHeight - inset * 2,
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = stroke is null ? 0 : 1,
            RadiusX = 6,
            RadiusY = 6,
        };
        Canvas.SetLeft(rect, x);
        Canvas.SetTop(rect, inset);
        return rect;
    }

    private void Label(double x, double w, string text, Brush? ink = null, bool bold = false)
    {
        // Text has a 5 px pad on each side (Width = w - 10) and is trimmed with an ellipsis.
        if (w < 44) return; // a sliver gets no text
        var label = new TextBlock
        {
            Text = text,
            Width = w - 10,
            FontSize = 11.5,
            FontWeight = bold ? Microsoft.UI.Text.FontWeights.SemiBold : Microsoft.UI.Text.FontWeights.Normal,
            Foreground = ink,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap,
            IsHitTestVisible = false,
        };
        // The tooltip keeps the full text, since the visible text may be trimmed.
        ToolTipService.SetToolTip(label, text);
        Canvas.SetLeft(label, x + 5);
        Canvas.SetTop(label, 2);
        Bar.Children.Add(label);
    }

    private TextBlock Marker(double x, Brush ink, string text, bool alignRight)
    {
        // At 64 px tall and top -3, the line reaches past the 58 px bar at both ends. It is drawn
        // in Bar while its label goes in ScaleRow.
        var line = new Rectangle { Width = 2, Height = 64, Fill = ink };
        Canvas.SetLeft(line, Math.Clamp(x - 1, 0, Math.Max(0, ActualWidth - 2)));
        Canvas.SetTop(line, -3);
        Bar.Children.Add(line);

        var label = new TextBlock
        {
            Text = text,
            FontSize = 11,
            Foreground = ink,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        };
        label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var lx = alignRight ? x - label.DesiredSize.Width - 4 : x + 4;
        // The label is clamped so it stays inside the control's width even at either end of the
        // axis.
        Canvas.SetLeft(label, Math.Clamp(lx, 0, Math.Max(0, ActualWidth - label.DesiredSize.Width)));
        ScaleRow.Children.Add(label);
        return label;
    }

    /// <summary>True when two measured labels would render on top of each other.</summary>
    private static bool Overlap(TextBlock a, TextBlock b)
    {
        var al = Canvas.GetLeft(a);
        var bl = Canvas.GetLeft(b);
        // Interval overlap test, with each label's extent padded by 8 px on the right so labels
        // that only touch still count as overlapping.
        return al < bl + b.DesiredSize.Width + 8 && bl < al + a.DesiredSize.Width + 8;
    }

    private void Tick(double x, string text)
    {
        var tick = new TextBlock { Text = text, FontSize = 11, Foreground = Res("TextFillColorTertiaryBrush") };
        Canvas.SetLeft(tick, x);
        ScaleRow.Children.Add(tick);
    }

    private void LegendItem(Brush ink, string text)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        var swatch = new Rectangle { Width = 10, Height = 10, Fill = ink, RadiusX = 3, RadiusY = 3, VerticalAlignment = VerticalAlignment.Center };
        row.Children.Add(swatch);
        row.Children.Add(new TextBlock { Text = text, FontSize = 11.5, Foreground = Res("TextFillColorSecondaryBrush") });
        Legend.Children.Add(row);
    }

    /// <summary>
    /// The staged extent grows or shrinks. Animates the band's width, longer when motion is
    /// set to expressive.
    /// </summary>
    private static void AnimateWidth(FrameworkElement element, double from, double to)
    {
        // Changes under 1 px are skipped.
        if (Math.Abs(to - from) < 1) return;
        var anim = new DoubleAnimation { From = from, To = to, Duration = TimeSpan.FromMilliseconds(MotionService.Level == MotionLevel.Expressive ? 420 : 240), EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
        // Width affects layout, so WinUI runs this animation only when dependent animation is
        // enabled.
        anim.EnableDependentAnimation = true;
        Storyboard.SetTarget(anim, element);
        Storyboard.SetTargetProperty(anim, "Width");
        var board = new Storyboard();
        board.Children.Add(anim);
        board.Begin();
    }

    private static (Brush fill, Brush ink) Colours(GuestPartitionKind kind) => kind switch
    {
        GuestPartitionKind.Data => (Res("AgtInfoSoftBrush"), Res("AgtInfoBrush")),
        GuestPartitionKind.Esp => (Res("AgtVioletSoftBrush"), Res("AgtVioletBrush")),
        GuestPartitionKind.Recovery => (Res("AgtCautionSoftBrush"), Res("AgtCautionBrush")),
        _ => (Res("AgtMutedSoftBrush"), Res("AgtMutedBrush")),
    };

    /// <summary>
    /// ReservedSystem has its own text here but no case in Colours, so it uses the muted fallback
    /// brushes.
    /// </summary>
    private static string Short(GuestPartitionKind kind) => kind switch
    {
        GuestPartitionKind.Data => "Volume (used space darker)",
        GuestPartitionKind.Esp => "EFI",
        GuestPartitionKind.ReservedSystem => "Reserved",
        GuestPartitionKind.Recovery => "Recovery",
        _ => "Other",
    };

    /// <summary>
    /// A missing key or a non-Brush resource falls back to a gray brush instead of leaving the
    /// element unpainted.
    /// </summary>
    private static Brush Res(string key) => Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Colors.Gray);
}
