/*
 * Keeps the virtual machines page in step with its VirtualMachinesViewModel. Each
 * Update_ViewModel_* method receives a new value and a phase and checks the phase against its
 * mask. It then either writes a control property through XamlBindingSetters or queues a
 * function-binding delegate in PendingFunctionBindings. The UpdateTwoWay methods work the other
 * way, copying the list selection and the search box text back into the view model. The nested
 * tracking class holds the bindings object only weakly, subscribes to PropertyChanged on the view
 * model and to change events on its Checkpoints collection, routes each notification to the
 * matching update with DATA_CHANGED, and then calls CompleteUpdate. Its cache fields record which
 * instances it is subscribed to, and those subscriptions are released once the bindings object has
 * been collected.
 */
namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
private partial class VirtualMachinesPage_obj1_Bindings : Microsoft.UI.Xaml.Markup.IComponentConnector, IVirtualMachinesPage_Bindings
{
    /// <summary>
    /// Takes only a phase and no value. The network value shown on the page comes from the Invoke_
    /// delegate queued here, not from an argument, so this method only re-queues that delegate when
    /// the phase matches.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_NetworkValue_581590832(int phase)
    {
        // Proceeds when the phase has bit 0, NOT_PHASED or DATA_CHANGED set. The same mask guards
        // most updates below, so a call whose phase carries none of these bits leaves the page
        // untouched.
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Stores the delegate under the binding's string key instead of calling it here, so
            // the dependent value is not computed inside this method.
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_NetworkValue_581590832"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_NetworkValue_581590832);
        }
    }
    /// <summary>
    /// Same pattern as the network value, for its caption. Both are re-queued on their own and take
    /// no changed value as input.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_NetworkCaption_581590832(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_NetworkCaption_581590832"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_NetworkCaption_581590832);
        }
    }
    /// <summary>
    /// The new byte count in obj is not read here. A change of SelectedDiskBytes only re-queues the
    /// StorageValue function binding, and that binding produces the text the page displays.
    /// </summary>
    private void Update_ViewModel_SelectedDiskBytes(long obj, int phase)
    {
        Update_Privilix_App_Views_VirtualMachinesPage_M_StorageValue_4047898712(phase);
    }
    /// <summary>
    /// Queued under its own key, so a storage value refresh does not touch the storage caption
    /// binding.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_StorageValue_4047898712(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_StorageValue_4047898712"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_StorageValue_4047898712);
        }
    }
    /// <summary>
    /// As with disk bytes, obj is unused. A change in the disk count only re-queues the
    /// StorageCaption binding, so the caption can follow the number of disks.
    /// </summary>
    private void Update_ViewModel_Disks_Count(int obj, int phase)
    {
        Update_Privilix_App_Views_VirtualMachinesPage_M_StorageCaption_3232818607(phase);
    }
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_StorageCaption_3232818607(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_StorageCaption_3232818607"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_StorageCaption_3232818607);
        }
    }
    /// <summary>
    /// Re-queues the memory value binding. Like the network pair, it has no value parameter of its
    /// own.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryValue_581590832(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_MemoryValue_581590832"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryValue_581590832);
        }
    }
    /// <summary>
    /// Re-queues the memory caption binding independently of the memory value.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryCaption_581590832(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_MemoryCaption_581590832"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryCaption_581590832);
        }
    }
    /// <summary>
    /// Re-queues the vCPU value binding under its own key.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_VcpuValue_581590832(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_VcpuValue_581590832"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_VcpuValue_581590832);
        }
    }
    /// <summary>
    /// Re-queues the vCPU caption binding. The value and the caption are refreshed by separate
    /// calls.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_VcpuCaption_581590832(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_VcpuCaption_581590832"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_VcpuCaption_581590832);
        }
    }
    /// <summary>
    /// Hands the new Start command to the tracking object before the phase check, so the tracked
    /// command follows the current one even in a phase that skips the setters. A null obj, when
    /// nothing is selected, is passed through unchanged.
    /// </summary>
    private void Update_ViewModel_Selected_StartCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        bindingsTracking.UpdateChildListeners_ViewModel_Selected_StartCommand(obj);
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // The same Start command goes to two elements, obj57 and obj103, so both buttons carry
            // one command instance after this runs.
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj57, obj, default(global::System.Type));

            // Command="{x:Bind ViewModel.Selected!.StartCommand, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj103, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// The bool in obj is not read here. Start visibility comes from the VisibleIf function binding
    /// that this call re-queues.
    /// </summary>
    private void Update_ViewModel_ShowStart(bool obj, int phase)
    {
        Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756(phase);
    }
    /// <summary>
    /// Runs the phase test itself, so the value handler above can forward any phase.
    /// </summary>
    private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756);
            PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756);
        }
    }
    /// <summary>
    /// Updates the tracked ShutDown command first and then, if the phase matches, sets it on both
    /// of its buttons.
    /// </summary>
    private void Update_ViewModel_Selected_ShutDownCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        bindingsTracking.UpdateChildListeners_ViewModel_Selected_ShutDownCommand(obj);
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // obj58 and obj104 receive the same ShutDown command.
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj58, obj, default(global::System.Type));

            // Command="{x:Bind ViewModel.Selected!.ShutDownCommand, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj104, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Same flow for Resume: the listener update comes first, then the phase-gated setters.
    /// </summary>
    private void Update_ViewModel_Selected_ResumeCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        bindingsTracking.UpdateChildListeners_ViewModel_Selected_ResumeCommand(obj);
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // obj59 and obj107 both get the Resume command.
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj59, obj, default(global::System.Type));

            // Command="{x:Bind ViewModel.Selected!.ResumeCommand, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj107, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Ignores the bool and re-queues the VisibleIf binding that drives Resume visibility.
    /// </summary>
    private void Update_ViewModel_ShowResume(bool obj, int phase)
    {
        Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215(phase);
    }
    private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215);
            PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215);
        }
    }
    /// <summary>
    /// One flag enables or disables two elements together. For example, CanConnect false sets
    /// IsEnabled false on both obj60 and obj102 in the same pass.
    /// </summary>
    private void Update_ViewModel_CanConnect(bool obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // IsEnabled={x:Bind ViewModel.CanConnect, Mode=OneWay}
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj60, obj);

            // IsEnabled={x:Bind ViewModel.CanConnect, Mode=OneWay}
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj102, obj);
        }
    }
    /// <summary>
    /// Passes the selected machine's name straight to the TextBlock. No conversion is applied.
    /// </summary>
    private void Update_ViewModel_Selected_Name(string obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text={x:Bind ViewModel.Selected.Name, Mode=OneWay}
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj61, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Hands the VmState enum value directly to the StatePill control's State property. No text
    /// conversion happens here.
    /// </summary>
    private void Update_ViewModel_Selected_State(global::Privilix.Core.Models.VmState obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // State={x:Bind ViewModel.Selected.State, Mode=OneWay}
            VirtualMachinesPage.XamlBindingSetters.Set_Privilix_App_Controls_StatePill_State(obj62, obj);
        }
    }
    /// <summary>
    /// Re-queues the generation chip binding. It is called without a value, so the chip's content
    /// comes from the queued delegate.
    /// </summary>
    private void Update_Privilix_App_Views_VirtualMachinesPage_M_GenerationChip_581590832(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_GenerationChip_581590832"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Views_VirtualMachinesPage_M_GenerationChip_581590832);
        }
    }
    /// <summary>
    /// Sets the FontIcon glyph string as given.
    /// </summary>
    private void Update_ViewModel_Selected_IconGlyph(string obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Glyph={x:Bind ViewModel.Selected.IconGlyph, Mode=OneWay}
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj64, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// The mask leaves out DATA_CHANGED, so a DATA_CHANGED-only call never reassigns ItemsSource;
    /// only a bit-0 or NOT_PHASED pass does. This matches Filtered having no case in
    /// PropertyChanged_ViewModel. Changes inside the ObservableCollection reach the list through
    /// the collection's own events.
    /// </summary>
    private void Update_ViewModel_Filtered(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.VmItemViewModel> obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED)) != 0)
        {
            // ItemsSource={x:Bind ViewModel.Filtered}
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj65, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// The empty-state flag is not read here. The empty-state visibility comes from the VisibleIf
    /// binding re-queued below.
    /// </summary>
    private void Update_ViewModel_IsEmpty(bool obj, int phase)
    {
        Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1004341834(phase);
    }
    /// <summary>
    /// Queues that VisibleIf delegate only once per call.
    /// </summary>
    private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1004341834(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_1004341834"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1004341834);
        }
    }
    /// <summary>
    /// Save has a single target button, obj105. The tracked command still updates before the phase
    /// check.
    /// </summary>
    private void Update_ViewModel_Selected_SaveCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        bindingsTracking.UpdateChildListeners_ViewModel_Selected_SaveCommand(obj);
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Command="{x:Bind ViewModel.Selected!.SaveCommand, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj105, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Pause targets only obj106, with the listener updated first.
    /// </summary>
    private void Update_ViewModel_Selected_PauseCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        bindingsTracking.UpdateChildListeners_ViewModel_Selected_PauseCommand(obj);
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Command="{x:Bind ViewModel.Selected!.PauseCommand, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj106, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Reset targets only obj108.
    /// </summary>
    private void Update_ViewModel_Selected_ResetCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        bindingsTracking.UpdateChildListeners_ViewModel_Selected_ResetCommand(obj);
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Command="{x:Bind ViewModel.Selected!.ResetCommand, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj108, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// TurnOff targets only obj109, with the same listener-then-setter order.
    /// </summary>
    private void Update_ViewModel_Selected_TurnOffCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        bindingsTracking.UpdateChildListeners_ViewModel_Selected_TurnOffCommand(obj);
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Command="{x:Bind ViewModel.Selected!.TurnOffCommand, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj109, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Ignores the bool and re-queues the VisibleIf binding for TurnOff visibility.
    /// </summary>
    private void Update_ViewModel_ShowTurnOff(bool obj, int phase)
    {
        Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1259353820(phase);
    }
    private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1259353820(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_1259353820"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1259353820);
        }
    }
    /// <summary>
    /// Like Filtered, this skips DATA_CHANGED and tracks no listener, so the Refresh button's
    /// command is set only on a bit-0 or NOT_PHASED pass.
    /// </summary>
    private void Update_ViewModel_RefreshCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED)) != 0)
        {
            // Command="{x:Bind ViewModel.RefreshCommand}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj110, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// One count feeds two targets. The VisibleIfPositive binding is re-queued first, and then the
    /// number is written as text. For example, 3 becomes "3" in obj115, and the visibility binding
    /// runs later from the queue.
    /// </summary>
    private void Update_ViewModel_OtherCount(int obj, int phase)
    {
        Update_Privilix_App_Helpers_Formatters_M_VisibleIfPositive_606501176(phase);
        // This phase test is separate from the one inside the VisibleIfPositive update, although
        // both use the same mask.
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.OtherCount, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj115, ((obj)  .ToString()), default(global::System.Type));
        }
    }
    /// <summary>
    /// Queues the positive-count visibility delegate for OtherCount.
    /// </summary>
    private void Update_Privilix_App_Helpers_Formatters_M_VisibleIfPositive_606501176(int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIfPositive_606501176"] = new InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfPositive_606501176);
        }
    }
    /// <summary>
    /// Converts the checkpoint total with ToString. For example, 0 shows as "0" rather than blank.
    /// </summary>
    private void Update_ViewModel_CheckpointTotal(int obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.CheckpointTotal, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj112, ((obj)  .ToString()), default(global::System.Type));
        }
    }
    /// <summary>
    /// Already formatted by the view model, so the string is written unchanged.
    /// </summary>
    private void Update_ViewModel_StorageTotalText(string obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.StorageTotalText, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj113, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Pre-formatted memory text, set as is.
    /// </summary>
    private void Update_ViewModel_MemoryInUseText(string obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.MemoryInUseText, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj114, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Off count shown via ToString. For example, 2 becomes "2".
    /// </summary>
    private void Update_ViewModel_OffCount(int obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.OffCount, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj116, ((obj)  .ToString()), default(global::System.Type));
        }
    }
    /// <summary>
    /// Running count shown via ToString.
    /// </summary>
    private void Update_ViewModel_RunningCount(int obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.RunningCount, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj117, ((obj)  .ToString()), default(global::System.Type));
        }
    }
    /// <summary>
    /// Pushes SearchText into the AutoSuggestBox. UpdateTwoWay_118_Text below carries edits back
    /// the other way.
    /// </summary>
    private void Update_ViewModel_SearchText(string obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.SearchText, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_AutoSuggestBox_Text(obj118, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Writes the summary string unchanged.
    /// </summary>
    private void Update_ViewModel_Summary(string obj, int phase)
    {
        if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
        {
            // Text="{x:Bind ViewModel.Summary, Mode=OneWay}"
            VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj120, obj, default(global::System.Type));
        }
    }
    /// <summary>
    /// Copies the list's SelectedItem into ViewModel.Selected.
    /// </summary>
    private void UpdateTwoWay_65_SelectedItem()
    {
        // Writes back only after initialized is set and while a page and ViewModel exist, so a
        // selection event before that changes nothing. A null SelectedItem casts to null and
        // clears Selected. An item that is not a VmItemViewModel would make the cast throw
        // InvalidCastException.
        if (initialized && dataRoot != null && dataRoot.ViewModel != null)
        {
            // SelectedItem={x:Bind ViewModel.Selected, Mode=TwoWay}
            dataRoot.ViewModel.Selected = (global::Privilix.App.ViewModels.VmItemViewModel)obj65.SelectedItem;
        }
    }
    /// <summary>
    /// Copies the AutoSuggestBox text into ViewModel.SearchText under the same guard as the
    /// selection write-back.
    /// </summary>
    private void UpdateTwoWay_118_Text()
    {
        if (initialized && dataRoot != null && dataRoot.ViewModel != null)
        {
            // Text="{x:Bind ViewModel.SearchText, Mode=TwoWay}"
            dataRoot.ViewModel.SearchText = obj118.Text;
        }
    }
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    private partial class VirtualMachinesPage_obj1_BindingsTracking
    {
        /// <summary>
        /// Weak so this tracker does not keep the bindings object alive through the view model's
        /// event subscriptions. It is set to null once the target is gone.
        /// </summary>
        private global::System.WeakReference<VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings> weakRefToBindingObj; 

        /// <summary>
        /// The view model instance that currently has PropertyChanged_ViewModel attached. It is
        /// kept so the handler can be removed from exactly that instance later.
        /// </summary>
        private global::Privilix.App.ViewModels.VirtualMachinesViewModel cache_ViewModel;
        /// <summary>
        /// The checkpoints collection being tracked. PropertyChanged_ViewModel_Checkpoints and
        /// CollectionChanged_ViewModel_Checkpoints report its Count.
        /// </summary>
        private global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.Checkpoint> cache_ViewModel_Checkpoints;
        private global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.VirtualHardDisk> cache_ViewModel_Disks;
        /// <summary>
        /// The selected item currently tracked. It is released together with the other caches in
        /// ReleaseAllListeners.
        /// </summary>
        private global::Privilix.App.ViewModels.VmItemViewModel cache_ViewModel_Selected;
        /// <summary>
        /// One cache per command of the selected item, seven in all. Each is updated from the
        /// matching Update_ViewModel_Selected_*Command method and cleared by ReleaseAllListeners.
        /// </summary>
        private global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand cache_ViewModel_Selected_StartCommand;
        private global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand cache_ViewModel_Selected_ShutDownCommand;
        private global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand cache_ViewModel_Selected_ResumeCommand;
        private global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand cache_ViewModel_Selected_SaveCommand;
        private global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand cache_ViewModel_Selected_PauseCommand;
        private global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand cache_ViewModel_Selected_ResetCommand;
        private global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand cache_ViewModel_Selected_TurnOffCommand;




        /// <summary>
        /// Wraps the bindings object in a weak reference. No listeners are attached here; they are
        /// added through the UpdateChildListeners methods.
        /// </summary>
        public VirtualMachinesPage_obj1_BindingsTracking(VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings obj)
        {
            weakRefToBindingObj = new global::System.WeakReference<VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings>(obj);
        }

        /// <summary>
        /// Returns the bindings object, or null when it has been collected or was already found
        /// gone. Every event handler below calls this first and does nothing else on null.
        /// </summary>
        public VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings TryGetBindingObject()
        {
            VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings bindingObject = null;
            if (weakRefToBindingObj != null)
            {
                // TryGetTarget leaves bindingObject null when the target has been collected.
                weakRefToBindingObj.TryGetTarget(out bindingObject);
                if (bindingObject == null)
                {
                    // Clearing the reference first means later calls return null at once without
                    // retrying TryGetTarget.
                    weakRefToBindingObj = null;
                    // Detaches every subscription, so the view model and collections stop invoking
                    // handlers on a tracker whose bindings are gone.
                    ReleaseAllListeners();
                }
            }
            return bindingObject;
        }

        /// <summary>
        /// Passes null to each UpdateChildListeners method. As UpdateChildListeners_ViewModel
        /// shows, null unsubscribes the cached instance and clears its cache without subscribing
        /// anything new.
        /// </summary>
        public void ReleaseAllListeners()
        {
            UpdateChildListeners_ViewModel(null);
            UpdateChildListeners_ViewModel_Checkpoints(null);
            UpdateChildListeners_ViewModel_Disks(null);
            UpdateChildListeners_ViewModel_Selected(null);
            UpdateChildListeners_ViewModel_Selected_StartCommand(null);
            UpdateChildListeners_ViewModel_Selected_ShutDownCommand(null);
            UpdateChildListeners_ViewModel_Selected_ResumeCommand(null);
            UpdateChildListeners_ViewModel_Selected_SaveCommand(null);
            UpdateChildListeners_ViewModel_Selected_PauseCommand(null);
            UpdateChildListeners_ViewModel_Selected_ResetCommand(null);
            UpdateChildListeners_ViewModel_Selected_TurnOffCommand(null);
        }

        /// <summary>
        /// Handles PropertyChanged from the tracked view model. It maps the property name to its
        /// update method, passing the freshly read value with DATA_CHANGED.
        /// </summary>
        public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
 
            // If the bindings object is gone, the whole notification is ignored and CompleteUpdate
            // is not called.
            VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings bindings = TryGetBindingObject();
            if (bindings != null)
            {
                string propName = e.PropertyName;
                // obj is null if the sender is not a VirtualMachinesViewModel. In that case no
                // value is pushed, but CompleteUpdate still runs.
                global::Privilix.App.ViewModels.VirtualMachinesViewModel obj = sender as global::Privilix.App.ViewModels.VirtualMachinesViewModel;
                // A null or empty property name means every property may have changed, so all
                // listed properties are re-read.
                if (string.IsNullOrEmpty(propName))
                {
                    if (obj != null) 
                    {
                        // Pushes every tracked view model property, one call per property, each
                        // read from obj at this moment.
                        bindings.Update_ViewModel_HasSelection(obj.HasSelection, DATA_CHANGED);
                        bindings.Update_ViewModel_IsLoadingDetails(obj.IsLoadingDetails, DATA_CHANGED);
                        bindings.Update_ViewModel_Checkpoints(obj.Checkpoints, DATA_CHANGED);
                        bindings.Update_ViewModel_Disks(obj.Disks, DATA_CHANGED);
                        bindings.Update_ViewModel_ShowRunningActions(obj.ShowRunningActions, DATA_CHANGED);
                        bindings.Update_ViewModel_Selected(obj.Selected, DATA_CHANGED);
                        bindings.Update_ViewModel_SelectedSnapshot(obj.SelectedSnapshot, DATA_CHANGED);
                        bindings.Update_ViewModel_SelectedDiskBytes(obj.SelectedDiskBytes, DATA_CHANGED);
                        bindings.Update_ViewModel_ShowStart(obj.ShowStart, DATA_CHANGED);
                        bindings.Update_ViewModel_ShowResume(obj.ShowResume, DATA_CHANGED);
                        bindings.Update_ViewModel_CanConnect(obj.CanConnect, DATA_CHANGED);
                        bindings.Update_ViewModel_IsEmpty(obj.IsEmpty, DATA_CHANGED);
                        bindings.Update_ViewModel_ShowTurnOff(obj.ShowTurnOff, DATA_CHANGED);
                        bindings.Update_ViewModel_OtherCount(obj.OtherCount, DATA_CHANGED);
                        bindings.Update_ViewModel_CheckpointTotal(obj.CheckpointTotal, DATA_CHANGED);
                        bindings.Update_ViewModel_StorageTotalText(obj.StorageTotalText, DATA_CHANGED);
                        bindings.Update_ViewModel_MemoryInUseText(obj.MemoryInUseText, DATA_CHANGED);
                        bindings.Update_ViewModel_OffCount(obj.OffCount, DATA_CHANGED);
                        bindings.Update_ViewModel_RunningCount(obj.RunningCount, DATA_CHANGED);
                        bindings.Update_ViewModel_SearchText(obj.SearchText, DATA_CHANGED);
                        bindings.Update_ViewModel_Summary(obj.Summary, DATA_CHANGED);
                    }
                }
                else
                {
                    // Names without a case, such as Filtered or RefreshCommand, fall through with
                    // no update. Only CompleteUpdate then runs.
                    switch(propName)
                    {
                        case "HasSelection":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_HasSelection((obj.HasSelection), DATA_CHANGED);
                                }
                                break;
                            }
                        case "IsLoadingDetails":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_IsLoadingDetails((obj.IsLoadingDetails), DATA_CHANGED);
                                }
                                break;
                            }
                        case "Checkpoints":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_Checkpoints((obj.Checkpoints), DATA_CHANGED);
                                }
                                break;
                            }
                        case "Disks":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_Disks((obj.Disks), DATA_CHANGED);
                                }
                                break;
                            }
                        case "ShowRunningActions":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_ShowRunningActions((obj.ShowRunningActions), DATA_CHANGED);
                                }
                                break;
                            }
                        // A new Selected reference is passed on. Its Name, State and commands are
                        // handled by the separate Update_ViewModel_Selected_* methods.
                        case "Selected":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_Selected((obj.Selected), DATA_CHANGED);
                                }
                                break;
                            }
                        case "SelectedSnapshot":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_SelectedSnapshot((obj.SelectedSnapshot), DATA_CHANGED);
                                }
                                break;
                            }
                        case "SelectedDiskBytes":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_SelectedDiskBytes((obj.SelectedDiskBytes), DATA_CHANGED);
                                }
                                break;
                            }
                        case "ShowStart":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_ShowStart((obj.ShowStart), DATA_CHANGED);
                                }
                                break;
                            }
                        case "ShowResume":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_ShowResume((obj.ShowResume), DATA_CHANGED);
                                }
                                break;
                            }
                        case "CanConnect":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_CanConnect((obj.CanConnect), DATA_CHANGED);
                                }
                                break;
                            }
                        case "IsEmpty":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_IsEmpty((obj.IsEmpty), DATA_CHANGED);
                                }
                                break;
                            }
                        case "ShowTurnOff":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_ShowTurnOff((obj.ShowTurnOff), DATA_CHANGED);
                                }
                                break;
                            }
                        case "OtherCount":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_OtherCount((obj.OtherCount), DATA_CHANGED);
                                }
                                break;
                            }
                        case "CheckpointTotal":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_CheckpointTotal((obj.CheckpointTotal), DATA_CHANGED);
                                }
                                break;
                            }
                        case "StorageTotalText":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_StorageTotalText((obj.StorageTotalText), DATA_CHANGED);
                                }
                                break;
                            }
                        case "MemoryInUseText":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_MemoryInUseText((obj.MemoryInUseText), DATA_CHANGED);
                                }
                                break;
                            }
                        case "OffCount":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_OffCount((obj.OffCount), DATA_CHANGED);
                                }
                                break;
                            }
                        case "RunningCount":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_RunningCount((obj.RunningCount), DATA_CHANGED);
                                }
                                break;
                            }
                        case "SearchText":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_SearchText((obj.SearchText), DATA_CHANGED);
                                }
                                break;
                            }
                        case "Summary":
                            {
                                if (obj != null)
                                {
                                    bindings.Update_ViewModel_Summary((obj.Summary), DATA_CHANGED);
                                }
                                break;
                            }
                    }

                }
                // Called once after either path, so a full refresh and a single-property change
                // both end with one CompleteUpdate(DATA_CHANGED).
                bindings.CompleteUpdate(DATA_CHANGED);
            }
 
        }

        /// <summary>
        /// Moves the PropertyChanged subscription to obj. Passing the same instance again is a
        /// no-op because the reference comparison fails, so the handler is never attached twice.
        /// </summary>
        public void UpdateChildListeners_ViewModel(global::Privilix.App.ViewModels.VirtualMachinesViewModel obj)
        {
            // For example, switching from view model A to B detaches the handler from A, caches B,
            // and attaches the handler to B. Passing null only detaches from A.
            if (obj != cache_ViewModel)
            {
                // The old instance is unsubscribed before the new one is attached, so a view model
                // that is swapped out no longer calls back into this tracker.
                if (cache_ViewModel != null)
                {
                    ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                    cache_ViewModel = null;
                }
                // A null obj leaves cache_ViewModel null with nothing subscribed.
                if (obj != null)
                {
                    cache_ViewModel = obj;
                    ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;                    
                }
            }

        }
        /// <summary>
        /// Handles PropertyChanged from the checkpoints collection and pushes its Count.
        /// </summary>
        public void PropertyChanged_ViewModel_Checkpoints(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings bindings = TryGetBindingObject();
            if (bindings != null)
            {
                string propName = e.PropertyName;
                global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.Checkpoint> obj = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.Checkpoint>;
                // A null or empty name and "Count" both push the current Count. Other names, such
                // as ObservableCollection's "Item[]", only reach CompleteUpdate.
                if (string.IsNullOrEmpty(propName))
                {
                    if (obj != null)
                    {
                        bindings.Update_ViewModel_Checkpoints_Count(obj.Count, DATA_CHANGED);
                    }
                }
                else if (propName == "Count" && obj != null)
                {
                    bindings.Update_ViewModel_Checkpoints_Count(obj.Count, DATA_CHANGED);
                }
                // Runs even when the notification carried no relevant name.
                bindings.CompleteUpdate(DATA_CHANGED);
            }
        }
        /// <summary>
        /// Re-reads Count on every collection change, whatever the action. For example, adding one
        /// checkpoint to a list of 4 pushes 5, and a Move pushes the unchanged 4.
        /// </summary>
        public void CollectionChanged_ViewModel_Checkpoints(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
 
            VirtualMachinesPage.VirtualMachinesPage_obj1_Bindings bindings = TryGetBindingObject();
            if (bindings != null)
            {
                global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.Checkpoint> obj = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.Checkpoint>;
                // A sender that is not this collection type skips the Count update but still
                // completes the update pass.
                if (obj != null) 
                {
                    bindings.Update_ViewModel_Checkpoints_Count(obj.Count, DATA_CHANGED);
                }
                // Ends the pass with DATA_CHANGED, as the property-change handlers do.
                bindings.CompleteUpdate(DATA_CHANGED);
            }
 
        }

    }
}
}
