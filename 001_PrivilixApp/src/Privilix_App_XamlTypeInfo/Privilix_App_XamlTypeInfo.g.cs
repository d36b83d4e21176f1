#pragma warning disable 1591

namespace Privilix.App.Privilix_App_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::Microsoft.UI.Xaml.Markup.XamlMember xamlMember = null;
            switch (longMemberName)
            {
                case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "UseCompactResources", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_0_XamlControlsResources_UseCompactResources);
                    xamlMember.Setter = new Setter(set_0_XamlControlsResources_UseCompactResources);
                }
                break;
                case "Privilix.App.Controls.DiskLayoutBar.Info":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.DiskLayoutBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Info", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_1_DiskLayoutBar_Info);
                    xamlMember.Setter = new Setter(set_1_DiskLayoutBar_Info);
                }
                break;
                case "Privilix.App.Controls.DiskLayoutBar.Plan":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.DiskLayoutBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Plan", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_2_DiskLayoutBar_Plan);
                    xamlMember.Setter = new Setter(set_2_DiskLayoutBar_Plan);
                }
                break;
                case "Privilix.App.Controls.GuidelinesPanel.Lines":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.GuidelinesPanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Lines", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_3_GuidelinesPanel_Lines);
                    xamlMember.Setter = new Setter(set_3_GuidelinesPanel_Lines);
                }
                break;
                case "Privilix.App.Controls.GuidelinesPanel.Header":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.GuidelinesPanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_4_GuidelinesPanel_Header);
                    xamlMember.Setter = new Setter(set_4_GuidelinesPanel_Header);
                }
                break;
                case "Privilix.App.Controls.Mission.HexNode.State":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.HexNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "State", "Privilix.App.ViewModels.StepState");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_5_HexNode_State);
                    xamlMember.Setter = new Setter(set_5_HexNode_State);
                }
                break;
                case "Privilix.App.Controls.Mission.HexNode.Glyph":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.HexNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Glyph", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_6_HexNode_Glyph);
                    xamlMember.Setter = new Setter(set_6_HexNode_Glyph);
                }
                break;
                case "Privilix.App.Controls.Mission.HexNode.Title":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.HexNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Title", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_7_HexNode_Title);
                    xamlMember.Setter = new Setter(set_7_HexNode_Title);
                }
                break;
                case "Privilix.App.Controls.Mission.HexNode.TimeText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.HexNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TimeText", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_8_HexNode_TimeText);
                    xamlMember.Setter = new Setter(set_8_HexNode_TimeText);
                }
                break;
                case "Privilix.App.Controls.RingGauge.Value":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_9_RingGauge_Value);
                    xamlMember.Setter = new Setter(set_9_RingGauge_Value);
                }
                break;
                case "Privilix.App.Controls.RingGauge.Thickness":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Thickness", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_10_RingGauge_Thickness);
                    xamlMember.Setter = new Setter(set_10_RingGauge_Thickness);
                }
                break;
                case "Privilix.App.Controls.RingGauge.Stroke":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Stroke", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_11_RingGauge_Stroke);
                    xamlMember.Setter = new Setter(set_11_RingGauge_Stroke);
                }
                break;
                case "Privilix.App.Controls.RingGauge.Label":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Label", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_12_RingGauge_Label);
                    xamlMember.Setter = new Setter(set_12_RingGauge_Label);
                }
                break;
                case "Privilix.App.Controls.RingGauge.ValueText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ValueText", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_13_RingGauge_ValueText);
                    xamlMember.Setter = new Setter(set_13_RingGauge_ValueText);
                }
                break;
                case "Privilix.App.Controls.RingGauge.ShowPercent":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowPercent", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_14_RingGauge_ShowPercent);
                    xamlMember.Setter = new Setter(set_14_RingGauge_ShowPercent);
                }
                break;
                case "Privilix.App.Controls.RingGauge.TrackMargin":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TrackMargin", "Microsoft.UI.Xaml.Thickness");
                    xamlMember.Getter = new Getter(get_15_RingGauge_TrackMargin);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Controls.RingGauge.ValueFontSize":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ValueFontSize", "Double");
                    xamlMember.Getter = new Getter(get_16_RingGauge_ValueFontSize);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Controls.RingGauge.LabelVisibility":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.RingGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "LabelVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = new Getter(get_17_RingGauge_LabelVisibility);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Controls.Sparkline.Values":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Sparkline");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Values", "System.Collections.Generic.IEnumerable`1<Double>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_18_Sparkline_Values);
                    xamlMember.Setter = new Setter(set_18_Sparkline_Values);
                }
                break;
                case "Privilix.App.Controls.Sparkline.Stroke":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Sparkline");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Stroke", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_19_Sparkline_Stroke);
                    xamlMember.Setter = new Setter(set_19_Sparkline_Stroke);
                }
                break;
                case "Privilix.App.Controls.Sparkline.Maximum":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Sparkline");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Maximum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_20_Sparkline_Maximum);
                    xamlMember.Setter = new Setter(set_20_Sparkline_Maximum);
                }
                break;
                case "Privilix.App.Controls.Sparkline.Capacity":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Sparkline");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Capacity", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_21_Sparkline_Capacity);
                    xamlMember.Setter = new Setter(set_21_Sparkline_Capacity);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsActive", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_22_ProgressRing_IsActive);
                    xamlMember.Setter = new Setter(set_22_ProgressRing_IsActive);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsIndeterminate", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_23_ProgressRing_IsIndeterminate);
                    xamlMember.Setter = new Setter(set_23_ProgressRing_IsIndeterminate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Maximum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_24_ProgressRing_Maximum);
                    xamlMember.Setter = new Setter(set_24_ProgressRing_Maximum);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Minimum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_25_ProgressRing_Minimum);
                    xamlMember.Setter = new Setter(set_25_ProgressRing_Minimum);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                    xamlMember.Getter = new Getter(get_26_ProgressRing_TemplateSettings);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_27_ProgressRing_Value);
                    xamlMember.Setter = new Setter(set_27_ProgressRing_Value);
                }
                break;
                case "Privilix.App.Controls.StatePill.State":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.StatePill");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "State", "Privilix.Core.Models.VmState");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_28_StatePill_State);
                    xamlMember.Setter = new Setter(set_28_StatePill_State);
                }
                break;
                case "Microsoft.UI.Xaml.Media.MicaBackdrop.Kind":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.MicaBackdrop");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Kind", "Microsoft.UI.Composition.SystemBackdrops.MicaKind");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_29_MicaBackdrop_Kind);
                    xamlMember.Setter = new Setter(set_29_MicaBackdrop_Kind);
                }
                break;
                case "Privilix.App.Views.ShellPage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ShellPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.ShellViewModel");
                    xamlMember.Getter = new Getter(get_30_ShellPage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.ShellPage.Jobs":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ShellPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Jobs", "Privilix.App.Services.JobService");
                    xamlMember.Getter = new Getter(get_31_ShellPage_Jobs);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.ShellPage.Platform":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ShellPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Platform", "Privilix.App.Services.PlatformService");
                    xamlMember.Getter = new Getter(get_32_ShellPage_Platform);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.ShellPage.TitleBarDragRegionElement":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ShellPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TitleBarDragRegionElement", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = new Getter(get_33_ShellPage_TitleBarDragRegionElement);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.ShellPage.HostInitials":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ShellPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HostInitials", "String");
                    xamlMember.Getter = new Getter(get_34_ShellPage_HostInitials);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Windows.UI.Color.A":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "A", "Byte");
                    xamlMember.Getter = new Getter(get_35_Color_A);
                    xamlMember.Setter = new Setter(set_35_Color_A);
                }
                break;
                case "Windows.UI.Color.R":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "R", "Byte");
                    xamlMember.Getter = new Getter(get_36_Color_R);
                    xamlMember.Setter = new Setter(set_36_Color_R);
                }
                break;
                case "Windows.UI.Color.G":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "G", "Byte");
                    xamlMember.Getter = new Getter(get_37_Color_G);
                    xamlMember.Setter = new Setter(set_37_Color_G);
                }
                break;
                case "Windows.UI.Color.B":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Windows.UI.Color");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "B", "Byte");
                    xamlMember.Getter = new Getter(get_38_Color_B);
                    xamlMember.Setter = new Setter(set_38_Color_B);
                }
                break;
                case "Microsoft.UI.Xaml.CornerRadius.TopLeft":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TopLeft", "Double");
                    xamlMember.Getter = new Getter(get_39_CornerRadius_TopLeft);
                    xamlMember.Setter = new Setter(set_39_CornerRadius_TopLeft);
                }
                break;
                case "Microsoft.UI.Xaml.CornerRadius.TopRight":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TopRight", "Double");
                    xamlMember.Getter = new Getter(get_40_CornerRadius_TopRight);
                    xamlMember.Setter = new Setter(set_40_CornerRadius_TopRight);
                }
                break;
                case "Microsoft.UI.Xaml.CornerRadius.BottomRight":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "BottomRight", "Double");
                    xamlMember.Getter = new Getter(get_41_CornerRadius_BottomRight);
                    xamlMember.Setter = new Setter(set_41_CornerRadius_BottomRight);
                }
                break;
                case "Microsoft.UI.Xaml.CornerRadius.BottomLeft":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "BottomLeft", "Double");
                    xamlMember.Getter = new Getter(get_42_CornerRadius_BottomLeft);
                    xamlMember.Setter = new Setter(set_42_CornerRadius_BottomLeft);
                }
                break;
                case "Microsoft.UI.Xaml.Thickness.Left":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Left", "Double");
                    xamlMember.Getter = new Getter(get_43_Thickness_Left);
                    xamlMember.Setter = new Setter(set_43_Thickness_Left);
                }
                break;
                case "Microsoft.UI.Xaml.Thickness.Top":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Top", "Double");
                    xamlMember.Getter = new Getter(get_44_Thickness_Top);
                    xamlMember.Setter = new Setter(set_44_Thickness_Top);
                }
                break;
                case "Microsoft.UI.Xaml.Thickness.Right":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Right", "Double");
                    xamlMember.Getter = new Getter(get_45_Thickness_Right);
                    xamlMember.Setter = new Setter(set_45_Thickness_Right);
                }
                break;
                case "Microsoft.UI.Xaml.Thickness.Bottom":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Bottom", "Double");
                    xamlMember.Getter = new Getter(get_46_Thickness_Bottom);
                    xamlMember.Setter = new Setter(set_46_Thickness_Bottom);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsIndeterminate", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_47_ProgressBar_IsIndeterminate);
                    xamlMember.Setter = new Setter(set_47_ProgressBar_IsIndeterminate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowError", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_48_ProgressBar_ShowError);
                    xamlMember.Setter = new Setter(set_48_ProgressBar_ShowError);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowPaused", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_49_ProgressBar_ShowPaused);
                    xamlMember.Setter = new Setter(set_49_ProgressBar_ShowPaused);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                    xamlMember.Getter = new Getter(get_50_ProgressBar_TemplateSettings);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.TorrentName":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TorrentName", "String");
                    xamlMember.Getter = new Getter(get_51_AddTorrentDialog_TorrentName);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.Summary":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Summary", "String");
                    xamlMember.Getter = new Getter(get_52_AddTorrentDialog_Summary);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.RecommendedFolder":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "RecommendedFolder", "String");
                    xamlMember.Getter = new Getter(get_53_AddTorrentDialog_RecommendedFolder);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.Files":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Files", "System.Collections.ObjectModel.ObservableCollection`1<Privilix.App.Views.AddFileItem>");
                    xamlMember.Getter = new Getter(get_54_AddTorrentDialog_Files);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddFileItem.Index":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddFileItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Index", "Int32");
                    xamlMember.Getter = new Getter(get_55_AddFileItem_Index);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddFileItem.Path":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddFileItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Path", "String");
                    xamlMember.Getter = new Getter(get_56_AddFileItem_Path);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddFileItem.Size":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddFileItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Size", "String");
                    xamlMember.Getter = new Getter(get_57_AddFileItem_Size);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddFileItem.Included":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddFileItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Included", "Boolean");
                    xamlMember.Getter = new Getter(get_58_AddFileItem_Included);
                    xamlMember.Setter = new Setter(set_58_AddFileItem_Included);
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.Folder":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Folder", "String");
                    xamlMember.Getter = new Getter(get_59_AddTorrentDialog_Folder);
                    xamlMember.Setter = new Setter(set_59_AddTorrentDialog_Folder);
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.StartPaused":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "StartPaused", "Boolean");
                    xamlMember.Getter = new Getter(get_60_AddTorrentDialog_StartPaused);
                    xamlMember.Setter = new Setter(set_60_AddTorrentDialog_StartPaused);
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.Sequential":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Sequential", "Boolean");
                    xamlMember.Getter = new Getter(get_61_AddTorrentDialog_Sequential);
                    xamlMember.Setter = new Setter(set_61_AddTorrentDialog_Sequential);
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.Category":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Category", "String");
                    xamlMember.Getter = new Getter(get_62_AddTorrentDialog_Category);
                    xamlMember.Setter = new Setter(set_62_AddTorrentDialog_Category);
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.FreeSpace":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "FreeSpace", "String");
                    xamlMember.Getter = new Getter(get_63_AddTorrentDialog_FreeSpace);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.FilesHeader":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "FilesHeader", "String");
                    xamlMember.Getter = new Getter(get_64_AddTorrentDialog_FilesHeader);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AddTorrentDialog.Options":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AddTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Options", "Privilix.App.Services.AddOptions");
                    xamlMember.Getter = new Getter(get_65_AddTorrentDialog_Options);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.Content":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Content", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_66_SettingsExpander_Content);
                    xamlMember.Setter = new Setter(set_66_SettingsExpander_Content);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.Header":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_67_SettingsExpander_Header);
                    xamlMember.Setter = new Setter(set_67_SettingsExpander_Header);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.Description":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Description", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_68_SettingsExpander_Description);
                    xamlMember.Setter = new Setter(set_68_SettingsExpander_Description);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.IsExpanded":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_69_SettingsExpander_IsExpanded);
                    xamlMember.Setter = new Setter(set_69_SettingsExpander_IsExpanded);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.HeaderIcon":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HeaderIcon", "Microsoft.UI.Xaml.Controls.IconElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_70_SettingsExpander_HeaderIcon);
                    xamlMember.Setter = new Setter(set_70_SettingsExpander_HeaderIcon);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.Items":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_71_SettingsExpander_Items);
                    xamlMember.Setter = new Setter(set_71_SettingsExpander_Items);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.ItemsSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_72_SettingsExpander_ItemsSource);
                    xamlMember.Setter = new Setter(set_72_SettingsExpander_ItemsSource);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.ItemTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemTemplate", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_73_SettingsExpander_ItemTemplate);
                    xamlMember.Setter = new Setter(set_73_SettingsExpander_ItemTemplate);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.ItemContainerStyleSelector":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_74_SettingsExpander_ItemContainerStyleSelector);
                    xamlMember.Setter = new Setter(set_74_SettingsExpander_ItemContainerStyleSelector);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.ItemsHeader":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsHeader", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_75_SettingsExpander_ItemsHeader);
                    xamlMember.Setter = new Setter(set_75_SettingsExpander_ItemsHeader);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsExpander.ItemsFooter":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsExpander");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsFooter", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_76_SettingsExpander_ItemsFooter);
                    xamlMember.Setter = new Setter(set_76_SettingsExpander_ItemsFooter);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.ContentAlignment":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ContentAlignment", "CommunityToolkit.WinUI.Controls.ContentAlignment");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_77_SettingsCard_ContentAlignment);
                    xamlMember.Setter = new Setter(set_77_SettingsCard_ContentAlignment);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.Header":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_78_SettingsCard_Header);
                    xamlMember.Setter = new Setter(set_78_SettingsCard_Header);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.Description":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Description", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_79_SettingsCard_Description);
                    xamlMember.Setter = new Setter(set_79_SettingsCard_Description);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.HeaderIcon":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HeaderIcon", "Microsoft.UI.Xaml.Controls.IconElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_80_SettingsCard_HeaderIcon);
                    xamlMember.Setter = new Setter(set_80_SettingsCard_HeaderIcon);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.ActionIcon":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ActionIcon", "Microsoft.UI.Xaml.Controls.IconElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_81_SettingsCard_ActionIcon);
                    xamlMember.Setter = new Setter(set_81_SettingsCard_ActionIcon);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.ActionIconToolTip":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ActionIconToolTip", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_82_SettingsCard_ActionIconToolTip);
                    xamlMember.Setter = new Setter(set_82_SettingsCard_ActionIconToolTip);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.IsClickEnabled":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsClickEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_83_SettingsCard_IsClickEnabled);
                    xamlMember.Setter = new Setter(set_83_SettingsCard_IsClickEnabled);
                }
                break;
                case "CommunityToolkit.WinUI.Controls.SettingsCard.IsActionIconVisible":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SettingsCard");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsActionIconVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_84_SettingsCard_IsActionIconVisible);
                    xamlMember.Setter = new Setter(set_84_SettingsCard_IsActionIconVisible);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemTemplate", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_85_ItemsRepeater_ItemTemplate);
                    xamlMember.Setter = new Setter(set_85_ItemsRepeater_ItemTemplate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_86_ItemsRepeater_ItemsSource);
                    xamlMember.Setter = new Setter(set_86_ItemsRepeater_ItemsSource);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Layout":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Layout", "Microsoft.UI.Xaml.Controls.Layout");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_87_ItemsRepeater_Layout);
                    xamlMember.Setter = new Setter(set_87_ItemsRepeater_Layout);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Background":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Background", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_88_ItemsRepeater_Background);
                    xamlMember.Setter = new Setter(set_88_ItemsRepeater_Background);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.HorizontalCacheLength":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HorizontalCacheLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_89_ItemsRepeater_HorizontalCacheLength);
                    xamlMember.Setter = new Setter(set_89_ItemsRepeater_HorizontalCacheLength);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTransitionProvider":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemTransitionProvider", "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_90_ItemsRepeater_ItemTransitionProvider);
                    xamlMember.Setter = new Setter(set_90_ItemsRepeater_ItemTransitionProvider);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSourceView":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsSourceView", "Microsoft.UI.Xaml.Controls.ItemsSourceView");
                    xamlMember.Getter = new Getter(get_91_ItemsRepeater_ItemsSourceView);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.VerticalCacheLength":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "VerticalCacheLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_92_ItemsRepeater_VerticalCacheLength);
                    xamlMember.Setter = new Setter(set_92_ItemsRepeater_VerticalCacheLength);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.MinItemWidth":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MinItemWidth", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_93_UniformGridLayout_MinItemWidth);
                    xamlMember.Setter = new Setter(set_93_UniformGridLayout_MinItemWidth);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.MinColumnSpacing":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MinColumnSpacing", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_94_UniformGridLayout_MinColumnSpacing);
                    xamlMember.Setter = new Setter(set_94_UniformGridLayout_MinColumnSpacing);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.ItemsStretch":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsStretch", "Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_95_UniformGridLayout_ItemsStretch);
                    xamlMember.Setter = new Setter(set_95_UniformGridLayout_ItemsStretch);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.ItemsJustification":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsJustification", "Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_96_UniformGridLayout_ItemsJustification);
                    xamlMember.Setter = new Setter(set_96_UniformGridLayout_ItemsJustification);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.MaximumRowsOrColumns":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MaximumRowsOrColumns", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_97_UniformGridLayout_MaximumRowsOrColumns);
                    xamlMember.Setter = new Setter(set_97_UniformGridLayout_MaximumRowsOrColumns);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.MinItemHeight":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MinItemHeight", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_98_UniformGridLayout_MinItemHeight);
                    xamlMember.Setter = new Setter(set_98_UniformGridLayout_MinItemHeight);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.MinRowSpacing":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MinRowSpacing", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_99_UniformGridLayout_MinRowSpacing);
                    xamlMember.Setter = new Setter(set_99_UniformGridLayout_MinRowSpacing);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.UniformGridLayout.Orientation":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UniformGridLayout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Orientation", "Microsoft.UI.Xaml.Controls.Orientation");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_100_UniformGridLayout_Orientation);
                    xamlMember.Setter = new Setter(set_100_UniformGridLayout_Orientation);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.Layout.IndexBasedLayoutOrientation":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IndexBasedLayoutOrientation", "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation");
                    xamlMember.Getter = new Getter(get_101_Layout_IndexBasedLayoutOrientation);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AlertsPanel.Alerts":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AlertsPanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Alerts", "Privilix.App.Services.AlertService");
                    xamlMember.Getter = new Getter(get_102_AlertsPanel_Alerts);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AlertsPanel.Groups":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AlertsPanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Groups", "System.Collections.Generic.IReadOnlyList`1<Privilix.App.Views.AlertEventGroup>");
                    xamlMember.Getter = new Getter(get_103_AlertsPanel_Groups);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AlertsPanel.PreviewFooter":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AlertsPanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PreviewFooter", "String");
                    xamlMember.Getter = new Getter(get_104_AlertsPanel_PreviewFooter);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AlertsPanel.MessageText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AlertsPanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MessageText", "String");
                    xamlMember.Getter = new Getter(get_105_AlertsPanel_MessageText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.AlertsPanel.MessageBrush":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.AlertsPanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MessageBrush", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.Getter = new Getter(get_106_AlertsPanel_MessageBrush);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Content":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Content", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_107_InfoBar_Content);
                    xamlMember.Setter = new Setter(set_107_InfoBar_Content);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Severity":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Severity", "Microsoft.UI.Xaml.Controls.InfoBarSeverity");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_108_InfoBar_Severity);
                    xamlMember.Setter = new Setter(set_108_InfoBar_Severity);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsClosable":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsClosable", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_109_InfoBar_IsClosable);
                    xamlMember.Setter = new Setter(set_109_InfoBar_IsClosable);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Title":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Title", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_110_InfoBar_Title);
                    xamlMember.Setter = new Setter(set_110_InfoBar_Title);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsOpen":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsOpen", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_111_InfoBar_IsOpen);
                    xamlMember.Setter = new Setter(set_111_InfoBar_IsOpen);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Message":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Message", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_112_InfoBar_Message);
                    xamlMember.Setter = new Setter(set_112_InfoBar_Message);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.ActionButton":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ActionButton", "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_113_InfoBar_ActionButton);
                    xamlMember.Setter = new Setter(set_113_InfoBar_ActionButton);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommand":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CloseButtonCommand", "System.Windows.Input.ICommand");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_114_InfoBar_CloseButtonCommand);
                    xamlMember.Setter = new Setter(set_114_InfoBar_CloseButtonCommand);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommandParameter":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CloseButtonCommandParameter", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_115_InfoBar_CloseButtonCommandParameter);
                    xamlMember.Setter = new Setter(set_115_InfoBar_CloseButtonCommandParameter);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonStyle":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CloseButtonStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_116_InfoBar_CloseButtonStyle);
                    xamlMember.Setter = new Setter(set_116_InfoBar_CloseButtonStyle);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.ContentTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ContentTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_117_InfoBar_ContentTemplate);
                    xamlMember.Setter = new Setter(set_117_InfoBar_ContentTemplate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IconSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_118_InfoBar_IconSource);
                    xamlMember.Setter = new Setter(set_118_InfoBar_IconSource);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsIconVisible":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsIconVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_119_InfoBar_IsIconVisible);
                    xamlMember.Setter = new Setter(set_119_InfoBar_IsIconVisible);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.TemplateSettings":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_120_InfoBar_TemplateSettings);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.Items":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_121_RadioButtons_Items);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedIndex":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectedIndex", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_122_RadioButtons_SelectedIndex);
                    xamlMember.Setter = new Setter(set_122_RadioButtons_SelectedIndex);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.MaxColumns":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MaxColumns", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_123_RadioButtons_MaxColumns);
                    xamlMember.Setter = new Setter(set_123_RadioButtons_MaxColumns);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.Header":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_124_RadioButtons_Header);
                    xamlMember.Setter = new Setter(set_124_RadioButtons_Header);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.HeaderTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_125_RadioButtons_HeaderTemplate);
                    xamlMember.Setter = new Setter(set_125_RadioButtons_HeaderTemplate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemTemplate", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_126_RadioButtons_ItemTemplate);
                    xamlMember.Setter = new Setter(set_126_RadioButtons_ItemTemplate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemsSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_127_RadioButtons_ItemsSource);
                    xamlMember.Setter = new Setter(set_127_RadioButtons_ItemsSource);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedItem":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectedItem", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_128_RadioButtons_SelectedItem);
                    xamlMember.Setter = new Setter(set_128_RadioButtons_SelectedItem);
                }
                break;
                case "Privilix.App.Views.ArchiveDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ArchiveDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.ArchiveDialogViewModel");
                    xamlMember.Getter = new Getter(get_129_ArchiveDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.ArchiveDialog.TitleText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ArchiveDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TitleText", "String");
                    xamlMember.Getter = new Getter(get_130_ArchiveDialog_TitleText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.ClockSyncDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.ClockSyncDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.ClockSyncDialogViewModel");
                    xamlMember.Getter = new Getter(get_131_ClockSyncDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CloneDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CloneDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.CloneDialogViewModel");
                    xamlMember.Getter = new Getter(get_132_CloneDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CloneDialog.TitleText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CloneDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TitleText", "String");
                    xamlMember.Getter = new Getter(get_133_CloneDialog_TitleText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.Source":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Source", "String");
                    xamlMember.Getter = new Getter(get_134_CreateTorrentDialog_Source);
                    xamlMember.Setter = new Setter(set_134_CreateTorrentDialog_Source);
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.SourceLine":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SourceLine", "String");
                    xamlMember.Getter = new Getter(get_135_CreateTorrentDialog_SourceLine);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.Trackers":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Trackers", "String");
                    xamlMember.Getter = new Getter(get_136_CreateTorrentDialog_Trackers);
                    xamlMember.Setter = new Setter(set_136_CreateTorrentDialog_Trackers);
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.Private":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Private", "Boolean");
                    xamlMember.Getter = new Getter(get_137_CreateTorrentDialog_Private);
                    xamlMember.Setter = new Setter(set_137_CreateTorrentDialog_Private);
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.VersionIndex":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "VersionIndex", "Int32");
                    xamlMember.Getter = new Getter(get_138_CreateTorrentDialog_VersionIndex);
                    xamlMember.Setter = new Setter(set_138_CreateTorrentDialog_VersionIndex);
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.Comment":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Comment", "String");
                    xamlMember.Getter = new Getter(get_139_CreateTorrentDialog_Comment);
                    xamlMember.Setter = new Setter(set_139_CreateTorrentDialog_Comment);
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.StartSeeding":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "StartSeeding", "Boolean");
                    xamlMember.Getter = new Getter(get_140_CreateTorrentDialog_StartSeeding);
                    xamlMember.Setter = new Setter(set_140_CreateTorrentDialog_StartSeeding);
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.StatusText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "StatusText", "String");
                    xamlMember.Getter = new Getter(get_141_CreateTorrentDialog_StatusText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.Progress":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Progress", "Double");
                    xamlMember.Getter = new Getter(get_142_CreateTorrentDialog_Progress);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.IsWorking":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsWorking", "Boolean");
                    xamlMember.Getter = new Getter(get_143_CreateTorrentDialog_IsWorking);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.CanCreate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CanCreate", "Boolean");
                    xamlMember.Getter = new Getter(get_144_CreateTorrentDialog_CanCreate);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.CreateTorrentDialog.CreatedPath":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.CreateTorrentDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CreatedPath", "String");
                    xamlMember.Getter = new Getter(get_145_CreateTorrentDialog_CreatedPath);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Implicit.ShowAnimations":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Implicit");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShowAnimations", "CommunityToolkit.WinUI.Animations.ImplicitAnimationSet");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = new Getter(get_146_Implicit_ShowAnimations);
                    xamlMember.Setter = new Setter(set_146_Implicit_ShowAnimations);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Implicit.HideAnimations":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Implicit");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HideAnimations", "CommunityToolkit.WinUI.Animations.ImplicitAnimationSet");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = new Getter(get_147_Implicit_HideAnimations);
                    xamlMember.Setter = new Setter(set_147_Implicit_HideAnimations);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Implicit.Animations":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Implicit");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Animations", "CommunityToolkit.WinUI.Animations.ImplicitAnimationSet");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = new Getter(get_148_Implicit_Animations);
                    xamlMember.Setter = new Setter(set_148_Implicit_Animations);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation`2<System.Nullable`1<Double>, Double>.KeyFrames":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation`2<System.Nullable`1<Double>, Double>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "KeyFrames", "System.Collections.Generic.IList`1<CommunityToolkit.WinUI.Animations.IKeyFrame`1<Double>>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_149_Animation_KeyFrames);
                    xamlMember.Setter = new Setter(set_149_Animation_KeyFrames);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation`2<System.Nullable`1<Double>, Double>.From":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation`2<System.Nullable`1<Double>, Double>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "From", "System.Nullable`1<Double>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_150_Animation_From);
                    xamlMember.Setter = new Setter(set_150_Animation_From);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation`2<System.Nullable`1<Double>, Double>.To":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation`2<System.Nullable`1<Double>, Double>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "To", "System.Nullable`1<Double>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_151_Animation_To);
                    xamlMember.Setter = new Setter(set_151_Animation_To);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation.Duration":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Duration", "System.Nullable`1<TimeSpan>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_152_Animation_Duration);
                    xamlMember.Setter = new Setter(set_152_Animation_Duration);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation.Delay":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Delay", "System.Nullable`1<TimeSpan>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_153_Animation_Delay);
                    xamlMember.Setter = new Setter(set_153_Animation_Delay);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.ImplicitAnimation`2<System.Nullable`1<Double>, Double>.ImplicitTarget":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.ImplicitAnimation`2<System.Nullable`1<Double>, Double>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ImplicitTarget", "String");
                    xamlMember.Getter = new Getter(get_154_ImplicitAnimation_ImplicitTarget);
                    xamlMember.Setter = new Setter(set_154_ImplicitAnimation_ImplicitTarget);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation.EasingType":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "EasingType", "System.Nullable`1<CommunityToolkit.WinUI.Animations.EasingType>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_155_Animation_EasingType);
                    xamlMember.Setter = new Setter(set_155_Animation_EasingType);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation.EasingMode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "EasingMode", "System.Nullable`1<Microsoft.UI.Xaml.Media.Animation.EasingMode>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_156_Animation_EasingMode);
                    xamlMember.Setter = new Setter(set_156_Animation_EasingMode);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation.Repeat":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Repeat", "CommunityToolkit.WinUI.Animations.RepeatOption");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_157_Animation_Repeat);
                    xamlMember.Setter = new Setter(set_157_Animation_Repeat);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation.DelayBehavior":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "DelayBehavior", "Microsoft.UI.Composition.AnimationDelayBehavior");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_158_Animation_DelayBehavior);
                    xamlMember.Setter = new Setter(set_158_Animation_DelayBehavior);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation`2<String, System.Numerics.Vector3>.KeyFrames":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation`2<String, System.Numerics.Vector3>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "KeyFrames", "System.Collections.Generic.IList`1<CommunityToolkit.WinUI.Animations.IKeyFrame`1<System.Numerics.Vector3>>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_159_Animation_KeyFrames);
                    xamlMember.Setter = new Setter(set_159_Animation_KeyFrames);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation`2<String, System.Numerics.Vector3>.From":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation`2<String, System.Numerics.Vector3>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "From", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_160_Animation_From);
                    xamlMember.Setter = new Setter(set_160_Animation_From);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.Animation`2<String, System.Numerics.Vector3>.To":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.Animation`2<String, System.Numerics.Vector3>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "To", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_161_Animation_To);
                    xamlMember.Setter = new Setter(set_161_Animation_To);
                }
                break;
                case "CommunityToolkit.WinUI.Animations.ImplicitAnimation`2<String, System.Numerics.Vector3>.ImplicitTarget":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("CommunityToolkit.WinUI.Animations.ImplicitAnimation`2<String, System.Numerics.Vector3>");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ImplicitTarget", "String");
                    xamlMember.Getter = new Getter(get_162_ImplicitAnimation_ImplicitTarget);
                    xamlMember.Setter = new Setter(set_162_ImplicitAnimation_ImplicitTarget);
                }
                break;
                case "Privilix.App.Views.DashboardPage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DashboardPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.DashboardViewModel");
                    xamlMember.Getter = new Getter(get_163_DashboardPage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.DashboardPage.Platform":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DashboardPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Platform", "Privilix.App.Services.PlatformService");
                    xamlMember.Getter = new Getter(get_164_DashboardPage_Platform);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.DashboardPage.Torrents":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DashboardPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Torrents", "Privilix.App.ViewModels.TorrentsViewModel");
                    xamlMember.Getter = new Getter(get_165_DashboardPage_Torrents);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.DashboardPage.Alerts":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DashboardPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Alerts", "Privilix.App.Services.AlertService");
                    xamlMember.Getter = new Getter(get_166_DashboardPage_Alerts);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.DashboardPage.Jobs":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DashboardPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Jobs", "Privilix.App.Services.JobService");
                    xamlMember.Getter = new Getter(get_167_DashboardPage_Jobs);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.DeleteDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DeleteDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.DeleteDialogViewModel");
                    xamlMember.Getter = new Getter(get_168_DeleteDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.DeleteDialog.TitleText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DeleteDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TitleText", "String");
                    xamlMember.Getter = new Getter(get_169_DeleteDialog_TitleText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Header":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_170_NumberBox_Header);
                    xamlMember.Setter = new Setter(set_170_NumberBox_Header);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.PlaceholderText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PlaceholderText", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_171_NumberBox_PlaceholderText);
                    xamlMember.Setter = new Setter(set_171_NumberBox_PlaceholderText);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Value":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_172_NumberBox_Value);
                    xamlMember.Setter = new Setter(set_172_NumberBox_Value);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SpinButtonPlacementMode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SpinButtonPlacementMode", "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_173_NumberBox_SpinButtonPlacementMode);
                    xamlMember.Setter = new Setter(set_173_NumberBox_SpinButtonPlacementMode);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SmallChange":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SmallChange", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_174_NumberBox_SmallChange);
                    xamlMember.Setter = new Setter(set_174_NumberBox_SmallChange);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.LargeChange":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "LargeChange", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_175_NumberBox_LargeChange);
                    xamlMember.Setter = new Setter(set_175_NumberBox_LargeChange);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Minimum":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Minimum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_176_NumberBox_Minimum);
                    xamlMember.Setter = new Setter(set_176_NumberBox_Minimum);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Maximum":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Maximum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_177_NumberBox_Maximum);
                    xamlMember.Setter = new Setter(set_177_NumberBox_Maximum);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.AcceptsExpression":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AcceptsExpression", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_178_NumberBox_AcceptsExpression);
                    xamlMember.Setter = new Setter(set_178_NumberBox_AcceptsExpression);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Description":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Description", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_179_NumberBox_Description);
                    xamlMember.Setter = new Setter(set_179_NumberBox_Description);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.HeaderTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_180_NumberBox_HeaderTemplate);
                    xamlMember.Setter = new Setter(set_180_NumberBox_HeaderTemplate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.IsWrapEnabled":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsWrapEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_181_NumberBox_IsWrapEnabled);
                    xamlMember.Setter = new Setter(set_181_NumberBox_IsWrapEnabled);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.NumberFormatter":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "NumberFormatter", "Windows.Globalization.NumberFormatting.INumberFormatter2");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_182_NumberBox_NumberFormatter);
                    xamlMember.Setter = new Setter(set_182_NumberBox_NumberFormatter);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.PreventKeyboardDisplayOnProgrammaticFocus":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PreventKeyboardDisplayOnProgrammaticFocus", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_183_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus);
                    xamlMember.Setter = new Setter(set_183_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionFlyout":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectionFlyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_184_NumberBox_SelectionFlyout);
                    xamlMember.Setter = new Setter(set_184_NumberBox_SelectionFlyout);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionHighlightColor":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectionHighlightColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_185_NumberBox_SelectionHighlightColor);
                    xamlMember.Setter = new Setter(set_185_NumberBox_SelectionHighlightColor);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Text":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Text", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_186_NumberBox_Text);
                    xamlMember.Setter = new Setter(set_186_NumberBox_Text);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.TextReadingOrder":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TextReadingOrder", "Microsoft.UI.Xaml.TextReadingOrder");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_187_NumberBox_TextReadingOrder);
                    xamlMember.Setter = new Setter(set_187_NumberBox_TextReadingOrder);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.ValidationMode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ValidationMode", "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_188_NumberBox_ValidationMode);
                    xamlMember.Setter = new Setter(set_188_NumberBox_ValidationMode);
                }
                break;
                case "Privilix.App.Views.DiskResizeDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.DiskResizeDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.DiskResizeDialogViewModel");
                    xamlMember.Getter = new Getter(get_189_DiskResizeDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Controls.Mission.DataStream.Mode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.DataStream");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Mode", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_190_DataStream_Mode);
                    xamlMember.Setter = new Setter(set_190_DataStream_Mode);
                }
                break;
                case "Privilix.App.Controls.Mission.DataStream.Intensity":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.DataStream");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Intensity", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_191_DataStream_Intensity);
                    xamlMember.Setter = new Setter(set_191_DataStream_Intensity);
                }
                break;
                case "Privilix.App.Controls.Mission.ScanSweep.IsActive":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.ScanSweep");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsActive", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_192_ScanSweep_IsActive);
                    xamlMember.Setter = new Setter(set_192_ScanSweep_IsActive);
                }
                break;
                case "Privilix.App.Controls.Mission.Led.IsOn":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.Led");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsOn", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_193_Led_IsOn);
                    xamlMember.Setter = new Setter(set_193_Led_IsOn);
                }
                break;
                case "Privilix.App.Controls.Mission.Led.Color":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.Led");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Color", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_194_Led_Color);
                    xamlMember.Setter = new Setter(set_194_Led_Color);
                }
                break;
                case "Privilix.App.Controls.Mission.Platter.IsSpinning":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.Platter");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsSpinning", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_195_Platter_IsSpinning);
                    xamlMember.Setter = new Setter(set_195_Platter_IsSpinning);
                }
                break;
                case "Privilix.App.Controls.Mission.Platter.Accent":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.Platter");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Accent", "Windows.UI.Color");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_196_Platter_Accent);
                    xamlMember.Setter = new Setter(set_196_Platter_Accent);
                }
                break;
                case "Privilix.App.Controls.Mission.ReactorGauge.Value":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.ReactorGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_197_ReactorGauge_Value);
                    xamlMember.Setter = new Setter(set_197_ReactorGauge_Value);
                }
                break;
                case "Privilix.App.Controls.Mission.ReactorGauge.Mode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Controls.Mission.ReactorGauge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Mode", "Privilix.App.Controls.Mission.GaugeMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_198_ReactorGauge_Mode);
                    xamlMember.Setter = new Setter(set_198_ReactorGauge_Mode);
                }
                break;
                case "Privilix.App.Views.JobsPage.Jobs":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.JobsPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Jobs", "Privilix.App.Services.JobService");
                    xamlMember.Getter = new Getter(get_199_JobsPage_Jobs);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.JobsPage.Spark":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.JobsPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Spark", "System.Collections.ObjectModel.ObservableCollection`1<Double>");
                    xamlMember.Getter = new Getter(get_200_JobsPage_Spark);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.MoveDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.MoveDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.MoveDialogViewModel");
                    xamlMember.Getter = new Getter(get_201_MoveDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.MoveDialog.TitleText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.MoveDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TitleText", "String");
                    xamlMember.Getter = new Getter(get_202_MoveDialog_TitleText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.RenameDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.RenameDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.RenameDialogViewModel");
                    xamlMember.Getter = new Getter(get_203_RenameDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.RenameDialog.TitleText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.RenameDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TitleText", "String");
                    xamlMember.Getter = new Getter(get_204_RenameDialog_TitleText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.RestoreDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.RestoreDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.RestoreDialogViewModel");
                    xamlMember.Getter = new Getter(get_205_RestoreDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UpdatePanel.Platform":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UpdatePanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Platform", "Privilix.App.Services.PlatformService");
                    xamlMember.Getter = new Getter(get_206_UpdatePanel_Platform);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UpdatePanel.ChannelIndex":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UpdatePanel");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ChannelIndex", "Int32");
                    xamlMember.Getter = new Getter(get_207_UpdatePanel_ChannelIndex);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.SettingsPage.Platform":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.SettingsPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Platform", "Privilix.App.Services.PlatformService");
                    xamlMember.Getter = new Getter(get_208_SettingsPage_Platform);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.SettingsPage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.SettingsPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.SettingsViewModel");
                    xamlMember.Getter = new Getter(get_209_SettingsPage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.SettingsPage.VersionLine":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.SettingsPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "VersionLine", "String");
                    xamlMember.Getter = new Getter(get_210_SettingsPage_VersionLine);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.SettingsPage.HostLine":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.SettingsPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HostLine", "String");
                    xamlMember.Getter = new Getter(get_211_SettingsPage_HostLine);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneDisplayMode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneDisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_212_NavigationView_PaneDisplayMode);
                    xamlMember.Setter = new Setter(set_212_NavigationView_PaneDisplayMode);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.OpenPaneLength":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "OpenPaneLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_213_NavigationView_OpenPaneLength);
                    xamlMember.Setter = new Setter(set_213_NavigationView_OpenPaneLength);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactModeThresholdWidth":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CompactModeThresholdWidth", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_214_NavigationView_CompactModeThresholdWidth);
                    xamlMember.Setter = new Setter(set_214_NavigationView_CompactModeThresholdWidth);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ExpandedModeThresholdWidth":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ExpandedModeThresholdWidth", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_215_NavigationView_ExpandedModeThresholdWidth);
                    xamlMember.Setter = new Setter(set_215_NavigationView_ExpandedModeThresholdWidth);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisible":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsBackButtonVisible", "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_216_NavigationView_IsBackButtonVisible);
                    xamlMember.Setter = new Setter(set_216_NavigationView_IsBackButtonVisible);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsSettingsVisible":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsSettingsVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_217_NavigationView_IsSettingsVisible);
                    xamlMember.Setter = new Setter(set_217_NavigationView_IsSettingsVisible);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsTitleBarAutoPaddingEnabled":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsTitleBarAutoPaddingEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_218_NavigationView_IsTitleBarAutoPaddingEnabled);
                    xamlMember.Setter = new Setter(set_218_NavigationView_IsTitleBarAutoPaddingEnabled);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneHeader":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneHeader", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_219_NavigationView_PaneHeader);
                    xamlMember.Setter = new Setter(set_219_NavigationView_PaneHeader);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItems":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_220_NavigationView_MenuItems);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItems":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "FooterMenuItems", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_221_NavigationView_FooterMenuItems);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneFooter":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneFooter", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_222_NavigationView_PaneFooter);
                    xamlMember.Setter = new Setter(set_222_NavigationView_PaneFooter);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AlwaysShowHeader", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_223_NavigationView_AlwaysShowHeader);
                    xamlMember.Setter = new Setter(set_223_NavigationView_AlwaysShowHeader);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.AutoSuggestBox":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "AutoSuggestBox", "Microsoft.UI.Xaml.Controls.AutoSuggestBox");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_224_NavigationView_AutoSuggestBox);
                    xamlMember.Setter = new Setter(set_224_NavigationView_AutoSuggestBox);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.CompactPaneLength":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CompactPaneLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_225_NavigationView_CompactPaneLength);
                    xamlMember.Setter = new Setter(set_225_NavigationView_CompactPaneLength);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ContentOverlay":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ContentOverlay", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_226_NavigationView_ContentOverlay);
                    xamlMember.Setter = new Setter(set_226_NavigationView_ContentOverlay);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.DisplayMode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "DisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_227_NavigationView_DisplayMode);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.FooterMenuItemsSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "FooterMenuItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_228_NavigationView_FooterMenuItemsSource);
                    xamlMember.Setter = new Setter(set_228_NavigationView_FooterMenuItemsSource);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.Header":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_229_NavigationView_Header);
                    xamlMember.Setter = new Setter(set_229_NavigationView_Header);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.HeaderTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_230_NavigationView_HeaderTemplate);
                    xamlMember.Setter = new Setter(set_230_NavigationView_HeaderTemplate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsBackEnabled":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsBackEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_231_NavigationView_IsBackEnabled);
                    xamlMember.Setter = new Setter(set_231_NavigationView_IsBackEnabled);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneOpen":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsPaneOpen", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_232_NavigationView_IsPaneOpen);
                    xamlMember.Setter = new Setter(set_232_NavigationView_IsPaneOpen);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisible":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsPaneToggleButtonVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_233_NavigationView_IsPaneToggleButtonVisible);
                    xamlMember.Setter = new Setter(set_233_NavigationView_IsPaneToggleButtonVisible);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsPaneVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_234_NavigationView_IsPaneVisible);
                    xamlMember.Setter = new Setter(set_234_NavigationView_IsPaneVisible);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyle":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemContainerStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_235_NavigationView_MenuItemContainerStyle);
                    xamlMember.Setter = new Setter(set_235_NavigationView_MenuItemContainerStyle);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemContainerStyleSelector":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_236_NavigationView_MenuItemContainerStyleSelector);
                    xamlMember.Setter = new Setter(set_236_NavigationView_MenuItemContainerStyleSelector);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplate":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_237_NavigationView_MenuItemTemplate);
                    xamlMember.Setter = new Setter(set_237_NavigationView_MenuItemTemplate);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemTemplateSelector":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_238_NavigationView_MenuItemTemplateSelector);
                    xamlMember.Setter = new Setter(set_238_NavigationView_MenuItemTemplateSelector);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_239_NavigationView_MenuItemsSource);
                    xamlMember.Setter = new Setter(set_239_NavigationView_MenuItemsSource);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.OverflowLabelMode":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "OverflowLabelMode", "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_240_NavigationView_OverflowLabelMode);
                    xamlMember.Setter = new Setter(set_240_NavigationView_OverflowLabelMode);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneCustomContent":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneCustomContent", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_241_NavigationView_PaneCustomContent);
                    xamlMember.Setter = new Setter(set_241_NavigationView_PaneCustomContent);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneTitle", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_242_NavigationView_PaneTitle);
                    xamlMember.Setter = new Setter(set_242_NavigationView_PaneTitle);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "PaneToggleButtonStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_243_NavigationView_PaneToggleButtonStyle);
                    xamlMember.Setter = new Setter(set_243_NavigationView_PaneToggleButtonStyle);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectedItem":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectedItem", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_244_NavigationView_SelectedItem);
                    xamlMember.Setter = new Setter(set_244_NavigationView_SelectedItem);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SelectionFollowsFocus":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectionFollowsFocus", "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_245_NavigationView_SelectionFollowsFocus);
                    xamlMember.Setter = new Setter(set_245_NavigationView_SelectionFollowsFocus);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.SettingsItem":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SettingsItem", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_246_NavigationView_SettingsItem);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.ShoulderNavigationEnabled":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ShoulderNavigationEnabled", "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_247_NavigationView_ShoulderNavigationEnabled);
                    xamlMember.Setter = new Setter(set_247_NavigationView_ShoulderNavigationEnabled);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationView.TemplateSettings":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_248_NavigationView_TemplateSettings);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.Icon":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Icon", "Microsoft.UI.Xaml.Controls.IconElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_249_NavigationViewItem_Icon);
                    xamlMember.Setter = new Setter(set_249_NavigationViewItem_Icon);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.InfoBadge":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "InfoBadge", "Microsoft.UI.Xaml.Controls.InfoBadge");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_250_NavigationViewItem_InfoBadge);
                    xamlMember.Setter = new Setter(set_250_NavigationViewItem_InfoBadge);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.CompactPaneLength":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CompactPaneLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_251_NavigationViewItem_CompactPaneLength);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.HasUnrealizedChildren":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HasUnrealizedChildren", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_252_NavigationViewItem_HasUnrealizedChildren);
                    xamlMember.Setter = new Setter(set_252_NavigationViewItem_HasUnrealizedChildren);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsChildSelected":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsChildSelected", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_253_NavigationViewItem_IsChildSelected);
                    xamlMember.Setter = new Setter(set_253_NavigationViewItem_IsChildSelected);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.IsExpanded":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_254_NavigationViewItem_IsExpanded);
                    xamlMember.Setter = new Setter(set_254_NavigationViewItem_IsExpanded);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItems":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItems", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_255_NavigationViewItem_MenuItems);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.MenuItemsSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "MenuItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_256_NavigationViewItem_MenuItemsSource);
                    xamlMember.Setter = new Setter(set_256_NavigationViewItem_MenuItemsSource);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItem.SelectsOnInvoked":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectsOnInvoked", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_257_NavigationViewItem_SelectsOnInvoked);
                    xamlMember.Setter = new Setter(set_257_NavigationViewItem_SelectsOnInvoked);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase.IsSelected":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsSelected", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_258_NavigationViewItemBase_IsSelected);
                    xamlMember.Setter = new Setter(set_258_NavigationViewItemBase_IsSelected);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBadge.Value":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBadge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Value", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_259_InfoBadge_Value);
                    xamlMember.Setter = new Setter(set_259_InfoBadge_Value);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBadge.IconSource":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBadge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_260_InfoBadge_IconSource);
                    xamlMember.Setter = new Setter(set_260_InfoBadge_IconSource);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.InfoBadge.TemplateSettings":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBadge");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_261_InfoBadge_TemplateSettings);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.StoragePage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.StoragePage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.StorageViewModel");
                    xamlMember.Getter = new Getter(get_262_StoragePage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.SystemAtlasPage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.SystemAtlasPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.SystemAtlasViewModel");
                    xamlMember.Getter = new Getter(get_263_SystemAtlasPage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.TorrentsPage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.TorrentsPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.TorrentsViewModel");
                    xamlMember.Getter = new Getter(get_264_TorrentsPage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UpdateDialog.Platform":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UpdateDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Platform", "Privilix.App.Services.PlatformService");
                    xamlMember.Getter = new Getter(get_265_UpdateDialog_Platform);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UpdateDialog.CurrentVersion":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UpdateDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "CurrentVersion", "String");
                    xamlMember.Getter = new Getter(get_266_UpdateDialog_CurrentVersion);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UpdatesPage.Platform":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UpdatesPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Platform", "Privilix.App.Services.PlatformService");
                    xamlMember.Getter = new Getter(get_267_UpdatesPage_Platform);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UpdatesPage.InstalledLine":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UpdatesPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "InstalledLine", "String");
                    xamlMember.Getter = new Getter(get_268_UpdatesPage_InstalledLine);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UsbCopyDialog.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UsbCopyDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.UsbCopyDialogViewModel");
                    xamlMember.Getter = new Getter(get_269_UsbCopyDialog_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.UsbCopyDialog.TitleText":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UsbCopyDialog");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "TitleText", "String");
                    xamlMember.Getter = new Getter(get_270_UsbCopyDialog_TitleText);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.SelectorBar.Items":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SelectorBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.SelectorBarItem>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_271_SelectorBar_Items);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemContainer.Child":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemContainer");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Child", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_272_ItemContainer_Child);
                    xamlMember.Setter = new Setter(set_272_ItemContainer_Child);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.SelectorBarItem.Text":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SelectorBarItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Text", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_273_SelectorBarItem_Text);
                    xamlMember.Setter = new Setter(set_273_SelectorBarItem_Text);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.ItemContainer.IsSelected":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemContainer");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsSelected", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_274_ItemContainer_IsSelected);
                    xamlMember.Setter = new Setter(set_274_ItemContainer_IsSelected);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.SelectorBarItem.Icon":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SelectorBarItem");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Icon", "Microsoft.UI.Xaml.Controls.IconElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_275_SelectorBarItem_Icon);
                    xamlMember.Setter = new Setter(set_275_SelectorBarItem_Icon);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.SelectorBar.SelectedItem":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SelectorBar");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "SelectedItem", "Microsoft.UI.Xaml.Controls.SelectorBarItem");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_276_SelectorBar_SelectedItem);
                    xamlMember.Setter = new Setter(set_276_SelectorBar_SelectedItem);
                }
                break;
                case "Privilix.App.Views.UsbLabPage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.UsbLabPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.UsbLabViewModel");
                    xamlMember.Getter = new Getter(get_277_UsbLabPage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Privilix.App.Views.VirtualMachinesPage.ViewModel":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Privilix.App.Views.VirtualMachinesPage");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "ViewModel", "Privilix.App.ViewModels.VirtualMachinesViewModel");
                    xamlMember.Getter = new Getter(get_278_VirtualMachinesPage_ViewModel);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                    xamlMember.Getter = new Getter(get_279_TreeViewNode_Children);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Content", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_280_TreeViewNode_Content);
                    xamlMember.Setter = new Setter(set_280_TreeViewNode_Content);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Depth", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_281_TreeViewNode_Depth);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HasChildren", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_282_TreeViewNode_HasChildren);
                    xamlMember.SetIsReadOnly();
                }
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "HasUnrealizedChildren", "Boolean");
                    xamlMember.Getter = new Getter(get_283_TreeViewNode_HasUnrealizedChildren);
                    xamlMember.Setter = new Setter(set_283_TreeViewNode_HasUnrealizedChildren);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = new Getter(get_284_TreeViewNode_IsExpanded);
                    xamlMember.Setter = new Setter(set_284_TreeViewNode_IsExpanded);
                }
                break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                {
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userType = (global::Microsoft.UI.Xaml.Markup.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::Microsoft.UI.Xaml.Markup.XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember.Getter = new Getter(get_285_TreeViewNode_Parent);
                    xamlMember.SetIsReadOnly();
                }
                break;
            }
            return xamlMember;
        }
    }
}

#pragma warning restore 1591
