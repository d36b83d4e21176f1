#pragma warning disable 1591

namespace Privilix.App.Views
{
    /// <summary>
    /// VirtualMachinesPage
    /// </summary>
    public sealed partial class VirtualMachinesPage : 
        global::Microsoft.UI.Xaml.Controls.Page, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// VirtualMachinesPage_obj1_Bindings
        /// </summary>
        private partial class VirtualMachinesPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IVirtualMachinesPage_Bindings
        {
            /// <summary>
            /// Connect
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                case 2:
                    obj2 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 3:
                    obj3 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    break;
                case 5:
                    obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                    break;
                case 6:
                    obj6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 7:
                    obj7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                    break;
                case 15:
                    obj15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                    break;
                case 16:
                    obj16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                    break;
                case 26:
                    obj26 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 27:
                    obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                    break;
                case 34:
                    obj34 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 35:
                    obj35 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 36:
                    obj36 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 37:
                    obj37 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 40:
                    obj40 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 41:
                    obj41 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 42:
                    obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 43:
                    obj43 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 44:
                    obj44 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                    break;
                case 45:
                    obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 46:
                    obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 47:
                    obj47 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressBar>(target);
                    break;
                case 48:
                    obj48 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 49:
                    obj49 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 50:
                    obj50 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 51:
                    obj51 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 52:
                    obj52 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 53:
                    obj53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 54:
                    obj54 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 55:
                    obj55 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 56:
                    obj56 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 57:
                    obj57 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 58:
                    obj58 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 59:
                    obj59 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 60:
                    obj60 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    break;
                case 61:
                    obj61 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 62:
                    obj62 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.StatePill>(target);
                    break;
                case 63:
                    obj63 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 64:
                    obj64 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                    break;
                case 65:
                    obj65 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                    bindingsTracking.RegisterTwoWayListener_65(obj65);
                    break;
                case 66:
                    obj66 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    break;
                case 96:
                    obj96 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 97:
                    obj97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 98:
                    obj98 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 99:
                    obj99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 101:
                    obj101 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 102:
                    obj102 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 103:
                    obj103 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 104:
                    obj104 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 105:
                    obj105 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 106:
                    obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 107:
                    obj107 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 108:
                    obj108 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 109:
                    obj109 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 110:
                    obj110 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                    break;
                case 111:
                    obj111 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                    break;
                case 112:
                    obj112 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 113:
                    obj113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 114:
                    obj114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 115:
                    obj115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 116:
                    obj116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 117:
                    obj117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                case 118:
                    obj118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AutoSuggestBox>(target);
                    bindingsTracking.RegisterTwoWayListener_118(obj118);
                    break;
                case 120:
                    obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    break;
                default:
                    break;
                }
            }

            /// <summary>
            /// GetBindingConnector(int connectionId, object target)
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }

            /// <summary>
            /// Initialize
            /// </summary>
            public void Initialize()
            {
                if (!initialized)
                {
                    
                    
                    Update();
                }
            }
            /// <summary>
            /// Update
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                initialized = true;
            }

            /// <summary>
            /// StopTracking
            /// </summary>
            public void StopTracking()
            {
                bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            
            /// <summary>
            /// DisconnectUnloadedObject
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// SetDataRoot
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::Privilix.App.Views.VirtualMachinesPage>(newDataRoot);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Activated
            /// </summary>
            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                this.Initialize();
            }
            /// <summary>
            /// Loading
            /// </summary>
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }
            private bool TryGet_ViewModel_HasSelection(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.VirtualMachinesViewModel within) && within != null)
                {
                    val = within.HasSelection;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel(out global::Privilix.App.ViewModels.VirtualMachinesViewModel val)
            {
                if (this.TryGet_(out global::Privilix.App.Views.VirtualMachinesPage within)
                    && within != null)
                {
                    val = within.ViewModel;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_(out global::Privilix.App.Views.VirtualMachinesPage val)
            {
                val = this.dataRoot;
                return true;
            }

            private bool TryGet_ViewModel_Checkpoints_Count(out int val)
            {
                if (this.TryGet_ViewModel_Checkpoints(out var within) && within != null)
                {
                    val = within.Count;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_Checkpoints(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.Checkpoint> val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.Checkpoints;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_IsLoadingDetails(out bool val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.IsLoadingDetails;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_ShowRunningActions(out bool val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.ShowRunningActions;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_Selected_LastError(out string val)
            {
                if (this.TryGet_ViewModel_Selected(out var within) && within != null)
                {
                    val = within.LastError;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_Selected(out global::Privilix.App.ViewModels.VmItemViewModel val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.Selected;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_SelectedSnapshot(out global::Privilix.Core.Models.VirtualMachine val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.SelectedSnapshot;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_SelectedDiskBytes(out long val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.SelectedDiskBytes;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_Disks_Count(out int val)
            {
                if (this.TryGet_ViewModel_Disks(out var within) && within != null)
                {
                    val = within.Count;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_Disks(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Models.VirtualHardDisk> val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.Disks;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_ShowStart(out bool val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.ShowStart;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_ShowResume(out bool val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.ShowResume;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_IsEmpty(out bool val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.IsEmpty;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_ShowTurnOff(out bool val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.ShowTurnOff;
                    return true;
                }
                val = default;
                return false;
            }
            private bool TryGet_ViewModel_OtherCount(out int val)
            {
                if (this.TryGet_ViewModel(out var within) && within != null)
                {
                    val = within.OtherCount;
                    return true;
                }
                val = default;
                return false;
            }
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNot_523023639(int phase)
            {
                if(this.TryGet_ViewModel_HasSelection(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Helpers.Formatters.VisibleIfNot(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj2, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_523023639(int phase)
            {
                if(this.TryGet_ViewModel_HasSelection(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Helpers.Formatters.VisibleIf(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj3, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_NoCheckpoints_1413228611(int phase)
            {
                if(this.TryGet_ViewModel_Checkpoints_Count(out var obj_ViewModel_Checkpoints_Count) && this.TryGet_ViewModel_IsLoadingDetails(out var obj_ViewModel_IsLoadingDetails))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Views.VirtualMachinesPage.NoCheckpoints(obj_ViewModel_Checkpoints_Count, obj_ViewModel_IsLoadingDetails);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj6, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_55736314(int phase)
            {
                if(this.TryGet_ViewModel_ShowRunningActions(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Helpers.Formatters.VisibleIf(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj26, returnValue);
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj58, returnValue);
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj104, returnValue);
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj105, returnValue);
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj106, returnValue);
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj108, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_HasText_3894174801(int phase)
            {
                if(this.TryGet_ViewModel_Selected_LastError(out var obj_ViewModel_Selected_LastError))
                {
                    bool returnValue = global::Privilix.App.Views.VirtualMachinesPage.HasText(obj_ViewModel_Selected_LastError);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj27, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_CheckpointLine_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.CheckpointLine(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj34, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_ReplicaLine_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.ReplicaLine(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj35, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_CreatedLine_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.CreatedLine(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj36, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_SecureBootVisible_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Views.VirtualMachinesPage.SecureBootVisible(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj40, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_TpmVisible_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Views.VirtualMachinesPage.TpmVisible(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj41, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_SecurityLine_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.SecurityLine(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj42, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_NoSecurityVisible_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Views.VirtualMachinesPage.NoSecurityVisible(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj42, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryPercent_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    double returnValue = global::Privilix.App.Views.VirtualMachinesPage.MemoryPercent(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj44, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryBarVisible_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Views.VirtualMachinesPage.MemoryBarVisible(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj44, returnValue);
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj46, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryLiveText_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.MemoryLiveText(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj45, returnValue, null);
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj46, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryTextOnlyVisible_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    global::Microsoft.UI.Xaml.Visibility returnValue = global::Privilix.App.Views.VirtualMachinesPage.MemoryTextOnlyVisible(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj45, returnValue);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_NetworkValue_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.NetworkValue(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj49, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_NetworkCaption_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.NetworkCaption(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj50, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_StorageValue_4047898712(int phase)
            {
                if(this.TryGet_ViewModel_SelectedDiskBytes(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.StorageValue(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj51, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_StorageCaption_3232818607(int phase)
            {
                if(this.TryGet_ViewModel_Disks_Count(out var obj_ViewModel_Disks_Count))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.StorageCaption(obj_ViewModel_Disks_Count);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj52, returnValue, null);
                    }
                }
            }
            private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_MemoryValue_581590832(int phase)
            {
                if(this.TryGet_ViewModel_SelectedSnapshot(out var val))
                {
                    string returnValue = global::Privilix.App.Views.VirtualMachinesPage.MemoryValue(val);
                    if ((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        global::Privilix.App.Views.VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj53, returnValue, null);
                    }
                }
            }
        }
    }
}

#pragma warning restore 1591
