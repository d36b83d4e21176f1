/*
 * Code-behind for the jobs page, which wires list, context-menu and log-line events to a view
 * model resolved from the app's service container. Navigating to the page binds the job list and
 * starts the view model's runner, and navigating away disposes the view model, so the page expects
 * that order. Selection, double-tap and context requests are forwarded to view model commands. Log
 * lines can be copied to the clipboard, filtered by kind, or tapped to open a fixed log file under
 * the jobs root that matches their kind.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Privilix.Core.Jobs;
using Privilix.App.Services;
using Privilix.App.ViewModels;

namespace Privilix.App.Views;

public sealed partial class JobsPage : Page
{
    public JobsPageViewModel ViewModel { get; }

    public JobsPage()
    {
        // The view model is resolved before InitializeComponent so that it already exists while
        // the markup is being loaded; the constructor fails outright if the container cannot
        // supply it.
        ViewModel = App.Services.GetService(typeof(JobsPageViewModel)) as JobsPageViewModel
                   ?? throw new InvalidOperationException("JobsPageViewModel unavailable");
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The list is bound to the view model's collection here, on each navigation to the page,
        // rather than in the constructor.
        JobsList.ItemsSource = ViewModel.Jobs;
        ViewModel.Runner.Start();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        // The view model is disposed on every navigation away, yet this page still holds the same
        // ViewModel instance it resolved in its constructor.
        ViewModel.Dispose();
    }

    private void JobsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection, or selecting an item that is not a JobViewModel, sets SelectedId
        // to null.
        ViewModel.SelectedId = JobsList.SelectedItem is JobViewModel jvm ? jvm.Id : null;
    }

    private void JobsList_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        => ViewModel.ShowDetailsCommand.Execute(null);

    private void JobsList_ContextRequested(UIElement sender, ContextRequestedEventArgs e)
    {
        // The position is taken relative to the element that raised the request; when none is
        // available, such as for a keyboard request, the command receives null.
        if (e.TryGetPosition(sender, out var pt))
        {
            ViewModel.OpenContextMenuCommand.Execute(pt);
        }
        else
        {
            ViewModel.OpenContextMenuCommand.Execute(null);
        }
    }

    // ===== Context-menu handlers =====
    private void OpenLogs_Click(object? sender, RoutedEventArgs? e)
        => ViewModel.ShowDetailsCommand.Execute(null);

    /// <summary>
    /// Every async void handler here catches all exceptions and writes them to debug output,
    /// because an exception escaping an async void method would otherwise be raised on the UI
    /// synchronization context.
    /// </summary>
    private static async void Pause_Click(object? sender, RoutedEventArgs? e)
    {
        try
        {
            // If no JobRunner is registered, the click does nothing. Pause and Cancel both end up
            // calling RequestCancelAsync.
            if (App.Services.GetService(typeof(JobRunner)) is JobRunner runner)
            {
                await runner.RequestCancelAsync();
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[JobsPage] Pause_Click failed: {ex}");
        }
    }

    private static async void Cancel_Click(object? sender, RoutedEventArgs? e)
    {
        try
        {
            if (App.Services.GetService(typeof(JobRunner)) is JobRunner runner)
            {
                await runner.RequestCancelAsync();
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[JobsPage] Cancel_Click failed: {ex}");
        }
    }

    private static async void Retry_Click(object? sender, RoutedEventArgs? e)
    {
        try
        {
            if (App.Services.GetService(typeof(JobsPageViewModel)) is JobsPageViewModel vm)
            {
                // Restart the build job for "assembly2" and show its details
                var ok = await vm.StartBuildApkJobAsync("assembly2", showDetails: true);
                // A false result from the start call is only logged, and nothing is shown to the
                // user.
                if (!ok)
                    System.Diagnostics.Debug.WriteLine("[JobsPage] Retry_Click: start failed.");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[JobsPage] Retry_Click failed: {ex}");
        }
    }

    private void OpenFolder_Click(object? sender, RoutedEventArgs? e)
    {
        try
        {
            // The job comes from the clicked element's DataContext, so the menu item must inherit
            // the row's data context for this to act.
            if ((sender as FrameworkElement)?.DataContext is Privilix.App.ViewModels.JobViewModel job)
                JobStartup.TryOpenFolder(job.Model);
        }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[JobsPage] OpenFolder_Click: {ex}"); }
    }

    private void LogLine_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not Privilix.App.ViewModels.JobLogLine row) return;
        // Blank or whitespace-only lines are skipped and are not marked handled.
        if (string.IsNullOrWhiteSpace(row.Text)) return;
        try
        {
            var dp = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dp.SetText(row.Text);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
            // Flush keeps the copied text available on the clipboard after the app exits.
            Windows.ApplicationModel.DataTransfer.Clipboard.Flush();
        }
        catch { /* ignore */ }
        // The event is marked handled even if the clipboard call fails, because that failure is
        // swallowed just above.
        e.Handled = true;
    }

    private void OpenEncoded_Click(object? sender, RoutedEventArgs? e)
    {
        try { FilesystemService.Instance.OpenFile(System.IO.Path.Combine(App.Paths.JobsRoot, "EncodedX.log")); }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[JobsPage] OpenEncoded_Click: {ex}"); }
    }

    private void OpenPowerShell_Click(object? sender, RoutedEventArgs? e)
    {
        try { FilesystemService.Instance.OpenFile(System.IO.Path.Combine(App.Paths.JobsRoot, "PowerShellX.log")); }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[JobsPage] OpenPowerShell_Click: {ex}"); }
    }

    // ===== One-click start =====

    /// <summary>
    /// Start the build job for the specified plan.
    /// </summary>
    public async void StartBuildApkJob(string planKey)
    {
        // Because this is public async void, callers cannot await it; failures from BuildApkAsync
        // are caught and written to debug output.
        try
        {
            var vm = ViewModel;
            await vm.BuildApkAsync(planKey);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[JobsPage] StartBuildApkJob failed: {ex}");
        }
    }

    /// <summary>
    /// Start a quick health probe.
    /// </summary>
    public async void RunMissionBackup()
    {
        try
        {
            var vm = ViewModel;
            await vm.QuickHealthAsync();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[JobsPage] RunMissionBackup failed: {ex}");
        }
    }

    // ===== Log clicking (kind filter + open Source) =====

    private void Filter_Kind(LogKind kind)
    {
        // Only lines of this kind
        var lines = ViewModel.Header.LogLines
            .Where(l => l.Kind == kind)
            .ToArray();

        // Replace view
        ViewModel.Header.LogLines.Clear();
        // The filtered lines are first copied into an array, because the Where query reads the
        // same collection that Clear empties. Lines of other kinds are removed from the collection
        // itself, so a later filter sees only what is left.
        foreach (var l in lines) ViewModel.Header.LogLines.Add(l);

        // Track current active filter
        ViewModel.Header.ActiveKind = kind;
    }

    private void LogLine_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not JobLogLine line) return;

        // Example: an Assembler line opens PowerShellX.log under JobsRoot, while an Encoded line
        // opens EncodedX.log.
        switch (line.Kind)
        {
            case LogKind.Exception:
            case LogKind.Process:
            case LogKind.Assembler:
                FilesystemService.Instance.OpenFile(System.IO.Path.Combine(App.Paths.JobsRoot, "PowerShellX.log"));
                break;

            case LogKind.Encoded:
                FilesystemService.Instance.OpenFile(System.IO.Path.Combine(App.Paths.JobsRoot, "EncodedX.log"));
                break;

            case LogKind.System:
            case LogKind.Status:
            default:
                // no external source for these
                break;
        }

        // The tap is marked handled for every kind, including kinds that open nothing.
        e.Handled = true;
    }

}
