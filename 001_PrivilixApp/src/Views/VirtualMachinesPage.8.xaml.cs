using System.CodeDom.Compiler;
using System.Diagnostics;
using Privilix.App.Controls;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage: global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    /// <summary>
    /// Connect()
    /// </summary>
    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
        case 28:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnCloneClick;
            break;
        case 29:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnRenameClick;
            break;
        case 30:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnArchiveClick;
            break;
        case 31:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnUsbClick;
            break;
        case 32:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnOpenFolderClick;
            break;
        case 33:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnDeleteClick;
            break;
        case 38:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnOpenFolderClick;
            break;
        case 39:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnCopyPathClick;
            break;
        case 60:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)).Click += this.OnConnectClick;
            break;
        case 68:
            global::Microsoft.UI.Xaml.Controls.Grid element68 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
            ((global::Microsoft.UI.Xaml.UIElement)element68).PointerEntered += this.OnRowPointerEntered;
            ((global::Microsoft.UI.Xaml.UIElement)element68).PointerExited += this.OnRowPointerExited;
            ((global::Microsoft.UI.Xaml.UIElement)element68).DoubleTapped += this.OnRowDoubleTapped;
            break;
        case 69:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxConnect;
            break;
        case 70:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxStart;
            break;
        case 71:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxShutDown;
            break;
        case 72:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxClone;
            break;
        case 73:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxRename;
            break;
        case 74:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxArchive;
            break;
        case 75:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxUsb;
            break;
        case 76:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxOpenFolder;
            break;
        case 77:
            global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target).Click += this.OnCtxDelete;
            break;
        case 96:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target)).Click += this.OnCloneClick;
            break;
        case 97:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target)).Click += this.OnRenameClick;
            break;
        case 98:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target)).Click += this.OnArchiveClick;
            break;
        case 99:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target)).Click += this.OnUsbClick;
            break;
        case 100:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target)).Click += this.OnRestoreClick;
            break;
        case 101:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target)).Click += this.OnDeleteClick;
            break;
        case 102:
            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target)).Click += this.OnConnectClick;
            break;
        case 119:
            this.FilterBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBar>(target);
            this.FilterBar.SelectionChanged += this.OnFilterChanged;
            break;
        }
        this._contentLoaded = true;
    }

    /// <summary>
    /// GetBindingConnector(int connectionId, object target)
    /// </summary>
    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
    {
        global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
        switch(connectionId)
        {
        case 1:
            global::Microsoft.UI.Xaml.Controls.Page element1 = (global::Microsoft.UI.Xaml.Controls.Page)target;
            VirtualMachinesPage_obj1_Bindings bindings1 = new VirtualMachinesPage_obj1_Bindings();
            returnValue = bindings1;
            bindings1.SetDataRoot(this);
            this.Bindings = bindings1;
            element1.Loading += bindings1.Loading;
            break;
        case 9:
            global::Microsoft.UI.Xaml.Controls.Grid element9 = (global::Microsoft.UI.Xaml.Controls.Grid)target;
            VirtualMachinesPage_obj9_Bindings bindings9 = new VirtualMachinesPage_obj9_Bindings();
            returnValue = bindings9;
            bindings9.SetDataRoot(element9.DataContext);
            element9.DataContextChanged += bindings9.DataContextChangedHandler;
            global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element9, bindings9);
            global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element9, bindings9);
            break;
        case 18:
            global::Microsoft.UI.Xaml.Controls.Border element18 = (global::Microsoft.UI.Xaml.Controls.Border)target;
            VirtualMachinesPage_obj18_Bindings bindings18 = new VirtualMachinesPage_obj18_Bindings();
            returnValue = bindings18;
            bindings18.SetDataRoot(element18.DataContext);
            element18.DataContextChanged += bindings18.DataContextChangedHandler;
            global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element18, bindings18);
            global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element18, bindings18);
            break;
        case 68:
            global::Microsoft.UI.Xaml.Controls.Grid element68 = (global::Microsoft.UI.Xaml.Controls.Grid)target;
            VirtualMachinesPage_obj68_Bindings bindings68 = new VirtualMachinesPage_obj68_Bindings();
            returnValue = bindings68;
            bindings68.SetDataRoot(element68.DataContext);
            element68.DataContextChanged += bindings68.DataContextChangedHandler;
            global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element68, bindings68);
            global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element68, bindings68);
            break;
        }
        return returnValue;
    }

    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    private static class XamlBindingSetters
    {
        public static void Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(global::Microsoft.UI.Xaml.Controls.Control obj, bool value)
        {
            obj.IsEnabled = value;
        }
        public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
        {
            obj.Visibility = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(global::Microsoft.UI.Xaml.Controls.ProgressRing obj, bool value)
        {
            obj.IsActive = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(global::Microsoft.UI.Xaml.Controls.ItemsControl obj, object value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
            obj.ItemsSource = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj, object value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
            obj.SelectedItem = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(global::Microsoft.UI.Xaml.Controls.InfoBar obj, string value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = targetNullValue;
            obj.Message = value ?? global::System.String.Empty;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(global::Microsoft.UI.Xaml.Controls.InfoBar obj, bool value)
        {
            obj.IsOpen = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = targetNullValue;
            obj.Text = value ?? global::System.String.Empty;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, double value)
        {
            obj.Value = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase obj, global::System.Windows.Input.ICommand value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = (global::System.Windows.Input.ICommand)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Windows.Input.ICommand), targetNullValue);
            obj.Command = value;
        }
        public static void Set_Privilix_App_Controls_StatePill_State(global::Privilix.App.Controls.StatePill obj, global::Privilix.Core.Models.VmState value)
        {
            obj.State = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(global::Microsoft.UI.Xaml.Controls.FontIcon obj, string value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = targetNullValue;
            obj.Glyph = value ?? global::System.String.Empty;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_AutoSuggestBox_Text(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox obj, string value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = targetNullValue;
            obj.Text = value ?? global::System.String.Empty;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_Border_Background(global::Microsoft.UI.Xaml.Controls.Border obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
        {
            if (value == (global::Microsoft.UI.Xaml.Media.Brush) null && targetNullValue != null) value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
            obj.Background = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(global::Microsoft.UI.Xaml.Controls.IconElement obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
        {
            if (value == (global::Microsoft.UI.Xaml.Media.Brush) null && targetNullValue != null) value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
            obj.Foreground = value;
        }
        public static void Set_Microsoft_UI_Xaml_FrameworkElement_Margin(global::Microsoft.UI.Xaml.FrameworkElement obj, global::Microsoft.UI.Xaml.Thickness value)
        {
            obj.Margin = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(global::Microsoft.UI.Xaml.Controls.TextBlock obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
        {
            if (value == (global::Microsoft.UI.Xaml.Media.Brush) null && targetNullValue != null) value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
            obj.Foreground = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(global::Microsoft.UI.Xaml.DependencyObject obj, object value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
            global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(obj, value);
        }
        public static void Set_Microsoft_UI_Xaml_FrameworkElement_Tag(global::Microsoft.UI.Xaml.FrameworkElement obj, object value, string targetNullValue)
        {
            if (value == null && targetNullValue != null) value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
            obj.Tag = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_Panel_Background(global::Microsoft.UI.Xaml.Controls.Panel obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
        {
            if (value == (global::Microsoft.UI.Xaml.Media.Brush) null && targetNullValue != null) value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
            obj.Background = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_Grid_BorderBrush(global::Microsoft.UI.Xaml.Controls.Grid obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
        {
            if (value == (global::Microsoft.UI.Xaml.Media.Brush) null && targetNullValue != null) value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
            obj.BorderBrush = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_FontWeight(global::Microsoft.UI.Xaml.Controls.TextBlock obj, global::Windows.UI.Text.FontWeight value)
        {
            obj.FontWeight = value;
        }
        public static void Set_Microsoft_UI_Xaml_Controls_Border_BorderBrush(global::Microsoft.UI.Xaml.Controls.Border obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
        {
            if (value == (global::Microsoft.UI.Xaml.Media.Brush) null && targetNullValue != null) value = (global::Microsoft.UI.Xaml.Media.Brush)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
            obj.BorderBrush = value;
        }
    };

    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_UsbLabPage_UsbLabPage_obj7_BindingsWinRTTypeDetails))]
    private partial class VirtualMachinesPage_obj9_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IVirtualMachinesPage_Bindings
    {
        private global::Privilix.Core.Models.Checkpoint dataRoot;

        private bool initialized = false;

        private const int NOT_PHASED = (int)(1 << 31);
        private const int DATA_CHANGED = (int)(1 << 30);

        private bool removedDataContextHandler = false;

        private global::System.WeakReference obj9;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj10;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj11;
        private global::Microsoft.UI.Xaml.Controls.Border obj12;
        private global::Microsoft.UI.Xaml.Controls.Border obj13;
        private global::Microsoft.UI.Xaml.Controls.FontIcon obj14;
        private VirtualMachinesPage_obj9_BindingsTracking bindingsTracking;

        public VirtualMachinesPage_obj9_Bindings()
        {
            this.bindingsTracking = new VirtualMachinesPage_obj9_BindingsTracking(this);
        }

        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 9:
                this.obj9 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                break;
            case 10:
                this.obj10 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 11:
                this.obj11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                break;
            case 12:
                this.obj12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                break;
            case 13:
                this.obj13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                break;
            case 14:
                this.obj14 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                break;
            default:
                break;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }

        public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            if( this.SetDataRoot(args.NewValue) )
            {
                this.Update();
            }
        }

        public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            int nextPhase = -1;
            ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
            return nextPhase;
        }

        public void ResetTemplate()
        {
            this.Recycle();
        }

        public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
        {
            nextPhase = -1;
            if (phase == 0)
            {
                nextPhase = -1;
                this.SetDataRoot(item);
                if (!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    global::Microsoft.UI.Xaml.Controls.Grid element = this.obj9.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                    if (element != null)
                    {
                        element.DataContextChanged -= this.DataContextChangedHandler;
                    }
                }
                this.initialized = true;
            }

            Update_(global::WinRT.CastExtensions.As<global::Privilix.Core.Models.Checkpoint>(item), 1 << phase);
        }

        public void Recycle()
        {
            this.bindingsTracking.ReleaseAllListeners();
            
        }

        public void Initialize()
        {
            if (!this.initialized)
            {
                this.Update();
            }
        }
        
        public void Update()
        {
            this.Update_(this.dataRoot, NOT_PHASED);
            this.initialized = true;
        }

        public void StopTracking()
        {
            this.bindingsTracking.ReleaseAllListeners();
            this.initialized = false;
        }

        public void DisconnectUnloadedObject(int connectionId)
        {
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        public bool SetDataRoot(object newDataRoot)
        {
            this.bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
                this.dataRoot = global::WinRT.CastExtensions.As<global::Privilix.Core.Models.Checkpoint>(newDataRoot);
                return true;
            }
            return false;
        }

        private bool TryGet_CreationTime(out global::System.DateTimeOffset val)
        {
            global::Privilix.Core.Models.Checkpoint obj;
            if (this.TryGet_(out obj) && obj != null)
            {
                global::System.DateTimeOffset result = (global::System.DateTimeOffset)((global::Privilix.Core.Models.Checkpoint) obj).CreationTime;
                val = result;
                return true;
            }
            val = default(global::System.DateTimeOffset);
            return false;
        }

        private bool TryGet_(out global::Privilix.Core.Models.Checkpoint val)
        {
            global::Privilix.Core.Models.Checkpoint result = (global::Privilix.Core.Models.Checkpoint)this.dataRoot;
            val = result;
            return true;
        }

        private bool TryGet_Type(out global::Privilix.Core.Models.CheckpointType val)
        {
            global::Privilix.Core.Models.Checkpoint obj;
            if (this.TryGet_(out obj) && obj != null)
            {
                global::Privilix.Core.Models.CheckpointType result = (global::Privilix.Core.Models.CheckpointType)((global::Privilix.Core.Models.Checkpoint) obj).Type;
                val = result;
                return true;
            }
            val = default(global::Privilix.Core.Models.CheckpointType);
            return false;
        }

        private bool TryGet_IsCurrent(out bool val)
        {
            global::Privilix.Core.Models.Checkpoint obj;
            if (this.TryGet_(out obj) && obj != null)
            {
                bool result = (bool)((global::Privilix.Core.Models.Checkpoint) obj).IsCurrent;
                val = result;
                return true;
            }
            val = default(bool);
            return false;
        }

        private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_CheckpointDetail_1035473226(int phase)
        {
            global::System.DateTimeOffset cache;
            if (TryGet_CreationTime(out cache) == false)
            {
                return;
            }
            global::Privilix.Core.Models.CheckpointType _type;
            if (TryGet_Type(out _type) == false)
            {
                return;
            }
            global::System.String result = VirtualMachinesPage.CheckpointDetail(cache, _type);

                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                     VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj10, result, null);
                }
        }

        private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_2016453863(int phase)
        {
            bool cache;
            if (TryGet_IsCurrent(out cache) == false)
            {
                return;
            }
            global::Microsoft.UI.Xaml.Visibility result = global::Privilix.App.Helpers.Formatters.VisibleIf(cache);

                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                     VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj12, result);
                }
        }

        private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_CheckpointTileBrush_2016453863(int phase)
        {
            bool cache;
            if (TryGet_IsCurrent(out cache) == false)
            {
                return;
            }
            global::Microsoft.UI.Xaml.Media.Brush result = VirtualMachinesPage.CheckpointTileBrush(cache);

                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                     VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj13, result, null);
                }
        }

        private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_CheckpointGlyph_2016453863(int phase)
        {
            bool cache;
            if (TryGet_IsCurrent(out cache) == false)
            {
                return;
            }
            global::System.String result = VirtualMachinesPage.CheckpointGlyph(cache);

                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                     VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj14, result, null);
                }
        }

        private void Invoke_Privilix_App_Views_VirtualMachinesPage_M_CheckpointBrush_2016453863(int phase)
        {
            bool cache;
            if (TryGet_IsCurrent(out cache) == false)
            {
                return;
            }
            global::Microsoft.UI.Xaml.Media.Brush result = VirtualMachinesPage.CheckpointBrush(cache);

                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                     VirtualMachinesPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj14, result, null);
                }
        }

        private System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> PendingFunctionBindings = new System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();
    };
}
