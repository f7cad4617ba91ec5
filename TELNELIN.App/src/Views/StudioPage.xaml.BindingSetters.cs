// What the WinUI XAML compiler gives StudioPage beside its binding classes: the interface its
// x:Bind binding objects share, and the setters they push bound values through.
#nullable disable
#nullable disable
#pragma warning disable 1591

namespace TELNELIN.App.Views
{
    partial class StudioPage
    {
        /// <summary>
        /// Common contract for the page's binding objects. Holding the page-level object behind
        /// this interface lets page code drive it without naming its concrete class. The assignment
        /// in case 1 of GetBindingConnector compiles only because StudioPage_obj1_Bindings
        /// implements it.
        /// </summary>
        private interface IStudioPage_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }

        /// <summary>
        /// Holds the page-level binding object. In this file only case 1 of GetBindingConnector
        /// writes it, so it stays null until that connection has run. Per-item template binding
        /// objects are never stored here, since each one is attached to its own element instead.
        /// </summary>
        private IStudioPage_Bindings Bindings;

        /// <summary>
        /// Hands each element that carries x:Bind bindings its binding object: the page itself for
        /// connection 1, and a fresh per-item object for the root of each data template.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            // Stays null for any connection id the switch does not list, which tells the caller
            // the element has nothing to connect. Calling again with a listed id builds another
            // fresh binding object rather than reusing one.
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            switch (connectionId)
            {
                // Connection 1 is the page root. Its data root is the page instance itself rather
                // than a DataContext, because page-level x:Bind paths resolve against the page's
                // own members.
                case 1:
                    {
                        // The target arrives as a plain object and is converted with the WinRT As
                        // extension, so the Page-typed Loading event can be subscribed below.
                        global::Microsoft.UI.Xaml.Controls.Page element1 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Page>(target);
                        StudioPage_obj1_Bindings bindings = new StudioPage_obj1_Bindings();
                        returnValue = bindings;
                        // The data root is set before the object is published in Bindings and
                        // before Loading is hooked. Anything reaching it through either path
                        // therefore finds a root already in place.
                        bindings.SetDataRoot(this);
                        this.Bindings = bindings;
                        // Subscribing to Loading hands the binding object the page's loading
                        // notification, tying its work to the page's lifecycle.
                        element1.Loading += bindings.Loading;
                    }
                    break;
                // Template root. Unlike case 1, the data root is the element's current
                // DataContext, the item the template was built for. The object is not kept in
                // Bindings, because many elements can come from one template, each with its own
                // binding object.
                case 43:
                    {
                        // Converted to FrameworkElement, the type that exposes both the
                        // DataContext and the DataContextChanged event used below.
                        global::Microsoft.UI.Xaml.FrameworkElement element43 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj43_Bindings bindings = new StudioPage_obj43_Bindings();
                        returnValue = bindings;
                        // SetDataRoot receives whatever DataContext holds at connection time. If
                        // it is not set yet, the handler subscribed next delivers the value that
                        // arrives later.
                        bindings.SetDataRoot(element43.DataContext);
                        // DataContextChanged keeps the bindings following the element when it gets
                        // a new data item, as happens when an items control reuses an element for
                        // a different item. Without it, a reused element would keep the first
                        // item's values.
                        element43.DataContextChanged += bindings.DataContextChangedHandler;
                        // SetExtensionInstance attaches the binding object to the element as the
                        // template's extension instance, the hook DataTemplate uses to reach
                        // per-element template code after creation.
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element43, bindings);
                        // SetDataTemplateComponent registers the same object as the element's data
                        // template component. The event handler and both registrations all point
                        // to one binding object, so they share its state.
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element43, bindings);
                    }
                    break;
                // Same sequence as connection 43. The cases differ only in the binding class
                // constructed and the element they act on.
                case 53:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element53 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj53_Bindings bindings = new StudioPage_obj53_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element53.DataContext);
                        element53.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element53, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element53, bindings);
                    }
                    break;
                // Same template-root sequence. Each listed id has its own binding class, so
                // changing one template's bindings touches only its case.
                case 216:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element216 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj216_Bindings bindings = new StudioPage_obj216_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element216.DataContext);
                        element216.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element216, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element216, bindings);
                    }
                    break;
                case 339:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element339 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj339_Bindings bindings = new StudioPage_obj339_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element339.DataContext);
                        element339.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element339, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element339, bindings);
                    }
                    break;
                case 362:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element362 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj362_Bindings bindings = new StudioPage_obj362_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element362.DataContext);
                        element362.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element362, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element362, bindings);
                    }
                    break;
                case 373:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element373 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj373_Bindings bindings = new StudioPage_obj373_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element373.DataContext);
                        element373.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element373, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element373, bindings);
                    }
                    break;
                case 467:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element467 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj467_Bindings bindings = new StudioPage_obj467_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element467.DataContext);
                        element467.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element467, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element467, bindings);
                    }
                    break;
                case 472:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element472 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj472_Bindings bindings = new StudioPage_obj472_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element472.DataContext);
                        element472.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element472, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element472, bindings);
                    }
                    break;
                // Listed ids are not contiguous; any id between them falls through to the null
                // default.
                case 496:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element496 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj496_Bindings bindings = new StudioPage_obj496_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element496.DataContext);
                        element496.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element496, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element496, bindings);
                    }
                    break;
                case 536:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element536 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj536_Bindings bindings = new StudioPage_obj536_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element536.DataContext);
                        element536.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element536, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element536, bindings);
                    }
                    break;
                case 596:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element596 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj596_Bindings bindings = new StudioPage_obj596_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element596.DataContext);
                        element596.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element596, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element596, bindings);
                    }
                    break;
                case 609:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element609 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj609_Bindings bindings = new StudioPage_obj609_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element609.DataContext);
                        element609.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element609, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element609, bindings);
                    }
                    break;
                // Last listed id, handled like the other template roots.
                case 658:
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element658 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        StudioPage_obj658_Bindings bindings = new StudioPage_obj658_Bindings();
                        returnValue = bindings;
                        bindings.SetDataRoot(element658.DataContext);
                        element658.DataContextChanged += bindings.DataContextChangedHandler;
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element658, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element658, bindings);
                    }
                    break;
            }
            // Holds the new binding object for listed ids and null otherwise. For case 1, the same
            // object has also been stored in Bindings.
            return returnValue;
        }

        /// <summary>
        /// Static setters that each write one bound value to one target property. Setters for
        /// reference types and Nullable&lt;bool&gt; take a targetNullValue string that replaces a
        /// null value. Setters for plain value types such as bool, int, double, Thickness and Color
        /// take no such argument, because their value cannot be null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private static class XamlBindingSetters
        {
            /// <summary>
            /// Attached-property setter, so the target can be any DependencyObject. When value and
            /// targetNullValue are both null, null goes on to SetAutomationId unchanged. With value
            /// null and targetNullValue "none", the id becomes "none".
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Automation_AutomationProperties_AutomationId(global::Microsoft.UI.Xaml.DependencyObject obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(obj, value);
            }

            /// <summary>
            /// Same string rule: targetNullValue is used only when value is null. An empty string
            /// value is kept as it is and not replaced.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Automation_AutomationProperties_ItemStatus(global::Microsoft.UI.Xaml.DependencyObject obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetItemStatus(obj, value);
            }

            /// <summary>
            /// Like the two setters above, a non-null value, even an empty one, wins over
            /// targetNullValue.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(global::Microsoft.UI.Xaml.DependencyObject obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(obj, value);
            }

            /// <summary>
            /// For object-typed properties, the targetNullValue string first goes through
            /// XamlBindingHelper.ConvertValue with the property's type, which here is object.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(global::Microsoft.UI.Xaml.Controls.ContentControl obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.Content = value;
            }

            /// <summary>
            /// Value-type setter: the bool is assigned directly, with no null substitution.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(global::Microsoft.UI.Xaml.Controls.Expander obj, bool value)
            {
                obj.IsExpanded = value;
            }

            /// <summary>
            /// After substitution, a remaining null becomes String.Empty. Value null with
            /// targetNullValue null writes "", while value null with targetNullValue "?" writes
            /// "?".
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(global::Microsoft.UI.Xaml.Controls.FontIcon obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Glyph = value ?? global::System.String.Empty;
            }

            /// <summary>
            /// Grid.ColumnSpan is an attached property, so it is set through Grid.SetColumnSpan on
            /// the element rather than through a member of the element. The int goes unchanged to
            /// that call.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Grid_ColumnSpan(global::Microsoft.UI.Xaml.FrameworkElement obj, int value)
            {
                global::Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(obj, value);
            }

            /// <summary>
            /// targetNullValue is converted to ImageSource by ConvertValue and then cast. A result
            /// of any other type makes the cast throw InvalidCastException.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Image_Source(global::Microsoft.UI.Xaml.Controls.Image obj, global::Microsoft.UI.Xaml.Media.ImageSource value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.ImageSource) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.ImageSource), targetNullValue);
                }
                obj.Source = value;
            }

            /// <summary>
            /// IsOpen receives the bound bool directly.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(global::Microsoft.UI.Xaml.Controls.InfoBar obj, bool value)
            {
                obj.IsOpen = value;
            }

            /// <summary>
            /// When value is null, Message ends up as targetNullValue, or as String.Empty if that
            /// is null too. This setter never hands the InfoBar a null message.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(global::Microsoft.UI.Xaml.Controls.InfoBar obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Message = value ?? global::System.String.Empty;
            }

            /// <summary>
            /// Severity is an enum value type, so there is no null case to handle.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_Severity(global::Microsoft.UI.Xaml.Controls.InfoBar obj, global::Microsoft.UI.Xaml.Controls.InfoBarSeverity value)
            {
                obj.Severity = value;
            }

            /// <summary>
            /// ItemsSource receives the bound object as it is. A null value with no targetNullValue
            /// sets the source to null.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(global::Microsoft.UI.Xaml.Controls.ItemsControl obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.ItemsSource = value;
            }

            /// <summary>
            /// Header accepts any object, so a non-null targetNullValue becomes the header after
            /// conversion to object.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_NumberBox_Header(global::Microsoft.UI.Xaml.Controls.NumberBox obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.Header = value;
            }

            /// <summary>
            /// Like the other double setters here, it writes the value with no range check; the
            /// NumberBox gets exactly the bound double.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_NumberBox_SmallChange(global::Microsoft.UI.Xaml.Controls.NumberBox obj, double value)
            {
                obj.SmallChange = value;
            }

            /// <summary>
            /// The bound double is written straight to NumberBox.Value.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_NumberBox_Value(global::Microsoft.UI.Xaml.Controls.NumberBox obj, double value)
            {
                obj.Value = value;
            }

            /// <summary>
            /// Maximum and Minimum are written by separate setters, so the order they are set in is
            /// decided by whichever binding object calls them, not here.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Maximum(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, double value)
            {
                obj.Maximum = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Minimum(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, double value)
            {
                obj.Minimum = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, double value)
            {
                obj.Value = value;
            }

            /// <summary>
            /// The int goes directly to SelectedIndex.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj, int value)
            {
                obj.SelectedIndex = value;
            }

            /// <summary>
            /// A null value with a targetNullValue selects the converted object. A null value
            /// without one sets SelectedItem to null.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.SelectedItem = value;
            }

            /// <summary>
            /// For IsChecked, null is a valid state of its own, yet a null value is still replaced
            /// when targetNullValue is given. ConvertValue's result is unboxed to
            /// Nullable&lt;bool&gt;, so IsChecked gets null here only if no targetNullValue is
            /// given or the conversion itself yields null.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj, global::System.Nullable<bool> value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Nullable<bool>) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Nullable<bool>), targetNullValue);
                }
                obj.IsChecked = value;
            }

            /// <summary>
            /// The bool goes directly to IsActive.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(global::Microsoft.UI.Xaml.Controls.ProgressRing obj, bool value)
            {
                obj.IsActive = value;
            }

            /// <summary>
            /// The double goes directly to StepFrequency.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Slider_StepFrequency(global::Microsoft.UI.Xaml.Controls.Slider obj, double value)
            {
                obj.StepFrequency = value;
            }

            /// <summary>
            /// targetNullValue is converted to FrameworkElement and cast. The cast throws
            /// InvalidCastException if the conversion gives any other type.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(global::Microsoft.UI.Xaml.Controls.TeachingTip obj, global::Microsoft.UI.Xaml.FrameworkElement value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.FrameworkElement) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.FrameworkElement), targetNullValue);
                }
                obj.Target = value;
            }

            /// <summary>
            /// Null becomes targetNullValue, or String.Empty if that is null too. A value of ""
            /// stays "".
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }

            /// <summary>
            /// Same fallback chain as TextBlock. Setting Text this way replaces whatever the box
            /// held with the bound value.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_Text(global::Microsoft.UI.Xaml.Controls.TextBox obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj, bool value)
            {
                obj.IsOn = value;
            }

            /// <summary>
            /// ToolTip is an attached property set through ToolTipService.SetToolTip, so any
            /// DependencyObject can be the target. When value is null, the converted
            /// targetNullValue becomes the tooltip.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(global::Microsoft.UI.Xaml.DependencyObject obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(obj, value);
            }

            /// <summary>
            /// Thickness is a struct, assigned with no null handling.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Margin(global::Microsoft.UI.Xaml.FrameworkElement obj, global::Microsoft.UI.Xaml.Thickness value)
            {
                obj.Margin = value;
            }

            /// <summary>
            /// Tag accepts any object, with the same object conversion of targetNullValue.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Tag(global::Microsoft.UI.Xaml.FrameworkElement obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.Tag = value;
            }

            /// <summary>
            /// The double goes directly to Width.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Width(global::Microsoft.UI.Xaml.FrameworkElement obj, double value)
            {
                obj.Width = value;
            }

            /// <summary>
            /// Targets a SolidColorBrush rather than an element. The brush itself changes, so
            /// elements painted with that brush show the new color.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, global::Windows.UI.Color value)
            {
                obj.Color = value;
            }

            /// <summary>
            /// The double goes directly to Opacity.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_UIElement_Opacity(global::Microsoft.UI.Xaml.UIElement obj, double value)
            {
                obj.Opacity = value;
            }

            /// <summary>
            /// The Visibility enum value is assigned directly.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }

            /// <summary>
            /// App-defined attached property on a Control, set through DisabledReason.SetText.
            /// Unlike the Text setters above, it has no String.Empty fallback, so a null value with
            /// no targetNullValue is passed on as null.
            /// </summary>
            public static void Set_TELNELIN_App_Controls_DisabledReason_Text(global::Microsoft.UI.Xaml.Controls.Control obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                global::TELNELIN.App.Controls.DisabledReason.SetText(obj, value);
            }
        }
    }
}
#pragma warning restore 1591
