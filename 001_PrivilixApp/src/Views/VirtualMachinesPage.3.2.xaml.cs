/*
 * Builds one virtual machine row of the page entirely in code and keeps it in step with a view
 * model. The constructor creates the context-menu entries once. It nests the icon tile, the
 * details column and the usage column into a horizontal panel inside Root. Bind moves the
 * PropertyChanged subscription from the previous view model to the new one and then calls Apply,
 * which also runs on every property change. Apply copies the displayed values into the controls,
 * tags each menu entry with the current view model, and sets brushes and visibilities from the
 * live, running, selected, busy and checkpoint flags.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privilix.App.Controls;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;

namespace Privilix.App.Views;

/// <summary>
/// All Hyper-V guests — running and stopped — with per-VM power controls.
/// </summary>
public sealed partial class VirtualMachinesPage : Page
{
    /// <summary>
    /// One VM row: the card with its context menu, the usage figures and the state icon,
    /// kept in step with its <see cref="VmItemViewModel"/>.
    /// </summary>
    private sealed partial class VmRow
    {
        /// <summary>
        /// Number of context-menu entries the constructor creates. Apply reads entries 1 and 2 by
        /// index, so this must stay at least 3.
        /// </summary>
        private const int MenuItemCount = 9;

        /// <summary>
        /// The flyout and menuItems hold the same item instances, so Apply's changes to the list
        /// show up in the menu.
        /// </summary>
        private readonly MenuFlyout contextMenu = new MenuFlyout();
        private readonly List<MenuFlyoutItem> menuItems = new List<MenuFlyoutItem>();

        // Usage column.
        private readonly StackPanel usagePanel = new StackPanel();
        private readonly StackPanel memoryPanel = new StackPanel();
        private readonly StackPanel storagePanel = new StackPanel();
        private readonly TextBlock storageText = new TextBlock();
        private readonly TextBlock memoryText = new TextBlock();
        /// <summary>
        /// CpuUsagePercent is drawn against a 0 to 100 scale, so a value of 50 fills half the bar.
        /// </summary>
        private readonly ProgressBar cpuBar = new ProgressBar { Minimum = 0, Maximum = 100 };
        /// <summary>
        /// Takes the bar's place in the usage column when ShowCpuBar is false. Apply shows exactly
        /// one of the two.
        /// </summary>
        private readonly Rectangle cpuBarPlaceholder = new Rectangle();
        private readonly TextBlock cpuText = new TextBlock();

        // Details column.
        private readonly StackPanel detailsPanel = new StackPanel();
        private readonly StatePill statePill = new StatePill();
        private readonly TextBlock uptimeText = new TextBlock();
        private readonly TextBlock nameText = new TextBlock();
        private readonly Border checkpointBadge = new Border();
        private readonly StackPanel checkpointPanel = new StackPanel();
        private readonly TextBlock checkpointText = new TextBlock();
        private readonly TextBlock snapshotText = new TextBlock();
        private readonly TextBlock generationText = new TextBlock();

        // Icon tile.
        private readonly Border iconRing = new Border();
        private readonly Border iconTile = new Border();
        private readonly Grid iconGrid = new Grid();
        /// <summary>
        /// IsActive is set once here. From then on, only the visibility driven by IsBusy decides
        /// whether the spinner shows. It is added after the icon in the same grid cell, so it draws
        /// over the glyph.
        /// </summary>
        private readonly ProgressRing busyRing = new ProgressRing { IsActive = true };
        private readonly FontIcon icon = new FontIcon();

        private readonly StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };

        /// <summary>
        /// The bound view model, or null. Only Bind assigns it.
        /// </summary>
        private VmItemViewModel item;

        public VmRow()
        {
            // The entries are created once and reused for every view model the row is bound to.
            // Only their Tag and visibility change afterwards.
            for (int i = 0; i < MenuItemCount; i++)
            {
                var menuItem = new MenuFlyoutItem();
                menuItems.Add(menuItem);
                contextMenu.Items.Add(menuItem);
            }
            // Every part of the card opens this same menu.
            Root.ContextFlyout = contextMenu;

            iconGrid.Children.Add(icon);
            iconGrid.Children.Add(busyRing);
            iconTile.Child = iconGrid;
            iconRing.Child = iconTile;

            checkpointPanel.Children.Add(checkpointText);
            checkpointPanel.Children.Add(snapshotText);
            checkpointPanel.Children.Add(generationText);
            checkpointBadge.Child = checkpointPanel;

            detailsPanel.Children.Add(nameText);
            detailsPanel.Children.Add(statePill);
            detailsPanel.Children.Add(uptimeText);
            detailsPanel.Children.Add(checkpointBadge);

            memoryPanel.Children.Add(memoryText);
            storagePanel.Children.Add(storageText);

            usagePanel.Children.Add(cpuBar);
            usagePanel.Children.Add(cpuBarPlaceholder);
            usagePanel.Children.Add(cpuText);
            usagePanel.Children.Add(memoryPanel);
            usagePanel.Children.Add(storagePanel);

            content.Children.Add(iconRing);
            content.Children.Add(detailsPanel);
            content.Children.Add(usagePanel);
            // Root holds only this panel. The card's background and border are set on Root itself
            // in Apply.
            Root.Children.Add(content);
        }

        /// <summary>The row's card; the page places it in the list.</summary>
        public Grid Root { get; } = new Grid();

        /// <summary>The context-menu entries; each carries the row's view model as its tag.</summary>
        public IReadOnlyList<MenuFlyoutItem> MenuItems => menuItems;

        public void Bind(VmItemViewModel newItem)
        {
            // Unsubscribes before replacing, so changes on the old view model no longer repaint
            // this row. Rebinding the same instance unsubscribes and then resubscribes, leaving
            // exactly one handler.
            if (item is INotifyPropertyChanged oldSource)
            {
                oldSource.PropertyChanged -= OnItemPropertyChanged;
            }
            item = newItem;
            if (item is INotifyPropertyChanged newSource)
            {
                newSource.PropertyChanged += OnItemPropertyChanged;
            }
            // Applies at once so the row shows the new values without waiting for a change event.
            // When newItem is null, only the menu tags change.
            Apply();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change, whatever its name, repaints the whole row.
            Apply();
        }

        private void Apply()
        {
            // The whole pass reads one instance, even if Bind replaces the field meanwhile.
            var current = item;
            if (current != null)
            {
                ToolTipService.SetToolTip(memoryPanel, current.MemoryCaption);
                ToolTipService.SetToolTip(storagePanel, current.StorageCaption);
                storageText.Text = current.StorageText;
                memoryText.Text = current.MemoryText;
                cpuBar.Value = current.CpuUsagePercent;
                Update_CpuText(current.CpuText);
                Update_State(current.State);
                Update_UptimeText(current.UptimeText);
                Update_Name(current.Name);
                Update_HasCheckpoints(current.HasCheckpoints);
                Update_CheckpointText(current.CheckpointText);
                Update_Snapshot(current.Snapshot);
                Update_CheckpointCount(current.CheckpointCount);
                Update_Generation(current.Generation);
                Update_IsBusy(current.IsBusy);
                Update_IconGlyph(current.IconGlyph);
            }

            // This also runs when current is null, so after binding null no menu entry carries a
            // view model.
            foreach (var menuItem in menuItems)
            {
                menuItem.Tag = current;
            }

            // With no view model, the texts, brushes and visibilities keep whatever the previous
            // binding set.
            if (current == null)
            {
                return;
            }

            Root.Background = RowBrush(current.IsSelected);
            Root.BorderBrush = RowStroke(current.IsSelected);

            // Second entry only for guests that are off, third only for running ones.
            menuItems[1].Visibility = Formatters.VisibleIfNot(current.IsLive);
            menuItems[2].Visibility = Formatters.VisibleIf(current.IsRunning);

            // A live guest changes both the weight and the colour of the memory figure, but only
            // the colour of the CPU figure.
            memoryText.FontWeight = LiveWeight(current.IsLive);
            memoryText.Foreground = LiveForeground(current.IsLive);
            cpuText.Foreground = LiveForeground(current.IsLive);

            cpuBar.Visibility = Formatters.VisibleIf(current.ShowCpuBar);
            cpuBarPlaceholder.Visibility = Formatters.VisibleIfNot(current.ShowCpuBar);

            uptimeText.Visibility = Formatters.VisibleIf(current.IsLive);
            // The checkpoint texts are updated above even when the badge is hidden here.
            checkpointBadge.Visibility = Formatters.VisibleIf(current.HasCheckpoints);

            iconRing.BorderBrush = LiveRing(current.IsLive);
            iconTile.Background = Formatters.StateSoftBrush(current.State);
            // The spinner overlays the state icon while IsBusy is true. The icon stays visible
            // underneath it.
            busyRing.Visibility = Formatters.VisibleIf(current.IsBusy);
            icon.Foreground = Formatters.StateBrush(current.State);
        }
    }
}
