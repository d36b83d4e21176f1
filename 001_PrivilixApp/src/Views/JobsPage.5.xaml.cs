/*
 * Pushes values from the page's jobs collection and its selected job into the page's controls,
 * with one update method for each bound source property. Each method takes the new value and a
 * phase bitmask, and acts only when the phase shares a bit with bit 0, NOT_PHASED or DATA_CHANGED.
 * Plain values go straight into a control property through the JobsPage.XamlBindingSetters
 * helpers. Values that feed a function binding are not computed here: the method stores an invoke
 * delegate in PendingFunctionBindings under a string key, and several source properties can store
 * under the same key. Both collections refresh their child listeners through bindingsTracking
 * before their items source is set.
 */
namespace Privilix.App.Views;

[global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
[global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_UsbLabPageWinRTTypeDetails))]
public sealed partial class JobsPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Controls_RingGauge_RingGauge_obj1_BindingsWinRTTypeDetails))]
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
    private partial class JobsPage_obj1_Bindings :
        global::Microsoft.UI.Xaml.Markup.IComponentConnector,
        IJobsPage_Bindings
    {
        /// <summary>
        /// Stores the KindBorderBrush invoke delegate instead of setting a brush directly.
        /// PendingFunctionBindings is written by key, so calling this again in the same pass
        /// replaces the stored delegate rather than adding a second one. The method takes only the
        /// phase, so no source value is read or passed on here.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_KindBorderBrush_407517284(int phase)
        {
            // This is the phase gate used throughout the class: the AND is nonzero when phase
            // shares a bit with bit 0, NOT_PHASED or DATA_CHANGED. With phase 0 the result is 0,
            // so nothing is stored and the previous entry, if any, stays as it was.
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_KindBorderBrush_407517284"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_KindBorderBrush_407517284);
            }
        }

        /// <summary>
        /// Writes the selected job's third stat value string to the TextBlock Text of obj31. When
        /// the phase fails the gate, the text already on screen is left unchanged rather than
        /// cleared.
        /// </summary>
        private void Update_Jobs_Selected_Stat3Value(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj31, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Labels and values go to separate targets: Stat3 uses obj31 and obj32, Stat2 uses obj33
        /// and obj34, and Stat1 uses obj35 and obj36. A change to a label never rewrites its paired
        /// value, and a change to a value never rewrites its label.
        /// </summary>
        private void Update_Jobs_Selected_Stat3Label(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj32, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The second stat's value text goes to obj33 only. Its label is handled by the Stat2Label
        /// update, which writes obj34.
        /// </summary>
        private void Update_Jobs_Selected_Stat2Value(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj33, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Stores the KindAccent invoke delegate under its fixed key. Like the other kind-related
        /// entries (KindBorderBrush, KindBrandBrush), it receives only the phase and carries no
        /// value of its own.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_KindAccent_407517284(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_KindAccent_407517284"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_KindAccent_407517284);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_KindAccent_407517284"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_KindAccent_407517284);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_KindAccent_407517284"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_KindAccent_407517284);
            }
        }

        /// <summary>
        /// The second stat's label text goes to obj34 and is gated the same way as the value text.
        /// </summary>
        private void Update_Jobs_Selected_Stat2Label(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj34, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The first stat's value text goes to obj35.
        /// </summary>
        private void Update_Jobs_Selected_Stat1Value(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj35, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The first stat's label text goes to obj36. This completes the three label and value
        /// pairs.
        /// </summary>
        private void Update_Jobs_Selected_Stat1Label(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj36, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Handles replacement of the whole jobs collection. It moves child listeners to the new
        /// collection, queues the count-driven visibility entries when there is a collection to
        /// count, and sets it as the items source of obj39.
        /// </summary>
        private void Update_Jobs_Jobs(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.JobViewModel> obj, int phase)
        {
            // This runs before the null check, so listeners are re-pointed even when the new
            // collection is null. Without it, the tracking would stay attached to the previous
            // collection and keep reacting to changes there.
            this.bindingsTracking.UpdateChildListeners_Jobs_Jobs(obj);
            // Count is read only from a non-null collection. When Jobs is null, this path queues
            // none of the three visibility entries, and reading obj.Count would throw.
            if(obj != null)
            {
                // This gate includes DATA_CHANGED, so a data-change pass refreshes the
                // count-driven visibility even when the items source is not reassigned.
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    Update_Jobs_Jobs_Count(obj.Count, phase);
                }
            }

            // This mask leaves out DATA_CHANGED. A phase that carries DATA_CHANGED but neither bit
            // 0 nor NOT_PHASED does not reassign ItemsSource, because the list follows the
            // collection's own change notifications instead.
            if((phase & ((1 << 0) | NOT_PHASED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj39, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The count value in obj is not passed on. Each of the three visibility entries receives
        /// only the phase, so any qualifying call queues all three together and they cannot get out
        /// of step with each other.
        /// </summary>
        private void Update_Jobs_Jobs_Count(int obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_VisibleIfMany_2652402551(phase);
            Update_Privilix_App_Views_JobsPage_M_VisibleIfZero_2652402551(phase);
            Update_Privilix_App_Views_JobsPage_M_VisibleIfAny_2652402551(phase);
        }

        /// <summary>
        /// Stores the VisibleIfMany delegate. Its key also appears in the other two count-driven
        /// methods only by suffix: all three share the suffix _2652402551 and are always queued as
        /// a group by the count update.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_VisibleIfMany_2652402551(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_VisibleIfMany_2652402551"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_VisibleIfMany_2652402551);
            }
        }

        /// <summary>
        /// Stores the VisibleIfZero delegate under its own key. Because the keys differ, it does
        /// not overwrite the VisibleIfMany or VisibleIfAny entries.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_VisibleIfZero_2652402551(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_VisibleIfZero_2652402551"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_VisibleIfZero_2652402551);
            }
        }

        /// <summary>
        /// Stores the VisibleIfAny delegate, the third of the count-driven entries.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_VisibleIfAny_2652402551(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_VisibleIfAny_2652402551"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_VisibleIfAny_2652402551);
            }
        }

        /// <summary>
        /// Queues the soft and solid tip brush entries and ignores the bool itself. IsPacing queues
        /// the same two keys, so if both flags change in one pass, there is still only one entry
        /// for each brush.
        /// </summary>
        private void Update_Jobs_Selected_IsWaitingForDevice(bool obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_TipSoftBrush_487659250(phase);
            Update_Privilix_App_Views_JobsPage_M_TipBrush_487659250(phase);
        }

        /// <summary>
        /// Shares both tip brush keys with IsWaitingForDevice. A change to either flag therefore
        /// re-queues both brushes.
        /// </summary>
        private void Update_Jobs_Selected_IsPacing(bool obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_TipSoftBrush_487659250(phase);
            Update_Privilix_App_Views_JobsPage_M_TipBrush_487659250(phase);
        }

        /// <summary>
        /// Stores the TipSoftBrush delegate. The key carries the suffix _487659250, which is shared
        /// with the TipBrush entry that is queued alongside it.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_TipSoftBrush_487659250(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_TipSoftBrush_487659250"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_TipSoftBrush_487659250);
            }
        }

        /// <summary>
        /// Stores the TipBrush delegate under its fixed key. Repeated writes to that key leave a
        /// single entry.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_TipBrush_487659250(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_TipBrush_487659250"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_TipBrush_487659250);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_TipBrush_487659250"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_TipBrush_487659250);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_TipBrush_487659250"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_TipBrush_487659250);
            }
        }

        /// <summary>
        /// Handles the selected job's log collection. Unlike the jobs list, ItemsSource on obj45 is
        /// reassigned under DATA_CHANGED as well. There is also no null check, so a null log is
        /// passed through to the listeners and to the setter.
        /// </summary>
        private void Update_Jobs_Selected_Log(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.JobLogLine> obj, int phase)
        {
            // Listeners are re-pointed before the items source changes, so tracking follows
            // whichever log collection the control is showing.
            this.bindingsTracking.UpdateChildListeners_Jobs_Selected_Log(obj);
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj45, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// One bool drives two outputs: it queues the Formatters VisibleIf entry, and it sets the
        /// LED on obj115 directly. For example, true turns the LED on in the same call that queues
        /// the visibility entry.
        /// </summary>
        private void Update_Jobs_Selected_IsActive(bool obj, int phase)
        {
            Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319(phase);
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_Led_IsOn(obj115, obj);
            }
        }

        /// <summary>
        /// Stores the Formatters VisibleIf delegate whose key ends in _1782867319. The
        /// IsVmResultDone and IsArchiveDone visibility entries use different suffixes, so they
        /// occupy separate keys and do not overwrite this one.
        /// </summary>
        private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319);
                (this.PendingFunctionBindings)["Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319);
                (this.PendingFunctionBindings)["Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1782867319);
            }
        }

        /// <summary>
        /// The primary legend string goes to obj53's text.
        /// </summary>
        private void Update_Jobs_Selected_PrimaryLegend(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj53, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The integrity caption string goes to obj55.
        /// </summary>
        private void Update_Jobs_Selected_IntegrityCaption(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj55, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The chunks text goes to obj56, next in the run of selected-job text fields.
        /// </summary>
        private void Update_Jobs_Selected_ChunksText(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj56, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The integrity sub text goes to obj57. It is separate from the caption on obj55.
        /// </summary>
        private void Update_Jobs_Selected_IntegritySub(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj57, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The elapsed text goes to obj58. The string is shown exactly as the view model formats
        /// it, with no further formatting here.
        /// </summary>
        private void Update_Jobs_Selected_ElapsedText(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj58, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The started text goes to obj59.
        /// </summary>
        private void Update_Jobs_Selected_StartedText(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj59, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The ETA main text goes to obj60. Its sub text is written separately to obj61.
        /// </summary>
        private void Update_Jobs_Selected_EtaText(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj60, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The ETA sub text goes to obj61.
        /// </summary>
        private void Update_Jobs_Selected_EtaSub(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj61, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The throughput sub text goes to obj62.
        /// </summary>
        private void Update_Jobs_Selected_ThroughputSub(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj62, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The throughput value and unit are separate strings on obj63 and obj64, so a unit change
        /// does not rewrite the number.
        /// </summary>
        private void Update_Jobs_Selected_ThroughputValue(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj63, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The throughput unit string goes to obj64.
        /// </summary>
        private void Update_Jobs_Selected_ThroughputUnit(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj64, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The sparkline values collection is set on obj65 under the narrower mask without
        /// DATA_CHANGED. As with the jobs list, a data-change-only pass does not reassign the
        /// collection.
        /// </summary>
        private void Update_Spark(global::System.Collections.ObjectModel.ObservableCollection<double> obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Sparkline_Values(obj65, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The stream mode goes to obj66 as an int. Stream intensity targets the same obj66 through
        /// a separate setter, so each property updates on its own.
        /// </summary>
        private void Update_Jobs_Selected_StreamMode(int obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_DataStream_Mode(obj66, obj);
            }
        }

        /// <summary>
        /// The intensity double goes to obj66. The value is passed through without clamping here.
        /// </summary>
        private void Update_Jobs_Selected_StreamIntensity(double obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_DataStream_Intensity(obj66, obj);
            }
        }

        /// <summary>
        /// The destination caption goes to obj70.
        /// </summary>
        private void Update_Jobs_Selected_DestCaption(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj70, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The destination folder text goes to obj72.
        /// </summary>
        private void Update_Jobs_Selected_DestFolder(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj72, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The verify-stage flag fans out to seven keys. It shares Both with DestActive, and it
        /// shares WriteBarBrush and SourceBarBrush with IsCompleted, so those entries are re-queued
        /// when any of their sources change.
        /// </summary>
        private void Update_Jobs_Selected_IsVerifyStage(bool obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_Both_3741327671(phase);
            Update_Privilix_App_Views_JobsPage_M_WriteBarBrush_1446445212(phase);
            Update_Privilix_App_Views_JobsPage_M_DestBrush_2539354346(phase);
            Update_Privilix_App_Views_JobsPage_M_DestAccent_2539354346(phase);
            Update_Privilix_App_Views_JobsPage_M_SourceBarBrush_1446445212(phase);
            Update_Privilix_App_Views_JobsPage_M_SourceLedBrush_2539354346(phase);
            Update_Privilix_App_Views_JobsPage_M_SourceAccent_2539354346(phase);
        }

        /// <summary>
        /// One bool lights the LED on obj76 and sets the platter on obj79 spinning. For example,
        /// false turns off both at once, and the same call also queues the Both entry.
        /// </summary>
        private void Update_Jobs_Selected_DestActive(bool obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_Both_3741327671(phase);
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_Led_IsOn(obj76, obj);
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_Platter_IsSpinning(obj79, obj);
            }
        }

        /// <summary>
        /// Stores the Both delegate. Since the key is shared by two sources, a pass where both
        /// IsVerifyStage and DestActive change still ends with one entry.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_Both_3741327671(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_Both_3741327671"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_Both_3741327671);
            }
        }

        /// <summary>
        /// Completion re-queues both bar brush entries, without touching the LEDs or the platters.
        /// </summary>
        private void Update_Jobs_Selected_IsCompleted(bool obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_WriteBarBrush_1446445212(phase);
            Update_Privilix_App_Views_JobsPage_M_SourceBarBrush_1446445212(phase);
        }

        /// <summary>
        /// Stores the WriteBarBrush delegate. Its key suffix, _1446445212, is shared with
        /// SourceBarBrush, and both are fed by IsVerifyStage and IsCompleted.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_WriteBarBrush_1446445212(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_WriteBarBrush_1446445212"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_WriteBarBrush_1446445212);
            }
        }

        /// <summary>
        /// The write fraction becomes ScaleX on obj75. For example, 0.4 draws the scaled element at
        /// 40 percent of its laid-out width. The value is not clamped here, so 1.5 would draw it
        /// wider than its layout.
        /// </summary>
        private void Update_Jobs_Selected_WriteFraction(double obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_ScaleTransform_ScaleX(obj75, obj);
            }
        }

        /// <summary>
        /// Stores the DestBrush delegate, one of three destination-related entries with the suffix
        /// _2539354346 that IsVerifyStage queues.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_DestBrush_2539354346(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_DestBrush_2539354346"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_DestBrush_2539354346);
            }
        }

        /// <summary>
        /// The write label string goes to obj77.
        /// </summary>
        private void Update_Jobs_Selected_WriteLabel(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj77, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The write rate text goes to obj78, next to the write label.
        /// </summary>
        private void Update_Jobs_Selected_WriteRateText(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj78, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Stores the DestAccent delegate under its own key.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_DestAccent_2539354346(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_DestAccent_2539354346"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_DestAccent_2539354346);
            }
        }

        /// <summary>
        /// The destination file name goes to obj80.
        /// </summary>
        private void Update_Jobs_Selected_DestFile(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj80, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The destination detail text goes to obj81.
        /// </summary>
        private void Update_Jobs_Selected_DestDetail(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj81, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The overall progress value does two jobs. It queues the whole-part and fraction-part
        /// percentage entries, and it also sets obj82's gauge Value directly, so the gauge does not
        /// wait for those entries.
        /// </summary>
        private void Update_Jobs_Selected_Overall(double obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_PctWhole_3625329624(phase);
            Update_Privilix_App_Views_JobsPage_M_PctFrac_3625329624(phase);
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_ReactorGauge_Value(obj82, obj);
            }
        }

        /// <summary>
        /// One label string goes to two TextBlocks, obj83 and obj116, so both copies always show
        /// the same text.
        /// </summary>
        private void Update_Jobs_Selected_PhaseLabel(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj83, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj116, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The phase only re-queues PhaseBrush. The phase value itself is not forwarded.
        /// </summary>
        private void Update_Jobs_Selected_Phase(global::Privilix.Core.Jobs.JobPhase obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_PhaseBrush_1728785744(phase);
        }

        /// <summary>
        /// State shares PhaseBrush with Phase, and it also queues the two state-kind brush entries.
        /// For example, a state change with no phase change still refreshes PhaseBrush.
        /// </summary>
        private void Update_Jobs_Selected_State(global::Privilix.Core.Jobs.JobState obj, int phase)
        {
            Update_Privilix_App_Views_JobsPage_M_PhaseBrush_1728785744(phase);
            Update_Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394(phase);
            Update_Privilix_App_Views_JobsPage_M_StateKindSoftBrush_2401462394(phase);
        }

        /// <summary>
        /// Stores the PhaseBrush delegate. Its key is written by both the Phase and the State
        /// updates, and each write replaces the last.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_PhaseBrush_1728785744(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_PhaseBrush_1728785744"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_PhaseBrush_1728785744);
            }
        }

        /// <summary>
        /// The gauge detail text goes to obj84.
        /// </summary>
        private void Update_Jobs_Selected_GaugeDetail(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj84, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Stores the PctWhole delegate. It is queued together with PctFrac whenever Overall passes
        /// the gate.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_PctWhole_3625329624(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_PctWhole_3625329624"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_PctWhole_3625329624);
            }
        }

        /// <summary>
        /// Stores the KindBrandBrush delegate under its fixed key.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_KindBrandBrush_407517284(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_KindBrandBrush_407517284"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_KindBrandBrush_407517284);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_KindBrandBrush_407517284"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_KindBrandBrush_407517284);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_KindBrandBrush_407517284"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_KindBrandBrush_407517284);
            }
        }

        /// <summary>
        /// Stores the PctFrac delegate, the partner of PctWhole with the same suffix, _3625329624.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_PctFrac_3625329624(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_PctFrac_3625329624"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_PctFrac_3625329624);
            }
        }

        /// <summary>
        /// The source caption goes to obj87.
        /// </summary>
        private void Update_Jobs_Selected_SourceCaption(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj87, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// One source name string feeds three places: the Text and the ToolTip of obj88, and the
        /// Text of obj118.
        /// </summary>
        private void Update_Jobs_Selected_SourceName(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj88, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj88, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj118, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The source folder text goes to obj89.
        /// </summary>
        private void Update_Jobs_Selected_SourceFolder(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj89, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Stores the SourceBarBrush delegate, paired with WriteBarBrush.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_SourceBarBrush_1446445212(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_SourceBarBrush_1446445212"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_SourceBarBrush_1446445212);
            }
        }

        /// <summary>
        /// The read fraction becomes ScaleX on obj91. For example, 0.25 draws the element at a
        /// quarter of its width. The value is not clamped here.
        /// </summary>
        private void Update_Jobs_Selected_ReadFraction(double obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_ScaleTransform_ScaleX(obj91, obj);
            }
        }

        /// <summary>
        /// This mirrors DestActive for the source side, with the LED on obj92 and the platter on
        /// obj95. Unlike DestActive, it queues no function entry.
        /// </summary>
        private void Update_Jobs_Selected_SourceActive(bool obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_Led_IsOn(obj92, obj);
                JobsPage.XamlBindingSetters.Set_Privilix_App_Controls_Mission_Platter_IsSpinning(obj95, obj);
            }
        }

        /// <summary>
        /// Stores the SourceLedBrush delegate, one of the source-related entries with the suffix
        /// _2539354346.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_SourceLedBrush_2539354346(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_SourceLedBrush_2539354346"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_SourceLedBrush_2539354346);
            }
        }

        /// <summary>
        /// The source I/O label goes to obj93.
        /// </summary>
        private void Update_Jobs_Selected_SourceIoLabel(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj93, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The read rate text goes to obj94.
        /// </summary>
        private void Update_Jobs_Selected_ReadRateText(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj94, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Stores the SourceAccent delegate under its fixed key.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_SourceAccent_2539354346(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_SourceAccent_2539354346"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_SourceAccent_2539354346);
            }
        }

        /// <summary>
        /// The source file name goes to obj96.
        /// </summary>
        private void Update_Jobs_Selected_SourceFile(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj96, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The source detail text goes to obj97.
        /// </summary>
        private void Update_Jobs_Selected_SourceDetail(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj97, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The tip text goes to obj101. The tip brushes, by contrast, are queued as function
        /// entries.
        /// </summary>
        private void Update_Jobs_Selected_TipText(string obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj101, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Stores the StateKindBrush delegate, which is fed only by State.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394);
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_StateKindBrush_2401462394);
            }
        }

        /// <summary>
        /// Stores the StateKindSoftBrush delegate, the soft counterpart queued in the same State
        /// update.
        /// </summary>
        private void Update_Privilix_App_Views_JobsPage_M_StateKindSoftBrush_2401462394(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Views_JobsPage_M_StateKindSoftBrush_2401462394"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Views_JobsPage_M_StateKindSoftBrush_2401462394);
            }
        }

        /// <summary>
        /// The pause toggle command is set as the Command of obj104. Assigning a different command
        /// instance replaces the one the button invokes.
        /// </summary>
        private void Update_Jobs_Selected_TogglePauseCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj104, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// The cancel command is set as the Command of obj105, gated like every other value update
        /// here.
        /// </summary>
        private void Update_Jobs_Selected_CancelCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                JobsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj105, obj, default(global::Microsoft.UI.Xaml.DependencyProperty));
            }
        }

        /// <summary>
        /// Queues only the VisibleIf entry with the suffix _2740791237, and ignores the bool
        /// itself.
        /// </summary>
        private void Update_Jobs_Selected_IsVmResultDone(bool obj, int phase)
        {
            Update_Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237(phase);
        }

        /// <summary>
        /// Stores this VisibleIf delegate under a key distinct from the IsActive and IsArchiveDone
        /// entries.
        /// </summary>
        private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237(int phase)
        {
            if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
            {
                (this.PendingFunctionBindings)["Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237);
                (this.PendingFunctionBindings)["Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237);
                (this.PendingFunctionBindings)["Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237"] = new JobsPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_2740791237);
            }
        }

        /// <summary>
        /// Like IsVmResultDone, it forwards only the phase to its own VisibleIf update, whose key
        /// ends in _1913662625.
        /// </summary>
        private void Update_Jobs_Selected_IsArchiveDone(bool obj, int phase)
        {
            Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1913662625(phase);
        }
    }
}
