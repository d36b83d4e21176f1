#pragma warning disable 1591

namespace Privilix.App.Views
{
    partial class DashboardPage : 
        global::Microsoft.UI.Xaml.Controls.Page, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class DashboardPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IDashboardPage_Bindings
        {
        /// <summary>
        /// SetDataRoot
        /// </summary>
        public bool SetDataRoot(object newDataRoot)
        {
            bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
               dataRoot = global::WinRT.CastExtensions.As<global::Privilix.App.Views.DashboardPage>(newDataRoot);
               return true;
            }
            return false;
        }

        /// <summary>
        /// Activated
        /// </summary>
        public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
        {
            Initialize();
        }

        /// <summary>
        /// Loading
        /// </summary>
        public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
        {
            Initialize();
        }

        private bool TryGet_ViewModel_CapabilityIsWarning(out bool val)
        {
            if (TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (bool)(nonnullInstance.CapabilityIsWarning);
                return true;
            }
            else
            {
                val = default(bool);
                return false;
            }
        }

        private bool TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel val)
        {
            if (TryGet_(out global::Privilix.App.Views.DashboardPage nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.App.ViewModels.DashboardViewModel)(nonnullInstance.ViewModel);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_(out global::Privilix.App.Views.DashboardPage val)
        {
            val = (global::Privilix.App.Views.DashboardPage)(dataRoot);
            return true;
        }

        private bool TryGet_ViewModel_Metrics_Host(out global::Privilix.Core.Models.HostInfo val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.Core.Models.HostInfo)(nonnullInstance.Host);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService val)
        {
            if (TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.App.Services.HostMetricsService)(nonnullInstance.Metrics);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_Jobs_ActiveCount(out int val)
        {
            if (TryGet_Jobs(out global::Privilix.App.Services.JobService nonnullInstance) && nonnullInstance != null)
            {
                val = (int)(nonnullInstance.ActiveCount);
                return true;
            }
            else
            {
                val = default(int);
                return false;
            }
        }

        private bool TryGet_Jobs(out global::Privilix.App.Services.JobService val)
        {
            if (TryGet_(out global::Privilix.App.Views.DashboardPage nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.App.Services.JobService)(nonnullInstance.Jobs);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_Alerts_IsReady(out bool val)
        {
            if (TryGet_Alerts(out global::Privilix.App.Services.AlertService nonnullInstance) && nonnullInstance != null)
            {
                val = (bool)(nonnullInstance.IsReady);
                return true;
            }
            else
            {
                val = default(bool);
                return false;
            }
        }

        private bool TryGet_Alerts(out global::Privilix.App.Services.AlertService val)
        {
            if (TryGet_(out global::Privilix.App.Views.DashboardPage nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.App.Services.AlertService)(nonnullInstance.Alerts);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_Torrents_HeroKind(out string val)
        {
            if (TryGet_Torrents(out global::Privilix.App.ViewModels.TorrentsViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (string)(nonnullInstance.HeroKind);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_Torrents(out global::Privilix.App.ViewModels.TorrentsViewModel val)
        {
            if (TryGet_(out global::Privilix.App.Views.DashboardPage nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.App.ViewModels.TorrentsViewModel)(nonnullInstance.Torrents);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_Platform_HasNewUpdate(out bool val)
        {
            if (TryGet_Platform(out global::Privilix.App.Services.PlatformService nonnullInstance) && nonnullInstance != null)
            {
                val = (bool)(nonnullInstance.HasNewUpdate);
                return true;
            }
            else
            {
                val = default(bool);
                return false;
            }
        }

        private bool TryGet_Platform(out global::Privilix.App.Services.PlatformService val)
        {
            if (TryGet_(out global::Privilix.App.Views.DashboardPage nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.App.Services.PlatformService)(nonnullInstance.Platform);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_Platform_NewVersion(out string val)
        {
            if (TryGet_Platform(out global::Privilix.App.Services.PlatformService nonnullInstance) && nonnullInstance != null)
            {
                val = (string)(nonnullInstance.NewVersion);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_Platform_ChipKind(out string val)
        {
            if (TryGet_Platform(out global::Privilix.App.Services.PlatformService nonnullInstance) && nonnullInstance != null)
            {
                val = (string)(nonnullInstance.ChipKind);
                return true;
            }
            else
            {
                val = null;
                return false;
            }
        }

        private bool TryGet_ViewModel_HasRunning(out bool val)
        {
            if (TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (bool)(nonnullInstance.HasRunning);
                return true;
            }
            else
            {
                val = default(bool);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_NetworkInBytesPerSecond(out long val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (long)(nonnullInstance.NetworkInBytesPerSecond);
                return true;
            }
            else
            {
                val = default(long);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_NetworkOutBytesPerSecond(out long val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (long)(nonnullInstance.NetworkOutBytesPerSecond);
                return true;
            }
            else
            {
                val = default(long);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_DiskBytesPerSecond(out long val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (long)(nonnullInstance.DiskBytesPerSecond);
                return true;
            }
            else
            {
                val = default(long);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_DiskQueueLength(out double val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (double)(nonnullInstance.DiskQueueLength);
                return true;
            }
            else
            {
                val = default(double);
                return false;
            }
        }

        private bool TryGet_ViewModel_AssignedMemoryBytes(out long val)
        {
            if (TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (long)(nonnullInstance.AssignedMemoryBytes);
                return true;
            }
            else
            {
                val = default(long);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_MemoryTotalBytes(out long val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (long)(nonnullInstance.MemoryTotalBytes);
                return true;
            }
            else
            {
                val = default(long);
                return false;
            }
        }

        private bool TryGet_ViewModel_AssignedVcpus(out int val)
        {
            if (TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (int)(nonnullInstance.AssignedVcpus);
                return true;
            }
            else
            {
                val = default(int);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_MemoryInUseBytes(out long val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (long)(nonnullInstance.MemoryInUseBytes);
                return true;
            }
            else
            {
                val = default(long);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_MemoryFraction(out double val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (double)(nonnullInstance.MemoryFraction);
                return true;
            }
            else
            {
                val = default(double);
                return false;
            }
        }

        private bool TryGet_ViewModel_Metrics_CpuPercent(out double val)
        {
            if (TryGet_ViewModel_Metrics(out global::Privilix.App.Services.HostMetricsService nonnullInstance) && nonnullInstance != null)
            {
                val = (double)(nonnullInstance.CpuPercent);
                return true;
            }
            else
            {
                val = default(double);
                return false;
            }
        }

        private bool TryGet_ViewModel_CanElevate(out bool val)
        {
            if (TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (bool)(nonnullInstance.CanElevate);
                return true;
            }
            else
            {
                val = default(bool);
                return false;
            }
        }

        private bool TryGet_ViewModel_Mode(out global::Privilix.Core.Models.HostMode val)
        {
            if (TryGet_ViewModel(out global::Privilix.App.ViewModels.DashboardViewModel nonnullInstance) && nonnullInstance != null)
            {
                val = (global::Privilix.Core.Models.HostMode)(nonnullInstance.Mode);
                return true;
            }
            else
            {
                val = default(global::Privilix.Core.Models.HostMode);
                return false;
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_Severity_1175342353(int phase)
        {
            if (TryGet_ViewModel_CapabilityIsWarning(out bool input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.Severity(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Severity(obj3, result);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_AcceleratorText_2736124961(int phase)
        {
            if (TryGet_ViewModel_Metrics_Host(out global::Privilix.Core.Models.HostInfo input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.AcceleratorText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj30, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_JobSoftBrush_690294804(int phase)
        {
            if (TryGet_Jobs_ActiveCount(out int input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.JobSoftBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj31, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_JobsText_690294804(int phase)
        {
            if (TryGet_Jobs_ActiveCount(out int input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.JobsText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj32, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_JobBrush_690294804(int phase)
        {
            if (TryGet_Jobs_ActiveCount(out int input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.JobBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj33, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_OnSoftBrush_2385122383(int phase)
        {
            if (TryGet_Alerts_IsReady(out bool input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.OnSoftBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj34, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_OnOff_2385122383(int phase)
        {
            if (TryGet_Alerts_IsReady(out bool input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.OnOff(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj35, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_OnBrush_2385122383(int phase)
        {
            if (TryGet_Alerts_IsReady(out bool input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.OnBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj36, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_TorrentSoftBrush_1756537356(int phase)
        {
            if (TryGet_Torrents_HeroKind(out string input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.TorrentSoftBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj37, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_TorrentBrush_1756537356(int phase)
        {
            if (TryGet_Torrents_HeroKind(out string input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.TorrentBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj39, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_UpdateSoftBrush_2557467463(int phase)
        {
            if (TryGet_Platform_HasNewUpdate(out bool input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.UpdateSoftBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj40, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_UpdateText_202065281(int phase)
        {
            if (TryGet_Platform_HasNewUpdate(out bool input0) &&  TryGet_Platform_NewVersion(out string input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.UpdateText(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj41, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_UpdateBrush_2557467463(int phase)
        {
            if (TryGet_Platform_HasNewUpdate(out bool input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.UpdateBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj42, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Helpers_Formatters_M_KindSoftBrush_2706040250(int phase)
        {
            if (TryGet_Platform_ChipKind(out string input0))
            {
                var result = global::Privilix.App.Helpers.Formatters.KindSoftBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj43, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Helpers_Formatters_M_KindBrush_2706040250(int phase)
        {
            if (TryGet_Platform_ChipKind(out string input0))
            {
                var result = global::Privilix.App.Helpers.Formatters.KindBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj45, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_StorageSummary_2736124961(int phase)
        {
            if (TryGet_ViewModel_Metrics_Host(out global::Privilix.Core.Models.HostInfo input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.StorageSummary(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj59, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNot_3305561198(int phase)
        {
            if (TryGet_ViewModel_HasRunning(out bool input0))
            {
                var result = global::Privilix.App.Helpers.Formatters.VisibleIfNot(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj69, result);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_TotalRateText_2663230453(int phase)
        {
            if (TryGet_ViewModel_Metrics_NetworkInBytesPerSecond(out long input0) &&  TryGet_ViewModel_Metrics_NetworkOutBytesPerSecond(out long input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.TotalRateText(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj84, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_InOutText_2663230453(int phase)
        {
            if (TryGet_ViewModel_Metrics_NetworkInBytesPerSecond(out long input0) &&  TryGet_ViewModel_Metrics_NetworkOutBytesPerSecond(out long input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.InOutText(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj85, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_RateText_3977271372(int phase)
        {
            if (TryGet_ViewModel_Metrics_DiskBytesPerSecond(out long input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.RateText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj87, result, null);;
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj105, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_QueueText_1714415761(int phase)
        {
            if (TryGet_ViewModel_Metrics_DiskQueueLength(out double input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.QueueText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj88, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_ShareText_689104714(int phase)
        {
            if (TryGet_ViewModel_AssignedMemoryBytes(out long input0) &&  TryGet_ViewModel_Metrics_MemoryTotalBytes(out long input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.ShareText(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj90, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_AssignedText_2446173001(int phase)
        {
            if (TryGet_ViewModel_AssignedMemoryBytes(out long input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.AssignedText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj91, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_Share_689104714(int phase)
        {
            if (TryGet_ViewModel_AssignedMemoryBytes(out long input0) &&  TryGet_ViewModel_Metrics_MemoryTotalBytes(out long input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.Share(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj92, result);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_VcpuRatio_3451242219(int phase)
        {
            if (TryGet_ViewModel_AssignedVcpus(out int input0) &&  TryGet_ViewModel_Metrics_Host(out global::Privilix.Core.Models.HostInfo input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.VcpuRatio(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj93, result, null);;
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj110, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_RatioMeter_3451242219(int phase)
        {
            if (TryGet_ViewModel_AssignedVcpus(out int input0) &&  TryGet_ViewModel_Metrics_Host(out global::Privilix.Core.Models.HostInfo input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.RatioMeter(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj94, result);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_BytesText_136971981(int phase)
        {
            if (TryGet_ViewModel_Metrics_MemoryInUseBytes(out long input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.BytesText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj95, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_MemoryCaption_3909695937(int phase)
        {
            if (TryGet_ViewModel_Metrics_MemoryTotalBytes(out long input0) &&  TryGet_ViewModel_Metrics_MemoryFraction(out double input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.MemoryCaption(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj96, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_PercentText_770202796(int phase)
        {
            if (TryGet_ViewModel_Metrics_CpuPercent(out double input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.PercentText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj98, result, null);;
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj107, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_CpuCaption_1228000695(int phase)
        {
            if (TryGet_ViewModel_Metrics_Host(out global::Privilix.Core.Models.HostInfo input0) &&  TryGet_ViewModel_AssignedVcpus(out int input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.CpuCaption(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj99, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_NetworkText_2663230453(int phase)
        {
            if (TryGet_ViewModel_Metrics_NetworkInBytesPerSecond(out long input0) &&  TryGet_ViewModel_Metrics_NetworkOutBytesPerSecond(out long input1))
            {
                var result = global::Privilix.App.Views.DashboardPage.NetworkText(input0, input1);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj104, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_FractionText_1075972638(int phase)
        {
            if (TryGet_ViewModel_Metrics_MemoryFraction(out double input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.FractionText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj106, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_998254215(int phase)
        {
            if (TryGet_ViewModel_CanElevate(out bool input0))
            {
                var result = global::Privilix.App.Helpers.Formatters.VisibleIf(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj114, result);;
                }
            }
        }

        private void Invoke_Privilix_App_Helpers_Formatters_M_ModeBrush_1192965006(int phase)
        {
            if (TryGet_ViewModel_Mode(out global::Privilix.Core.Models.HostMode input0))
            {
                var result = global::Privilix.App.Helpers.Formatters.ModeBrush(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj119, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_CpuChip_2736124961(int phase)
        {
            if (TryGet_ViewModel_Metrics_Host(out global::Privilix.Core.Models.HostInfo input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.CpuChip(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj120, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Helpers_Formatters_M_ModeForeground_1192965006(int phase)
        {
            if (TryGet_ViewModel_Mode(out global::Privilix.Core.Models.HostMode input0))
            {
                var result = global::Privilix.App.Helpers.Formatters.ModeForeground(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Shapes_Shape_Fill(obj122, result, null);;
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj123, result, null);;
                }
            }
        }

        private void Invoke_Privilix_App_Views_DashboardPage_M_ModeText_1192965006(int phase)
        {
            if (TryGet_ViewModel_Mode(out global::Privilix.Core.Models.HostMode input0))
            {
                var result = global::Privilix.App.Views.DashboardPage.ModeText(input0);
                if ((phase &  (-1073741823) ) != 0)
                {
                    DashboardPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj123, result, null);;
                }
            }
        }

        private void CompleteUpdate(int phase)
        {
            var tmp = PendingFunctionBindings;
            PendingFunctionBindings = new System.Collections.Generic.Dictionary<string, DashboardPage_obj1_Bindings.InvokeFunctionDelegate>();
            foreach (var update in tmp.Values)
            {
                update(phase);
            }
        }
        }
    }
}

#pragma warning restore 1591
