#pragma warning disable 0169

#pragma warning disable 1591

namespace Privilix.App.Views {
    public sealed partial class VirtualMachinesPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector {
        private partial class VirtualMachinesPage_obj1_Bindings: global::Microsoft.UI.Xaml.Markup.IComponentConnector, IVirtualMachinesPage_Bindings {

            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryValue_581590832(global::System.Int32 phase)
            {
                global::Privilix.Core.Models.VirtualMachine result;
                if(!TryGet_ViewModel_SelectedSnapshot(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Views.VirtualMachinesPage.MemoryValue(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj56, resolvedValue, default);
                }
            }

            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryCaption_581590832(global::System.Int32 phase)
            {
                global::Privilix.Core.Models.VirtualMachine result;
                if(!TryGet_ViewModel_SelectedSnapshot(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Views.VirtualMachinesPage.MemoryCaption(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj57, resolvedValue, default);
                }
            }

            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_VcpuValue_581590832(global::System.Int32 phase)
            {
                global::Privilix.Core.Models.VirtualMachine result;
                if(!TryGet_ViewModel_SelectedSnapshot(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Views.VirtualMachinesPage.VcpuValue(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj58, resolvedValue, default);
                }
            }

            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_VcpuCaption_581590832(global::System.Int32 phase)
            {
                global::Privilix.Core.Models.VirtualMachine result;
                if(!TryGet_ViewModel_SelectedSnapshot(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Views.VirtualMachinesPage.VcpuCaption(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj59, resolvedValue, default);
                }
            }

            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756(global::System.Int32 phase)
            {
                global::System.Boolean result;
                if(!TryGet_ViewModel_ShowStart(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Helpers.Formatters.VisibleIf(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj60, resolvedValue);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj112, resolvedValue);
                }
            }

            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215(global::System.Int32 phase)
            {
                global::System.Boolean result;
                if(!TryGet_ViewModel_ShowResume(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Helpers.Formatters.VisibleIf(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj62, resolvedValue);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj116, resolvedValue);
                }
            }

            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_GenerationChip_581590832(global::System.Int32 phase)
            {
                global::Privilix.Core.Models.VirtualMachine result;
                if(!TryGet_ViewModel_SelectedSnapshot(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Views.VirtualMachinesPage.GenerationChip(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj66, resolvedValue, default);
                }
            }

            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1004341834(global::System.Int32 phase)
            {
                global::System.Boolean result;
                if(!TryGet_ViewModel_IsEmpty(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Helpers.Formatters.VisibleIf(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj69, resolvedValue);
                }
            }

            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_1259353820(global::System.Int32 phase)
            {
                global::System.Boolean result;
                if(!TryGet_ViewModel_ShowTurnOff(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Helpers.Formatters.VisibleIf(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj118, resolvedValue);
                }
            }

            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfPositive_606501176(global::System.Int32 phase)
            {
                global::System.Int32 result;
                if(!TryGet_ViewModel_OtherCount(out result))
                {return;}

                var resolvedValue = global::Privilix.App.Helpers.Formatters.VisibleIfPositive(result); 

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj120, resolvedValue);
                }
            }

            private void CompleteUpdate(global::System.Int32 phase) {
                global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> functionsToComplete = PendingFunctionBindings;
                PendingFunctionBindings = new global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();

                foreach (var func in functionsToComplete.Values)
                {
                    func(phase);
                }
            }

            private void Update_(global::Privilix.App.Views.VirtualMachinesPage obj, global::System.Int32 phase)
            {
                // {x:Bind ViewModel}

                if(obj !=  default &&(phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    this.Update_ViewModel(obj.ViewModel, phase);
                }

                Update_Privilix_App_Helpers_Formatters_M_VisibleIfNot_523023639(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_523023639(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_NoCheckpoints_1413228611(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_HasText_3894174801(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_CheckpointLine_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_ReplicaLine_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_CreatedLine_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_SecureBootVisible_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_TpmVisible_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_SecurityLine_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_NoSecurityVisible_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryPercent_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryTextOnlyVisible_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_NetworkValue_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_NetworkCaption_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_StorageValue_4047898712(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_StorageCaption_3232818607(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryValue_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryCaption_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_VcpuValue_581590832(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_VcpuCaption_581590832(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1434473756(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1245348215(phase);
                Update_Privilix_App_Views_VirtualMachinesPage_M_GenerationChip_581590832(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1004341834(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_1259353820(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIfPositive_606501176(phase);

                CompleteUpdate(phase);
            }

            private void Update_ViewModel(global::Privilix.App.ViewModels.VirtualMachinesViewModel obj, global::System.Int32 phase)
            {
                bindingsTracking.UpdateChildListeners_ViewModel(obj);
                // {x:Bind ViewModel}

                if(obj !=  default)
                {

                    // ViewModel.HasSelection
                    // ViewModel.IsLoadingDetails
                    // ViewModel.Checkpoints
                    // ViewModel.Disks
                    // ViewModel.ShowRunningActions
                    // ViewModel.Selected
                    // ViewModel.SelectedSnapshot
                    // ViewModel.SelectedDiskBytes
                    // ViewModel.ShowStart
                    // ViewModel.ShowResume
                    // ViewModel.CanConnect
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_HasSelection(obj.HasSelection, phase);
                        Update_ViewModel_IsLoadingDetails(obj.IsLoadingDetails, phase);
                        Update_ViewModel_Checkpoints(obj.Checkpoints, phase);
                        Update_ViewModel_Disks(obj.Disks, phase);
                        Update_ViewModel_ShowRunningActions(obj.ShowRunningActions, phase);
                        Update_ViewModel_Selected(obj.Selected, phase);
                        Update_ViewModel_SelectedSnapshot(obj.SelectedSnapshot, phase);
                        Update_ViewModel_SelectedDiskBytes(obj.SelectedDiskBytes, phase);
                        Update_ViewModel_ShowStart(obj.ShowStart, phase);
                        Update_ViewModel_ShowResume(obj.ShowResume, phase);
                        Update_ViewModel_CanConnect(obj.CanConnect, phase);
                    }
                    // ViewModel.Filtered
                    if((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_Filtered(obj.Filtered, phase);
                    }
                    // ViewModel.IsEmpty
                    // ViewModel.ShowTurnOff
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_IsEmpty(obj.IsEmpty, phase);
                        Update_ViewModel_ShowTurnOff(obj.ShowTurnOff, phase);
                    }
                    // ViewModel.RefreshCommand
                    if((phase & ((1 << 0) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_RefreshCommand(obj.RefreshCommand, phase);
                    }
                    // ViewModel.OtherCount
                    // ViewModel.CheckpointTotal
                    // ViewModel.StorageTotalText
                    // ViewModel.MemoryInUseText
                    // ViewModel.OffCount
                    // ViewModel.RunningCount
                    // ViewModel.SearchText
                    // ViewModel.Summary
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_OtherCount(obj.OtherCount, phase);
                        Update_ViewModel_CheckpointTotal(obj.CheckpointTotal, phase);
                        Update_ViewModel_StorageTotalText(obj.StorageTotalText, phase);
                        Update_ViewModel_MemoryInUseText(obj.MemoryInUseText, phase);
                        Update_ViewModel_OffCount(obj.OffCount, phase);
                        Update_ViewModel_RunningCount(obj.RunningCount, phase);
                        Update_ViewModel_SearchText(obj.SearchText, phase);
                        Update_ViewModel_Summary(obj.Summary, phase);
                    }
                }
            }
            private void Update_ViewModel_HasSelection(global::System.Boolean obj, global::System.Int32 phase)
            {
                Update_Privilix_App_Helpers_Formatters_M_VisibleIfNot_523023639(phase);
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_523023639(phase);

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj102, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj103, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj104, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj105, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj106, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj109, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj110, obj);
                }
            }

            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIfNot_523023639(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIfNot_523023639"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNot_523023639;
                }
            }

            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_523023639(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_523023639"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_523023639;
                }
            }

            private void Update_ViewModel_IsLoadingDetails(global::System.Boolean obj, global::System.Int32 phase)
            {
                Update_Privilix_App_Views_VirtualMachinesPage_M_NoCheckpoints_1413228611(phase);
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj5, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj15, obj);
                }
            }

            private void Update_ViewModel_Checkpoints(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.Checkpoint> obj, global::System.Int32 phase)
            {
                bindingsTracking.UpdateChildListeners_ViewModel_Checkpoints(obj);
                if(obj !=  default)
                {

                    // ViewModel.Checkpoints.Count
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_Checkpoints_Count(obj.Count, phase);
                    }
                }

                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj7, obj, default);
                }
            }
            private void Update_ViewModel_Checkpoints_Count(global::System.Int32 obj, global::System.Int32 phase)
            {
                Update_Privilix_App_Views_VirtualMachinesPage_M_NoCheckpoints_1413228611(phase);
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_NoCheckpoints_1413228611(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_NoCheckpoints_1413228611"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_NoCheckpoints_1413228611;
                }
            }

            private void Update_ViewModel_Disks(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.VirtualHardDisk> obj, global::System.Int32 phase)
            {
                bindingsTracking.UpdateChildListeners_ViewModel_Disks(obj);
                if(obj !=  default)
                {

                    // ViewModel.Disks.Count
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_Disks_Count(obj.Count, phase);
                    }
                }

                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj16, obj, default);
                }
            }

            private void Update_ViewModel_ShowRunningActions(global::System.Boolean obj, global::System.Int32 phase)
            {
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314(phase);
            }
            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_55736314"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314;
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_55736314"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314;
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_55736314"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314;
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_55736314"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314;
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_55736314"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314;
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_55736314"]  = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314;
                }
            }

            private void Update_ViewModel_Selected(global::Privilix.App.ViewModels.VmItemViewModel obj, global::System.Int32 phase)
            {
                bindingsTracking.UpdateChildListeners_ViewModel_Selected(obj);
                if(obj !=  default)
                {
                    // ViewModel.Selected.LastError
                    // ViewModel.Selected.UptimeText
                    // ViewModel.Selected.CpuUsagePercent
                    // ViewModel.Selected.CpuText
                    // ViewModel.Selected.StartCommand
                    // ViewModel.Selected.ShutDownCommand
                    // ViewModel.Selected.ResumeCommand
                    // ViewModel.Selected.Name
                    // ViewModel.Selected.State
                    // ViewModel.Selected.IconGlyph
                    // ViewModel.Selected.SaveCommand
                    // ViewModel.Selected.PauseCommand
                    // ViewModel.Selected.ResetCommand
                    // ViewModel.Selected.TurnOffCommand
                    if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                    {
                        Update_ViewModel_Selected_LastError(obj.LastError, phase);
                        Update_ViewModel_Selected_UptimeText(obj.UptimeText, phase);
                        Update_ViewModel_Selected_CpuUsagePercent(obj.CpuUsagePercent, phase);
                        Update_ViewModel_Selected_CpuText(obj.CpuText, phase);
                        Update_ViewModel_Selected_StartCommand(obj.StartCommand, phase);
                        Update_ViewModel_Selected_ShutDownCommand(obj.ShutDownCommand, phase);
                        Update_ViewModel_Selected_ResumeCommand(obj.ResumeCommand, phase);
                        Update_ViewModel_Selected_Name(obj.Name, phase);
                        Update_ViewModel_Selected_State(obj.State, phase);
                        Update_ViewModel_Selected_IconGlyph(obj.IconGlyph, phase);
                        Update_ViewModel_Selected_SaveCommand(obj.SaveCommand, phase);
                        Update_ViewModel_Selected_PauseCommand(obj.PauseCommand, phase);
                        Update_ViewModel_Selected_ResetCommand(obj.ResetCommand, phase);
                        Update_ViewModel_Selected_TurnOffCommand(obj.TurnOffCommand, phase);
                    }
                }

                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(obj68, obj, default);
                }
            }

            private void Update_ViewModel_Selected_LastError(global::System.String obj, global::System.Int32 phase)
            {
                if(obj !=  default)
                {
                    Update_Privilix_App_Views_VirtualMachinesPage_M_HasText_3894174801(phase);
                }
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj28, obj, default);
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_HasText_3894174801(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_HasText_3894174801"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_HasText_3894174801;
                }
            }

            private void Update_ViewModel_SelectedSnapshot(global::Privilix.Core.Models.VirtualMachine obj, global::System.Int32 phase)
            {
                if(obj !=  default &&(phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    Update_ViewModel_SelectedSnapshot_ConfigurationLocation(obj.ConfigurationLocation, phase);
                }
                if(obj !=  default)
                {
                    Update_Privilix_App_Views_VirtualMachinesPage_M_CheckpointLine_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_ReplicaLine_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_CreatedLine_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_SecureBootVisible_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_TpmVisible_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_SecurityLine_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_NoSecurityVisible_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryPercent_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryTextOnlyVisible_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_NetworkValue_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_NetworkCaption_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryValue_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryCaption_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_VcpuValue_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_VcpuCaption_581590832(phase);
                    Update_Privilix_App_Views_VirtualMachinesPage_M_GenerationChip_581590832(phase);
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_CheckpointLine_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_CheckpointLine_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_CheckpointLine_581590832;
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_ReplicaLine_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_ReplicaLine_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_ReplicaLine_581590832;
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_CreatedLine_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_CreatedLine_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_CreatedLine_581590832;
                }
            }

            private void Update_ViewModel_SelectedSnapshot_ConfigurationLocation(global::System.String obj, global::System.Int32 phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj40, obj, default);
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_SecureBootVisible_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_SecureBootVisible_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_SecureBootVisible_581590832;
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_TpmVisible_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_TpmVisible_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_TpmVisible_581590832;
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_SecurityLine_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_SecurityLine_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_SecurityLine_581590832;
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_NoSecurityVisible_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_NoSecurityVisible_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_NoSecurityVisible_581590832;
                }
            }

            private void Update_ViewModel_Selected_UptimeText(global::System.String obj, global::System.Int32 phase)
            {
                if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj46, obj, default);
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryPercent_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_MemoryPercent_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryPercent_581590832;
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832;
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832;
                }
            }

            private void Update_Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832;
                    PendingFunctionBindings["Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832"]  = Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832;
                }
            }
        }
    }
}

#pragma warning restore 1591
#pragma warning restore 0169
