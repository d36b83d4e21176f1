using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.UI;
using Windows.UI.Text;
using CommunityToolkit.WinUI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Privilix.Core.Models;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;

namespace Privilix.App.Views;

//----------------------------------------------------------------------------------------
// Bindings support code

partial class DashboardPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    private partial class DashboardPage_obj13_Bindings : Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDashboardPage_Bindings
    {
        /// <summary>
        /// Signature of a queued computed-value update; the int is the phase mask that decides
        /// whether the target property gets written.
        /// </summary>
        private delegate void InvokeFunctionDelegate(int phase);

        private partial class DashboardPage_obj13_BindingsTracking
        {
            /// <summary>
            /// Returns the binding object while it is still alive; once the weak target has been
            /// collected it clears the reference and calls ReleaseAllListeners, so later calls
            /// return null without checking again.
            /// </summary>
            public DashboardPage_obj13_Bindings TryGetBindingObject()
            {
                DashboardPage_obj13_Bindings bindingObject = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObject);
                    if (bindingObject == null)
                    {
                        weakRefToBindingObj = null;
                        ReleaseAllListeners();
                    }
                }
                return bindingObject;
            }

            /// <summary>
            /// There are no stored listeners, so this has no effect for callers such as
            /// TryGetBindingObject.
            /// </summary>
            public void ReleaseAllListeners()
            {
            }
        }
    }

    /// <summary>
    /// Binds one GpuInfo item to a template whose root Grid is connection 21: Name goes to the
    /// TextBlock from connection 22, and the text from DashboardPage.GpuDetail goes to the
    /// TextBlock from connection 23.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_DashboardPage_DashboardPage_obj51_BindingsWinRTTypeDetails))]
    private class DashboardPage_obj21_Bindings : Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDashboardPage_Bindings
    {
        /// <summary>
        /// The item currently shown; changed only by SetDataRoot, and read by the TryGet_ helpers
        /// when the queued computed values run.
        /// </summary>
        private global::Privilix.Core.Models.GpuInfo dataRoot;

        /// <summary>
        /// True after a full Update or a phase-0 ProcessBindings call; Initialize checks it to skip
        /// a second full update, and StopTracking clears it.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Bit 31 marks an update that ignores phasing; as an int it equals int.MinValue, and since
        /// every gate tests (phase &amp; (NOT_PHASED | 1)) != 0, this mask passes all of them.
        /// </summary>
        private const int NOT_PHASED = (1 << 31);

        private const int DATA_CHANGED = (1 << 30);

        /// <summary>
        /// Set on the first phase-0 ProcessBindings call, so the DataContextChanged handler is
        /// detached from the root element only once.
        /// </summary>
        private bool removedDataContextHandler = false;
        /// <summary>
        /// The root Grid is held only weakly, so this object does not keep it alive; its Target has
        /// to be null-checked when read.
        /// </summary>
        private global::System.WeakReference obj21;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj22;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj23;
        /// <summary>
        /// Created in the constructor with a weak reference back to this object; SetDataRoot,
        /// Recycle and StopTracking all call its ReleaseAllListeners.
        /// </summary>
        private DashboardPage_obj21_BindingsTracking bindingsTracking;

        private delegate void InvokeFunctionDelegate(int phase);

        /// <summary>
        /// Computed bindings waiting to run, keyed by name; queuing the same key several times in
        /// one update keeps a single entry, so its function runs once in CompleteUpdate.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate > PendingFunctionBindings = 
            new System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate >();
        public DashboardPage_obj21_Bindings()
        {
            bindingsTracking = new DashboardPage_obj21_BindingsTracking(this);
        }

        // IComponentConnector

        public void Connect(int connectionId, object target)
        {
            // Stores each element under the connection id it was given in the template; ids other
            // than 21, 22 and 23 are ignored.
            switch(connectionId)
            {
                case 21:
                    {
                        this.obj21 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                    }
                    break;
                case 22:
                    {
                        this.obj22 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                case 23:
                    {
                        this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            // No element in this template needs a connector of its own, so null is returned for
            // every id.
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }

        /// <summary>
        /// Rebinds with the root element's new data context through a full unphased Update; a null
        /// new value is rejected by SetDataRoot, so nothing is rewritten.
        /// </summary>
        public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            if (SetDataRoot(args.NewValue))
            {
                Update();
            }
        }

        public bool ProcessBinding(uint phase)
        {
            // Only the ContainerContentChangingEventArgs path is supported; this overload always
            // throws.
            throw new global::System.NotSupportedException();
        }

        /// <summary>
        /// Unpacks the list's event args and returns the next phase, which is always -1 here, so no
        /// later phase is requested.
        /// </summary>
        public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            int nextPhase = -1;
            ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
            return nextPhase;
        }

        public void ResetTemplate()
        {
            // Only tracking is released on reset; dataRoot keeps the last item until the next
            // phase-0 call replaces it.
            Recycle();
        }

        /// <summary>
        /// Phase 0 takes the item as dataRoot, detaches DataContextChanged on first use and marks
        /// the bindings initialized; every phase then runs Update_ with mask 1 &lt;&lt; phase. For
        /// phase 0 the mask is 1 and passes the gates; for phase 1 it is 2, and 2 &amp;
        /// (int.MinValue | 1) is 0, so nothing is written.
        /// </summary>
        public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
        {
            nextPhase = -1;
            if (phase == (0))
            {            
                nextPhase = -1;
                this.SetDataRoot(item);
                if (!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    // The weak Target is read and checked, because the Grid may already have been
                    // collected.
                    var element = this.obj21.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                    if (element != null)
                    {
                        element.DataContextChanged -= this.DataContextChangedHandler;
                    }
                }
                initialized = true;
            }

             // The item is cast again rather than taken from dataRoot, but the queued computed
             // values read dataRoot through TryGet_, not this argument.
             Update_(global::WinRT.CastExtensions.As<global::Privilix.Core.Models.GpuInfo>(item), 1 << phase);
        }

        public void Recycle()
        {
            // There are no stored listeners, so recycling only calls the tracking object and keeps
            // dataRoot and initialized as they are.
            bindingsTracking.ReleaseAllListeners();
        }

        // 
        // Initialize Component by updating all Bindings.
        //
        // IDashboardPage_Bindings
        public void Initialize()
        {
            // Runs a full update only the first time, or again after StopTracking has cleared
            // initialized.
            if (!this.initialized)
            {
                Update();
            }
        }
        
        public void Update()
        {
            // NOT_PHASED passes every phase gate, so every binding of the template is written from
            // dataRoot.
            this.Update_(this.dataRoot, NOT_PHASED);
            this.initialized = true;
        }

        public void StopTracking()
        {
            bindingsTracking.ReleaseAllListeners();
            // Clearing initialized lets the next Initialize call run a full Update again.
            this.initialized = false;
        }

        public void DisconnectUnloadedObject(int connectionId)
        {
            // None of the connected elements can be unloaded, so any id is rejected with an
            // exception.
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        /// <summary>
        /// Releases tracking first, then replaces dataRoot only for a non-null value and returns
        /// true; null leaves the previous item in place and returns false, so
        /// DataContextChangedHandler skips its Update.
        /// </summary>
        public bool SetDataRoot(object newDataRoot)
        {
            bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
                this.dataRoot = global::WinRT.CastExtensions.As<global::Privilix.Core.Models.GpuInfo>(newDataRoot);
                return true;
            }
            return false;
        }

        // Update methods for each path node used in binding steps.        
        private bool TryGet_IsVirtualDisplayAdapter(out bool val)
        {
            // Reads IsVirtualDisplayAdapter from dataRoot; with no item it returns false with val
            // false, which makes the GpuDetail function return without writing.
            global::Privilix.Core.Models.GpuInfo obj;
            if (TryGet_(out obj) && obj != default)
            {
                val = (global::System.Boolean)(obj.IsVirtualDisplayAdapter);
                return true;
            }
            val = default;
            return false;
        }
        /// <summary>
        /// Always reports success and hands back dataRoot as it is, possibly null; each caller does
        /// its own null check.
        /// </summary>
        private bool TryGet_(out global::Privilix.Core.Models.GpuInfo val)
        {
            val = (global::Privilix.Core.Models.GpuInfo) this.dataRoot;
            return true;
        }
        private bool TryGet_DedicatedMemoryBytes(out global::System.Int64 val)
        {
            // Same pattern for DedicatedMemoryBytes: with no item it returns false with val 0.
            global::Privilix.Core.Models.GpuInfo obj;
            if (TryGet_(out obj) && obj != default)
            {
                val = (global::System.Int64)(obj.DedicatedMemoryBytes);
                return true;
            }
            val = default;
            return false;
        }

        // Update methods for each path node used in binding steps.
        private void Invoke_Privilix_App_Views_DashboardPage_M_GpuDetail_3912934761(int phase)
        {
            // Both inputs must be read before DashboardPage.GpuDetail is called; if dataRoot is
            // null the first read fails and obj23 keeps whatever text it had.
            global::System.Boolean bindgettime_isVirtualDisplayAdapter;
            if (!TryGet_IsVirtualDisplayAdapter(out bindgettime_isVirtualDisplayAdapter)) 
            { 
                return ; 
            }
            global::System.Int64 bindgettime_dedicatedMemoryBytes;
            if (!TryGet_DedicatedMemoryBytes(out bindgettime_dedicatedMemoryBytes)) 
            { 
                return ; 
            }
            global::System.String result = global::Privilix.App.Views.DashboardPage.GpuDetail(bindgettime_isVirtualDisplayAdapter, bindgettime_dedicatedMemoryBytes);
            // The computed text is written only for the unphased mask or phase 0, the same gate
            // the direct Name write uses.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj23, result, null);
            }
        }

        // Update the entire state of the data template and call any bindings.
        private void CompleteUpdate(int phase)
        {
            // The map is swapped for a fresh one before anything runs, so a binding queued while
            // functions run lands in the new map instead of changing the one being enumerated,
            // which Dictionary enumeration would reject with an exception.
            global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> functionBindingsClone =
                PendingFunctionBindings;
            PendingFunctionBindings =
                new System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate >();
            
            //
            // These write the bits that were cloned and queued in the Function bindings map
            // completely out of order and lack the proper pathway to guarantee that the UI 
            // property will be set in the correct order, ideally the update order would be
            // determined at compile time based on the order of the bindings in the XBF.
            //
            foreach( InvokeFunctionDelegate fn in functionBindingsClone.Values)
            {
                // Each queued function gets the same mask that was passed to CompleteUpdate.
                fn(phase);
            }    
        }
        // Update the entire state for a single data template binding for this template.
        private void Update_(global::Privilix.Core.Models.GpuInfo obj, int phase)
        {
            // A null item skips the per-property steps, but GpuDetail is still queued below and
            // runs against dataRoot.
            if (obj != default)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    this.Update_Name(obj.Name, phase);
                    // With an item, IsVirtualDisplayAdapter and DedicatedMemoryBytes each queue
                    // GpuDetail; with the call after this block the same key is queued three times
                    // yet runs once.
                    this.Update_IsVirtualDisplayAdapter(obj.IsVirtualDisplayAdapter, phase);
                    this.Update_DedicatedMemoryBytes(obj.DedicatedMemoryBytes, phase);
                }
            }
    
            this.Update_Privilix_App_Views_DashboardPage_M_GpuDetail_3912934761(phase);
            CompleteUpdate(phase);
        }
        // Update (1 << 0) phase
        private void Update_Name(global::System.String obj, int phase)
        {
            // Writes Name to obj22 only for the unphased mask or phase 0; the string goes to the
            // setter unchanged, null included.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj22, obj, null);
            }
        }
        private void Update_IsVirtualDisplayAdapter(global::System.Boolean obj, int phase)
        {
            // The flag is not written to any element; its only effect is to queue the GpuDetail
            // computation that uses it.
            this.Update_Privilix_App_Views_DashboardPage_M_GpuDetail_3912934761(phase);
        }
        private void Update_DedicatedMemoryBytes(global::System.Int64 obj, int phase)
        {
            // The byte count is not shown directly; it reaches obj23 only through GpuDetail.
            this.Update_Privilix_App_Views_DashboardPage_M_GpuDetail_3912934761(phase);
        }

        private void Update_Privilix_App_Views_DashboardPage_M_GpuDetail_3912934761(int phase)
        {
            // Stores the invoke method under a fixed key, replacing any entry already there, so
            // repeated requests within one update collapse into one run.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_GpuDetail_3912934761"] = Invoke_Privilix_App_Views_DashboardPage_M_GpuDetail_3912934761;
            }
        }

        /// <summary>
        /// Holds a weak reference to the GpuInfo binding object so that tracking does not keep it
        /// alive.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private class DashboardPage_obj21_BindingsTracking
        {
            private global::System.WeakReference<DashboardPage_obj21_Bindings> weakRefToBindingObj; 

            public DashboardPage_obj21_BindingsTracking(DashboardPage_obj21_Bindings obj)
            {
                // The reference is set once here and cleared only by TryGetBindingObject after the
                // target is gone.
                weakRefToBindingObj = new global::System.WeakReference<DashboardPage_obj21_Bindings>(obj);
            }

            /// <summary>
            /// Returns the live binding object, or null after collection, in which case it also
            /// drops the weak reference and calls ReleaseAllListeners.
            /// </summary>
            public DashboardPage_obj21_Bindings TryGetBindingObject()
            {
                DashboardPage_obj21_Bindings bindingObject = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObject);
                    if (bindingObject == null)
                    {
                        weakRefToBindingObj = null;
                        ReleaseAllListeners();
                    }
                }
                return bindingObject;
            }

            /// <summary>
            /// There are no stored listeners, so calls from SetDataRoot, Recycle and StopTracking
            /// have no effect.
            /// </summary>
            public void ReleaseAllListeners()
            {
            }
        }
    }

    /// <summary>
    /// Binds one VolumeInfo item to a template rooted at a StackPanel (connection 51): UsedFraction
    /// drives the ProgressBar's Value and, through Formatters.UsageBrush, its Foreground; Root and
    /// Label go straight to two TextBlocks; the other texts and the Border background come from
    /// formatters and page helpers.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_DashboardPage_DashboardPage_obj51_BindingsWinRTTypeDetails))]
    private class DashboardPage_obj51_Bindings : Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDashboardPage_Bindings
    {
        /// <summary>
        /// The VolumeInfo currently shown; changed only by SetDataRoot and read by the TryGet_
        /// helpers when the queued computed values run.
        /// </summary>
        private global::Privilix.Core.Models.VolumeInfo dataRoot;

        /// <summary>
        /// True after a full Update or a phase-0 ProcessBindings call; StopTracking clears it so
        /// that Initialize rebinds.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Bit 31, int.MinValue as an int; it passes every (phase &amp; (NOT_PHASED | 1)) != 0
        /// gate, so unphased updates write everything.
        /// </summary>
        private const int NOT_PHASED = (1 << 31);

        private const int DATA_CHANGED = (1 << 30);

        /// <summary>
        /// Makes sure the DataContextChanged handler is detached from the StackPanel only on the
        /// first phase-0 call.
        /// </summary>
        private bool removedDataContextHandler = false;
        /// <summary>
        /// The root StackPanel is held only weakly, so its Target may be null when ProcessBindings
        /// reads it.
        /// </summary>
        private global::System.WeakReference obj51;
        /// <summary>
        /// Its Value is UsedFraction as is, and its Foreground comes from
        /// Formatters.UsageBrush(UsedFraction).
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.ProgressBar obj52;
        /// <summary>
        /// Shows Formatters.VolumeUsage(UsedBytes, TotalBytes).
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj53;
        /// <summary>
        /// Shows DashboardPage.FreeText(FreeBytes).
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj54;
        /// <summary>
        /// Shows Root directly.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj55;
        /// <summary>
        /// Shows Label directly.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj56;
        /// <summary>
        /// Its Background comes from DashboardPage.FsBrush(FileSystem).
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.Border obj57;
        /// <summary>
        /// Shows Formatters.FileSystem(FileSystem).
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj58;
        private DashboardPage_obj51_BindingsTracking bindingsTracking;

        private delegate void InvokeFunctionDelegate(int phase);

        /// <summary>
        /// Holds at most five entries, one per computed binding key; repeated queuing within one
        /// update replaces the entry instead of adding one.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate > PendingFunctionBindings = 
            new System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate >();
        public DashboardPage_obj51_Bindings()
        {
            bindingsTracking = new DashboardPage_obj51_BindingsTracking(this);
        }

        // IComponentConnector

        public void Connect(int connectionId, object target)
        {
            // Stores each element under its connection id; ids outside 51 to 58 are ignored.
            switch(connectionId)
            {
                case 51:
                    {
                        // Only the root is wrapped in a WeakReference; the other elements are kept
                        // as plain references.
                        this.obj51 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target));
                    }
                    break;
                case 52:
                    {
                        this.obj52 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                    }
                    break;
                case 53:
                    {
                        this.obj53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                case 54:
                    {
                        this.obj54 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                case 55:
                    {
                        this.obj55 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                case 56:
                    {
                        this.obj56 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                case 57:
                    {
                        this.obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    }
                    break;
                case 58:
                    {
                        this.obj58 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            // No element here needs its own connector, so null is returned for every id.
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }

        public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            // A null new data context is rejected by SetDataRoot, so the volume display keeps its
            // current values.
            if (SetDataRoot(args.NewValue))
            {
                Update();
            }
        }

        public bool ProcessBinding(uint phase)
        {
            // Only the ContainerContentChangingEventArgs path is supported; this overload always
            // throws.
            throw new global::System.NotSupportedException();
        }

        public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            // The returned phase is always -1, so the list is not asked to call back for a later
            // phase.
            int nextPhase = -1;
            ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
            return nextPhase;
        }

        public void ResetTemplate()
        {
            // Releases tracking only; dataRoot and the element values stay until the next bind.
            Recycle();
        }

        public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
        {
            // Phase 0 replaces dataRoot and marks the bindings initialized; any phase then runs
            // Update_ with 1 << phase, and only phase 0 gives a mask (1) that passes the gates.
            nextPhase = -1;
            if (phase == (0))
            {            
                nextPhase = -1;
                this.SetDataRoot(item);
                if (!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    // The weak Target is checked, because the StackPanel may already have been
                    // collected.
                    var element = this.obj51.Target as global::Microsoft.UI.Xaml.Controls.StackPanel;
                    if (element != null)
                    {
                        element.DataContextChanged -= this.DataContextChangedHandler;
                    }
                }
                initialized = true;
            }

             // Direct writes use this cast item, while the queued computed values read dataRoot
             // through TryGet_.
             Update_(global::WinRT.CastExtensions.As<global::Privilix.Core.Models.VolumeInfo>(item), 1 << phase);
        }

        public void Recycle()
        {
            bindingsTracking.ReleaseAllListeners();
        }

        // 
        // Initialize Component by updating all Bindings.
        //
        // IDashboardPage_Bindings
        public void Initialize()
        {
            // Runs a full update only if nothing has bound yet, or after StopTracking.
            if (!this.initialized)
            {
                Update();
            }
        }
        
        public void Update()
        {
            // NOT_PHASED passes all gates, so all seven direct and computed element values are
            // refreshed from dataRoot.
            this.Update_(this.dataRoot, NOT_PHASED);
            this.initialized = true;
        }

        public void StopTracking()
        {
            bindingsTracking.ReleaseAllListeners();
            // With initialized cleared, the next Initialize call runs a full Update again.
            this.initialized = false;
        }

        public void DisconnectUnloadedObject(int connectionId)
        {
            // None of the connected elements can be unloaded, so any id is rejected with an
            // exception.
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        /// <summary>
        /// Only a non-null value replaces dataRoot and returns true; null keeps the previous volume
        /// and returns false, so DataContextChangedHandler skips its Update.
        /// </summary>
        public bool SetDataRoot(object newDataRoot)
        {
            bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
                this.dataRoot = global::WinRT.CastExtensions.As<global::Privilix.Core.Models.VolumeInfo>(newDataRoot);
                return true;
            }
            return false;
        }

        // Update methods for each path node used in binding steps.        
        private bool TryGet_UsedFraction(out global::System.Double val)
        {
            // Reads UsedFraction from dataRoot; with no item it returns false with val 0.0, so
            // UsageBrush is not applied.
            global::Privilix.Core.Models.VolumeInfo obj;
            if (TryGet_(out obj) && obj != default)
            {
                val = (global::System.Double)(obj.UsedFraction);
                return true;
            }
            val = default;
            return false;
        }
        /// <summary>
        /// Always reports success and returns dataRoot as it is, possibly null; each caller does
        /// its own null check.
        /// </summary>
        private bool TryGet_(out global::Privilix.Core.Models.VolumeInfo val)
        {
            val = (global::Privilix.Core.Models.VolumeInfo) this.dataRoot;
            return true;
        }
        private bool TryGet_UsedBytes(out global::System.Int64 val)
        {
            // Same pattern for UsedBytes: false and 0 when there is no item.
            global::Privilix.Core.Models.VolumeInfo obj;
            if (TryGet_(out obj) && obj != default)
            {
                val = (global::System.Int64)(obj.UsedBytes);
                return true;
            }
            val = default;
            return false;
        }
        private bool TryGet_TotalBytes(out global::System.Int64 val)
        {
            // Same pattern for TotalBytes: false and 0 when there is no item.
            global::Privilix.Core.Models.VolumeInfo obj;
            if (TryGet_(out obj) && obj != default)
            {
                val = (global::System.Int64)(obj.TotalBytes);
                return true;
            }
            val = default;
            return false;
        }
        private bool TryGet_FreeBytes(out global::System.Int64 val)
        {
            // Same pattern for FreeBytes: false and 0 when there is no item.
            global::Privilix.Core.Models.VolumeInfo obj;
            if (TryGet_(out obj) && obj != default)
            {
                val = (global::System.Int64)(obj.FreeBytes);
                return true;
            }
            val = default;
            return false;
        }
        private bool TryGet_FileSystem(out global::Privilix.Core.Models.FileSystemKind val)
        {
            // Same pattern for FileSystem: false and the enum's default value when there is no
            // item.
            global::Privilix.Core.Models.VolumeInfo obj;
            if (TryGet_(out obj) && obj != default)
            {
                val = (global::Privilix.Core.Models.FileSystemKind)(obj.FileSystem);
                return true;
            }
            val = default;
            return false;
        }

        // Update methods for each path node used in binding steps.
        private void Invoke_Privilix_App_Helpers_Formatters_M_UsageBrush_2177974013(int phase)
        {
            // Formatters.UsageBrush gets the raw UsedFraction; its brush goes to obj52.Foreground,
            // while Update_UsedFraction writes the same fraction to Value.
            global::System.Double bindgettime_usedFraction;
            if (!TryGet_UsedFraction(out bindgettime_usedFraction)) 
            { 
                return ; 
            }
            global::Microsoft.UI.Xaml.Media.Brush result = global::Privilix.App.Helpers.Formatters.UsageBrush(bindgettime_usedFraction);
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj52, result, null);
            }
        }
        private void Invoke_Privilix_App_Helpers_Formatters_M_VolumeUsage_2511390097(int phase)
        {
            // Both UsedBytes and TotalBytes must be readable before Formatters.VolumeUsage is
            // called; with no item the first read fails and obj53 keeps its old text.
            global::System.Int64 bindgettime_usedBytes;
            if (!TryGet_UsedBytes(out bindgettime_usedBytes)) 
            { 
                return ; 
            }
            global::System.Int64 bindgettime_totalBytes;
            if (!TryGet_TotalBytes(out bindgettime_totalBytes)) 
            { 
                return ; 
            }
            global::System.String result = global::Privilix.App.Helpers.Formatters.VolumeUsage(bindgettime_usedBytes, bindgettime_totalBytes);
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj53, result, null);
            }
        }
        private void Invoke_Privilix_App_Views_DashboardPage_M_FreeText_2296417225(int phase)
        {
            // With no item, FreeText is not called and obj54 keeps its old text.
            global::System.Int64 bindgettime_freeBytes;
            if (!TryGet_FreeBytes(out bindgettime_freeBytes)) 
            { 
                return ; 
            }
            global::System.String result = global::Privilix.App.Views.DashboardPage.FreeText(bindgettime_freeBytes);
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj54, result, null);
            }
        }
        private void Invoke_Privilix_App_Views_DashboardPage_M_FsBrush_2475665815(int phase)
        {
            // FileSystem is read separately here and in the Formatters.FileSystem binding, so each
            // computed value fetches its own copy from dataRoot.
            global::Privilix.Core.Models.FileSystemKind bindgettime_fileSystem;
            if (!TryGet_FileSystem(out bindgettime_fileSystem)) 
            { 
                return ; 
            }
            // The brush from FsBrush goes to the Border's Background instead of to a text element.
            global::Microsoft.UI.Xaml.Media.Brush result = global::Privilix.App.Views.DashboardPage.FsBrush(bindgettime_fileSystem);
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(this.obj57, result, null);
            }
        }
        private void Invoke_Privilix_App_Helpers_Formatters_M_FileSystem_2475665815(int phase)
        {
            global::Privilix.Core.Models.FileSystemKind bindgettime_fileSystem;
            if (!TryGet_FileSystem(out bindgettime_fileSystem)) 
            { 
                return ; 
            }
            // The same FileSystemKind value that picks the Border brush is turned into text for
            // obj58.
            global::System.String result = global::Privilix.App.Helpers.Formatters.FileSystem(bindgettime_fileSystem);
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj58, result, null);
            }
        }

        // Update the entire state of the data template and call any bindings.
        private void CompleteUpdate(int phase)
        {
            // Swapping in a fresh map before the loop keeps any binding queued during the run out
            // of the map being enumerated.
            global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> functionBindingsClone =
                PendingFunctionBindings;
            PendingFunctionBindings =
                new System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate >();
            
            //
            // These write the bits that were cloned and queued in the Function bindings map
            // completely out of order and lack the proper pathway to guarantee that the UI 
            // property will be set in the correct order, ideally the update order would be
            // determined at compile time based on the order of the bindings in the XBF.
            //
            foreach( InvokeFunctionDelegate fn in functionBindingsClone.Values)
            {
                // Each of the up to five queued functions runs once with the mask handed to
                // CompleteUpdate.
                fn(phase);
            }    
        }
        // Update the entire state for a single data template binding for this template.
        private void Update_(global::Privilix.Core.Models.VolumeInfo obj, int phase)
        {
            // A null item skips all direct writes, but the five computed bindings below are still
            // queued and run against dataRoot.
            if (obj != default)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // UsedFraction is written to Value at once, while its brush waits until
                    // CompleteUpdate runs the queue.
                    this.Update_UsedFraction(obj.UsedFraction, phase);
                    this.Update_UsedBytes(obj.UsedBytes, phase);
                    this.Update_TotalBytes(obj.TotalBytes, phase);
                    this.Update_FreeBytes(obj.FreeBytes, phase);
                    // Root and Label have no computed bindings; they are written straight to obj55
                    // and obj56.
                    this.Update_Root(obj.Root, phase);
                    this.Update_Label(obj.Label, phase);
                    this.Update_FileSystem(obj.FileSystem, phase);
                }
            }
    
            // With an item, the steps above already queued UsageBrush once, VolumeUsage twice, and
            // FreeText, FsBrush and FileSystem once each; these five calls add one more each, 11
            // requests in all, which collapse to 5 map entries and 5 runs.
            this.Update_Privilix_App_Helpers_Formatters_M_UsageBrush_2177974013(phase);
            this.Update_Privilix_App_Helpers_Formatters_M_VolumeUsage_2511390097(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_FreeText_2296417225(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_FsBrush_2475665815(phase);
            this.Update_Privilix_App_Helpers_Formatters_M_FileSystem_2475665815(phase);
            // Runs the queued computed bindings after every direct write of this update is done.
            CompleteUpdate(phase);
        }
        // Update (1 << 0) phase
        private void Update_UsedFraction(global::System.Double obj, int phase)
        {
            // The brush is queued before Value is written, so the brush is applied after the Value
            // write; UsedFraction is passed unconverted, for example 0.42 becomes Value 0.42.
            this.Update_Privilix_App_Helpers_Formatters_M_UsageBrush_2177974013(phase);
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj52, obj);
            }
        }

        private void Update_Privilix_App_Helpers_Formatters_M_UsageBrush_2177974013(int phase)
        {
            // Queues UsageBrush under its fixed key, replacing any earlier entry in this update.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_UsageBrush_2177974013"] = Invoke_Privilix_App_Helpers_Formatters_M_UsageBrush_2177974013;
            }
        }

        private void Update_UsedBytes(global::System.Int64 obj, int phase)
        {
            // UsedBytes is not shown by itself; it reaches obj53 only through VolumeUsage.
            this.Update_Privilix_App_Helpers_Formatters_M_VolumeUsage_2511390097(phase);
        }
        private void Update_TotalBytes(global::System.Int64 obj, int phase)
        {
            // TotalBytes queues the same VolumeUsage key as UsedBytes, so a change to either one
            // recomputes the combined text once.
            this.Update_Privilix_App_Helpers_Formatters_M_VolumeUsage_2511390097(phase);
        }

        private void Update_Privilix_App_Helpers_Formatters_M_VolumeUsage_2511390097(int phase)
        {
            // Queues VolumeUsage under its fixed key; the second and third requests in an update
            // just replace the first.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VolumeUsage_2511390097"] = Invoke_Privilix_App_Helpers_Formatters_M_VolumeUsage_2511390097;
            }
        }

        private void Update_FreeBytes(global::System.Int64 obj, int phase)
        {
            // FreeBytes reaches obj54 only through FreeText.
            this.Update_Privilix_App_Views_DashboardPage_M_FreeText_2296417225(phase);
        }

        private void Update_Privilix_App_Views_DashboardPage_M_FreeText_2296417225(int phase)
        {
            // Queues FreeText under its fixed key for the unphased mask or phase 0.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_FreeText_2296417225"] = Invoke_Privilix_App_Views_DashboardPage_M_FreeText_2296417225;
            }
        }

        private void Update_Root(global::System.String obj, int phase)
        {
            // Writes Root to obj55 only for the unphased mask or phase 0.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj55, obj, null);
            }
        }
        private void Update_Label(global::System.String obj, int phase)
        {
            // Writes Label to obj56 only for the unphased mask or phase 0.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj56, obj, null);
            }
        }
        private void Update_FileSystem(global::Privilix.Core.Models.FileSystemKind obj, int phase)
        {
            // One FileSystem value feeds two computed bindings, the Border brush and the text, and
            // both are queued here.
            this.Update_Privilix_App_Views_DashboardPage_M_FsBrush_2475665815(phase);
            this.Update_Privilix_App_Helpers_Formatters_M_FileSystem_2475665815(phase);
        }

        private void Update_Privilix_App_Views_DashboardPage_M_FsBrush_2475665815(int phase)
        {
            // Queues FsBrush under its fixed key for the unphased mask or phase 0.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_FsBrush_2475665815"] = Invoke_Privilix_App_Views_DashboardPage_M_FsBrush_2475665815;
            }
        }

        private void Update_Privilix_App_Helpers_Formatters_M_FileSystem_2475665815(int phase)
        {
            // Queues the Formatters.FileSystem text under its fixed key for the unphased mask or
            // phase 0.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_FileSystem_2475665815"] = Invoke_Privilix_App_Helpers_Formatters_M_FileSystem_2475665815;
            }
        }

        /// <summary>
        /// Holds a weak reference to the VolumeInfo binding object so that tracking does not keep
        /// it alive.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private class DashboardPage_obj51_BindingsTracking
        {
            private global::System.WeakReference<DashboardPage_obj51_Bindings> weakRefToBindingObj; 

            public DashboardPage_obj51_BindingsTracking(DashboardPage_obj51_Bindings obj)
            {
                // Set once here; only TryGetBindingObject clears it, after the target is gone.
                weakRefToBindingObj = new global::System.WeakReference<DashboardPage_obj51_Bindings>(obj);
            }

            /// <summary>
            /// Returns the live binding object, or null after collection, in which case it also
            /// drops the weak reference and calls ReleaseAllListeners.
            /// </summary>
            public DashboardPage_obj51_Bindings TryGetBindingObject()
            {
                DashboardPage_obj51_Bindings bindingObject = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObject);
                    if (bindingObject == null)
                    {
                        weakRefToBindingObj = null;
                        ReleaseAllListeners();
                    }
                }
                return bindingObject;
            }

            /// <summary>
            /// There are no stored listeners, so calls from SetDataRoot, Recycle and StopTracking
            /// have no effect.
            /// </summary>
            public void ReleaseAllListeners()
            {
            }
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_DashboardPage_DashboardPage_obj51_BindingsWinRTTypeDetails))]
    private partial class DashboardPage_obj71_Bindings : Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IDashboardPage_Bindings
    {
        /// <summary>
        /// The VmItemViewModel item this template shows.
        /// </summary>
        private global::Privilix.App.ViewModels.VmItemViewModel dataRoot;

        /// <summary>
        /// Tracks whether a full update or a phase-0 bind has already happened for this template.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Bit 31, int.MinValue as an int, the mask for updates that ignore phasing.
        /// </summary>
        private const int NOT_PHASED = (1 << 31);

        private const int DATA_CHANGED = (1 << 30);

        /// <summary>
        /// Makes sure the DataContextChanged handler on the root element is detached only once.
        /// </summary>
        private bool removedDataContextHandler = false;
        /// <summary>
        /// The root element is held only weakly, so its Target has to be null-checked when read.
        /// </summary>
        private global::System.WeakReference obj71;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj72;
        private global::Microsoft.UI.Xaml.Controls.ProgressBar obj73;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj74;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj75;
        /// <summary>
        /// The template's only FontIcon; the others connected here are two TextBlocks, a
        /// ProgressBar and a third TextBlock.
        /// </summary>
        private global::Microsoft.UI.Xaml.Controls.FontIcon obj76;
        /// <summary>
        /// Tracking helper created in the constructor with a weak reference back to this object.
        /// </summary>
        private DashboardPage_obj71_BindingsTracking bindingsTracking;

        /// <summary>
        /// Computed bindings waiting to run, keyed by name, so repeated requests within one update
        /// collapse into a single entry.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate > PendingFunctionBindings = 
            new System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate >();
        public DashboardPage_obj71_Bindings()
        {
            // The tracking object gets a weak reference to this binding object, so it does not
            // keep it alive.
            bindingsTracking = new DashboardPage_obj71_BindingsTracking(this);
        }
    }
};
