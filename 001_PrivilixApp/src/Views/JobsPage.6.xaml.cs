/*
 * Keeps the page's job list and the selected job's header row in step with a JobService and its
 * selected JobViewModel. Two subscriptions are tracked: one on the service, which reports when
 * Selected changes, and one on the current selection, which reports its own property changes. Each
 * is swapped only when the object reference changes. Every change ends in ApplySelectedJob, which
 * copies either one named property or all of them onto the header controls.
 */
using System.ComponentModel;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Formatters = Privilix.App.Helpers.Formatters;

namespace Privilix.App.Views;

public sealed partial class JobsPage : Page
{
    // Job list and the header row of the selected job's detail panel.
    private readonly ListView JobsList = new();
    private readonly FontIcon PauseIcon = new();
    private readonly TextBlock PauseLabel = new();
    private readonly TextBlock HeaderCaption = new();
    private readonly TextBlock ArrowGlyph = new();
    private readonly FrameworkElement UsbDonePanel = new StackPanel();
    private readonly FrameworkElement DeleteDonePanel = new StackPanel();
    private readonly ContentControl KindIconHost = new();

    /// <summary>
    /// Remembered so the handler can be detached from this exact instance when Jobs is replaced.
    /// </summary>
    private JobService? _watchedJobs;
    private JobViewModel? _watchedJob;

    /// <summary>
    /// Hooks list selection back to the service, then subscribes to the current Jobs instance and
    /// shows its selection.
    /// </summary>
    private void ConnectSelectedJobBindings()
    {
        JobsList.SelectionChanged += JobsList_SelectionChanged;
        WatchJobs(Jobs);
    }

    /// The list selection writes back to the service: SelectedItem is bound both ways.
    private void JobsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Jobs is not null)
        {
            Jobs.Selected = JobsList.SelectedItem as JobViewModel;
        }
    }

    private void WatchJobs(JobService? jobs)
    {
        // Detaching from the old service before storing the new one stops a replaced service from
        // still updating this page. Passing the same reference leaves the handler as it is, so it
        // is not attached twice.
        if (!ReferenceEquals(jobs, _watchedJobs))
        {
            if (_watchedJobs is not null)
            {
                ((INotifyPropertyChanged)_watchedJobs).PropertyChanged -= Jobs_PropertyChanged;
            }
            _watchedJobs = jobs;
            if (jobs is not null)
            {
                ((INotifyPropertyChanged)jobs).PropertyChanged += Jobs_PropertyChanged;
            }
        }
        // This runs even when the service is unchanged, so the header is always refreshed from the
        // service's current selection.
        WatchSelected(jobs?.Selected);
    }

    private void Jobs_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null or empty property name means any property may have changed, so it is handled like
        // a Selected change.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(JobService.Selected))
        {
            if (sender is JobService jobs)
            {
                WatchSelected(jobs.Selected);
            }
        }
    }

    private void WatchSelected(JobViewModel? job)
    {
        // This uses the same swap rule as WatchJobs, applied to the selected job's own change
        // events.
        if (!ReferenceEquals(job, _watchedJob))
        {
            if (_watchedJob is not null)
            {
                ((INotifyPropertyChanged)_watchedJob).PropertyChanged -= SelectedJob_PropertyChanged;
            }
            _watchedJob = job;
            if (job is not null)
            {
                ((INotifyPropertyChanged)job).PropertyChanged += SelectedJob_PropertyChanged;
            }
        }
        // Mirrors the selection onto the list so that a choice made through the service appears
        // there too; a null job clears the list selection.
        JobsList.SelectedItem = job;
        ApplySelectedJob(job, null);
    }

    private void SelectedJob_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is JobViewModel job)
        {
            ApplySelectedJob(job, e.PropertyName);
        }
    }

    /// Pushes one changed property (or all of them, for an empty name) onto the header row.
    private void ApplySelectedJob(JobViewModel? job, string? property)
    {
        if (job is null)
        {
            return;
        }
        // A null name from WatchSelected sets all seven controls. A change event naming PauseLabel
        // updates only PauseLabel.Text.
        var all = string.IsNullOrEmpty(property);

        if (all || property == nameof(JobViewModel.IsUsbDone))
        {
            UsbDonePanel.Visibility = Formatters.VisibleIf(job.IsUsbDone);
        }
        if (all || property == nameof(JobViewModel.IsDeleteDone))
        {
            DeleteDonePanel.Visibility = Formatters.VisibleIf(job.IsDeleteDone);
        }
        if (all || property == nameof(JobViewModel.PauseGlyph))
        {
            // A null string from the view model becomes empty, which clears the control.
            PauseIcon.Glyph = job.PauseGlyph ?? string.Empty;
        }
        if (all || property == nameof(JobViewModel.PauseLabel))
        {
            PauseLabel.Text = job.PauseLabel ?? string.Empty;
        }
        if (all || property == nameof(JobViewModel.HeaderCaption))
        {
            HeaderCaption.Text = job.HeaderCaption ?? string.Empty;
        }
        if (all || property == nameof(JobViewModel.ArrowGlyph))
        {
            ArrowGlyph.Text = job.ArrowGlyph ?? string.Empty;
        }
        if (all || property == nameof(JobViewModel.Kind))
        {
            KindIconHost.Content = KindIcon(job.Kind);
        }
    }
}
