/*
 * Connects the named elements of the torrents page to fields and fills some of their properties
 * from the page's view model. Connect receives each element with its numeric id, stores it in a
 * typed field and, for editable controls, registers a listener on the shared bindingsTracking
 * object so edits can flow back. SetDataRoot stores the page that every getter reads from.
 * Initialize, Update and StopTracking use the initialized flag so a full refresh runs once until
 * listeners are released. The TryGet_ chain walks page, then ViewModel, then property, and the
 * Invoke_ methods turn a value into a Visibility and apply it for matching phases.
 */
#pragma warning disable 1591

namespace Privilix.App.Views {
    public sealed partial class TorrentsPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector {
        /// <summary>
        /// TorrentsPage_obj1_Bindings
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.PrivilixVtableClasses.Privilix_App_Views_RestoreDialog_RestoreDialog_obj1_BindingsWinRTTypeDetails))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private partial class TorrentsPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ITorrentsPage_Bindings
        {
            /// <summary>
            /// Connect is called once per element that has an id, with the element as target; the
            /// id decides which field receives it and what type it is converted to. Ids that no
            /// case lists fall through to the default branch and are dropped without error, so
            /// adding an element to the markup needs a matching case here before any code can reach
            /// it through a field.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Connect(int connectionId, object target)
            {
                // The cases fall into two groups: display-only elements, where the field is just
                // stored, and editable controls, where a two-way listener is also registered right
                // after the field is set.
                switch(connectionId)
                {
                    // Borders 3, 4 and 5 are the targets of the first three Visibility methods
                    // further down in this class: obj3 follows WaitingForVpn, obj4 follows RuleOff
                    // and obj5 follows whether NetworkProblem is empty.
                    case 3:
                        this.obj3 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target)
                        ;
                        break;
                    case 4:
                        this.obj4 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target)
                        ;
                        break;
                    case 5:
                        this.obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target)
                        ;
                        break;
                    // ContentControls 6 to 9 are stored here; obj6 is shown by
                    // VisibleIfNot(HasSelection) and obj7 and obj8 by VisibleIf(HasSelection), so
                    // the two sides swap as the selection comes and goes.
                    case 6:
                        this.obj6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target)
                        ;
                        break;
                    case 7:
                        this.obj7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target)
                        ;
                        break;
                    case 8:
                        this.obj8 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target)
                        ;
                        break;
                    case 9:
                        this.obj9 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target)
                        ;
                        break;
                    // TextBlock fields like this one are only written from the source side, so no
                    // listener is registered for them.
                    case 11:
                        this.obj11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    // A Run is an inline text piece inside a TextBlock; it is stored like the
                    // other display-only elements and needs no listener.
                    case 12:
                        this.obj12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target)
                        ;
                        break;
                    // TextBox 13 is the first editable control in the switch; the field must hold
                    // the element before the listener call below, because that call is given the
                    // field and not the raw target.
                    case 13:
                        this.obj13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        // Registering a two-way listener lets the tracking object watch this
                        // TextBox for edits so they can be written back to the bound source; the
                        // listeners are dropped again by ReleaseAllListeners in StopTracking and
                        // SetDataRoot.
                        this.bindingsTracking.RegisterTwoWayListener_13(this.obj13);
                        break;
                    case 14:
                        this.obj14 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_14(this.obj14);
                        break;
                    case 15:
                        this.obj15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_15(this.obj15);
                        break;
                    // CheckBoxes 16 to 18 follow the same pattern as the TextBoxes: store the
                    // field, then register a listener so a change of the check state reaches the
                    // source.
                    case 16:
                        this.obj16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_16(this.obj16);
                        break;
                    case 17:
                        this.obj17 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_17(this.obj17);
                        break;
                    case 18:
                        this.obj18 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.CheckBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_18(this.obj18);
                        break;
                    case 19:
                        this.obj19 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target)
                        ;
                        break;
                    case 20:
                        this.obj20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_20(this.obj20);
                        break;
                    case 21:
                        this.obj21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_21(this.obj21);
                        break;
                    // ComboBox 22 also gets a listener, so a choice made by the user is tracked as
                    // well as values pushed in from the view model.
                    case 22:
                        this.obj22 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_22(this.obj22);
                        break;
                    case 23:
                        this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target)
                        ;
                        break;
                    // ToggleSwitch 24 is editable and registers its own numbered listener; each
                    // listener method is paired with exactly one id.
                    case 24:
                        this.obj24 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_24(this.obj24);
                        break;
                    case 25:
                        this.obj25 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_25(this.obj25);
                        break;
                    case 26:
                        this.obj26 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target)
                        ;
                        break;
                    case 27:
                        this.obj27 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Documents.Run>(target)
                        ;
                        break;
                    case 28:
                        this.obj28 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_28(this.obj28);
                        break;
                    case 31:
                        this.obj31 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 32:
                        this.obj32 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target)
                        ;
                        break;
                    // A ProgressRing is display-only here: it is stored for one-way updates and
                    // has no listener.
                    case 38:
                        this.obj38 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target)
                        ;
                        break;
                    // Buttons are stored without listeners; the fields let bound values be set on
                    // them but nothing is read back.
                    case 39:
                        this.obj39 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)
                        ;
                        break;
                    case 40:
                        this.obj40 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target)
                        ;
                        break;
                    case 41:
                        this.obj41 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 42:
                        this.obj42 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target)
                        ;
                        break;
                    case 43:
                        this.obj43 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target)
                        ;
                        break;
                    case 44:
                        this.obj44 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target)
                        ;
                        break;
                    case 45:
                        this.obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target)
                        ;
                        break;
                    case 51:
                        this.obj51 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target)
                        ;
                        break;
                    case 61:
                        this.obj61 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 62:
                        this.obj62 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target)
                        ;
                        break;
                    case 71:
                        this.obj71 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_71(this.obj71);
                        break;
                    case 76:
                        this.obj76 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_76(this.obj76);
                        break;
                    case 77:
                        this.obj77 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_77(this.obj77);
                        break;
                    case 78:
                        this.obj78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_78(this.obj78);
                        break;
                    case 80:
                        this.obj80 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 83:
                        this.obj83 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_83(this.obj83);
                        break;
                    case 84:
                        this.obj84 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    // ReactorGauge is a control from the app's own Mission controls namespace; it
                    // is stored like any built-in element and has no listener.
                    case 85:
                        this.obj85 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Mission.ReactorGauge>(target)
                        ;
                        break;
                    case 86:
                        this.obj86 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 87:
                        this.obj87 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 88:
                        this.obj88 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)
                        ;
                        break;
                    case 95:
                        this.obj95 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 96:
                        this.obj96 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 97:
                        this.obj97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 98:
                        this.obj98 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 99:
                        this.obj99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target)
                        ;
                        break;
                    case 106:
                        this.obj106 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 107:
                        this.obj107 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target)
                        ;
                        break;
                    case 108:
                        this.obj108 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target)
                        ;
                        break;
                    // ListView 109 is the only list control in this switch that registers a
                    // two-way listener, so changes made on the list itself can flow back to the
                    // source.
                    case 109:
                        this.obj109 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target)
                        ;
                        // As in the other editable cases, the listener is given the stored field,
                        // so this line has to stay after the assignment above.
                        this.bindingsTracking.RegisterTwoWayListener_109(this.obj109);
                        break;
                    case 120:
                        this.obj120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_120(this.obj120);
                        break;
                    case 121:
                        this.obj121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_121(this.obj121);
                        break;
                    case 129:
                        this.obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target)
                        ;
                        break;
                    case 130:
                        this.obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 131:
                        this.obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target)
                        ;
                        break;
                    case 132:
                        this.obj132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target)
                        ;
                        break;
                    case 133:
                        this.obj133 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 134:
                        this.obj134 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)
                        ;
                        break;
                    case 135:
                        this.obj135 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target)
                        ;
                        break;
                    case 136:
                        this.obj136 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 137:
                        this.obj137 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)
                        ;
                        break;
                    case 138:
                        this.obj138 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_138(this.obj138);
                        break;
                    case 139:
                        this.obj139 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)
                        ;
                        break;
                    case 140:
                        this.obj140 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 141:
                        this.obj141 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 142:
                        this.obj142 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 143:
                        this.obj143 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    // Sparkline and, below, RingGauge are app controls from the Controls
                    // namespace; they are stored for one-way updates only.
                    case 144:
                        this.obj144 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Sparkline>(target)
                        ;
                        break;
                    case 145:
                        this.obj145 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 146:
                        this.obj146 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 147:
                        this.obj147 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.Sparkline>(target)
                        ;
                        break;
                    case 148:
                        this.obj148 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 149:
                        this.obj149 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 150:
                        this.obj150 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 151:
                        this.obj151 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)
                        ;
                        break;
                    case 152:
                        this.obj152 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    // RingGauge 153 is stored with no listener, like the other display elements
                    // around it.
                    case 153:
                        this.obj153 = global::WinRT.CastExtensions.As<global::Privilix.App.Controls.RingGauge>(target)
                        ;
                        break;
                    case 154:
                        this.obj154 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 155:
                        this.obj155 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 156:
                        this.obj156 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 157:
                        this.obj157 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 158:
                        this.obj158 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 159:
                        this.obj159 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 162:
                        this.obj162 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target)
                        ;
                        break;
                    case 163:
                        this.obj163 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target)
                        ;
                        break;
                    case 164:
                        this.obj164 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target)
                        ;
                        this.bindingsTracking.RegisterTwoWayListener_164(this.obj164);
                        break;
                    // Ellipses 165 to 167 are shapes, stored so their bound properties can be set;
                    // shapes take no user input, so nothing is registered.
                    case 165:
                        this.obj165 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target)
                        ;
                        break;
                    case 166:
                        this.obj166 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target)
                        ;
                        break;
                    case 167:
                        this.obj167 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target)
                        ;
                        break;
                    case 168:
                        this.obj168 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target)
                        ;
                        break;
                    case 169:
                        this.obj169 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target)
                        ;
                        break;
                    // An id with no case leaves every field as it was.
                    default:
                        break;
                }
            }
            /// <summary>
            /// GetBindingConnector returns null for every id and target; no element in this class
            /// supplies a connector of its own.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2608")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // The variable starts as null and is never changed before it is returned.
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }
            /// <summary>
            /// Initialize
            /// </summary>
            public void Initialize()
            {
                // Initialize refreshes only when the initialized flag is false, so repeated calls
                // from Activated and Loading are cheap after the first until StopTracking clears
                // the flag again.
                if (!this.initialized)
                {
                    // A first call, or the first call after StopTracking, runs the full refresh
                    // through Update.
                    this.Update();
                }
            }
            /// <summary>
            /// Update
            /// </summary>
            public void Update()
            {
                // Update refreshes without checking the flag, so a direct call always pushes
                // current values again; NOT_PHASED is passed so every phase test in the Invoke_
                // methods accepts the update.
                Update_(this.dataRoot, NOT_PHASED);
                // The flag is set only after Update_ returns, so if the refresh throws the flag
                // stays false and the next Initialize tries again.
                this.initialized = true;
            }
            /// <summary>
            /// StopTracking
            /// </summary>
            public void StopTracking()
            {
                // StopTracking releases every registered listener and clears the flag, so a later
                // Initialize or Loading runs a full Update again instead of returning early.
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
            /// <summary>
            /// DisconnectUnloadedObject
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                // Every call throws ArgumentException whatever id is passed, since nothing in this
                // class is set up to be unloaded and disconnected by id.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
            /// <summary>
            /// SetDataRoot
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                // Listeners are released before anything else, so none stay attached while the
                // root changes; this also happens when newDataRoot is null.
                this.bindingsTracking.ReleaseAllListeners();
                // A null root is refused: the method returns false and dataRoot keeps its previous
                // value, though the listeners above have already been released.
                if (newDataRoot != null)
                {
                    // The new root is converted to TorrentsPage; all getters below start from this
                    // field through TryGet_.
                    this.dataRoot = global::WinRT.CastExtensions.As<global::Privilix.App.Views.TorrentsPage>(newDataRoot);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Activated
            /// </summary>
            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                // Window activation only calls Initialize, so it triggers a refresh just when none
                // has run since the last StopTracking.
                this.Initialize();
            }
            /// <summary>
            /// Loading
            /// </summary>
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                // Loading does the same as Activated, so whichever of the two comes first runs the
                // refresh and the other returns early.
                this.Initialize();
            }

            /// <summary>
            /// Reads ViewModel.WaitingForVpn; returns false with val set to false when the view
            /// model cannot be reached, which lets callers tell a missing source from a real false
            /// value.
            /// </summary>
            private bool TryGet_ViewModel_WaitingForVpn(out bool val)
            {
                // Both conditions are needed: TryGet_ViewModel returns true even when the page's
                // ViewModel property is null, so the null test here is what stops a null
                // dereference.
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.WaitingForVpn;
                    return true;
                }
                // On failure val gets the type's default so the out parameter is always set before
                // returning.
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads ViewModel from the page; returns false only when TryGet_ fails or the page is
            /// null, and otherwise returns true even if the ViewModel it read is null.
            /// </summary>
            private bool TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel val)
            {
                // The page is checked for null here because TryGet_ reports success even when
                // dataRoot has not been set yet.
                if (this.TryGet_(out global::Privilix.App.Views.TorrentsPage xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.ViewModel;
                    return true;
                }
                val = default(global::Privilix.App.ViewModels.TorrentsViewModel);
                return false;
            }
            /// <summary>
            /// TryGet_ always returns true and hands back dataRoot, which is null until SetDataRoot
            /// has stored a page, so each caller does its own null test.
            /// </summary>
            private bool TryGet_(out global::Privilix.App.Views.TorrentsPage val)
            {
                val = this.dataRoot;
                return true;
            }
            /// <summary>
            /// Reads RuleOff; same pattern as WaitingForVpn, returning false and a false value when
            /// the view model is missing.
            /// </summary>
            private bool TryGet_ViewModel_RuleOff(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.RuleOff;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads NetworkProblem; on failure val is null, which is the default for string, and
            /// the method returns false.
            /// </summary>
            private bool TryGet_ViewModel_NetworkProblem(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    // A null or empty string here is still a success; only an unreachable view
                    // model counts as failure.
                    val = xBindViewModelGet.NetworkProblem;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads HasSelection; both the VisibleIf and VisibleIfNot methods for ContentControls
            /// 6 to 8 call this getter and each reads it on its own.
            /// </summary>
            private bool TryGet_ViewModel_HasSelection(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.HasSelection;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads ShowSettings with the same view model check and false default as the other
            /// bool getters.
            /// </summary>
            private bool TryGet_ViewModel_ShowSettings(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.ShowSettings;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads LeakLines.Count one step deeper than the others: page, ViewModel, collection,
            /// Count. If the view model exists but LeakLines is null, the getter below returns true
            /// with null, the null test here fails, and this returns false with 0.
            /// </summary>
            private bool TryGet_ViewModel_LeakLines_Count(out int val)
            {
                // The null test is needed because a reachable view model may still hold a null
                // collection.
                if (this.TryGet_ViewModel_LeakLines(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine> xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.Count;
                    return true;
                }
                // On failure val is 0, so callers must check the return value to tell an empty
                // collection from a missing one.
                val = default(global::System.Int32);
                return false;
            }
            /// <summary>
            /// Returns the LeakLines collection itself; true with a null collection is possible
            /// when the view model is present but the property is null.
            /// </summary>
            private bool TryGet_ViewModel_LeakLines(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine> val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.LeakLines;
                    return true;
                }
                val = default(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine>);
                return false;
            }
            /// <summary>
            /// Reads LeakBusy; false with a false value when no view model can be reached.
            /// </summary>
            private bool TryGet_ViewModel_LeakBusy(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.LeakBusy;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads LeakKind; a missing view model gives false and a null string.
            /// </summary>
            private bool TryGet_ViewModel_LeakKind(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.LeakKind;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads LeakVerdict with the same null handling as the other string getters.
            /// </summary>
            private bool TryGet_ViewModel_LeakVerdict(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.LeakVerdict;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads DetailTab; the value is returned as is, with no check on what strings are
            /// valid.
            /// </summary>
            private bool TryGet_ViewModel_DetailTab(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.DetailTab;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads Peers.Count through the Peers getter below; a null collection or a missing
            /// view model gives false and 0.
            /// </summary>
            private bool TryGet_ViewModel_Peers_Count(out int val)
            {
                if (this.TryGet_ViewModel_Peers(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow> xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.Count;
                    return true;
                }
                val = default(global::System.Int32);
                return false;
            }
            /// <summary>
            /// Returns the Peers collection of PeerRow items, which may be null even when the call
            /// returns true.
            /// </summary>
            private bool TryGet_ViewModel_Peers(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow> val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.Peers;
                    return true;
                }
                val = default(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow>);
                return false;
            }
            /// <summary>
            /// Reads SelectedIsPaused with the usual view model check and false default.
            /// </summary>
            private bool TryGet_ViewModel_SelectedIsPaused(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.SelectedIsPaused;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads Events.Count the same way as the other Count getters: false and 0 unless both
            /// the view model and the collection are present.
            /// </summary>
            private bool TryGet_ViewModel_Events_Count(out int val)
            {
                if (this.TryGet_ViewModel_Events(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.EventRow> xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.Count;
                    return true;
                }
                val = default(global::System.Int32);
                return false;
            }
            /// <summary>
            /// Returns the Events collection of EventRow items, with the same null behaviour as
            /// LeakLines and Peers.
            /// </summary>
            private bool TryGet_ViewModel_Events(out global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.EventRow> val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.Events;
                    return true;
                }
                val = default(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.EventRow>);
                return false;
            }
            /// <summary>
            /// Reads HasTorrents; false with a false value when the view model is missing.
            /// </summary>
            private bool TryGet_ViewModel_HasTorrents(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.HasTorrents;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads IsAdding with the same pattern.
            /// </summary>
            private bool TryGet_ViewModel_IsAdding(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.IsAdding;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads LastError; on failure val is null and the method returns false.
            /// </summary>
            private bool TryGet_ViewModel_LastError(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.LastError;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads DefaultAppKind as a string, null on failure.
            /// </summary>
            private bool TryGet_ViewModel_DefaultAppKind(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.DefaultAppKind;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads IsDefaultApp as a bool, false on failure.
            /// </summary>
            private bool TryGet_ViewModel_IsDefaultApp(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.IsDefaultApp;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads DhtKind as a string, null on failure.
            /// </summary>
            private bool TryGet_ViewModel_DhtKind(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.DhtKind;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads NoVpnConfigured as a bool, false on failure.
            /// </summary>
            private bool TryGet_ViewModel_NoVpnConfigured(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.NoVpnConfigured;
                    return true;
                }
                val = default(bool);
                return false;
            }
            /// <summary>
            /// Reads HeroKind as a string, null on failure.
            /// </summary>
            private bool TryGet_ViewModel_HeroKind(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.HeroKind;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads RuleStatus as a string, null on failure.
            /// </summary>
            private bool TryGet_ViewModel_RuleStatus(out string val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.RuleStatus;
                    return true;
                }
                val = default(string);
                return false;
            }
            /// <summary>
            /// Reads IsBusyState; the last bool getter, with the same view model check as the rest.
            /// </summary>
            private bool TryGet_ViewModel_IsBusyState(out bool val)
            {
                if (this.TryGet_ViewModel(out global::Privilix.App.ViewModels.TorrentsViewModel xBindViewModelGet) && xBindViewModelGet != null)
                {
                    val = xBindViewModelGet.IsBusyState;
                    return true;
                }
                val = default(bool);
                return false;
            }

            /* UpdateFromFuncWithOneBinding (expression) */
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_3320135625(int phase)
            {
                // If WaitingForVpn cannot be read the method returns at once and obj3 keeps
                // whatever Visibility it had; it is not reset to a default.
                if (!this.TryGet_ViewModel_WaitingForVpn(out bool xBindParam0GetOrig0))
                {
                    return;
                }
                // The value is converted before the phase test, so VisibleIf runs even on calls
                // whose phase ends up skipping the setter.
                global::Microsoft.UI.Xaml.Visibility xBindBindFrom0 = global::Privilix.App.Helpers.Formatters.VisibleIf(xBindParam0GetOrig0);
                // The mask accepts bit 0, NOT_PHASED or DATA_CHANGED; for example Update passes
                // NOT_PHASED, the AND is non-zero and obj3 is set, while a phase with none of
                // these bits leaves obj3 unchanged.
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The setter writes UIElement.Visibility on the Border stored for id 3 by
                    // Connect, so Connect must have run first or obj3 is null.
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj3, xBindBindFrom0);
                }
            }

            /* UpdateFromFuncWithOneBinding (expression) */
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_4230587548(int phase)
            {
                // Same flow as the WaitingForVpn method, reading RuleOff; a missing view model
                // leaves obj4 as it was.
                if (!this.TryGet_ViewModel_RuleOff(out bool xBindParam0GetOrig0))
                {
                    return;
                }
                // VisibleIf receives the RuleOff value here and its result is applied to Border 4.
                global::Microsoft.UI.Xaml.Visibility xBindBindFrom0 = global::Privilix.App.Helpers.Formatters.VisibleIf(xBindParam0GetOrig0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // obj4 is the Border stored for id 4 in Connect.
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj4, xBindBindFrom0);
                }
            }

            /* UpdateFromFuncWithOneBinding (expression) */
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNotEmpty_2182013064(int phase)
            {
                // Reads NetworkProblem; only an unreachable view model stops the update, while a
                // null or empty string still goes to the formatter.
                if (!this.TryGet_ViewModel_NetworkProblem(out string xBindParam0GetOrig0))
                {
                    return;
                }
                // VisibleIfNotEmpty takes the string, so for Border 5 what matters is whether a
                // problem text is present, not a bool flag.
                global::Microsoft.UI.Xaml.Visibility xBindBindFrom0 = global::Privilix.App.Helpers.Formatters.VisibleIfNotEmpty(xBindParam0GetOrig0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // obj5 is the Border stored for id 5.
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj5, xBindBindFrom0);
                }
            }

            /* UpdateFromFuncWithOneBinding (expression) */
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIfNot_523023639(int phase)
            {
                // Reads HasSelection; if it cannot be read obj6 keeps its current Visibility.
                if (!this.TryGet_ViewModel_HasSelection(out bool xBindParam0GetOrig0))
                {
                    return;
                }
                // VisibleIfNot gets the same value that the next method passes to VisibleIf, so
                // obj6 is meant to show on the opposite condition from obj7 and obj8.
                global::Microsoft.UI.Xaml.Visibility xBindBindFrom0 = global::Privilix.App.Helpers.Formatters.VisibleIfNot(xBindParam0GetOrig0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // obj6 is the ContentControl stored for id 6.
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj6, xBindBindFrom0);
                }
            }

            /* UpdateFromFuncWithOneBinding (expression) */
            private void Invoke_Privilix_App_Helpers_Formatters_M_VisibleIf_523023639(int phase)
            {
                // This method reads HasSelection again rather than sharing the value read by the
                // VisibleIfNot method above.
                if (!this.TryGet_ViewModel_HasSelection(out bool xBindParam0GetOrig0))
                {
                    return;
                }
                // VisibleIf is applied to the same HasSelection value, the counterpart of obj6's
                // VisibleIfNot.
                global::Microsoft.UI.Xaml.Visibility xBindBindFrom0 = global::Privilix.App.Helpers.Formatters.VisibleIf(xBindParam0GetOrig0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // One computed Visibility is written to both obj7 and obj8, so they always
                    // show or hide together.
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj7, xBindBindFrom0);
                    // obj8 gets the same value as obj7 in the same phase check, so changing one
                    // binding here changes both controls.
                    TorrentsPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj8, xBindBindFrom0);
                }
            }
        }
    }
}

#pragma warning restore 1591
