// What the WinUI XAML compiler gives LibraryPage beside its binding classes: the interface its
// x:Bind binding objects share, and the setters they push bound values through.
#nullable disable
#nullable disable
#pragma warning disable 1591

namespace TELNELIN.App.Views
{
    partial class LibraryPage
    {
        /// <summary>
        /// Both binding classes are reached through this interface. Initialize, Update and
        /// StopTracking act on the page's bindings as a whole, while DisconnectUnloadedObject drops
        /// a single connection.
        /// </summary>
        private interface ILibraryPage_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }

        /// <summary>
        /// Holds the binding object for connection 1. It is assigned only in GetBindingConnector's
        /// case 1 and stays null before that.
        /// </summary>
        private ILibraryPage_Bindings Bindings;

        /// <summary>
        /// Hands each element that carries x:Bind bindings its binding object: the page itself for
        /// connection 1, and a fresh per-item object for the root of each data template.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            // Connection ids other than 1 and 77 fall through the switch and get null.
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            switch (connectionId)
            {
                case 1:
                    {
                        // The target arrives as a plain object, so it is converted with WinRT's As
                        // to reach the Page and its Loading event.
                        global::Microsoft.UI.Xaml.Controls.Page element1 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Page>(target);
                        LibraryPage_obj1_Bindings bindings = new LibraryPage_obj1_Bindings();
                        returnValue = bindings;
                        // For connection 1 the page itself is the data root, so its bindings read
                        // the page's own members.
                        bindings.SetDataRoot(this);
                        this.Bindings = bindings;
                        // The Loading handler is attached before the page loads, so the bindings
                        // can run then.
                        element1.Loading += bindings.Loading;
                    }
                    break;
                case 77:
                    {
                        // Connection 77 is the root of a data template, and each instance of it
                        // gets its own binding object.
                        global::Microsoft.UI.Xaml.FrameworkElement element77 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.FrameworkElement>(target);
                        LibraryPage_obj77_Bindings bindings = new LibraryPage_obj77_Bindings();
                        returnValue = bindings;
                        // The data root is whatever DataContext the element has at connection
                        // time. It may still be null here, and the DataContextChanged handler on
                        // the next line follows later changes.
                        bindings.SetDataRoot(element77.DataContext);
                        element77.DataContextChanged += bindings.DataContextChangedHandler;
                        // The binding object is registered on the element as its template
                        // extension and its template component, which lets the XAML framework
                        // reach it for that element.
                        global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element77, bindings);
                        global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element77, bindings);
                    }
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Called with each connection id of the markup. The binding targets are connected through
        /// GetBindingConnector.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            // The switch has only a default branch, so no connection id does anything here.
            switch (connectionId)
            {
                default:
                    break;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private static class XamlBindingSetters
        {
            /// <summary>
            /// A null source with a non-null targetNullValue is replaced by that string converted
            /// to an ImageSource through XamlBindingHelper.ConvertValue. When both are null, Source
            /// is set to null.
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
            /// The value is a bool, so there is no null fallback and it is assigned as is.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(global::Microsoft.UI.Xaml.Controls.InfoBar obj, bool value)
            {
                obj.IsOpen = value;
            }

            /// <summary>
            /// A null value takes the targetNullValue string directly, with no conversion. The
            /// final ?? keeps Message from ever being null: value null and targetNullValue null
            /// give String.Empty.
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
            /// The null fallback is converted to object, so it is whatever ConvertValue makes of
            /// the string.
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
            /// Value types such as double cannot be null, so this setter has no fallback parameter.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, double value)
            {
                obj.Value = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_ProgressBar_IsIndeterminate(global::Microsoft.UI.Xaml.Controls.ProgressBar obj, bool value)
            {
                obj.IsIndeterminate = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(global::Microsoft.UI.Xaml.Controls.ProgressRing obj, bool value)
            {
                obj.IsActive = value;
            }

            /// <summary>
            /// A null target with a non-null fallback becomes the FrameworkElement that
            /// ConvertValue produces from the string. Otherwise Target gets the value, null
            /// included.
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
            /// Uses the same rules as the InfoBar Message setter: the fallback string is used if
            /// value is null, then null becomes String.Empty.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }

            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }

            /// <summary>
            /// Unlike the Text setter, a value that is still null is passed on to
            /// DisabledReason.SetText unchanged rather than turned into String.Empty.
            /// </summary>
            public static void Set_TELNELIN_App_Controls_DisabledReason_Text(global::Microsoft.UI.Xaml.Controls.Control obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                global::TELNELIN.App.Controls.DisabledReason.SetText(obj, value);
            }

            /// <summary>
            /// A null item with a non-null fallback is converted through ConvertValue to
            /// ImportItemViewModel. Otherwise the row actions control receives the value as given.
            /// </summary>
            public static void Set_TELNELIN_App_Controls_IntakeRowActions_Item(global::TELNELIN.App.Controls.IntakeRowActions obj, global::TELNELIN.App.ViewModels.ImportItemViewModel value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::TELNELIN.App.ViewModels.ImportItemViewModel) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::TELNELIN.App.ViewModels.ImportItemViewModel), targetNullValue);
                }
                obj.Item = value;
            }
        }
    }
}
#pragma warning restore 1591
