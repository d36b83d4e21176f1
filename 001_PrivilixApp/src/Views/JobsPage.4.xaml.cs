using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

/// <summary>
/// Jobs — the active/queued jobs list beside the selected job's mission console.
/// The console at the right flips between the start form and the running console via
/// <see cref="JobViewModel.IsActive"/>, and shows the results once a job is done.
/// </summary>
public sealed partial class JobsPage : Page
{
    /// <summary>Pushes the selected job's state onto the list selection and the console elements.</summary>
    private void ApplySelectedJob(JobViewModel? job)
    {
        // The list selection is set before the null check, so a null job clears the selection and
        // leaves every console element showing the previous job's values.
        JobList.SelectedItem = job;
        if (job is null)
        {
            return;
        }

        DoneTitleText.Text = job.DoneTitle;
        ResultMessageText.Text = job.ResultMessage;

        DestNameText.Text = job.DestName;
        // The tooltip carries the same destination name, so a name too long for the text element
        // can still be read in full.
        ToolTipService.SetToolTip(DestNameText, job.DestName);
        DestNameSummaryText.Text = job.DestName;

        // One visibility value drives the console, footer and commands together, so the three
        // always show or hide as a unit with IsActive.
        Visibility activeVisibility = Formatters.VisibleIf(job.IsActive);
        ActiveConsole.Visibility = activeVisibility;
        ActiveFooter.Visibility = activeVisibility;
        ActiveCommands.Visibility = activeVisibility;

        // Destination side.
        DestScanSweep.IsActive = Both(job.IsVerifyStage, job.DestActive);
        WriteBar.Background = WriteBarBrush(job.IsDelete, job.IsVerifyStage, job.IsCompleted);
        DestLed.Color = DestBrush(job.IsDelete, job.IsVerifyStage);
        DestPlatter.Accent = DestAccent(job.IsDelete, job.IsVerifyStage);

        // Gauge.
        PhaseText.Foreground = PhaseBrush(job.Phase, job.State);
        PctWholeText.Text = PctWhole(job.Overall);
        PctFracText.Text = PctFrac(job.Overall);
        // The percentage digits and the kind stripe share one brush chosen only by IsDelete, so
        // delete jobs and other jobs differ in colour here.
        var brandBrush = KindBrandBrush(job.IsDelete);
        PctWholeText.Foreground = brandBrush;
        PctFracText.Foreground = brandBrush;
        KindStripe.Background = brandBrush;

        // Source side.
        SourceBar.Background = SourceBarBrush(job.IsDelete, job.IsVerifyStage, job.IsCompleted);
        SourceLed.Color = SourceLedBrush(job.IsDelete, job.IsVerifyStage);
        SourcePlatter.Accent = SourceAccent(job.IsDelete, job.IsVerifyStage);

        // State badge.
        var stateBrush = StateKindBrush(job.State, job.IsDelete);
        StateBadge.BorderBrush = stateBrush;
        StateLed.Color = stateBrush;
        StateText.Foreground = stateBrush;
        StateBadge.Background = StateKindSoftBrush(job.State, job.IsDelete);

        // Results.
        Visibility vmDoneVisibility = Formatters.VisibleIf(job.IsVmResultDone);
        VmResultIcon.Visibility = vmDoneVisibility;
        VmResultText.Visibility = vmDoneVisibility;
        VmResultActions.Visibility = vmDoneVisibility;
        ArchiveResult.Visibility = Formatters.VisibleIf(job.IsArchiveDone);
        UsbResult.Visibility = Formatters.VisibleIf(job.IsUsbDone);
        // The report button needs both a finished delete and an existing report, while the delete
        // result itself shows once the delete is done.
        DeleteReportButton.Visibility = VisibleIfBoth(job.IsDeleteDone, job.HasReport);
        DeleteResult.Visibility = Formatters.VisibleIf(job.IsDeleteDone);

        KindGlyph.Glyph = KindIcon(job.Kind);
    }
}
