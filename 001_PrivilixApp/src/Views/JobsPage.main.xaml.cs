using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;

namespace Privilix.App.Views;

/// <summary>
/// The jobs page's start: the job service, the throughput points of the selected job for the
/// sparkline, and the selected job's events that the handlers in JobsPage.cs answer.
/// </summary>
public sealed partial class JobsPage : Page
{
    private JobViewModel? _job;
    private Storyboard? _arrow;
    private readonly DispatcherQueueTimer _clock;

    public JobsPage()
    {
        Jobs = App.GetService<JobService>();
        InitializeComponent();
        Jobs.PropertyChanged += OnJobsPropertyChanged;
        // The jobs' elapsed clocks run while the page shows, also while a job is paused or waits.
        _clock = DispatcherQueue.CreateTimer();
        _clock.Interval = TimeSpan.FromSeconds(1);
        _clock.Tick += (_, _) =>
        {
            foreach (var job in Jobs.Jobs) job.Tick();
        };
        Loaded += (_, _) =>
        {
            StartArrow();
            _clock.Start();
        };
        Unloaded += (_, _) =>
        {
            _arrow?.Stop();
            _clock.Stop();
        };
        Watch(Jobs.Selected ?? Jobs.Jobs.FirstOrDefault());
    }

    public JobService Jobs { get; }

    /// <summary>The selected job's throughput samples in GB/s.</summary>
    public ObservableCollection<double> Spark { get; } = [];

    private void OnJobsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(JobService.Selected)) Watch(Jobs.Selected);
    }

    private void Watch(JobViewModel? job)
    {
        if (ReferenceEquals(job, _job)) return;
        if (_job is { } old)
        {
            old.PhaseEntered -= OnPhaseEntered;
            old.PassStarted -= OnPassStarted;
            old.RetryOccurred -= OnRetry;
            old.Finished -= OnFinished;
            old.DeviceWaitingChanged -= OnDeviceWaitingChanged;
            old.PacingChanged -= OnPacingChanged;
            old.Samples.CollectionChanged -= OnSamplesChanged;
        }
        _job = job;
        Jobs.Selected = job;
        DoneOverlay.Visibility = Formatters.VisibleIf(job?.IsCompleted == true);
        Spark.Clear();
        if (job is null) return;
        foreach (var sample in job.Samples) Spark.Add(sample.Gbps);
        job.PhaseEntered += OnPhaseEntered;
        job.PassStarted += OnPassStarted;
        job.RetryOccurred += OnRetry;
        job.Finished += OnFinished;
        job.DeviceWaitingChanged += OnDeviceWaitingChanged;
        job.PacingChanged += OnPacingChanged;
        job.Samples.CollectionChanged += OnSamplesChanged;
    }

    private void OnSamplesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Samples only grow at the end and lose their oldest entries; the sparkline follows both.
        if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems is { } added)
            foreach (ThroughputSample sample in added) Spark.Add(sample.Gbps);
        else if (e.Action == NotifyCollectionChangedAction.Remove && Spark.Count > 0)
            Spark.RemoveAt(0);
        else if (e.Action == NotifyCollectionChangedAction.Reset)
            Spark.Clear();
    }

    private Brush Res(string key) => (Brush)Application.Current.Resources[key];
}
