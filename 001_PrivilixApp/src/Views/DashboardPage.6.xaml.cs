/*
 * Pushes changes from the dashboard view model and from its metrics, job, alert and torrent
 * sources into the page's bound elements. A tracking object subscribes to PropertyChanged on each
 * source. It maps the changed property name to an Update_ method on the bindings object and then
 * calls CompleteUpdate once per event. Plain values such as the headline, the total count and the
 * history series are written straight to their elements. Values that feed a formatting function
 * only queue that function's delegate in PendingFunctionBindings under its name, so one input can
 * mark several displays and several inputs can mark the same display. The tracker holds the
 * bindings object only weakly and drops its subscriptions once that object is gone.
 */
namespace Privilix.App.Views;

public sealed partial class DashboardPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    private partial class DashboardPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, DashboardPage.IDashboardPage_Bindings
    {
        /// <summary>
        /// Fans a change in assigned memory out to the three function bindings that read it: share
        /// text, assigned text and share. The new value is not forwarded; only the phase travels
        /// on, and each callee stores a delegate that carries no value of its own.
        /// </summary>
        private void Update_ViewModel_AssignedMemoryBytes(global::System.Int64 obj, int phase)
        {
            // Order among these three calls does not matter, because each one only records an
            // entry under its own key and displays nothing itself.
            this.Update_Privilix_App_Views_DashboardPage_M_ShareText_689104714(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_AssignedText_2446173001(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_Share_689104714(phase);
            return;
        }

        /// <summary>
        /// Memory total feeds the share text and share entries, which AssignedMemoryBytes also
        /// queues, and the memory caption, which MemoryFraction also queues. A pass that changes
        /// both assigned and total memory writes the same ShareText and Share keys from both paths.
        /// </summary>
        private void Update_ViewModel_Metrics_MemoryTotalBytes(global::System.Int64 obj, int phase)
        {
            this.Update_Privilix_App_Views_DashboardPage_M_ShareText_689104714(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_Share_689104714(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_MemoryCaption_3909695937(phase);
            return;
        }

        /// <summary>
        /// Each function-binding updater below follows this shape: a phase test, then a stored
        /// delegate. Nothing is displayed at this point.
        /// </summary>
        private void Update_Privilix_App_Views_DashboardPage_M_ShareText_689104714(int phase)
        {
            // The test passes when phase shares any bit with NOT_PHASED, DATA_CHANGED or bit 0.
            // The mask includes DATA_CHANGED, the phase that every PropertyChanged handler in this
            // file passes, so change notifications reach the queue.
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                // The Invoke_ method is stored, not called, and its key is the method's own name
                // suffix. Several inputs that touch ShareText therefore all address the same key
                // instead of each naming a separate entry.
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_ShareText_689104714"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_ShareText_689104714);
            }
            return;
        }

        /// <summary>
        /// Queued only from the assigned-memory path, so a change in memory total does not touch
        /// this entry.
        /// </summary>
        private void Update_Privilix_App_Views_DashboardPage_M_AssignedText_2446173001(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_AssignedText_2446173001"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_AssignedText_2446173001);
            }
            return;
        }

        /// <summary>
        /// Shares its callers with ShareText: both are queued together from AssignedMemoryBytes and
        /// from MemoryTotalBytes.
        /// </summary>
        private void Update_Privilix_App_Views_DashboardPage_M_Share_689104714(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_Share_689104714"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_Share_689104714);
            }
            return;
        }

        /// <summary>
        /// The vCPU count drives the ratio text, the ratio meter and the CPU caption. Among the
        /// updaters shown, CpuCaption is queued from this method only, so CPU percent changes leave
        /// it alone.
        /// </summary>
        private void Update_ViewModel_AssignedVcpus(global::System.Int32 obj, int phase)
        {
            this.Update_Privilix_App_Views_DashboardPage_M_VcpuRatio_3451242219(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_RatioMeter_3451242219(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_CpuCaption_1228000695(phase);
            return;
        }

        /// <summary>
        /// Queued together with RatioMeter from AssignedVcpus only, so the ratio text and meter are
        /// always marked in the same pass.
        /// </summary>
        private void Update_Privilix_App_Views_DashboardPage_M_VcpuRatio_3451242219(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_VcpuRatio_3451242219"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_VcpuRatio_3451242219);
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_VcpuRatio_3451242219"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_VcpuRatio_3451242219);
            }
            return;
        }

        private void Update_Privilix_App_Views_DashboardPage_M_RatioMeter_3451242219(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_RatioMeter_3451242219"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_RatioMeter_3451242219);
            }
            return;
        }

        /// <summary>
        /// Memory in use reaches the display only through the bytes text function. It does not feed
        /// the fraction, caption or share entries, which are queued from other inputs.
        /// </summary>
        private void Update_ViewModel_Metrics_MemoryInUseBytes(global::System.Int64 obj, int phase)
        {
            this.Update_Privilix_App_Views_DashboardPage_M_BytesText_136971981(phase);
            return;
        }

        private void Update_Privilix_App_Views_DashboardPage_M_BytesText_136971981(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_BytesText_136971981"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_BytesText_136971981);
            }
            return;
        }

        /// <summary>
        /// The fraction feeds both the memory caption and the fraction text. Because
        /// MemoryTotalBytes also queues the caption, either change marks it.
        /// </summary>
        private void Update_ViewModel_Metrics_MemoryFraction(global::System.Double obj, int phase)
        {
            this.Update_Privilix_App_Views_DashboardPage_M_MemoryCaption_3909695937(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_FractionText_1075972638(phase);
            return;
        }

        private void Update_Privilix_App_Views_DashboardPage_M_MemoryCaption_3909695937(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_MemoryCaption_3909695937"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_MemoryCaption_3909695937);
            }
            return;
        }

        /// <summary>
        /// The memory history series goes straight to the Sparkline held in obj97 rather than
        /// through a queued function.
        /// </summary>
        private void Update_ViewModel_Metrics_MemoryHistory(global::System.Collections.ObjectModel.ObservableCollection<global::System.Double> obj, int phase)
        {
            // Unlike the text bindings, this mask leaves out DATA_CHANGED, so Values is reassigned
            // only on phases that carry NOT_PHASED or bit 0.
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                // The same collection instance is handed over. This setter does not run again when
                // items are added to that collection, only when this method is called with a
                // passing phase.
                XamlBindingSetters.Set_Privilix_App_Controls_Sparkline_Values(this.obj97, obj, null);
            }
            return;
        }

        /// <summary>
        /// CPU percent is shown only through PercentText. The CPU caption is queued from
        /// AssignedVcpus, not from here.
        /// </summary>
        private void Update_ViewModel_Metrics_CpuPercent(global::System.Double obj, int phase)
        {
            this.Update_Privilix_App_Views_DashboardPage_M_PercentText_770202796(phase);
            return;
        }

        private void Update_Privilix_App_Views_DashboardPage_M_PercentText_770202796(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_PercentText_770202796"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_PercentText_770202796);
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_PercentText_770202796"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_PercentText_770202796);
            }
            return;
        }

        private void Update_Privilix_App_Views_DashboardPage_M_CpuCaption_1228000695(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_CpuCaption_1228000695"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_CpuCaption_1228000695);
            }
            return;
        }

        /// <summary>
        /// Mirrors MemoryHistory for the CPU series: it targets obj100 and uses the same narrower
        /// phase mask without DATA_CHANGED.
        /// </summary>
        private void Update_ViewModel_Metrics_CpuHistory(global::System.Collections.ObjectModel.ObservableCollection<global::System.Double> obj, int phase)
        {
            if ((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Privilix_App_Controls_Sparkline_Values(this.obj100, obj, null);
            }
            return;
        }

        /// <summary>
        /// Queues the network text function under its own key whenever the phase test passes. No
        /// value is read here.
        /// </summary>
        private void Update_Privilix_App_Views_DashboardPage_M_NetworkText_2663230453(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_NetworkText_2663230453"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_NetworkText_2663230453);
            }
            return;
        }

        private void Update_Privilix_App_Views_DashboardPage_M_FractionText_1075972638(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_FractionText_1075972638"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_FractionText_1075972638);
            }
            return;
        }

        /// <summary>
        /// Total count skips the function queue and is written directly, as text, into the Run held
        /// in obj112.
        /// </summary>
        private void Update_ViewModel_TotalCount(global::System.Int32 obj, int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                // int.ToString uses the current culture, so 12 becomes "12" and a negative value
                // takes that culture's minus sign.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj112, obj.ToString(), null);
            }
            return;
        }

        /// <summary>
        /// CanElevate is not written to an element directly; only the VisibleIf function entry from
        /// the Formatters helpers is queued.
        /// </summary>
        private void Update_ViewModel_CanElevate(global::System.Boolean obj, int phase)
        {
            this.Update_Privilix_App_Helpers_Formatters_M_VisibleIf_998254215(phase);
            return;
        }

        private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_998254215(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_998254215"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_998254215);
            }
            return;
        }

        private void Update_ViewModel_Headline(global::System.String obj, int phase)
        {
            // The headline string is set on obj118's Text as given, including null if the view
            // model reports none.
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj118, obj, null);
            }
            return;
        }

        /// <summary>
        /// Mode fans out to three entries: two from the Formatters helpers (brush and foreground)
        /// and one page function (mode text). Each mode change therefore queues all three in one
        /// pass.
        /// </summary>
        private void Update_ViewModel_Mode(global::Privilix.Core.Models.HostMode obj, int phase)
        {
            this.Update_Privilix_App_Helpers_Formatters_M_ModeBrush_1192965006(phase);
            this.Update_Privilix_App_Helpers_Formatters_M_ModeForeground_1192965006(phase);
            this.Update_Privilix_App_Views_DashboardPage_M_ModeText_1192965006(phase);
            return;
        }

        private void Update_Privilix_App_Helpers_Formatters_M_ModeBrush_1192965006(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_ModeBrush_1192965006"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Helpers_Formatters_M_ModeBrush_1192965006);
            }
            return;
        }

        /// <summary>
        /// Its key is independent of CpuCaption's, so queuing one never marks the other.
        /// </summary>
        private void Update_Privilix_App_Views_DashboardPage_M_CpuChip_2736124961(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_CpuChip_2736124961"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_CpuChip_2736124961);
            }
            return;
        }

        private void Update_Privilix_App_Helpers_Formatters_M_ModeForeground_1192965006(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_ModeForeground_1192965006"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Helpers_Formatters_M_ModeForeground_1192965006);
                PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_ModeForeground_1192965006"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Helpers_Formatters_M_ModeForeground_1192965006);
            }
            return;
        }

        private void Update_Privilix_App_Views_DashboardPage_M_ModeText_1192965006(int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                PendingFunctionBindings["Privilix_App_Views_DashboardPage_M_ModeText_1192965006"] = new InvokeFunctionDelegate(this.Invoke_Privilix_App_Views_DashboardPage_M_ModeText_1192965006);
            }
            return;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private partial class DashboardPage_obj1_BindingsTracking
        {
            /// <summary>
            /// Held weakly so that the subscriptions below, which live on the view model and the
            /// services, do not keep the bindings object alive. Once that object is collected, the
            /// next event finds the target gone and tears the subscriptions down.
            /// </summary>
            private global::System.WeakReference<DashboardPage.DashboardPage_obj1_Bindings> weakRefToBindingObj;
            /// <summary>
            /// Each cache_ field remembers the instance currently subscribed to for one source.
            /// UpdateChildListeners_ compares against it by reference, detaches from the old
            /// instance and avoids subscribing twice.
            /// </summary>
            private global::Privilix.App.ViewModels.DashboardViewModel cache_ViewModel;
            private global::Privilix.App.Services.HostMetricsService cache_ViewModel_Metrics;
            private global::Privilix.App.Services.JobService cache_Jobs;
            private global::Privilix.App.Services.AlertService cache_Alerts;
            private global::Privilix.App.ViewModels.TorrentsViewModel cache_Torrents;
            private global::Privilix.App.Services.PlatformService cache_Platform;

            public DashboardPage_obj1_BindingsTracking(DashboardPage.DashboardPage_obj1_Bindings obj)
            {
                // Only the weak reference is stored; no event is subscribed until an
                // UpdateChildListeners_ method is called.
                this.weakRefToBindingObj = new global::System.WeakReference<DashboardPage.DashboardPage_obj1_Bindings>(obj);
                return;
            }

            /// <summary>
            /// Returns the live bindings object, or null once it has been collected. A null result
            /// is final: the reference is cleared, so later calls return null at once without
            /// repeating the cleanup.
            /// </summary>
            public DashboardPage.DashboardPage_obj1_Bindings TryGetBindingObject()
            {
                DashboardPage.DashboardPage_obj1_Bindings bindingObject = null;
                bool hasRef = this.weakRefToBindingObj != null;
                if (hasRef)
                {
                    this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                    // A missing target means the bindings object is gone, and keeping the
                    // subscriptions would only route events into a dead end.
                    bool shouldCleanUp = bindingObject == null;
                    if (shouldCleanUp)
                    {
                        this.weakRefToBindingObj = null;
                        // Detaches from every source so that the view model and services stop
                        // calling into a tracker whose bindings are gone.
                        this.ReleaseAllListeners();
                    }
                }
                return bindingObject;
            }

            /// <summary>
            /// Detaches all source subscriptions at once. TryGetBindingObject calls it when the
            /// weak target has been collected.
            /// </summary>
            public void ReleaseAllListeners()
            {
                // Passing null to an UpdateChildListeners_ method detaches the handler from the
                // cached instance and leaves the cache null, so later events from that instance no
                // longer arrive here.
                this.UpdateChildListeners_ViewModel(null);
                this.UpdateChildListeners_ViewModel_Metrics(null);
                this.UpdateChildListeners_Jobs(null);
                this.UpdateChildListeners_Alerts(null);
                this.UpdateChildListeners_Torrents(null);
                this.UpdateChildListeners_Platform(null);
                return;
            }

            /// <summary>
            /// Routes one view-model change to the matching Update_ViewModel_ method with phase
            /// DATA_CHANGED, then finishes with a single CompleteUpdate for the whole event.
            /// </summary>
            public void PropertyChanged_ViewModel(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Getting the bindings first means that an event arriving after the bindings were
                // collected does nothing except trigger the cleanup inside TryGetBindingObject.
                DashboardPage_obj1_Bindings bindings = this.TryGetBindingObject();
                bool hasBindings = bindings != null;
                if (hasBindings)
                {
                    string propName = e.PropertyName;
                    // The as-cast yields null for a sender of another type. In that case no
                    // property is read, but CompleteUpdate below still runs.
                    global::Privilix.App.ViewModels.DashboardViewModel typedSender = sender as global::Privilix.App.ViewModels.DashboardViewModel;
                    bool hasTypedSender = typedSender != null;
                    // A null or empty property name is the INotifyPropertyChanged signal that any
                    // property may have changed, so all eighteen bound view-model properties are
                    // read again.
                    if (global::System.String.IsNullOrEmpty(propName))
                    {
                        if (hasTypedSender)
                        {
                            bindings.Update_ViewModel_ShowCapabilityBar(typedSender.ShowCapabilityBar, DATA_CHANGED);
                            bindings.Update_ViewModel_CapabilityIsWarning(typedSender.CapabilityIsWarning, DATA_CHANGED);
                            bindings.Update_ViewModel_CapabilityTitle(typedSender.CapabilityTitle, DATA_CHANGED);
                            bindings.Update_ViewModel_CapabilityMessage(typedSender.CapabilityMessage, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics(typedSender.Metrics, DATA_CHANGED);
                            bindings.Update_ViewModel_ReplicatingCount(typedSender.ReplicatingCount, DATA_CHANGED);
                            bindings.Update_ViewModel_CheckpointTotal(typedSender.CheckpointTotal, DATA_CHANGED);
                            bindings.Update_ViewModel_OffCount(typedSender.OffCount, DATA_CHANGED);
                            bindings.Update_ViewModel_PausedCount(typedSender.PausedCount, DATA_CHANGED);
                            bindings.Update_ViewModel_SavedCount(typedSender.SavedCount, DATA_CHANGED);
                            bindings.Update_ViewModel_RunningCount(typedSender.RunningCount, DATA_CHANGED);
                            bindings.Update_ViewModel_HasRunning(typedSender.HasRunning, DATA_CHANGED);
                            // AssignedMemoryBytes and AssignedVcpus each fan out to three queued
                            // function entries, so a full refresh queues more keys than it has
                            // calls here.
                            bindings.Update_ViewModel_AssignedMemoryBytes(typedSender.AssignedMemoryBytes, DATA_CHANGED);
                            bindings.Update_ViewModel_AssignedVcpus(typedSender.AssignedVcpus, DATA_CHANGED);
                            bindings.Update_ViewModel_TotalCount(typedSender.TotalCount, DATA_CHANGED);
                            bindings.Update_ViewModel_CanElevate(typedSender.CanElevate, DATA_CHANGED);
                            bindings.Update_ViewModel_Headline(typedSender.Headline, DATA_CHANGED);
                            bindings.Update_ViewModel_Mode(typedSender.Mode, DATA_CHANGED);
                        }
                    }
                    else
                    {
                        // Names are matched exactly and case-sensitively; a name that differs only
                        // in case falls to default.
                        switch (propName)
                        {
                            case "ShowCapabilityBar":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_ShowCapabilityBar(typedSender.ShowCapabilityBar, DATA_CHANGED);
                                }
                                break;
                            case "CapabilityIsWarning":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_CapabilityIsWarning(typedSender.CapabilityIsWarning, DATA_CHANGED);
                                }
                                break;
                            case "CapabilityTitle":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_CapabilityTitle(typedSender.CapabilityTitle, DATA_CHANGED);
                                }
                                break;
                            case "CapabilityMessage":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_CapabilityMessage(typedSender.CapabilityMessage, DATA_CHANGED);
                                }
                                break;
                            case "Metrics":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics(typedSender.Metrics, DATA_CHANGED);
                                }
                                break;
                            case "ReplicatingCount":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_ReplicatingCount(typedSender.ReplicatingCount, DATA_CHANGED);
                                }
                                break;
                            case "CheckpointTotal":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_CheckpointTotal(typedSender.CheckpointTotal, DATA_CHANGED);
                                }
                                break;
                            case "OffCount":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_OffCount(typedSender.OffCount, DATA_CHANGED);
                                }
                                break;
                            case "PausedCount":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_PausedCount(typedSender.PausedCount, DATA_CHANGED);
                                }
                                break;
                            case "SavedCount":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_SavedCount(typedSender.SavedCount, DATA_CHANGED);
                                }
                                break;
                            case "RunningCount":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_RunningCount(typedSender.RunningCount, DATA_CHANGED);
                                }
                                break;
                            case "HasRunning":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_HasRunning(typedSender.HasRunning, DATA_CHANGED);
                                }
                                break;
                            case "AssignedMemoryBytes":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_AssignedMemoryBytes(typedSender.AssignedMemoryBytes, DATA_CHANGED);
                                }
                                break;
                            case "AssignedVcpus":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_AssignedVcpus(typedSender.AssignedVcpus, DATA_CHANGED);
                                }
                                break;
                            case "TotalCount":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_TotalCount(typedSender.TotalCount, DATA_CHANGED);
                                }
                                break;
                            case "CanElevate":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_CanElevate(typedSender.CanElevate, DATA_CHANGED);
                                }
                                break;
                            case "Headline":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Headline(typedSender.Headline, DATA_CHANGED);
                                }
                                break;
                            case "Mode":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Mode(typedSender.Mode, DATA_CHANGED);
                                }
                                break;
                            // An unrecognised name updates nothing but is still followed by
                            // CompleteUpdate.
                            default:
                                break;
                        }
                    }
                    // Runs once per event whichever branch was taken, after every entry for this
                    // change has been recorded.
                    bindings.CompleteUpdate(DATA_CHANGED);
                }
                return;
            }

            /// <summary>
            /// Switches the PropertyChanged subscription to a new view model. A repeat call with
            /// the same instance does nothing, so the handler is never added twice. For a different
            /// instance, the old one is detached before the new one is attached, and passing null
            /// leaves nothing subscribed.
            /// </summary>
            public void UpdateChildListeners_ViewModel(global::Privilix.App.ViewModels.DashboardViewModel obj)
            {
                bool bindingChanged = obj != cache_ViewModel;
                if (bindingChanged)
                {
                    bool isOldNull = cache_ViewModel == null;
                    if (!(isOldNull))
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= this.PropertyChanged_ViewModel;
                        // Cleared before obj is tested, so switching to null leaves no stale
                        // instance behind for the next comparison.
                        cache_ViewModel = null;
                    }
                    bool isNewNull = obj == null;
                    if (!(isNewNull))
                    {
                        cache_ViewModel = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel;
                    }
                }
                return;
            }

            /// <summary>
            /// Same dispatch as the view-model handler, applied to the metrics service. Each of its
            /// nine handled properties maps to one Update_ViewModel_Metrics_ method.
            /// </summary>
            public void PropertyChanged_ViewModel_Metrics(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                DashboardPage_obj1_Bindings bindings = this.TryGetBindingObject();
                bool hasBindings = bindings != null;
                if (hasBindings)
                {
                    string propName = e.PropertyName;
                    global::Privilix.App.Services.HostMetricsService typedSender = sender as global::Privilix.App.Services.HostMetricsService;
                    bool hasTypedSender = typedSender != null;
                    // A blank name refreshes all nine properties. The memory and CPU history
                    // collections are not among them, so they are not re-read from this handler.
                    if (global::System.String.IsNullOrEmpty(propName))
                    {
                        if (hasTypedSender)
                        {
                            bindings.Update_ViewModel_Metrics_Host(typedSender.Host, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics_NetworkInBytesPerSecond(typedSender.NetworkInBytesPerSecond, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics_NetworkOutBytesPerSecond(typedSender.NetworkOutBytesPerSecond, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics_DiskBytesPerSecond(typedSender.DiskBytesPerSecond, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics_DiskQueueLength(typedSender.DiskQueueLength, DATA_CHANGED);
                            // MemoryTotalBytes runs before MemoryInUseBytes and MemoryFraction.
                            // Since each of them only queues entries, this order does not change
                            // which keys end up queued.
                            bindings.Update_ViewModel_Metrics_MemoryTotalBytes(typedSender.MemoryTotalBytes, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics_MemoryInUseBytes(typedSender.MemoryInUseBytes, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics_MemoryFraction(typedSender.MemoryFraction, DATA_CHANGED);
                            bindings.Update_ViewModel_Metrics_CpuPercent(typedSender.CpuPercent, DATA_CHANGED);
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "Host":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_Host(typedSender.Host, DATA_CHANGED);
                                }
                                break;
                            case "NetworkInBytesPerSecond":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_NetworkInBytesPerSecond(typedSender.NetworkInBytesPerSecond, DATA_CHANGED);
                                }
                                break;
                            case "NetworkOutBytesPerSecond":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_NetworkOutBytesPerSecond(typedSender.NetworkOutBytesPerSecond, DATA_CHANGED);
                                }
                                break;
                            case "DiskBytesPerSecond":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_DiskBytesPerSecond(typedSender.DiskBytesPerSecond, DATA_CHANGED);
                                }
                                break;
                            case "DiskQueueLength":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_DiskQueueLength(typedSender.DiskQueueLength, DATA_CHANGED);
                                }
                                break;
                            case "MemoryTotalBytes":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_MemoryTotalBytes(typedSender.MemoryTotalBytes, DATA_CHANGED);
                                }
                                break;
                            case "MemoryInUseBytes":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_MemoryInUseBytes(typedSender.MemoryInUseBytes, DATA_CHANGED);
                                }
                                break;
                            case "MemoryFraction":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_MemoryFraction(typedSender.MemoryFraction, DATA_CHANGED);
                                }
                                break;
                            case "CpuPercent":
                                if (hasTypedSender)
                                {
                                    bindings.Update_ViewModel_Metrics_CpuPercent(typedSender.CpuPercent, DATA_CHANGED);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // One CompleteUpdate per metrics event, so a service that raises each property
                    // separately causes one completion per property.
                    bindings.CompleteUpdate(DATA_CHANGED);
                }
                return;
            }

            /// <summary>
            /// Same reference-compare swap as the view-model version, applied to the metrics
            /// service instance.
            /// </summary>
            public void UpdateChildListeners_ViewModel_Metrics(global::Privilix.App.Services.HostMetricsService obj)
            {
                bool bindingChanged = obj != cache_ViewModel_Metrics;
                if (bindingChanged)
                {
                    bool isOldNull = cache_ViewModel_Metrics == null;
                    if (!(isOldNull))
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_Metrics).PropertyChanged -= this.PropertyChanged_ViewModel_Metrics;
                        cache_ViewModel_Metrics = null;
                    }
                    bool isNewNull = obj == null;
                    if (!(isNewNull))
                    {
                        cache_ViewModel_Metrics = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel_Metrics;
                    }
                }
                return;
            }

            /// <summary>
            /// The job service exposes a single bound property, ActiveCount, so a blank name and
            /// the ActiveCount case do the same work.
            /// </summary>
            public void PropertyChanged_Jobs(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                DashboardPage_obj1_Bindings bindings = this.TryGetBindingObject();
                bool hasBindings = bindings != null;
                if (hasBindings)
                {
                    string propName = e.PropertyName;
                    global::Privilix.App.Services.JobService typedSender = sender as global::Privilix.App.Services.JobService;
                    bool hasTypedSender = typedSender != null;
                    if (global::System.String.IsNullOrEmpty(propName))
                    {
                        if (hasTypedSender)
                        {
                            bindings.Update_Jobs_ActiveCount(typedSender.ActiveCount, DATA_CHANGED);
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "ActiveCount":
                                if (hasTypedSender)
                                {
                                    bindings.Update_Jobs_ActiveCount(typedSender.ActiveCount, DATA_CHANGED);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // Runs even when sender is not a JobService or the name is unknown.
                    bindings.CompleteUpdate(DATA_CHANGED);
                }
                return;
            }

            /// <summary>
            /// Detach-then-attach swap for the job service, keyed on reference equality with
            /// cache_Jobs.
            /// </summary>
            public void UpdateChildListeners_Jobs(global::Privilix.App.Services.JobService obj)
            {
                bool bindingChanged = obj != cache_Jobs;
                if (bindingChanged)
                {
                    bool isOldNull = cache_Jobs == null;
                    if (!(isOldNull))
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_Jobs).PropertyChanged -= this.PropertyChanged_Jobs;
                        cache_Jobs = null;
                    }
                    bool isNewNull = obj == null;
                    if (!(isNewNull))
                    {
                        cache_Jobs = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Jobs;
                    }
                }
                return;
            }

            /// <summary>
            /// Only IsReady is bound from the alert source; any other property name still ends in
            /// CompleteUpdate.
            /// </summary>
            public void PropertyChanged_Alerts(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                DashboardPage_obj1_Bindings bindings = this.TryGetBindingObject();
                bool hasBindings = bindings != null;
                if (hasBindings)
                {
                    string propName = e.PropertyName;
                    global::Privilix.App.Services.AlertService typedSender = sender as global::Privilix.App.Services.AlertService;
                    bool hasTypedSender = typedSender != null;
                    if (global::System.String.IsNullOrEmpty(propName))
                    {
                        if (hasTypedSender)
                        {
                            bindings.Update_Alerts_IsReady(typedSender.IsReady, DATA_CHANGED);
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "IsReady":
                                if (hasTypedSender)
                                {
                                    bindings.Update_Alerts_IsReady(typedSender.IsReady, DATA_CHANGED);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    bindings.CompleteUpdate(DATA_CHANGED);
                }
                return;
            }

            /// <summary>
            /// Swap for the alert service; passing the instance that is already cached leaves its
            /// single subscription in place.
            /// </summary>
            public void UpdateChildListeners_Alerts(global::Privilix.App.Services.AlertService obj)
            {
                bool bindingChanged = obj != cache_Alerts;
                if (bindingChanged)
                {
                    bool isOldNull = cache_Alerts == null;
                    if (!(isOldNull))
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_Alerts).PropertyChanged -= this.PropertyChanged_Alerts;
                        cache_Alerts = null;
                    }
                    bool isNewNull = obj == null;
                    if (!(isNewNull))
                    {
                        cache_Alerts = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Alerts;
                    }
                }
                return;
            }

            /// <summary>
            /// The torrents view model feeds two bindings, HeroKind and HeroHeadline, and a blank
            /// name refreshes both in that order.
            /// </summary>
            public void PropertyChanged_Torrents(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                DashboardPage_obj1_Bindings bindings = this.TryGetBindingObject();
                bool hasBindings = bindings != null;
                if (hasBindings)
                {
                    string propName = e.PropertyName;
                    global::Privilix.App.ViewModels.TorrentsViewModel typedSender = sender as global::Privilix.App.ViewModels.TorrentsViewModel;
                    bool hasTypedSender = typedSender != null;
                    if (global::System.String.IsNullOrEmpty(propName))
                    {
                        if (hasTypedSender)
                        {
                            bindings.Update_Torrents_HeroKind(typedSender.HeroKind, DATA_CHANGED);
                            bindings.Update_Torrents_HeroHeadline(typedSender.HeroHeadline, DATA_CHANGED);
                        }
                    }
                    else
                    {
                        switch (propName)
                        {
                            case "HeroKind":
                                if (hasTypedSender)
                                {
                                    bindings.Update_Torrents_HeroKind(typedSender.HeroKind, DATA_CHANGED);
                                }
                                break;
                            case "HeroHeadline":
                                if (hasTypedSender)
                                {
                                    bindings.Update_Torrents_HeroHeadline(typedSender.HeroHeadline, DATA_CHANGED);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    bindings.CompleteUpdate(DATA_CHANGED);
                }
                return;
            }

            /// <summary>
            /// Swap for the torrents view model. The old instance is detached before the new one is
            /// attached, and a null argument leaves cache_Torrents null.
            /// </summary>
            public void UpdateChildListeners_Torrents(global::Privilix.App.ViewModels.TorrentsViewModel obj)
            {
                bool bindingChanged = obj != cache_Torrents;
                if (bindingChanged)
                {
                    bool isOldNull = cache_Torrents == null;
                    if (!(isOldNull))
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_Torrents).PropertyChanged -= this.PropertyChanged_Torrents;
                        cache_Torrents = null;
                    }
                    bool isNewNull = obj == null;
                    if (!(isNewNull))
                    {
                        cache_Torrents = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Torrents;
                    }
                }
                return;
            }
        }
    }
}
