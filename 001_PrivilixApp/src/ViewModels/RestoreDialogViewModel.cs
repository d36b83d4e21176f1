using System.Collections.ObjectModel;
using Privilix.App.Services;
using Privilix.Core.Cloning;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>
/// Plans a restore from an archive (.zip) or a USB-copied folder. Once the
/// package is recognised, the planner is run again with the default name and
/// folder derived from its manifest.
/// </summary>
public sealed partial class RestoreDialogViewModel : PlanDialogViewModel
{
    private readonly JobService _jobs;
    private readonly IReadOnlyList<string> _existingNames;
    private readonly string _defaultRoot;
    private bool _nameEdited;
    private bool _destinationEdited;
    private bool _suppress;

    /// <param name="jobs">The job service (recent packages come from here).</param>
    /// <param name="existingNames">VM names already present on the host.</param>
    /// <param name="defaultRoot">The default virtual machine location.</param>
    /// <param name="initialSource">An archive or folder to start from, if any.</param>
    public RestoreDialogViewModel(JobService jobs, IReadOnlyList<string> existingNames,
        string defaultRoot, string? initialSource)
    {
        _jobs = jobs;
        _existingNames = existingNames;
        _defaultRoot = defaultRoot;

        // Set without replanning: the change handlers are muted here, so building the dialog
        // starts no plan and marks no field as edited.
        _suppress = true;
        SourcePath = initialSource ?? jobs.RecentPackages.FirstOrDefault() ?? string.Empty;
        NewName = string.Empty;
        Destination = string.Empty;
        _suppress = false;
    }

    /// <summary>The most recent packages and archives, for one-click reselection.</summary>
    public ObservableCollection<string> Recent => _jobs.RecentPackages;

    /// <summary>Whether there is anything in the recent list to pick.</summary>
    public bool HasRecent => _jobs.RecentPackages.Count > 0;

    [ObservableProperty]
    private string _sourcePath;

    [ObservableProperty]
    private string _newName;

    [ObservableProperty]
    private string _destination;

    /// <summary>Whether to re-hash every file and check it against the manifest. Rereads it all.</summary>
    [ObservableProperty]
    private bool _verify = true;

    /// <summary>Whether to give the restored VM new MAC addresses.</summary>
    [ObservableProperty]
    private bool _regenerateMacs = true;

    /// <summary>The resolved plan, or <see langword="null"/> if the source is not a recognised package.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart))]
    public partial RestorePlan? Plan { get; private set; }

    /// <summary>A short summary of the package (the VM name and where it came from).</summary>
    [ObservableProperty]
    public partial string PackageTitle { get; private set; } = "No package selected";

    /// <summary>The detail line under the package: when it was made and by which host.</summary>
    [ObservableProperty]
    public partial string PackageDetail { get; private set; } = "Choose an Privilix archive (.zip) or a USB copy folder.";

    /// <summary>Whether a manifest was found in the chosen source.</summary>
    [ObservableProperty]
    public partial bool HasManifest { get; private set; }

    /// <inheritdoc />
    public override bool CanStart => Plan is { } p && p.CanRun && !IsPlanning;

    /// <inheritdoc />
    protected override async Task PlanCoreAsync(CancellationToken ct)
    {
        // No source means no plan to request; the dialog shows the reason as its only issue.
        if (string.IsNullOrWhiteSpace(SourcePath))
        {
            Plan = null;
            HasManifest = false;
            SetIssues(["Choose an archive or a package folder."], []);
            return;
        }

        var plan = await _jobs.PlanRestoreAsync(new RestoreRequest
        {
            SourcePath = SourcePath.Trim(),
            NewName = NewName?.Trim() ?? string.Empty,
            DestinationFolder = Destination?.Trim() ?? string.Empty,
            Verify = Verify,
            RegenerateMacAddresses = RegenerateMacs,
        }, ct);

        // A newer plan has superseded this one, so nothing from this run may reach the visible
        // state.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        // Runs only once per source. The recognised manifest supplies the default name, and the
        // planner is then run again with it. Setting _nameEdited first keeps that second run from
        // doing this again.
        if (plan.Manifest is { } manifest && !_nameEdited)
        {
            _suppress = true;
            // The manifest's own name is kept if it is free. Otherwise the planner's suggestion is
            // used with "-clone" swapped for "-restored", so a taken name "web" comes out as
            // "web-restored" where the suggestion has that suffix.
            NewName = ClonePlanner.ValidateName(manifest.VmName, _existingNames) is null
                ? manifest.VmName
                : ClonePlanner.SuggestName(manifest.VmName, _existingNames).Replace("-clone", "-restored", StringComparison.Ordinal);
            // A folder the user typed is kept; only an untouched one follows the new name.
            if (!_destinationEdited)
            {
                Destination = Path.Combine(_defaultRoot, PackagePlanner.SafeName(NewName));
            }
            _suppress = false;
            _nameEdited = true;
            await PlanCoreAsync(ct);
            return;
        }

        Plan = plan;
        HasManifest = plan.Manifest is not null;
        if (plan.Manifest is { } m)
        {
            PackageTitle = m.VmName + " · " + (plan.SourceKind == RestoreSourceKind.Archive ? "ZIP archive" : "VM folder");
            PackageDetail =
                $"Made {m.Created.LocalDateTime:yyyy-MM-dd HH:mm} on {m.Host} by Privilix {m.ToolVersion} · " +
                $"Generation {m.Generation} · {m.Files.Count} file(s) · {ByteFormatter.Format(m.TotalBytes)}";
        }
        else
        {
            PackageTitle = "Not an Privilix package";
            PackageDetail = "Choose an archive or folder created with Archive… or Copy to USB….";
        }

        SetIssues(plan.Blockers, plan.Warnings);
    }

    /// <inheritdoc />
    protected override void OnPlanFailed()
    {
        // A failed plan clears the old one, so CanStart turns false.
        Plan = null;
        HasManifest = false;
    }

    partial void OnSourcePathChanged(string value)
    {
        if (_suppress)
        {
            return;
        }
        // A new source gets fresh defaults from its own manifest, so earlier edits to the name and
        // folder no longer count.
        _nameEdited = false;
        _destinationEdited = false;
        // A source change replans at once; typed name and folder changes go through the usual
        // delay.
        _ = ReplanAsync(immediate: true);
    }

    partial void OnNewNameChanged(string value)
    {
        if (_suppress)
        {
            return;
        }
        // From here on the name is the user's, and later manifests will not overwrite it.
        _nameEdited = true;
        if (!_destinationEdited)
        {
            // Muted so the folder filled in from the name does not count as the user's choice.
            _suppress = true;
            Destination = Path.Combine(_defaultRoot, PackagePlanner.SafeName(value ?? string.Empty));
            _suppress = false;
        }
        _ = ReplanAsync();
    }

    partial void OnDestinationChanged(string value)
    {
        if (_suppress)
        {
            return;
        }
        // Once the user picks a folder, name changes stop moving it.
        _destinationEdited = true;
        _ = ReplanAsync();
    }

    /// <summary>
    /// Verify replans at once; RegenerateMacs has no handler, so changing it alone does not replan.
    /// </summary>
    partial void OnVerifyChanged(bool value) => _ = ReplanAsync(immediate: true);
}
