#pragma warning disable 1591

namespace Privilix.App.Views
{
    /// <summary>
    /// TorrentsPage.
    /// </summary>
    public sealed partial class TorrentsPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        // IXamlBinder implementation for Microsoft.UI.Xaml.Controls.Page.
        private partial class TorrentsPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ITorrentsPage_Bindings
        {
            // Tracking for when children need to refresh their recursive listeners.
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private partial class TorrentsPage_obj1_BindingsTracking
            {
                private global::System.WeakReference<TorrentsPage_obj1_Bindings> weakRefToBindingObj; 

                public TorrentsPage_obj1_BindingsTracking(TorrentsPage_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<TorrentsPage_obj1_Bindings>(obj);
                }

                public TorrentsPage_obj1_Bindings TryGetBindingObject()
                {
                    TorrentsPage_obj1_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
                        if (bindingObj == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObj;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_ViewModel(null);
                    UpdateChildListeners_ViewModel_LeakLines(null);
                    UpdateChildListeners_ViewModel_Peers(null);
                    UpdateChildListeners_ViewModel_Events(null);
                    UpdateChildListeners_ViewModel_Selected(null);

                }

                // TorrentsPage
                private global::Privilix.App.ViewModels.TorrentsViewModel cache_ViewModel;
                private global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine> cache_ViewModel_LeakLines;
                private global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow> cache_ViewModel_Peers;
                private global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.EventRow> cache_ViewModel_Events;
                private global::Privilix.App.ViewModels.TorrentItemViewModel cache_ViewModel_Selected;

            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Helpers_Formatters_M_KindBrush_3967225245(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_KindBrush_3967225245"] = Invoke_Privilix_App_Helpers_Formatters_M_KindBrush_3967225245;
                }
            }
            


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_DhtNote(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj141, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_PeerSummary(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj142, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_EncryptedSummary(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj143, obj, null);
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj155, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_UpHistory(global::System.Collections.ObjectModel.ObservableCollection<global::System.Double> obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Privilix_App_Controls_Sparkline_Values(this.obj144, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_TotalUp(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj145, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_PeakUpText(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj146, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_DownHistory(global::System.Collections.ObjectModel.ObservableCollection<global::System.Double> obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Privilix_App_Controls_Sparkline_Values(this.obj147, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_TotalDown(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj148, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_PeakDownText(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj149, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_NoVpnConfigured(System.Boolean obj, int phase)
            {
                Update_Privilix_App_Views_TorrentsPage_M_VpnButtonLabel_3593590454(phase);
                Update_Privilix_App_Views_TorrentsPage_M_RuleText_3593590454(phase);
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Views_TorrentsPage_M_VpnButtonLabel_3593590454(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_VpnButtonLabel_3593590454"] = Invoke_Privilix_App_Views_TorrentsPage_M_VpnButtonLabel_3593590454;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Views_TorrentsPage_M_RuleText_3593590454(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_RuleText_3593590454"] = Invoke_Privilix_App_Views_TorrentsPage_M_RuleText_3593590454;
                }
            }
            


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_ActiveProgress(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Privilix_App_Controls_RingGauge_Value(this.obj153, obj);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_ActiveCountText(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Privilix_App_Controls_RingGauge_ValueText(this.obj153, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_LibrarySummary(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj154, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_BoundLine(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj156, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_EngineCaption(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj157, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_HeroKind(global::System.String obj, int phase)
            {
                if (obj != null)
                {
                    Update_Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633(phase);
                    Update_Privilix_App_Views_TorrentsPage_M_HeroSoftBrush_2154664633(phase);
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633"] = Invoke_Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633;
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633"] = Invoke_Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633;
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633"] = Invoke_Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633;
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633"] = Invoke_Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633;
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633"] = Invoke_Privilix_App_Views_TorrentsPage_M_HeroBrush_2154664633;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_HeroHeadline(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj158, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_HeroDetail(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj159, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Views_TorrentsPage_M_SettingsLabel_372207543(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_SettingsLabel_372207543"] = Invoke_Privilix_App_Views_TorrentsPage_M_SettingsLabel_372207543;
                }
            }
            

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_RuleStatus(global::System.String obj, int phase)
            {
                if (obj != null)
                {
                    Update_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_3348797003(phase);
                }
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj163, obj, null);
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_3348797003(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_3348797003"] = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_3348797003;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_ViewModels_TorrentsViewModel_RuleOnLabel(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_OnContent(this.obj164, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_ViewModels_TorrentsViewModel_RuleOffLabel(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_OffContent(this.obj164, obj, null);
                }
            }


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Views_TorrentsPage_M_HeroSoftBrush_2154664633(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Views_TorrentsPage_M_HeroSoftBrush_2154664633"] = Invoke_Privilix_App_Views_TorrentsPage_M_HeroSoftBrush_2154664633;
                }
            }
            


            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_IsBusyState(System.Boolean obj, int phase)
            {
                Update_Privilix_App_Helpers_Formatters_M_VisibleIf_996503377(phase);
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_Privilix_App_Helpers_Formatters_M_VisibleIf_996503377(int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    PendingFunctionBindings["Privilix_App_Helpers_Formatters_M_VisibleIf_996503377"] = Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_996503377;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void Update_ViewModel_HeroGlyph(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(this.obj169, obj, null);
                }
            }

            
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_13_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.MaxActiveText = this.obj13.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_14_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SeedRatioText = this.obj14.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_15_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SeedMinutesText = this.obj15.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_16_IsChecked()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.Dht = (global::System.Boolean)((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.obj16).IsChecked;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_17_IsChecked()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.Anonymous = (global::System.Boolean)((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.obj17).IsChecked;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_18_IsChecked()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.Sequential = (global::System.Boolean)((global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton)this.obj18).IsChecked;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_20_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.DownloadLimitText = this.obj20.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_21_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.UploadLimitText = this.obj21.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_22_SelectedIndex()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.EncryptionIndex = (global::System.Int32)((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.obj22).SelectedIndex;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_24_IsOn()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.RequireVpn = (global::System.Boolean)this.obj24.IsOn;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_25_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.ListenPortText = this.obj25.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_28_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.DownloadFolder = this.obj28.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_71_IsOn()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.MaskAddresses = (global::System.Boolean)this.obj71.IsOn;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_76_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SelectedDownLimitText = this.obj76.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_77_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SelectedUpLimitText = this.obj77.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_78_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SelectedCategory = this.obj78.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_83_IsOn()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SelectedIsSequential = (global::System.Boolean)this.obj83.IsOn;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_109_SelectedItem()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.Selected = (global::Privilix.App.ViewModels.TorrentItemViewModel)((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.obj109).SelectedItem;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_120_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SearchText = this.obj120.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_121_SelectedIndex()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.SortIndex = (global::System.Int32)((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.obj121).SelectedIndex;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_138_Text()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.MagnetText = this.obj138.Text;
                    }
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private void UpdateTwoWay_164_IsOn()
            {
                if(initialized && dataRoot != null)
                {
                    if (((global::Microsoft.UI.Xaml.Controls.Page)dataRoot) != null && dataRoot.ViewModel != null)
                    {
                        dataRoot.ViewModel.RequireVpn = (global::System.Boolean)this.obj164.IsOn;
                    }
                }
            }
        }
    }
}

#pragma warning restore 1591
