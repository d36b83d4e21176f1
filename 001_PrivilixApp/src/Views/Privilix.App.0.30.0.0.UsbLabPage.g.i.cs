#pragma warning disable 1591

namespace Privilix.App.Views
{
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_StoragePageWinRTTypeDetails))]
    public sealed partial class UsbLabPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_RestoreDialog_RestoreDialog_obj1_BindingsWinRTTypeDetails))]
        private partial class UsbLabPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IUsbLabPage_Bindings
        {
            private void Update_Privilix_App_Helpers_Formatters_M_KindSoftBrush_3210181653(int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_KindSoftBrush_3210181653"] = new UsbLabPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_KindSoftBrush_3210181653);
                }
            }

            private void Update_ViewModel_HealthText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj86, obj, null);
                }
            }

            private void Update_Privilix_App_Helpers_Formatters_M_KindBrush_3210181653(int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_KindBrush_3210181653"] = new UsbLabPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_KindBrush_3210181653);
                }
            }

            private void Update_ViewModel_IsScanningDrives(bool obj, int phase)
            {
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_3579190989(phase);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj98, obj);
                }
            }

            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_3579190989(int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_3579190989"] = new UsbLabPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_3579190989);
                }
            }

            private void Update_ViewModel_NoDrivesText(string obj, int phase)
            {
                if (obj != null)
                {
                    Update_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_323393820(phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj88, obj, null);
                }
            }

            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_323393820(int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_323393820"] = new UsbLabPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_323393820);
                }
            }

            private void Update_ViewModel_SlowDrivesText(string obj, int phase)
            {
                if (obj != null)
                {
                    Update_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_1897829386(phase);
                }
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj89, obj, null);
                }
            }

            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_1897829386(int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_1897829386"] = new UsbLabPage_obj1_Bindings.InvokeFunctionDelegate(Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_1897829386);
                }
            }

            private void Update_ViewModel_Drives(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.Core.Packaging.UsbDrive> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj90, obj, null);
                }
            }

            private void Update_ViewModel_SelectedDrive(global::Privilix.Core.Packaging.UsbDrive obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(obj90, obj, null);
                }
            }

            private void Update_ViewModel_IsIdle(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj90, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj100, obj);
                }
            }

            private void Update_ViewModel_OperationCaption(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj101, obj, null);
                }
            }

            private void UpdateTwoWay_25_SelectedIndex()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.EraseModeIndex = obj25.SelectedIndex;
                }
            }

            private void UpdateTwoWay_27_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.EraseVerify = obj27.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_28_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.EraseTrim = obj28.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_29_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.SnapshotFirst = obj29.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_30_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.ImageVerify = obj30.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_33_SelectedIndex()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.PresetIndex = obj33.SelectedIndex;
                }
            }

            private void UpdateTwoWay_38_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.FullFormat = obj38.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_39_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.SnapshotFirst = obj39.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_40_Text()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.Label = obj40.Text;
                }
            }

            private void UpdateTwoWay_41_SelectedIndex()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.FileSystemIndex = obj41.SelectedIndex;
                }
            }

            private void UpdateTwoWay_42_SelectedIndex()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.SchemeIndex = obj42.SelectedIndex;
                }
            }

            private void UpdateTwoWay_43_SelectedIndex()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.ClusterIndex = obj43.SelectedIndex;
                }
            }

            private void UpdateTwoWay_44_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.BenchmarkWrites = obj44.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_46_IsChecked()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.ThoroughCapacity = obj46.IsChecked.Value;
                }
            }

            private void UpdateTwoWay_90_SelectedItem()
            {
                if (initialized && dataRoot != null && dataRoot.ViewModel != null)
                {
                    dataRoot.ViewModel.SelectedDrive = (global::Privilix.Core.Packaging.UsbDrive)obj90.SelectedItem;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private partial class UsbLabPage_obj1_BindingsTracking
            {
                private global::System.WeakReference<UsbLabPage_obj1_Bindings> weakRefToBindingObj; 

                private global::Privilix.App.ViewModels.UsbLabViewModel cache_ViewModel;
                private global::System.Collections.ObjectModel.ObservableCollection<string> cache_ViewModel_Log;

                public UsbLabPage_obj1_BindingsTracking(UsbLabPage_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<UsbLabPage_obj1_Bindings>(obj);
                }

                public UsbLabPage_obj1_Bindings TryGetBindingObject()
                {
                    UsbLabPage_obj1_Bindings bindingObject = null;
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

                public void ReleaseAllListeners()
                {
                    // ViewModel members
                    UpdateChildListeners_ViewModel(null);
                    UpdateChildListeners_ViewModel_Log(null);
                }
                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    UsbLabPage_obj1_Bindings bindings = TryGetBindingObject();
                    if(bindings != null)
                    {
                        string propName = e.PropertyName;
                        global::Privilix.App.ViewModels.UsbLabViewModel dataSource = sender as global::Privilix.App.ViewModels.UsbLabViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataSource != null)
                            {
                                bindings.Update_ViewModel_HasResult(dataSource.HasResult, DATA_CHANGED);
                                bindings.Update_ViewModel_Log(dataSource.Log, DATA_CHANGED);
                                bindings.Update_ViewModel_ResultKind(dataSource.ResultKind, DATA_CHANGED);
                                bindings.Update_ViewModel_ResultTitle(dataSource.ResultTitle, DATA_CHANGED);
                                bindings.Update_ViewModel_ResultText(dataSource.ResultText, DATA_CHANGED);
                                bindings.Update_ViewModel_ReportPath(dataSource.ReportPath, DATA_CHANGED);
                                bindings.Update_ViewModel_CanStart(dataSource.CanStart, DATA_CHANGED);
                                bindings.Update_ViewModel_NeedsElevation(dataSource.NeedsElevation, DATA_CHANGED);
                                bindings.Update_ViewModel_IsRunning(dataSource.IsRunning, DATA_CHANGED);
                                bindings.Update_ViewModel_EraseModeIndex(dataSource.EraseModeIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_CanAccessDevices(dataSource.CanAccessDevices, DATA_CHANGED);
                                bindings.Update_ViewModel_EraseVerify(dataSource.EraseVerify, DATA_CHANGED);
                                bindings.Update_ViewModel_EraseTrim(dataSource.EraseTrim, DATA_CHANGED);
                                bindings.Update_ViewModel_SnapshotFirst(dataSource.SnapshotFirst, DATA_CHANGED);
                                bindings.Update_ViewModel_ImageVerify(dataSource.ImageVerify, DATA_CHANGED);
                                bindings.Update_ViewModel_PresetIndex(dataSource.PresetIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_FormatProblem(dataSource.FormatProblem, DATA_CHANGED);
                                bindings.Update_ViewModel_CanFormat(dataSource.CanFormat, DATA_CHANGED);
                                bindings.Update_ViewModel_FormatSummary(dataSource.FormatSummary, DATA_CHANGED);
                                bindings.Update_ViewModel_FullFormat(dataSource.FullFormat, DATA_CHANGED);
                                bindings.Update_ViewModel_Label(dataSource.Label, DATA_CHANGED);
                                bindings.Update_ViewModel_FileSystemIndex(dataSource.FileSystemIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_IsCustomPreset(dataSource.IsCustomPreset, DATA_CHANGED);
                                bindings.Update_ViewModel_SchemeIndex(dataSource.SchemeIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_ClusterIndex(dataSource.ClusterIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_BenchmarkWrites(dataSource.BenchmarkWrites, DATA_CHANGED);
                                bindings.Update_ViewModel_ThoroughCapacity(dataSource.ThoroughCapacity, DATA_CHANGED);
                                bindings.Update_ViewModel_IsReadingStage(dataSource.IsReadingStage, DATA_CHANGED);
                                bindings.Update_ViewModel_Stage(dataSource.Stage, DATA_CHANGED);
                                bindings.Update_ViewModel_PassText(dataSource.PassText, DATA_CHANGED);
                                bindings.Update_ViewModel_EtaText(dataSource.EtaText, DATA_CHANGED);
                                bindings.Update_ViewModel_RateText(dataSource.RateText, DATA_CHANGED);
                                bindings.Update_ViewModel_OperationName(dataSource.OperationName, DATA_CHANGED);
                                bindings.Update_ViewModel_Message(dataSource.Message, DATA_CHANGED);
                                bindings.Update_ViewModel_Fraction(dataSource.Fraction, DATA_CHANGED);
                                bindings.Update_ViewModel_PercentText(dataSource.PercentText, DATA_CHANGED);
                                bindings.Update_ViewModel_StageText(dataSource.StageText, DATA_CHANGED);
                                bindings.Update_ViewModel_DriveTitle(dataSource.DriveTitle, DATA_CHANGED);
                                bindings.Update_ViewModel_NeedsFormat(dataSource.NeedsFormat, DATA_CHANGED);
                                bindings.Update_ViewModel_NeedsFormatText(dataSource.NeedsFormatText, DATA_CHANGED);
                                bindings.Update_ViewModel_IsInspecting(dataSource.IsInspecting, DATA_CHANGED);
                                bindings.Update_ViewModel_HealthKind(dataSource.HealthKind, DATA_CHANGED);
                                bindings.Update_ViewModel_HealthText(dataSource.HealthText, DATA_CHANGED);
                                bindings.Update_ViewModel_IsScanningDrives(dataSource.IsScanningDrives, DATA_CHANGED);
                                bindings.Update_ViewModel_NoDrivesText(dataSource.NoDrivesText, DATA_CHANGED);
                                bindings.Update_ViewModel_SlowDrivesText(dataSource.SlowDrivesText, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedDrive(dataSource.SelectedDrive, DATA_CHANGED);
                                bindings.Update_ViewModel_IsIdle(dataSource.IsIdle, DATA_CHANGED);
                                bindings.Update_ViewModel_OperationCaption(dataSource.OperationCaption, DATA_CHANGED);
                            }
                        }
                        else { 
                            switch(propName)
                            {
                                case "HasResult":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_HasResult(dataSource.HasResult, DATA_CHANGED);
                                    }
                                    break;
                                case "Log":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_Log(dataSource.Log, DATA_CHANGED);
                                    }
                                    break;
                                case "ResultKind":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_ResultKind(dataSource.ResultKind, DATA_CHANGED);
                                    }
                                    break;
                                case "ResultTitle":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_ResultTitle(dataSource.ResultTitle, DATA_CHANGED);
                                    }
                                    break;
                                case "ResultText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_ResultText(dataSource.ResultText, DATA_CHANGED);
                                    }
                                    break;
                                case "ReportPath":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_ReportPath(dataSource.ReportPath, DATA_CHANGED);
                                    }
                                    break;
                                case "CanStart":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_CanStart(dataSource.CanStart, DATA_CHANGED);
                                    }
                                    break;
                                case "NeedsElevation":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_NeedsElevation(dataSource.NeedsElevation, DATA_CHANGED);
                                    }
                                    break;
                                case "IsRunning":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_IsRunning(dataSource.IsRunning, DATA_CHANGED);
                                    }
                                    break;
                                case "EraseModeIndex":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_EraseModeIndex(dataSource.EraseModeIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "CanAccessDevices":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_CanAccessDevices(dataSource.CanAccessDevices, DATA_CHANGED);
                                    }
                                    break;
                                case "EraseVerify":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_EraseVerify(dataSource.EraseVerify, DATA_CHANGED);
                                    }
                                    break;
                                case "EraseTrim":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_EraseTrim(dataSource.EraseTrim, DATA_CHANGED);
                                    }
                                    break;
                                case "SnapshotFirst":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_SnapshotFirst(dataSource.SnapshotFirst, DATA_CHANGED);
                                    }
                                    break;
                                case "ImageVerify":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_ImageVerify(dataSource.ImageVerify, DATA_CHANGED);
                                    }
                                    break;
                                case "PresetIndex":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_PresetIndex(dataSource.PresetIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "FormatProblem":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_FormatProblem(dataSource.FormatProblem, DATA_CHANGED);
                                    }
                                    break;
                                case "CanFormat":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_CanFormat(dataSource.CanFormat, DATA_CHANGED);
                                    }
                                    break;
                                case "FormatSummary":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_FormatSummary(dataSource.FormatSummary, DATA_CHANGED);
                                    }
                                    break;
                                case "FullFormat":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_FullFormat(dataSource.FullFormat, DATA_CHANGED);
                                    }
                                    break;
                                case "Label":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_Label(dataSource.Label, DATA_CHANGED);
                                    }
                                    break;
                                case "FileSystemIndex":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_FileSystemIndex(dataSource.FileSystemIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "IsCustomPreset":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_IsCustomPreset(dataSource.IsCustomPreset, DATA_CHANGED);
                                    }
                                    break;
                                case "SchemeIndex":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_SchemeIndex(dataSource.SchemeIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "ClusterIndex":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_ClusterIndex(dataSource.ClusterIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "BenchmarkWrites":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_BenchmarkWrites(dataSource.BenchmarkWrites, DATA_CHANGED);
                                    }
                                    break;
                                case "ThoroughCapacity":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_ThoroughCapacity(dataSource.ThoroughCapacity, DATA_CHANGED);
                                    }
                                    break;
                                case "IsReadingStage":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_IsReadingStage(dataSource.IsReadingStage, DATA_CHANGED);
                                    }
                                    break;
                                case "Stage":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_Stage(dataSource.Stage, DATA_CHANGED);
                                    }
                                    break;
                                case "PassText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_PassText(dataSource.PassText, DATA_CHANGED);
                                    }
                                    break;
                                case "EtaText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_EtaText(dataSource.EtaText, DATA_CHANGED);
                                    }
                                    break;
                                case "RateText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_RateText(dataSource.RateText, DATA_CHANGED);
                                    }
                                    break;
                                case "OperationName":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_OperationName(dataSource.OperationName, DATA_CHANGED);
                                    }
                                    break;
                                case "Message":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_Message(dataSource.Message, DATA_CHANGED);
                                    }
                                    break;
                                case "Fraction":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_Fraction(dataSource.Fraction, DATA_CHANGED);
                                    }
                                    break;
                                case "PercentText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_PercentText(dataSource.PercentText, DATA_CHANGED);
                                    }
                                    break;
                                case "StageText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_StageText(dataSource.StageText, DATA_CHANGED);
                                    }
                                    break;
                                case "DriveTitle":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_DriveTitle(dataSource.DriveTitle, DATA_CHANGED);
                                    }
                                    break;
                                case "NeedsFormat":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_NeedsFormat(dataSource.NeedsFormat, DATA_CHANGED);
                                    }
                                    break;
                                case "NeedsFormatText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_NeedsFormatText(dataSource.NeedsFormatText, DATA_CHANGED);
                                    }
                                    break;
                                case "IsInspecting":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_IsInspecting(dataSource.IsInspecting, DATA_CHANGED);
                                    }
                                    break;
                                case "HealthKind":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_HealthKind(dataSource.HealthKind, DATA_CHANGED);
                                    }
                                    break;
                                case "HealthText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_HealthText(dataSource.HealthText, DATA_CHANGED);
                                    }
                                    break;
                                case "IsScanningDrives":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_IsScanningDrives(dataSource.IsScanningDrives, DATA_CHANGED);
                                    }
                                    break;
                                case "NoDrivesText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_NoDrivesText(dataSource.NoDrivesText, DATA_CHANGED);
                                    }
                                    break;
                                case "SlowDrivesText":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_SlowDrivesText(dataSource.SlowDrivesText, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedDrive":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_SelectedDrive(dataSource.SelectedDrive, DATA_CHANGED);
                                    }
                                    break;
                                case "IsIdle":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_IsIdle(dataSource.IsIdle, DATA_CHANGED);
                                    }
                                    break;
                                case "OperationCaption":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_OperationCaption(dataSource.OperationCaption, DATA_CHANGED);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        bindings.CompleteUpdate(DATA_CHANGED);
                    }
                }
                public void UpdateChildListeners_ViewModel(global::Privilix.App.ViewModels.UsbLabViewModel obj)
                {
                    if(obj != cache_ViewModel)
                    {
                        if(cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                            cache_ViewModel = null;
                        }
                        if(obj != null)
                        {
                            cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                        }
                    }
                }
                public void PropertyChanged_ViewModel_Log(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    UsbLabPage_obj1_Bindings bindings = TryGetBindingObject();
                    if(bindings != null)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<string> dataSource = sender as global::System.Collections.ObjectModel.ObservableCollection<string>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataSource != null)
                            {
                                bindings.Update_ViewModel_Log_Count(dataSource.Count, DATA_CHANGED);
                            }
                        }
                        else { 
                            switch(propName)
                            {
                                case "Count":
                                    if(dataSource != null)
                                    {
                                        bindings.Update_ViewModel_Log_Count(dataSource.Count, DATA_CHANGED);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        bindings.CompleteUpdate(DATA_CHANGED);
                    }
                }
                public void CollectionChanged_ViewModel_Log(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    UsbLabPage_obj1_Bindings bindings = TryGetBindingObject();
                    if(bindings != null)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<string> dataSource = sender as global::System.Collections.ObjectModel.ObservableCollection<string>;
                        if (dataSource != null)
                        {
                            bindings.Update_ViewModel_Log_Count(dataSource.Count, DATA_CHANGED);
                        }
                        bindings.CompleteUpdate(DATA_CHANGED);
                    }
                }

            }
        }
    }
}

#pragma warning restore 1591
