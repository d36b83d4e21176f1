/*
 * Builds a virtual machine card in code: a StackPanel holding CPU text, a CPU progress bar, the
 * name, a memory-and-uptime line and a glyph icon, wrapped in the Border exposed as Root. When
 * Root's DataContext changes, the card detaches from the previous view model, attaches to the new
 * one and refreshes every element. Later PropertyChanged notifications refresh only the elements
 * tied to the named property.
 */
using System.ComponentModel;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

public sealed partial class DashboardPage : Page
{
    // Card shown for each virtual machine; its DataContext is a VmItemViewModel.
    private sealed class VmItemCard
    {
        private readonly TextBlock cpuText = new TextBlock();
        private readonly ProgressBar cpuBar = new ProgressBar();
        private readonly TextBlock nameText = new TextBlock();
        private readonly TextBlock memoryAndUptimeText = new TextBlock();
        private readonly FontIcon icon = new FontIcon();
        /// <summary>
        /// The view model currently subscribed to, kept so its handler can be detached on the next
        /// DataContext change; null while the DataContext is not a VmItemViewModel.
        /// </summary>
        private VmItemViewModel viewModel;

        public VmItemCard()
        {
            var panel = new StackPanel();
            panel.Children.Add(cpuText);
            panel.Children.Add(cpuBar);
            panel.Children.Add(nameText);
            panel.Children.Add(memoryAndUptimeText);
            panel.Children.Add(icon);

            Root = new Border { Child = panel };
            Root.DataContextChanged += OnDataContextChanged;
        }

        public Border Root { get; }

        private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            // Detaching first stops a reused card from also following its previous item's changes.
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= OnPropertyChanged;
            }

            // A null or non-VmItemViewModel value leaves viewModel null, and the elements keep
            // their last values rather than being cleared.
            viewModel = args.NewValue as VmItemViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.PropertyChanged += OnPropertyChanged;
            UpdateCpuUsage();
            UpdateName();
            UpdateMemoryAndUptime();
            UpdateIcon();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the sender's type is checked, not whether it is the current viewModel.
            if (sender is not VmItemViewModel)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // A null or empty property name means all properties changed, so every element is
                // refreshed.
                case null:
                case "":
                    UpdateCpuUsage();
                    UpdateName();
                    UpdateMemoryAndUptime();
                    UpdateIcon();
                    break;
                case nameof(VmItemViewModel.CpuUsagePercent):
                    UpdateCpuUsage();
                    break;
                case nameof(VmItemViewModel.Name):
                    UpdateName();
                    break;
                // Memory and uptime share one TextBlock, so a change to either rebuilds the whole
                // combined string.
                case nameof(VmItemViewModel.MemoryAssignedBytes):
                case nameof(VmItemViewModel.Uptime):
                    UpdateMemoryAndUptime();
                    break;
                case nameof(VmItemViewModel.IconGlyph):
                    UpdateIcon();
                    break;
            }
        }

        private void UpdateCpuUsage()
        {
            if (viewModel == null)
            {
                return;
            }

            // With the ProgressBar's default range of 0 to 100, a value of 42.5 fills about 42% of
            // the bar.
            cpuBar.Value = viewModel.CpuUsagePercent;
            cpuText.Text = Formatters.PercentInt(viewModel.CpuUsagePercent);
        }

        private void UpdateName()
        {
            if (viewModel != null)
            {
                nameText.Text = viewModel.Name;
            }
        }

        private void UpdateMemoryAndUptime()
        {
            if (viewModel != null)
            {
                memoryAndUptimeText.Text = MemoryAndUptime(viewModel.MemoryAssignedBytes, viewModel.Uptime);
            }
        }

        private void UpdateIcon()
        {
            if (viewModel != null)
            {
                icon.Glyph = viewModel.IconGlyph;
            }
        }
    }
}
