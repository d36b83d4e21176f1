using System.Collections.Generic;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

namespace Privilix.App.Views
{
    public sealed partial class VirtualMachinesPage
    {
        /// <summary>
        /// Elements of one virtual machine row whose values follow the row's view model.
        /// </summary>
        private sealed class VmRowElements
        {
            public Grid Row;
            public IReadOnlyList<MenuFlyoutItem> MenuItems;
            public MenuFlyoutItem NotLiveMenuItem;
            public MenuFlyoutItem RunningMenuItem;
            public TextBlock LiveEmphasisText;
            public TextBlock LiveForegroundText;
            public ProgressBar CpuBar;
            public Rectangle CpuPlaceholder;
            public TextBlock LiveOnlyText;
            public Border CheckpointBadge;
            public Border LiveRingBorder;
            public Border StateBackdrop;
            public ProgressRing BusyRing;
            public FontIcon StateIcon;
        }

        /// <summary>
        /// Applies the row's view model to its elements.
        /// </summary>
        private static void ApplyRowBindings(VmRowElements row, VmItemViewModel vm)
        {
            if (row.MenuItems != null)
            {
                foreach (var item in row.MenuItems)
                {
                    if (item != null)
                    {
                        item.Tag = vm;
                    }
                }
            }

            if (vm == null)
            {
                return;
            }

            if (row.Row != null)
            {
                row.Row.Background = RowBrush(vm.IsSelected);
                row.Row.BorderBrush = RowStroke(vm.IsSelected);
            }

            row.NotLiveMenuItem.Visibility = Formatters.VisibleIfNot(vm.IsLive);
            row.RunningMenuItem.Visibility = Formatters.VisibleIf(vm.IsRunning);

            var liveForeground = LiveForeground(vm.IsLive);
            row.LiveEmphasisText.FontWeight = LiveWeight(vm.IsLive);
            row.LiveEmphasisText.Foreground = liveForeground;
            row.LiveForegroundText.Foreground = liveForeground;

            row.CpuBar.Visibility = Formatters.VisibleIf(vm.ShowCpuBar);
            row.CpuPlaceholder.Visibility = Formatters.VisibleIfNot(vm.ShowCpuBar);
            row.LiveOnlyText.Visibility = Formatters.VisibleIf(vm.IsLive);
            row.CheckpointBadge.Visibility = Formatters.VisibleIf(vm.HasCheckpoints);
            row.LiveRingBorder.BorderBrush = LiveRing(vm.IsLive);
            row.StateBackdrop.Background = Formatters.StateSoftBrush(vm.State);
            row.BusyRing.Visibility = Formatters.VisibleIf(vm.IsBusy);
            row.StateIcon.Foreground = Formatters.StateBrush(vm.State);
        }
    }
}
