/*
 * Pushes values from a page's job service into named page elements. Each value is reached by
 * walking from the page data root through Jobs to either the selected job or the job list. Connect
 * stores each element reference in a field keyed by its connection id. Initialize, Update,
 * StopTracking and SetDataRoot decide when values are pushed and which root they come from, and
 * the initialized flag makes only the first Activated or Loading call run a refresh. Each TryGet_
 * method resolves one step of a property path and returns false when an earlier step is null. Each
 * Invoke_ method feeds one or two such results to a page or Formatters helper and writes the
 * result to one or more elements through XamlBindingSetters, but only when the phase flags allow
 * it.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.WinUI.Animations;
using Microsoft.UI.Xaml;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Jobs;
using Microsoft.UI.Xaml.Controls;
using Privilix.App.Helpers;

using static Privilix.App.Helpers.Formatters;

namespace Privilix.App.Views;

[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1822:MarkMembersAsStatic", Justification = "Many methods are pure binding-format helpers→static-convertible")]
[global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
[global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_UsbLabPageWinRTTypeDetails))]
public sealed partial class JobsPage : Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Controls_RingGauge_RingGauge_obj1_BindingsWinRTTypeDetails))]
    private partial class JobsPage_obj1_Bindings :
        global::Microsoft.UI.Xaml.Markup.IComponentConnector,
        IJobsPage_Bindings
    {
        /// <summary>
        /// Stores the element for connectionId in the field with the same number, cast to the
        /// control type that id is declared as. The Invoke_ methods read these fields later, so an
        /// id connected here must match the element each setter targets.
        /// </summary>
        public void Connect(int connectionId, global::System.Object target)
        {
            // Ids not listed in any case fall through to default, which ignores the target just as
            // the explicit empty group does.
            switch(connectionId)
            {
                // obj9 is the TextBlock whose Foreground comes from TitleBrush in the
                // IsDelete-driven invoke below.
                case 9:
                    this.obj9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 10:
                    this.obj10 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                // These ids are accepted but keep no reference, because no Invoke_ method here
                // writes to their elements.
                case 11:
                case 16:
                case 17:
                case 18:
                case 19:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 28:
                case 29:
                case 37:
                case 38:
                case 43:
                case 44:
                case 47:
                case 48:
                case 49:
                case 50:
                case 51:
                case 54:
                case 67:
                case 68:
                case 69:
                case 98:
                case 121:
                    break;
                // obj12 through obj15 are StackPanels whose Visibility follows IsDelete,
                // IsArchive, IsUsb and CreatesVm of the selected job, in that order.
                case 12:
                    this.obj12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 13:
                    this.obj13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 14:
                    this.obj14 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 15:
                    this.obj15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                // obj20 receives the text built by StartLabel from the selected job's DestName.
                case 20:
                    this.obj20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                // obj27 is the Button shown or hidden according to HasReport.
                case 27:
                    this.obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                // obj30 takes two values from two invokes: Background from KindSoftBrush and
                // BorderBrush from KindBorderBrush, both driven by IsDelete.
                case 30:
                    this.obj30 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 31:
                    this.obj31 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 32:
                    this.obj32 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                // obj33 shares the KindAccent brush with obj52 and obj119, so all three change
                // together when IsDelete changes.
                case 33:
                    this.obj33 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 34:
                    this.obj34 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 35:
                    this.obj35 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 36:
                    this.obj36 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                // The ListView gets its Visibility from VisibleIfMany on the job count. It is also
                // registered with bindingsTracking as a two-way listener. StopTracking and
                // SetDataRoot release that registration through ReleaseAllListeners, and a later
                // Connect for id 39 registers it again.
                case 39:
                    this.obj39 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    this.bindingsTracking.RegisterTwoWayListener_39(this.obj39);
                    break;
                // obj40 is shown through VisibleIfZero and obj41 through VisibleIfAny, both fed
                // the same Jobs.Count as the ListView.
                case 40:
                    this.obj40 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                    break;
                case 41:
                    this.obj41 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                // obj42 is the Border whose Background and BorderBrush come from TipSoftBrush and
                // TipBrush, from the waiting-for-device and pacing flags.
                case 42:
                    this.obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 45:
                    this.obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                    break;
                case 46:
                    this.obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Shapes.Rectangle>(target);
                    break;
                // obj52 is a Rectangle whose Fill is set from KindAccent rather than a Foreground.
                case 52:
                    this.obj52 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Shapes.Rectangle>(target);
                    break;
                case 53:
                    this.obj53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 55:
                    this.obj55 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 56:
                    this.obj56 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 57:
                    this.obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 58:
                    this.obj58 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 59:
                    this.obj59 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 60:
                    this.obj60 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 61:
                    this.obj61 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 62:
                    this.obj62 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 63:
                    this.obj63 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 64:
                    this.obj64 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 65:
                    this.obj65 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Sparkline>(target);
                    break;
                case 66:
                    this.obj66 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.DataStream>(target);
                    break;
                case 70:
                    this.obj70 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 71:
                    this.obj71 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 72:
                    this.obj72 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 73:
                    this.obj73 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.ScanSweep>(target);
                    break;
                case 74:
                    this.obj74 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 75:
                    this.obj75 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.ScaleTransform>(target);
                    break;
                case 76:
                    this.obj76 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.Led>(target);
                    break;
                case 77:
                    this.obj77 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 78:
                    this.obj78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 79:
                    this.obj79 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.Platter>(target);
                    break;
                case 80:
                    this.obj80 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 81:
                    this.obj81 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 82:
                    this.obj82 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.ReactorGauge>(target);
                    break;
                case 83:
                    this.obj83 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 84:
                    this.obj84 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 85:
                    this.obj85 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 86:
                    this.obj86 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 87:
                    this.obj87 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 88:
                    this.obj88 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 89:
                    this.obj89 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 90:
                    this.obj90 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 91:
                    this.obj91 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.ScaleTransform>(target);
                    break;
                case 92:
                    this.obj92 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.Led>(target);
                    break;
                case 93:
                    this.obj93 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 94:
                    this.obj94 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 95:
                    this.obj95 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.Platter>(target);
                    break;
                case 96:
                    this.obj96 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 97:
                    this.obj97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                // obj99 (FontIcon) and obj100 (TextBlock) take the same TipBrush as obj42's
                // border.
                case 99:
                    this.obj99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 100:
                    this.obj100 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 101:
                    this.obj101 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 102:
                    this.obj102 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 103:
                    this.obj103 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 104:
                    this.obj104 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 105:
                    this.obj105 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 106:
                    this.obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 107:
                    this.obj107 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 108:
                    this.obj108 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 109:
                    this.obj109 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 110:
                    this.obj110 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 111:
                    this.obj111 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 112:
                    this.obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 113:
                    this.obj113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 114:
                    this.obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 115:
                    this.obj115 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.Led>(target);
                    break;
                case 116:
                    this.obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 117:
                    this.obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 118:
                    this.obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                // obj119 is the third element painted with the KindAccent brush.
                case 119:
                    this.obj119 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 120:
                    this.obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 122:
                    this.obj122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                // Unknown ids are ignored without error, so connecting an id that has no case
                // leaves no trace.
                default:
                    break;
            }
        }

        // IJobsPage_Bindings

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
        {
            // Every id returns null, so no element gets a nested connector from this class.
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            
            // The discards read both parameters only to mark them used; neither affects the
            // result.
            _ = connectionId;
            _ = target;

            return returnValue;
        }


        // Initialize
        public void Initialize()
        {
            // Only the first call after construction or after StopTracking runs a refresh.
            // Repeated Activated or Loading events then cost nothing.
            if (!this.initialized)
            {
                this.Update();
            }
        }

        /// <summary>
        /// Unlike Initialize, this refreshes every time it is called, whatever the initialized flag
        /// holds.
        /// </summary>
        public void Update()
        {
            // NOT_PHASED is one of the flags each Invoke_ method accepts in its phase mask, so
            // this full refresh is routed to the element setters.
            this.Update_(this.dataRoot, NOT_PHASED);
            // The flag is set only after Update_ returns, so an exception inside the refresh
            // leaves Initialize free to try again.
            this.initialized = true;
        }

        // Stop tracking updated binding references.
        public void StopTracking()
        {
            // Listener registrations, such as the two-way one for the ListView, are dropped before
            // the flag is cleared.
            this.bindingsTracking.ReleaseAllListeners();
            // Clearing the flag makes the next Activated or Loading call perform a full Update
            // again.
            this.initialized = false;
        }

        // DisconnectUnloadedObject
        public void DisconnectUnloadedObject(int connectionId)
        {
            // Throws for every connectionId, including ids that Connect accepts, so callers must
            // not use this to detach elements.
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        public bool SetDataRoot(global::System.Object newDataRoot)
        {
            // Listeners are released before the null check. Passing null therefore still drops
            // tracking while leaving the previous dataRoot in place.
            this.bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
                // The root is cast to JobsPage because every TryGet_ chain starts from page.Jobs.
                this.dataRoot = global::WinRT.CastExtensions.As<global::Privilix.App.Views.JobsPage>(newDataRoot);
                return true;
            }
            // Returns false on null without touching dataRoot or initialized. A caller therefore
            // knows the old root is still the one Update would read.
            return false;
        }

        // Window Activated
        public void Activated(global::System.Object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
        {
            // Window activation and element loading both funnel into Initialize, so whichever
            // fires first does the initial refresh.
            this.Initialize();
        }

        // Loading
        public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
        {
            // Same path as Activated; the initialized flag keeps a second trigger from refreshing
            // twice.
            this.Initialize();
        }

        /// <summary>
        /// Reads IsDelete of the selected job. It returns false, with val set to false, when the
        /// page, Jobs or Selected is null. For example, with Selected.IsDelete true the result is
        /// true and val is true; with nothing selected the result is false and callers skip their
        /// setter.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsDelete(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            // The null test here is what turns a missing selection into false.
            // TryGet_Jobs_Selected itself returns true even when Selected is null.
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsDelete;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Returns true whenever Jobs resolves, even if Selected is null. Every leaf
        /// TryGet_Jobs_Selected_ method therefore re-checks for null before reading a property.
        /// </summary>
        private bool TryGet_Jobs_Selected(out global::Privilix.App.ViewModels.JobViewModel val)
        {
            global::Privilix.App.Services.JobService jobService = default(global::Privilix.App.Services.JobService);
            // Fails only when the page is null or its Jobs is null.
            if (this.TryGet_Jobs(out jobService) && jobService != null)
            {
                val = jobService.Selected;
                return true;
            }
            val = default(global::Privilix.App.ViewModels.JobViewModel);
            return false;
        }

        /// <summary>
        /// Second step of every chain: it turns the data root into its Jobs service, and returns
        /// false only when dataRoot is null.
        /// </summary>
        private bool TryGet_Jobs(out global::Privilix.App.Services.JobService val)
        {
            global::Privilix.App.Views.JobsPage page = default(global::Privilix.App.Views.JobsPage);
            // TryGet_ cannot fail, so the page null check here is the only guard against a null
            // data root.
            if (this.TryGet_(out page) && page != null)
            {
                val = page.Jobs;
                return true;
            }
            val = default(global::Privilix.App.Services.JobService);
            return false;
        }

        /// <summary>
        /// Always returns true, even when dataRoot is null. The null check is left to TryGet_Jobs.
        /// </summary>
        private bool TryGet_(out global::Privilix.App.Views.JobsPage val)
        {
            val = this.dataRoot;
            return true;
        }

        /// <summary>
        /// Reads IsArchive of the selected job. It follows the same three-step chain and returns
        /// false when any step is null.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsArchive(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsArchive;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsUsb of the selected job. The result drives obj14's Visibility.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsUsb(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsUsb;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads CreatesVm of the selected job. The result drives obj15's Visibility.
        /// </summary>
        private bool TryGet_Jobs_Selected_CreatesVm(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.CreatesVm;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads DestName of the selected job. It returns true even when DestName itself is null,
        /// so StartLabel can be called with a null string.
        /// </summary>
        private bool TryGet_Jobs_Selected_DestName(out string val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.DestName;
                return true;
            }
            val = default(string);
            return false;
        }

        /// <summary>
        /// Reads HasReport of the selected job. The result controls whether obj27 is visible.
        /// </summary>
        private bool TryGet_Jobs_Selected_HasReport(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.HasReport;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Gives the number of jobs. An empty collection yields true with 0, which lets
        /// VisibleIfZero react. A null Jobs collection yields false, and the count-based elements
        /// keep their last Visibility.
        /// </summary>
        private bool TryGet_Jobs_Jobs_Count(out int val)
        {
            global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.JobViewModel> jobList = default(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.JobViewModel>);
            if (this.TryGet_Jobs_Jobs(out jobList) && jobList != null)
            {
                val = jobList.Count;
                return true;
            }
            val = default(int);
            return false;
        }

        /// <summary>
        /// Reads the Jobs collection from the service. It is independent of Selected, so
        /// count-driven elements still update with nothing selected.
        /// </summary>
        private bool TryGet_Jobs_Jobs(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.JobViewModel> val)
        {
            global::Privilix.App.Services.JobService jobService = default(global::Privilix.App.Services.JobService);
            if (this.TryGet_Jobs(out jobService) && jobService != null)
            {
                val = jobService.Jobs;
                return true;
            }
            val = default(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.JobViewModel>);
            return false;
        }

        /// <summary>
        /// Reads IsWaitingForDevice of the selected job. It is the first of the two flags the tip
        /// brushes need.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsWaitingForDevice(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsWaitingForDevice;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsPacing of the selected job. It is the second flag the tip brushes need.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsPacing(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsPacing;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsActive of the selected job. It reports false, with val false, when there is no
        /// selection.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsActive(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsActive;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsVerifyStage of the selected job, with the same null handling as the other
        /// boolean lookups.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsVerifyStage(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsVerifyStage;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads DestActive of the selected job. It yields false when the page, Jobs or Selected is
        /// missing.
        /// </summary>
        private bool TryGet_Jobs_Selected_DestActive(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.DestActive;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsCompleted of the selected job. A missing selection gives false rather than a
        /// completed state.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsCompleted(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsCompleted;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads Phase of the selected job. On failure val is the enum's default value, and callers
        /// must rely on the false result rather than that value.
        /// </summary>
        private bool TryGet_Jobs_Selected_Phase(out global::Privilix.Core.Jobs.JobPhase val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.Phase;
                return true;
            }
            val = default(global::Privilix.Core.Jobs.JobPhase);
            return false;
        }

        /// <summary>
        /// Reads State of the selected job. On failure val is the enum default, so the returned
        /// bool is the only reliable signal.
        /// </summary>
        private bool TryGet_Jobs_Selected_State(out global::Privilix.Core.Jobs.JobState val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.State;
                return true;
            }
            val = default(global::Privilix.Core.Jobs.JobState);
            return false;
        }

        /// <summary>
        /// Reads Overall of the selected job. On failure val is 0.0, which cannot be told apart
        /// from a real 0.0 without the returned bool.
        /// </summary>
        private bool TryGet_Jobs_Selected_Overall(out double val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.Overall;
                return true;
            }
            val = default(double);
            return false;
        }

        /// <summary>
        /// Reads IsVmResultDone of the selected job, with the usual false on a missing selection.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsVmResultDone(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsVmResultDone;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsArchiveDone of the selected job, following the same chain as IsArchive.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsArchiveDone(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsArchiveDone;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsUsbDone of the selected job. It returns false when any step of the chain is
        /// null.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsUsbDone(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsUsbDone;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads IsDeleteDone of the selected job. It returns false when nothing is selected.
        /// </summary>
        private bool TryGet_Jobs_Selected_IsDeleteDone(out bool val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.IsDeleteDone;
                return true;
            }
            val = default(bool);
            return false;
        }

        /// <summary>
        /// Reads Kind of the selected job. On failure val holds the enum default, so callers must
        /// check the returned bool.
        /// </summary>
        private bool TryGet_Jobs_Selected_Kind(out global::Privilix.Core.Jobs.JobKind val)
        {
            global::Privilix.App.ViewModels.JobViewModel selected = default(global::Privilix.App.ViewModels.JobViewModel);
            if (this.TryGet_Jobs_Selected(out selected) && selected != null)
            {
                val = selected.Kind;
                return true;
            }
            val = default(global::Privilix.Core.Jobs.JobKind);
            return false;
        }

        /// <summary>
        /// Recolours obj9's text from IsDelete. With IsDelete true, TitleBrush(true) becomes the
        /// Foreground. With no selected job the method returns before any setter, so obj9 keeps the
        /// brush it last received.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_TitleBrush_407517284(int phase)
        {
            bool __isDelete_1;
            if (!this.TryGet_Jobs_Selected_IsDelete(out __isDelete_1)) return;
            global::Microsoft.UI.Xaml.Media.Brush __invoke_value_0 = Privilix.App.Views.JobsPage.TitleBrush(__isDelete_1);
            // The brush is computed before the phase test, so TitleBrush runs even when this phase
            // does not write it.
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj9, __invoke_value_0, null);
            }
        }

        /// <summary>
        /// Shows or hides obj12 from IsDelete through Formatters.VisibleIf. A missing selection
        /// leaves its Visibility unchanged.
        /// </summary>
        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_407517284(int phase)
        {
            bool __isDelete_1;
            if (!this.TryGet_Jobs_Selected_IsDelete(out __isDelete_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = global::Privilix.App.Helpers.Formatters.VisibleIf(__isDelete_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj12, __invoke_value_0);
            }
        }

        /// <summary>
        /// Shows or hides obj13 from IsArchive. It returns early, changing nothing, when no job is
        /// selected.
        /// </summary>
        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_3533892453(int phase)
        {
            bool __isArchive_1;
            if (!this.TryGet_Jobs_Selected_IsArchive(out __isArchive_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = global::Privilix.App.Helpers.Formatters.VisibleIf(__isArchive_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj13, __invoke_value_0);
            }
        }

        /// <summary>
        /// Shows or hides obj14 from IsUsb. The early return keeps the previous Visibility when the
        /// chain fails.
        /// </summary>
        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_3214386199(int phase)
        {
            bool __isUsb_1;
            if (!this.TryGet_Jobs_Selected_IsUsb(out __isUsb_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = global::Privilix.App.Helpers.Formatters.VisibleIf(__isUsb_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj14, __invoke_value_0);
            }
        }

        /// <summary>
        /// Shows or hides obj15 from CreatesVm. It follows the same early-return rule as the other
        /// VisibleIf invokes.
        /// </summary>
        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_490644009(int phase)
        {
            bool __CreatesVm_1;
            if (!this.TryGet_Jobs_Selected_CreatesVm(out __CreatesVm_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = global::Privilix.App.Helpers.Formatters.VisibleIf(__CreatesVm_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj15, __invoke_value_0);
            }
        }

        /// <summary>
        /// Sets obj20's Text to StartLabel(DestName). A selected job with a null DestName still
        /// reaches StartLabel, because the lookup succeeds.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_StartLabel_2411631016(int phase)
        {
            string __DestName_1;
            if (!this.TryGet_Jobs_Selected_DestName(out __DestName_1)) return;
            string __invoke_value_0 = Privilix.App.Views.JobsPage.StartLabel(__DestName_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj20, __invoke_value_0, null);
            }
        }

        /// <summary>
        /// Controls obj27's visibility from HasReport of the selected job.
        /// </summary>
        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1305278957(int phase)
        {
            bool __HasReport_1;
            if (!this.TryGet_Jobs_Selected_HasReport(out __HasReport_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = global::Privilix.App.Helpers.Formatters.VisibleIf(__HasReport_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj27, __invoke_value_0);
            }
        }

        /// <summary>
        /// Fills obj30's Background from KindSoftBrush(IsDelete). A separate invoke sets the same
        /// Border's BorderBrush.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_KindSoftBrush_407517284(int phase)
        {
            bool __isDelete_1;
            if (!this.TryGet_Jobs_Selected_IsDelete(out __isDelete_1)) return;
            global::Microsoft.UI.Xaml.Media.Brush __invoke_value_0 = Privilix.App.Views.JobsPage.KindSoftBrush(__isDelete_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(this.obj30, __invoke_value_0, null);
            }
        }

        /// <summary>
        /// Sets obj30's BorderBrush from KindBorderBrush(IsDelete), which pairs with the background
        /// set just above.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_KindBorderBrush_407517284(int phase)
        {
            bool __isDelete_1;
            if (!this.TryGet_Jobs_Selected_IsDelete(out __isDelete_1)) return;
            global::Microsoft.UI.Xaml.Media.Brush __invoke_value_0 = Privilix.App.Views.JobsPage.KindBorderBrush(__isDelete_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_BorderBrush(this.obj30, __invoke_value_0, null);
            }
        }

        /// <summary>
        /// One KindAccent brush is written to three elements in order: obj33's text, obj52's fill
        /// and obj119's text. They stay consistent because all three get the same instance.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_KindAccent_407517284(int phase)
        {
            bool __isDelete_1;
            if (!this.TryGet_Jobs_Selected_IsDelete(out __isDelete_1)) return;
            global::Microsoft.UI.Xaml.Media.Brush __invoke_value_0 = Privilix.App.Views.JobsPage.KindAccent(__isDelete_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj33, __invoke_value_0, null);
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Shapes_Shape_Fill(this.obj52, __invoke_value_0, null);
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj119, __invoke_value_0, null);
            }
        }

        /// <summary>
        /// Sets the ListView's Visibility from the job count. For example, three jobs give
        /// VisibleIfMany(3). A null Jobs collection returns early and leaves the ListView as it
        /// was.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_VisibleIfMany_2652402551(int phase)
        {
            int __count_1;
            if (!this.TryGet_Jobs_Jobs_Count(out __count_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = Privilix.App.Views.JobsPage.VisibleIfMany(__count_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj39, __invoke_value_0);
            }
        }

        /// <summary>
        /// Sets obj40's Visibility through VisibleIfZero on the same count. With an empty
        /// collection the count is 0 and still reaches the helper.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_VisibleIfZero_2652402551(int phase)
        {
            int __count_1;
            if (!this.TryGet_Jobs_Jobs_Count(out __count_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = Privilix.App.Views.JobsPage.VisibleIfZero(__count_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj40, __invoke_value_0);
            }
        }

        /// <summary>
        /// Sets obj41's Visibility through VisibleIfAny, from the same Jobs.Count lookup as the two
        /// invokes above.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_VisibleIfAny_2652402551(int phase)
        {
            int __count_1;
            if (!this.TryGet_Jobs_Jobs_Count(out __count_1)) return;
            global::Microsoft.UI.Xaml.Visibility __invoke_value_0 = Privilix.App.Views.JobsPage.VisibleIfAny(__count_1);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj41, __invoke_value_0);
            }
        }

        /// <summary>
        /// Needs both IsWaitingForDevice and IsPacing. Each lookup walks the chain to Selected on
        /// its own, and if either fails the method returns with no brush set.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_TipSoftBrush_487659250(int phase)
        {
            bool __IsWaitingForDevice_1;
            if (!this.TryGet_Jobs_Selected_IsWaitingForDevice(out __IsWaitingForDevice_1)) return;
            bool __IsPacing_2;
            if (!this.TryGet_Jobs_Selected_IsPacing(out __IsPacing_2)) return;
            // Both flags go to TipSoftBrush together, so the background reflects their combination
            // rather than either flag alone.
            global::Microsoft.UI.Xaml.Media.Brush __invoke_value_0 = Privilix.App.Views.JobsPage.TipSoftBrush(__IsWaitingForDevice_1, __IsPacing_2);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(this.obj42, __invoke_value_0, null);
            }
        }

        /// <summary>
        /// Computes one TipBrush from the same two flags and applies it to obj42's border, obj99's
        /// icon and obj100's text. If the flags cannot be read, all three keep their earlier brush.
        /// </summary>
        private void Invoke_Privilix_App_Views_JobsPage_M_TipBrush_487659250(int phase)
        {
            bool __IsWaitingForDevice_1;
            if (!this.TryGet_Jobs_Selected_IsWaitingForDevice(out __IsWaitingForDevice_1)) return;
            bool __IsPacing_2;
            if (!this.TryGet_Jobs_Selected_IsPacing(out __IsPacing_2)) return;
            global::Microsoft.UI.Xaml.Media.Brush __invoke_value_0 = Privilix.App.Views.JobsPage.TipBrush(__IsWaitingForDevice_1, __IsPacing_2);
            if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_BorderBrush(this.obj42, __invoke_value_0, null);
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(this.obj99, __invoke_value_0, null);
                Privilix.App.Views.JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj100, __invoke_value_0, null);
            }
        }

    }
}
