namespace Privilix.App.Privilix_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    var otherProviders = new global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xamlMetaDataProvider;
                    xamlMetaDataProvider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    otherProviders.Add(xamlMetaDataProvider);
                    xamlMetaDataProvider = new global::CommunityToolkit.WinUI.Controls.SettingsControlsRns.CommunityToolkit_WinUI_Controls_SettingsControls_XamlTypeInfo.XamlMetaDataProvider();
                    otherProviders.Add(xamlMetaDataProvider);
                    _otherProviders = otherProviders;
                }
                return _otherProviders;
            }
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType result = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType notNullTypeResult = null;
            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                result = xmp.GetXamlType(typeName);
                if (result != null)
                {
                    if (result.IsConstructible)
                    {
                        return result;
                    }
                    else
                    {
                        notNullTypeResult = result;
                    }
                }
            }
            return notNullTypeResult;
        }
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType result = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType notNullTypeResult = null;
            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp in OtherProviders)
            {
                result = xmp.GetXamlType(type);
                if (result != null)
                {
                    if (result.IsConstructible)
                    {
                        return result;
                    }
                    else
                    {
                        notNullTypeResult = result;
                    }
                }
            }
            return notNullTypeResult;
        }
        private object get_0_XamlControlsResources_UseCompactResources(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            return that.UseCompactResources;
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
            that.UseCompactResources = (bool)Value;
        }
        private object get_1_GuidelinesPanel_Lines(object instance)
        {
            var that = (global::Privilix.App.Controls.GuidelinesPanel)instance;
            return that.Lines;
        }
        private void set_1_GuidelinesPanel_Lines(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.GuidelinesPanel)instance;
            that.Lines = (string)Value;
        }
        private object get_2_GuidelinesPanel_Header(object instance)
        {
            var that = (global::Privilix.App.Controls.GuidelinesPanel)instance;
            return that.Header;
        }
        private void set_2_GuidelinesPanel_Header(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.GuidelinesPanel)instance;
            that.Header = (string)Value;
        }
        private object get_3_HexNode_State(object instance)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            return that.State;
        }
        private void set_3_HexNode_State(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            that.State = (global::Privilix.App.ViewModels.StepState)Value;
        }
        private object get_4_HexNode_Glyph(object instance)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            return that.Glyph;
        }
        private void set_4_HexNode_Glyph(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            that.Glyph = (string)Value;
        }
        private object get_5_HexNode_Title(object instance)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            return that.Title;
        }
        private void set_5_HexNode_Title(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            that.Title = (string)Value;
        }
        private object get_6_HexNode_TimeText(object instance)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            return that.TimeText;
        }
        private void set_6_HexNode_TimeText(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Mission.HexNode)instance;
            that.TimeText = (string)Value;
        }
        private object get_7_RingGauge_Value(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.Value;
        }
        private void set_7_RingGauge_Value(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            that.Value = (double)Value;
        }
        private object get_8_RingGauge_Thickness(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.Thickness;
        }
        private void set_8_RingGauge_Thickness(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            that.Thickness = (double)Value;
        }
        private object get_9_RingGauge_Stroke(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.Stroke;
        }
        private void set_9_RingGauge_Stroke(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            that.Stroke = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_10_RingGauge_Label(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.Label;
        }
        private void set_10_RingGauge_Label(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            that.Label = (string)Value;
        }
        private object get_11_RingGauge_ValueText(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.ValueText;
        }
        private void set_11_RingGauge_ValueText(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            that.ValueText = (string)Value;
        }
        private object get_12_RingGauge_ShowPercent(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.ShowPercent;
        }
        private void set_12_RingGauge_ShowPercent(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            that.ShowPercent = (bool)Value;
        }
        private object get_13_RingGauge_TrackMargin(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.TrackMargin;
        }
        private object get_14_RingGauge_ValueFontSize(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.ValueFontSize;
        }
        private object get_15_RingGauge_LabelVisibility(object instance)
        {
            var that = (global::Privilix.App.Controls.RingGauge)instance;
            return that.LabelVisibility;
        }
        private object get_16_Sparkline_Values(object instance)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            return that.Values;
        }
        private void set_16_Sparkline_Values(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            that.Values = (global::System.Collections.Generic.IEnumerable<double>)Value;
        }
        private object get_17_Sparkline_Stroke(object instance)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            return that.Stroke;
        }
        private void set_17_Sparkline_Stroke(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            that.Stroke = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_18_Sparkline_Maximum(object instance)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            return that.Maximum;
        }
        private void set_18_Sparkline_Maximum(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            that.Maximum = (double)Value;
        }
        private object get_19_Sparkline_Capacity(object instance)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            return that.Capacity;
        }
        private void set_19_Sparkline_Capacity(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.Sparkline)instance;
            that.Capacity = (int)Value;
        }
        private object get_20_ProgressRing_IsActive(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.IsActive;
        }
        private void set_20_ProgressRing_IsActive(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.IsActive = (bool)Value;
        }
        private object get_21_ProgressRing_IsIndeterminate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.IsIndeterminate;
        }
        private void set_21_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.IsIndeterminate = (bool)Value;
        }
        private object get_22_ProgressRing_Maximum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Maximum;
        }
        private void set_22_ProgressRing_Maximum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Maximum = (double)Value;
        }
        private object get_23_ProgressRing_Minimum(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Minimum;
        }
        private void set_23_ProgressRing_Minimum(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Minimum = (double)Value;
        }
        private object get_24_ProgressRing_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.TemplateSettings;
        }
        private object get_25_ProgressRing_Value(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            return that.Value;
        }
        private void set_25_ProgressRing_Value(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
            that.Value = (double)Value;
        }
        private object get_26_StatePill_State(object instance)
        {
            var that = (global::Privilix.App.Controls.StatePill)instance;
            return that.State;
        }
        private void set_26_StatePill_State(object instance, object Value)
        {
            var that = (global::Privilix.App.Controls.StatePill)instance;
            that.State = (global::Privilix.Core.Models.VmState)Value;
        }
        private object get_27_MicaBackdrop_Kind(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Media.MicaBackdrop)instance;
            return that.Kind;
        }
        private void set_27_MicaBackdrop_Kind(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Media.MicaBackdrop)instance;
            that.Kind = (global::Microsoft.UI.Composition.SystemBackdrops.MicaKind)Value;
        }
        private object get_28_ShellPage_ViewModel(object instance)
        {
            var that = (global::Privilix.App.Views.ShellPage)instance;
            return that.ViewModel;
        }
        private object get_29_ShellPage_Jobs(object instance)
        {
            var that = (global::Privilix.App.Views.ShellPage)instance;
            return that.Jobs;
        }
        private object get_30_ShellPage_Platform(object instance)
        {
            var that = (global::Privilix.App.Views.ShellPage)instance;
            return that.Platform;
        }
        private object get_31_ShellPage_TitleBarDragRegionElement(object instance)
        {
            var that = (global::Privilix.App.Views.ShellPage)instance;
            return that.TitleBarDragRegionElement;
        }
        private object get_32_ShellPage_HostInitials(object instance)
        {
            var that = (global::Privilix.App.Views.ShellPage)instance;
            return that.HostInitials;
        }
        private object get_33_Color_A(object instance)
        {
            var that = (global::Windows.UI.Color)instance;
            return that.A;
        }
        private void set_33_Color_A(object instance, object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.A = (byte)Value;
        }
        private object get_34_Color_R(object instance)
        {
            var that = (global::Windows.UI.Color)instance;
            return that.R;
        }
        private void set_34_Color_R(object instance, object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.R = (byte)Value;
        }
        private object get_35_Color_G(object instance)
        {
            var that = (global::Windows.UI.Color)instance;
            return that.G;
        }
        private void set_35_Color_G(object instance, object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.G = (byte)Value;
        }
        private object get_36_Color_B(object instance)
        {
            var that = (global::Windows.UI.Color)instance;
            return that.B;
        }
        private void set_36_Color_B(object instance, object Value)
        {
            var that = (global::Windows.UI.Color)instance;
            that.B = (byte)Value;
        }
        private object get_37_CornerRadius_TopLeft(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            return that.TopLeft;
        }
        private void set_37_CornerRadius_TopLeft(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.TopLeft = (double)Value;
        }
        private object get_38_CornerRadius_TopRight(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            return that.TopRight;
        }
        private void set_38_CornerRadius_TopRight(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.TopRight = (double)Value;
        }
        private object get_39_CornerRadius_BottomRight(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            return that.BottomRight;
        }
        private void set_39_CornerRadius_BottomRight(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.BottomRight = (double)Value;
        }
        private object get_40_CornerRadius_BottomLeft(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            return that.BottomLeft;
        }
        private void set_40_CornerRadius_BottomLeft(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.BottomLeft = (double)Value;
        }
        private object get_41_Thickness_Left(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            return that.Left;
        }
        private void set_41_Thickness_Left(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Left = (double)Value;
        }
        private object get_42_Thickness_Top(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            return that.Top;
        }
        private void set_42_Thickness_Top(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Top = (double)Value;
        }
        private object get_43_Thickness_Right(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            return that.Right;
        }
        private void set_43_Thickness_Right(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Right = (double)Value;
        }
        private object get_44_Thickness_Bottom(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            return that.Bottom;
        }
        private void set_44_Thickness_Bottom(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Bottom = (double)Value;
        }
        private object get_45_ProgressBar_IsIndeterminate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.IsIndeterminate;
        }
        private void set_45_ProgressBar_IsIndeterminate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.IsIndeterminate = (bool)Value;
        }
        private object get_46_ProgressBar_ShowError(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.ShowError;
        }
        private void set_46_ProgressBar_ShowError(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.ShowError = (bool)Value;
        }
        private object get_47_ProgressBar_ShowPaused(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.ShowPaused;
        }
        private void set_47_ProgressBar_ShowPaused(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            that.ShowPaused = (bool)Value;
        }
        private object get_48_ProgressBar_TemplateSettings(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
            return that.TemplateSettings;
        }
        private object get_49_SettingsExpander_Content(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.Content;
        }
        private void set_49_SettingsExpander_Content(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.Content = Value;
        }
        private object get_50_SettingsExpander_Header(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.Header;
        }
        private void set_50_SettingsExpander_Header(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.Header = Value;
        }
        private object get_51_SettingsExpander_Description(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.Description;
        }
        private void set_51_SettingsExpander_Description(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.Description = Value;
        }
        private object get_52_SettingsExpander_IsExpanded(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.IsExpanded;
        }
        private void set_52_SettingsExpander_IsExpanded(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.IsExpanded = (bool)Value;
        }
        private object get_53_SettingsExpander_HeaderIcon(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.HeaderIcon;
        }
        private void set_53_SettingsExpander_HeaderIcon(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.HeaderIcon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_54_SettingsExpander_Items(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.Items;
        }
        private void set_54_SettingsExpander_Items(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.Items = (global::System.Collections.Generic.IList<object>)Value;
        }
        private object get_55_SettingsExpander_ItemsSource(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.ItemsSource;
        }
        private void set_55_SettingsExpander_ItemsSource(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.ItemsSource = Value;
        }
        private object get_56_SettingsExpander_ItemTemplate(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.ItemTemplate;
        }
        private void set_56_SettingsExpander_ItemTemplate(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.ItemTemplate = Value;
        }
        private object get_57_SettingsExpander_ItemContainerStyleSelector(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.ItemContainerStyleSelector;
        }
        private void set_57_SettingsExpander_ItemContainerStyleSelector(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.ItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector)Value;
        }
        private object get_58_SettingsExpander_ItemsHeader(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.ItemsHeader;
        }
        private void set_58_SettingsExpander_ItemsHeader(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.ItemsHeader = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_59_SettingsExpander_ItemsFooter(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            return that.ItemsFooter;
        }
        private void set_59_SettingsExpander_ItemsFooter(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance;
            that.ItemsFooter = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_60_SettingsCard_ContentAlignment(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.ContentAlignment;
        }
        private void set_60_SettingsCard_ContentAlignment(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.ContentAlignment = (global::CommunityToolkit.WinUI.Controls.ContentAlignment)Value;
        }
        private object get_61_SettingsCard_Header(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.Header;
        }
        private void set_61_SettingsCard_Header(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.Header = Value;
        }
        private object get_62_SettingsCard_Description(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.Description;
        }
        private void set_62_SettingsCard_Description(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.Description = Value;
        }
        private object get_63_SettingsCard_HeaderIcon(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.HeaderIcon;
        }
        private void set_63_SettingsCard_HeaderIcon(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.HeaderIcon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_64_SettingsCard_ActionIcon(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.ActionIcon;
        }
        private void set_64_SettingsCard_ActionIcon(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.ActionIcon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_65_SettingsCard_ActionIconToolTip(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.ActionIconToolTip;
        }
        private void set_65_SettingsCard_ActionIconToolTip(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.ActionIconToolTip = (string)Value;
        }
        private object get_66_SettingsCard_IsClickEnabled(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.IsClickEnabled;
        }
        private void set_66_SettingsCard_IsClickEnabled(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.IsClickEnabled = (bool)Value;
        }
        private object get_67_SettingsCard_IsActionIconVisible(object instance)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            return that.IsActionIconVisible;
        }
        private void set_67_SettingsCard_IsActionIconVisible(object instance, object Value)
        {
            var that = (global::CommunityToolkit.WinUI.Controls.SettingsCard)instance;
            that.IsActionIconVisible = (bool)Value;
        }
        private object get_68_ItemsRepeater_ItemTemplate(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.ItemTemplate;
        }
        private void set_68_ItemsRepeater_ItemTemplate(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            that.ItemTemplate = Value;
        }
        private object get_69_ItemsRepeater_ItemsSource(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.ItemsSource;
        }
        private void set_69_ItemsRepeater_ItemsSource(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            that.ItemsSource = Value;
        }
        private object get_70_ItemsRepeater_Layout(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.Layout;
        }
        private void set_70_ItemsRepeater_Layout(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            that.Layout = (global::Microsoft.UI.Xaml.Controls.Layout)Value;
        }
        private object get_71_ItemsRepeater_Background(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.Background;
        }
        private void set_71_ItemsRepeater_Background(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            that.Background = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_72_ItemsRepeater_HorizontalCacheLength(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.HorizontalCacheLength;
        }
        private void set_72_ItemsRepeater_HorizontalCacheLength(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            that.HorizontalCacheLength = (double)Value;
        }
        private object get_73_ItemsRepeater_ItemTransitionProvider(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.ItemTransitionProvider;
        }
        private void set_73_ItemsRepeater_ItemTransitionProvider(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            that.ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider)Value;
        }
        private object get_74_ItemsRepeater_ItemsSourceView(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.ItemsSourceView;
        }
        private object get_75_ItemsRepeater_VerticalCacheLength(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            return that.VerticalCacheLength;
        }
        private void set_75_ItemsRepeater_VerticalCacheLength(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
            that.VerticalCacheLength = (double)Value;
        }
        private object get_76_UniformGridLayout_MinItemWidth(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.MinItemWidth;
        }
        private void set_76_UniformGridLayout_MinItemWidth(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.MinItemWidth = (double)Value;
        }
        private object get_77_UniformGridLayout_MinColumnSpacing(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.MinColumnSpacing;
        }
        private void set_77_UniformGridLayout_MinColumnSpacing(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.MinColumnSpacing = (double)Value;
        }
        private object get_78_UniformGridLayout_ItemsStretch(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.ItemsStretch;
        }
        private void set_78_UniformGridLayout_ItemsStretch(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.ItemsStretch = (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)Value;
        }
        private object get_79_UniformGridLayout_ItemsJustification(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.ItemsJustification;
        }
        private void set_79_UniformGridLayout_ItemsJustification(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.ItemsJustification = (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)Value;
        }
        private object get_80_UniformGridLayout_MaximumRowsOrColumns(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.MaximumRowsOrColumns;
        }
        private void set_80_UniformGridLayout_MaximumRowsOrColumns(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.MaximumRowsOrColumns = (int)Value;
        }
        private object get_81_UniformGridLayout_MinItemHeight(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.MinItemHeight;
        }
        private void set_81_UniformGridLayout_MinItemHeight(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.MinItemHeight = (double)Value;
        }
        private object get_82_UniformGridLayout_MinRowSpacing(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.MinRowSpacing;
        }
        private void set_82_UniformGridLayout_MinRowSpacing(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.MinRowSpacing = (double)Value;
        }
        private object get_83_UniformGridLayout_Orientation(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            return that.Orientation;
        }
        private void set_83_UniformGridLayout_Orientation(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance;
            that.Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        private object get_84_Layout_IndexBasedLayoutOrientation(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.Layout)instance;
            return that.IndexBasedLayoutOrientation;
        }
        private object get_85_AlertsPanel_Alerts(object instance)
        {
            var that = (global::Privilix.App.Views.AlertsPanel)instance;
            return that.Alerts;
        }
        private object get_86_AlertsPanel_Groups(object instance)
        {
            var that = (global::Privilix.App.Views.AlertsPanel)instance;
            return that.Groups;
        }
        private object get_87_AlertsPanel_PreviewFooter(object instance)
        {
            var that = (global::Privilix.App.Views.AlertsPanel)instance;
            return that.PreviewFooter;
        }
        private object get_88_AlertsPanel_MessageText(object instance)
        {
            var that = (global::Privilix.App.Views.AlertsPanel)instance;
            return that.MessageText;
        }
        private object get_89_AlertsPanel_MessageBrush(object instance)
        {
            var that = (global::Privilix.App.Views.AlertsPanel)instance;
            return that.MessageBrush;
        }
        private object get_90_InfoBar_Content(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.Content;
        }
        private void set_90_InfoBar_Content(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.Content = Value;
        }
        private object get_91_InfoBar_Severity(object instance)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            return that.Severity;
        }
        private void set_91_InfoBar_Severity(object instance, object Value)
        {
            var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
            that.Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
        }
    }
}
