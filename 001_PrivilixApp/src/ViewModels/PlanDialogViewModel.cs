using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>
/// Shared state for dialogs that plan an operation before it is started.
/// <para>
/// Every change — an option, a path, a level — replans, so the view can show what the operation will do before it is
/// started. Successive replans cancel their predecessor, with <c>immediate</c> for changes that are already discrete
/// and a short delay for the ones that are not.
/// </para>
/// <para>
/// This class owns the mechanics — issue formatting, the in-flight <see cref="CancellationTokenSource"/> and the debounce
/// around <see cref="PlanCoreAsync"/>. Each dialog keeps its own plan type and turns it into bindable state.
/// </para>
/// </summary>
public abstract partial class PlanDialogViewModel : ObservableObject
{
    /// <summary>
    /// True from the start of a replan until the newest one finishes; an older replan that ends
    /// later never clears it, so CanStart stays false while any plan is pending.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    public partial bool IsPlanning { get; protected set; }

    /// <summary>One bullet per blocking reason, already formatted for display.</summary>
    [ObservableProperty]
    public partial string BlockersText { get; protected set; } = string.Empty;

    /// <summary>One bullet per thing worth knowing before committing, already formatted for display.</summary>
    [ObservableProperty]
    public partial string WarningsText { get; protected set; } = string.Empty;

    /// <summary>
    /// Follows the blocker list's count, not the text, so an empty list always hides the blocker
    /// area.
    /// </summary>
    [ObservableProperty]
    public partial bool HasBlockers { get; protected set; }

    [ObservableProperty]
    public partial bool HasWarnings { get; protected set; }

    /// <summary>
    /// Only the newest replan's source; ReplanAsync compares against it to tell whether it is still
    /// current.
    /// </summary>
    private CancellationTokenSource? _planCts;

    /// <summary>
    /// Whether the primary command may be enabled: the dialog has something valid to run and is not waiting on a plan.
    /// Each dialog supplies its own notion of "valid".
    /// </summary>
    public abstract bool CanStart { get; }

    /// <summary>
    /// Recompute the plan. Unless <paramref name="immediate"/> is set, a short delay collapses a burst of changes
    /// into one plan. Cancels any replan already in flight.
    /// </summary>
    public async Task ReplanAsync(bool immediate = false)
    {
        // Cancelling the predecessor makes its delay or PlanCoreAsync throw or return early, so
        // only one result is applied.
        _planCts?.Cancel();
        var cts = _planCts = new CancellationTokenSource();
        IsPlanning = true;

        try
        {
            // A short delay collapses a burst of changes into one plan: every keystroke in a path box, a slider move.
            // Discrete changes — clicking a level, a toggle — replan immediately.
            if (!immediate)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(250), cts.Token);
            }

            // Runs on the caller's context after the await, so PlanCoreAsync can update bound
            // properties and collections directly.
            await PlanCoreAsync(cts.Token);
        }
        catch (OperationCanceledException)
        {
            // Superseded by a newer request.
        }
        catch (Exception ex)
        {
            // Surface the failure as blocking text rather than dying silently on a fire-and-forget path, so the dialog
            // explains itself.
            SetIssues(new[] { ex.Message }, System.Array.Empty<string>());
            // Runs after SetIssues, so the dialog keeps the blocker text while the hook clears
            // plan state that would read as current.
            OnPlanFailed();
        }
        finally
        {
            // A superseded replan finishes later than its successor started; clearing IsPlanning
            // here would enable Start while the newer plan is still pending.
            if (ReferenceEquals(cts, _planCts))
            {
                IsPlanning = false;
            }
        }
    }

    /// <summary>
    /// Produce the plan for <em>this dialog's</em> current options and publish it — via <see cref="SetIssues"/> and
    /// whatever bindable state the dialog holds. The token is cancelled as soon as a newer replan starts.
    /// </summary>
    protected abstract Task PlanCoreAsync(CancellationToken ct);

    /// <summary>
    /// Hook for clearing state that would otherwise read as current after planning has failed.
    /// </summary>
    protected virtual void OnPlanFailed()
    {
    }

    /// <summary>
    /// Format the issue collections the way every dialog wants them: one bullet per reason, or the empty string.
    /// </summary>
    protected void SetIssues(IReadOnlyList<string> blockers, IReadOnlyList<string> warnings)
    {
        // Empty lists give the empty string, not a lone bullet.
        BlockersText = string.Join(Environment.NewLine, blockers.Select(b => "• " + b));
        WarningsText = string.Join(Environment.NewLine, warnings.Select(w => "• " + w));
        HasBlockers = blockers.Count > 0;
        HasWarnings = warnings.Count > 0;
    }
}
