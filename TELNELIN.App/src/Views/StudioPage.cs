/*
 * Binding objects for the studio page's two item templates copy view model values into named
 * controls: a module template (header, note, rows list, hue slider) and a control-row template
 * (label, toggle, option list, range slider, texture picker, override reset button). Data enters
 * either through the root element's DataContextChanged or through list container phases in
 * ProcessBindings, is stored by SetDataRoot, and fans out from Update_ to per-property Update_
 * methods that each test a phase bitmask before calling a setter. A nested tracking object
 * subscribes to PropertyChanged on the bound view models and sends notifications back with the
 * DATA_CHANGED flag, reaching the bindings object only through a weak reference. Slider, toggle
 * and option list changes flow back into the view model through two-way listeners. Connect must
 * have stored each element before updates touch it.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;
using muxc = Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views
{
    public sealed partial class StudioPage :
        global::Microsoft.UI.Xaml.Controls.Page,
        ITitleBarHost,
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class StudioPage_obj43_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::TELNELIN.App.Views.StudioPage.IStudioPage_Bindings
        {
            /// <summary>
            /// Sets the module header text. The mask has no DATA_CHANGED bit, so this runs only on
            /// list phase 0 (bit 0) or a full NOT_PHASED update; the tracking switch has no case
            /// for the header, so a later change notification never reaches it.
            /// </summary>
            private void Update_Header(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj44, obj, null);
                }
            }

            /// <summary>
            /// DATA_CHANGED is in this mask because PropertyChanged_ forwards a "ResetVisibility"
            /// notification here with only that flag set; without it the notification would change
            /// nothing.
            /// </summary>
            private void Update_ResetVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj45, obj);
                }
            }

            /// <summary>
            /// Note text, refreshed only on phase 0 or a full update, like the header.
            /// </summary>
            private void Update_Note(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj46, obj, null);
                }
            }

            /// <summary>
            /// Targets the same TextBlock obj46 as Update_Note, so that element's text and
            /// visibility come from two separate view model properties; neither refreshes on a
            /// later notification.
            /// </summary>
            private void Update_NoteVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj46, obj);
                }
            }

            /// <summary>
            /// The items are StudioControlViewModel objects, the type the second binding class
            /// takes as its data root. Only phase 0 or a full update sets ItemsSource, so assigning
            /// a new collection object to the property later does not reach the control.
            /// </summary>
            private void Update_Rows(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.StudioControlViewModel> obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj47, obj, null);
                }
            }

            /// <summary>
            /// The HueMaterial subscription is moved to the new material before any value is read,
            /// so notifications from a previous material stop. A null material takes the fallbacks
            /// (Collapsed, 0, Collapsed), which hide the hue row instead of leaving values from an
            /// earlier module on screen.
            /// </summary>
            private void Update_HueMaterial(global::TELNELIN.App.ViewModels.CustomizeMaterialViewModel obj, int phase)
            {
                bindingsTracking.UpdateChildListeners_HueMaterial(obj);
                if (obj != null)
                {
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_HueMaterial_HueVisibility(obj.HueVisibility, phase);
                        this.Update_HueMaterial_HuePercent(obj.HuePercent, phase);
                        this.Update_HueMaterial_HueResetVisibility(obj.HueResetVisibility, phase);
                    }
                }
                else
                {
                    // The three fallbacks share one mask, so together they do the same as
                    // UpdateFallback_HueMaterial.
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_HueMaterial_HueVisibility(phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_HueMaterial_HuePercent(phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_HueMaterial_HueResetVisibility(phase);
                    }
                }
            }

            /// <summary>
            /// DATA_CHANGED lets PropertyChanged_HueMaterial drive this visibility after the first
            /// bind.
            /// </summary>
            private void Update_HueMaterial_HueVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj48, obj);
                }
            }
            /// <summary>
            /// Setting Value on slider obj49 fires the callback from RegisterTwoWayListener_49 when
            /// the value actually changes, which calls UpdateTwoWay_49_Value and writes the same
            /// number back to HuePercent.
            /// </summary>
            private void Update_HueMaterial_HuePercent(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj49, obj);
                }
            }
            /// <summary>
            /// Visibility of the hue reset element obj50, refreshed on notifications as well as on
            /// the first bind.
            /// </summary>
            private void Update_HueMaterial_HueResetVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj50, obj);
                }
            }

            /// <summary>
            /// Applies all three hue defaults together; PropertyChanged_ uses it when the sender is
            /// not a StudioModuleViewModel.
            /// </summary>
            private void UpdateFallback_HueMaterial(int phase)
            {
                this.UpdateFallback_HueMaterial_HueVisibility(phase);
                this.UpdateFallback_HueMaterial_HuePercent(phase);
                this.UpdateFallback_HueMaterial_HueResetVisibility(phase);
            }
            /// <summary>
            /// The default is parsed from the text "Collapsed" by XamlBindingHelper.ConvertValue,
            /// so with no material the hue row is hidden.
            /// </summary>
            private void UpdateFallback_HueMaterial_HueVisibility(int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj48, (global::Microsoft.UI.Xaml.Visibility) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Visibility), "Collapsed"));
                }
            }
            /// <summary>
            /// Resets the hue slider to 0. If that changes the slider's value, the two-way callback
            /// runs, and UpdateTwoWay_49_Value writes back only when both the data root and its
            /// HueMaterial are non-null.
            /// </summary>
            private void UpdateFallback_HueMaterial_HuePercent(int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj49, (global::System.Double) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Double), "0"));
                }
            }
            private void UpdateFallback_HueMaterial_HueResetVisibility(int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj50, (global::Microsoft.UI.Xaml.Visibility) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Visibility), "Collapsed"));
                }
            }

            /// <summary>
            /// Writes the slider's Value into HueMaterial.HuePercent. Callbacks before
            /// initialization, or while the root or its material is null, are dropped. Example: a
            /// drag to 42.5 sets HuePercent to 42.5; if the material then raises "HuePercent", 42.5
            /// is pushed back to a slider already at 42.5, and a dependency property raises no
            /// callback for an unchanged value, so the round trip stops there.
            /// </summary>
            private void UpdateTwoWay_49_Value()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.HueMaterial != null)
                {
                    this.dataRoot.HueMaterial.HuePercent = ((global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase)this.obj49).Value;
                }
            }

            /// <summary>
            /// Holds the PropertyChanged subscriptions on the module view model and on its
            /// HueMaterial. It reaches the bindings object only through a weak reference, so a view
            /// model that outlives the template does not keep the bindings object and its controls
            /// alive. Each handler first calls TryGetBindingObject and does nothing once that
            /// returns null.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private class StudioPage_obj43_BindingsTracking
            {
                /// <summary>
                /// Set to null once the target is found collected; after that TryGetBindingObject
                /// returns null without checking again.
                /// </summary>
                private WeakReference<global::TELNELIN.App.Views.StudioPage.StudioPage_obj43_Bindings> weakRefToBindingObj;
                /// <summary>
                /// The material currently subscribed to. It is compared by reference, so assigning
                /// the same instance again does not add a second subscription.
                /// </summary>
                private global::TELNELIN.App.ViewModels.CustomizeMaterialViewModel cache_HueMaterial;

                public StudioPage_obj43_BindingsTracking(global::TELNELIN.App.Views.StudioPage.StudioPage_obj43_Bindings obj)
                {
                    this.weakRefToBindingObj = new WeakReference<global::TELNELIN.App.Views.StudioPage.StudioPage_obj43_Bindings>(obj);
                }

                /// <summary>
                /// Returns the live bindings object or null. The first time it finds the target
                /// collected, it clears the reference before calling ReleaseAllListeners; the
                /// nested calls inside that release then see the null reference and return at once,
                /// so the release cannot recurse.
                /// </summary>
                public global::TELNELIN.App.Views.StudioPage.StudioPage_obj43_Bindings TryGetBindingObject()
                {
                    global::TELNELIN.App.Views.StudioPage.StudioPage_obj43_Bindings bindings = null;
                    if(this.weakRefToBindingObj != null)
                    {
                        this.weakRefToBindingObj.TryGetTarget(out bindings);
                        if (bindings == null)
                        {
                            this.weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindings;
                }

                /// <summary>
                /// UpdateChildListeners_(null) unsubscribes the current root but leaves the
                /// dataRoot field pointing at it, because only a non-null argument replaces
                /// dataRoot. UpdateChildListeners_HueMaterial(null) uses its own cache and works
                /// even after the bindings object is gone.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                    UpdateChildListeners_HueMaterial(null);
                }

                /// <summary>
                /// Handles notifications from the module view model. A null or empty property name
                /// means all properties changed, so both tracked properties are refreshed. Other
                /// names are ignored, which is why header, note and rows never refresh from here.
                /// </summary>
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::TELNELIN.App.Views.StudioPage.StudioPage_obj43_Bindings bindings = this.TryGetBindingObject();
                    if(bindings != null)
                    {
                        global::System.String propName = e.PropertyName;
                        global::TELNELIN.App.ViewModels.StudioModuleViewModel dataSource = sender as global::TELNELIN.App.ViewModels.StudioModuleViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataSource != null)
                            {
                                bindings.Update_ResetVisibility(dataSource.ResetVisibility, DATA_CHANGED);
                                bindings.Update_HueMaterial(dataSource.HueMaterial, DATA_CHANGED);
                            }
                            else
                            {
                                // A sender that is not a StudioModuleViewModel only resets the hue
                                // row; ResetVisibility keeps its value.
                                bindings.UpdateFallback_HueMaterial(DATA_CHANGED);
                            }
                        }
                        else
                        {
                            // A "HueMaterial" change goes back through Update_HueMaterial, which
                            // moves the child subscription to the new material before reading it.
                            switch(propName)
                            {
                                case "ResetVisibility":
                                {
                                    if (dataSource != null)
                                    {
                                        bindings.Update_ResetVisibility(dataSource.ResetVisibility, DATA_CHANGED);
                                    }
                                }
                                break;
                                case "HueMaterial":
                                {
                                    if (dataSource != null)
                                    {
                                        bindings.Update_HueMaterial(dataSource.HueMaterial, DATA_CHANGED);
                                    }
                                    else
                                    {
                                        bindings.UpdateFallback_HueMaterial(DATA_CHANGED);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Unsubscribes from the current dataRoot, then, for a non-null obj, makes it the
                /// root and subscribes to it. Called again with the same object, it unsubscribes
                /// and resubscribes, so one root never holds two subscriptions from this tracker.
                /// </summary>
                public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.StudioModuleViewModel obj)
                {
                    StudioPage.StudioPage_obj43_Bindings bindings = this.TryGetBindingObject();
                    if(bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            bindings.dataRoot.PropertyChanged -= PropertyChanged_;
                        }

                        if (obj != null)
                        {
                            bindings.dataRoot = obj;
                            obj.PropertyChanged += PropertyChanged_;
                        }
                    }
                }
                /// <summary>
                /// Same pattern for the material. Here every tracked property has a fallback, so a
                /// sender that is not a CustomizeMaterialViewModel resets the affected control to
                /// its default instead of leaving it unchanged.
                /// </summary>
                public void PropertyChanged_HueMaterial(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::TELNELIN.App.Views.StudioPage.StudioPage_obj43_Bindings bindings = this.TryGetBindingObject();
                    if(bindings != null)
                    {
                        global::System.String propName = e.PropertyName;
                        global::TELNELIN.App.ViewModels.CustomizeMaterialViewModel dataSource = sender as global::TELNELIN.App.ViewModels.CustomizeMaterialViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataSource != null)
                            {
                                bindings.Update_HueMaterial_HueVisibility(dataSource.HueVisibility, DATA_CHANGED);
                                bindings.Update_HueMaterial_HuePercent(dataSource.HuePercent, DATA_CHANGED);
                                bindings.Update_HueMaterial_HueResetVisibility(dataSource.HueResetVisibility, DATA_CHANGED);
                            }
                            else
                            {
                                bindings.UpdateFallback_HueMaterial_HueVisibility(DATA_CHANGED);
                                bindings.UpdateFallback_HueMaterial_HuePercent(DATA_CHANGED);
                                bindings.UpdateFallback_HueMaterial_HueResetVisibility(DATA_CHANGED);
                            }
                        }
                        else
                        {
                            // The three names are the only material properties bound in this
                            // template; other names do nothing.
                            switch(propName)
                            {
                                case "HueVisibility":
                                {
                                    if (dataSource != null)
                                    {
                                        bindings.Update_HueMaterial_HueVisibility(dataSource.HueVisibility, DATA_CHANGED);
                                    }
                                    else
                                    {
                                        bindings.UpdateFallback_HueMaterial_HueVisibility(DATA_CHANGED);
                                    }
                                }
                                break;
                                case "HuePercent":
                                {
                                    if (dataSource != null)
                                    {
                                        bindings.Update_HueMaterial_HuePercent(dataSource.HuePercent, DATA_CHANGED);
                                    }
                                    else
                                    {
                                        bindings.UpdateFallback_HueMaterial_HuePercent(DATA_CHANGED);
                                    }
                                }
                                break;
                                case "HueResetVisibility":
                                {
                                    if (dataSource != null)
                                    {
                                        bindings.Update_HueMaterial_HueResetVisibility(dataSource.HueResetVisibility, DATA_CHANGED);
                                    }
                                    else
                                    {
                                        bindings.UpdateFallback_HueMaterial_HueResetVisibility(DATA_CHANGED);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Rewires only when the reference changes. Example: A to B unsubscribes A, caches
                /// B and subscribes B; B to B does nothing; B to null unsubscribes B and clears the
                /// cache.
                /// </summary>
                public void UpdateChildListeners_HueMaterial(global::TELNELIN.App.ViewModels.CustomizeMaterialViewModel obj)
                {
                    if (obj != this.cache_HueMaterial)
                    {
                        if (this.cache_HueMaterial != null)
                        {
                            (this.cache_HueMaterial as global::System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= PropertyChanged_HueMaterial;
                            this.cache_HueMaterial = null;
                        }

                        if (obj != null)
                        {
                            this.cache_HueMaterial = obj;
                            (obj as global::System.ComponentModel.INotifyPropertyChanged).PropertyChanged += PropertyChanged_HueMaterial;
                        }
                    }
                }
                /// <summary>
                /// The callback looks up the bindings object through the weak reference each time
                /// it fires, so it holds no strong reference to it. The returned registration token
                /// is not stored, so this code never unregisters the callback.
                /// </summary>
                public void RegisterTwoWayListener_49(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) =>
                    {
                        StudioPage.StudioPage_obj43_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_49_Value();
                        }
                    });
                }
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private partial class StudioPage_obj53_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::TELNELIN.App.Views.StudioPage.IStudioPage_Bindings
        {
            /// <summary>
            /// The row view model currently bound. SetDataRoot stores only non-null values, so a
            /// null DataContext or item keeps the previous row here.
            /// </summary>
            private global::TELNELIN.App.ViewModels.StudioControlViewModel dataRoot;
            /// <summary>
            /// Set after phase 0 or a full Update and cleared by StopTracking; Initialize skips its
            /// update while this is true.
            /// </summary>
            private bool initialized = false;
            /// <summary>
            /// Bit 31, int.MinValue as an int. It marks a full update outside the list phases. A
            /// list phase n arrives as 1 &lt;&lt; n, so phase 0 is bit 0, well below both flags.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            /// <summary>
            /// Bit 30, marks refreshes that come from change notifications; groups whose mask
            /// leaves it out run only on the first bind or a full update.
            /// </summary>
            private const int DATA_CHANGED = (1 << 30);
            /// <summary>
            /// Connection ids of elements whose load state still needs applying; CompleteUpdate
            /// drains it at the end of every Update_.
            /// </summary>
            private System.Collections.Generic.Queue<int> UnloadedElementsToUpdate = new System.Collections.Generic.Queue<int>();
            /// <summary>
            /// Set once the list's phased path takes over. From then on the DataContextChanged
            /// handler stays detached from the root grid.
            /// </summary>
            private bool removedDataContextHandler;
            /// <summary>
            /// Root Grid (id 53), held weakly. It is used to detach the DataContextChanged handler
            /// and as the scope for FindName when the reset button is realized.
            /// </summary>
            private global::System.WeakReference obj53;

            private global::Microsoft.UI.Xaml.Controls.TextBlock obj54;
            /// <summary>
            /// Reset button, realized on demand by FindName("StudioRowReset"); null while unloaded.
            /// </summary>
            private global::Microsoft.UI.Xaml.Controls.Button obj55;
            /// <summary>
            /// Last HasOverride value; UpdateUnloadedElement reads it to choose between loading and
            /// unloading the button.
            /// </summary>
            private bool obj55LoadDeferredValue;
            /// <summary>
            /// Tag kept while the reset button is unloaded; Connect puts it back on the button when
            /// the button is realized again.
            /// </summary>
            private object obj55TagDeferredValue;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj56;
            private global::Microsoft.UI.Xaml.Controls.DropDownButton obj57;
            private global::TELNELIN.App.Controls.ScrollSafeComboBox obj58;
            private global::Microsoft.UI.Xaml.Controls.Slider obj59;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj60;
            private global::Microsoft.UI.Xaml.Controls.Button obj62;
            private global::Microsoft.UI.Xaml.Controls.Button obj63;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj65;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj66;
            private global::Microsoft.UI.Xaml.Controls.Image obj67;
            private global::Microsoft.UI.Xaml.Shapes.Rectangle obj68;
            private global::Microsoft.UI.Xaml.Media.SolidColorBrush obj69;
            /// <summary>
            /// Created in the constructor so it exists before Connect registers two-way listeners
            /// on it.
            /// </summary>
            private StudioPage.StudioPage_obj53_Bindings.StudioPage_obj53_BindingsTracking bindingsTracking;
            public StudioPage_obj53_Bindings() : base()
            {
                bindingsTracking = new StudioPage_obj53_BindingsTracking(this);
            }
            /// <summary>
            /// Called for each named element as the template's content is built, and again for id
            /// 55 each time the reset button is realized. It stores typed references; ids not
            /// listed are ignored.
            /// </summary>
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                    case 53:
                    {
                        // The grid is held only weakly, unlike the other elements.
                        this.obj53 = new global::System.WeakReference(WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                    }
                    break;
                    case 54:
                    {
                        this.obj54 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                    case 55:
                    {
                        this.obj55 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if (this.obj55 != null)
                        {
                            // Puts back the Tag saved while the button was unloaded, so a freshly
                            // realized button still carries its row view model.
                            StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj55, this.obj55TagDeferredValue, null);
                        }
                    }
                    break;
                    case 56:
                    {
                        this.obj56 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        // Registers the toggle's two-way listener on the tracking object.
                        this.bindingsTracking.RegisterTwoWayListener_56(this.obj56);
                    }
                    break;
                    case 57:
                    {
                        this.obj57 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.DropDownButton>(target);
                    }
                    break;
                    case 58:
                    {
                        this.obj58 = WinRT.CastExtensions.As<global::TELNELIN.App.Controls.ScrollSafeComboBox>(target);
                        // Registers the option list's two-way listener on the tracking object.
                        this.bindingsTracking.RegisterTwoWayListener_58(this.obj58);
                    }
                    break;
                    case 59:
                    {
                        this.obj59 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    }
                    break;
                    case 60:
                    {
                        this.obj60 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                    }
                    break;
                    case 62:
                    {
                        this.obj62 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    }
                    break;
                    case 63:
                    {
                        this.obj63 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    }
                    break;
                    case 65:
                    {
                        this.obj65 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                    case 66:
                    {
                        this.obj66 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                    }
                    break;
                    case 67:
                    {
                        this.obj67 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                    }
                    break;
                    case 68:
                    {
                        this.obj68 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Rectangle>(target);
                    }
                    break;
                    case 69:
                    {
                        this.obj69 = WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.SolidColorBrush>(target);
                    }
                    break;
                    default:
                        break;
                }
            }
            /// <summary>
            /// Always returns null: no element in this template hands its bindings to a nested
            /// connector.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;


                return returnValue;
            }
            /// <summary>
            /// Runs only while the handler is attached to the root grid, which ProcessBindings ends
            /// at phase 0. A null new value makes SetDataRoot return false, so the old row stays
            /// and no update runs.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }
            /// <summary>
            /// Phase-by-phase work through this entry point is not done here; it always reports
            /// false.
            /// </summary>
            public bool ProcessBinding(uint phase)
            {
                return false;
            }
            /// <summary>
            /// Adapter for ContainerContentChanging. The result is the next phase to request, and
            /// -1 means no further phase.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int returnValue = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out returnValue);
                return returnValue;
            }
            /// <summary>
            /// Releasing listeners stops a recycled container from reacting to its previous row
            /// before it receives a new one.
            /// </summary>
            public void ResetTemplate()
            {
                this.Recycle();
            }
            /// ProcessBindings Method - Has the generated binding code to evaluate bindings at phase 0 and queue up future phases if appropriate
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                // No later phase is ever requested, so all work happens in the call for phase 0.
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    // SetDataRoot runs before the handler is detached, so the item becomes the
                    // root even when it arrives before DataContextChanged has fired.
                    this.SetDataRoot(item);

                    // Detaching once means the grid's inherited DataContext can no longer replace
                    // the row the list assigned.
                    if (!this.removedDataContextHandler)
                    {
                        this.removedDataContextHandler = true;
                        var target = obj53.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        if (target != null)
                        {
                            target.DataContextChanged -= this.DataContextChangedHandler;
                        }
                    }
                    this.initialized = true;
                }
                // Phase 0 gives mask 1, which matches every group; phase 1 gives mask 2, which
                // matches none, so only listeners are rewired and the unload queue drained. The
                // cast throws InvalidCastException for an item that is not a
                // StudioControlViewModel. The item itself is passed, not dataRoot, so a null item
                // takes the texture fallback even though dataRoot keeps the previous row.
                this.Update_((global::TELNELIN.App.ViewModels.StudioControlViewModel) item, 1 << (int)phase);
            }
            /// <summary>
            /// Releases all subscriptions; dataRoot and the control values stay as they were.
            /// </summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
            }
            /// <summary>
            /// Runs a full update only if neither phase 0 nor an earlier Update has already marked
            /// the bindings initialized.
            /// </summary>
            public void Initialize()
            {
                if(!this.initialized)
                {
                    this.Update();
                }
            }
            /// <summary>
            /// NOT_PHASED matches every group, including those left out of notification refreshes,
            /// so labels, ranges and options are all reapplied from dataRoot.
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }
            /// <summary>
            /// Clearing initialized makes the next Initialize run a full update again.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
            /// <summary>
            /// Only id 55 can be unloaded. Its Tag is copied out before the reference is dropped so
            /// Connect can restore it; any other id throws ArgumentException.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                if(connectionId == 55)
                {
                    if (this.obj55 != null)
                    {
                        this.obj55TagDeferredValue = ((global::Microsoft.UI.Xaml.FrameworkElement)this.obj55).Tag;
                        this.obj55 = null;
                    }
                }
                else {
                    throw new global::System.ArgumentException("Invalid connectionId.");
                }
            }
            /// <summary>
            /// Applies the stored HasOverride value in the same way Update_HasOverride applies a
            /// live one: true realizes the button, false unloads it and saves its Tag.
            /// </summary>
            private void UpdateUnloadedElement(int connectionId)
            {
                if(connectionId == 55)
                {
                    if(obj55LoadDeferredValue)
                    {
                        (obj53.Target as Microsoft.UI.Xaml.Controls.Grid).FindName("StudioRowReset");
                    }
                    else
                    {
                        if (this.obj55 != null)
                        {
                            global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(this.obj55);
                        }
                        this.DisconnectUnloadedObject(55);
                    }
                }
                else {
                    throw new global::System.ArgumentException("Invalid connectionId.");
                }
            }
            /// <summary>
            /// Listeners are released before the null check, so a null argument still drops every
            /// subscription while keeping the previous row. The cast throws for a non-row object.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = (global::TELNELIN.App.ViewModels.StudioControlViewModel) newDataRoot;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// The phase is not used; every queued id is processed whatever the phase.
            /// </summary>
            private void CompleteUpdate(int phase)
            {
                while (this.UnloadedElementsToUpdate.Count > 0)
                {
                    this.UpdateUnloadedElement(this.UnloadedElementsToUpdate.Dequeue());
                }
            }
            /// <summary>
            /// The root subscription is moved first so notifications raised while the controls are
            /// filled are not lost. Groups without DATA_CHANGED run only on the first bind or a
            /// full update; groups with it also run when a notification arrives.
            /// </summary>
            private void Update_(global::TELNELIN.App.ViewModels.StudioControlViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_Label(obj.Label, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_HasOverride(obj.HasOverride, phase);
                        this.Update_IsOn(obj.IsOn, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_ToggleVisibility(obj.ToggleVisibility, phase);
                        this.Update_ColorVisibility(obj.ColorVisibility, phase);
                        // Options are set before SelectedEnumIndex below, so the index refers to
                        // the new list rather than the previous one.
                        this.Update_EnumOptions(obj.EnumOptions, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_SelectedEnumIndex(obj.SelectedEnumIndex, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_EnumVisibility(obj.EnumVisibility, phase);
                        this.Update_Min(obj.Min, phase);
                        this.Update_Max(obj.Max, phase);
                        // Minimum and Maximum are set before Value because RangeBase coerces Value
                        // into its current range. Example: with the default maximum of 100, a
                        // value of 150 set first would be clamped to 100 before a maximum of 200
                        // arrived.
                        this.Update_Step(obj.Step, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Value(obj.Value, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_RangeVisibility(obj.RangeVisibility, phase);
                        this.Update_TextureVisibility(obj.TextureVisibility, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Texture(obj.Texture, phase);
                        this.Update_AlphaBarWidth(obj.AlphaBarWidth, phase);
                        this.Update_OpaqueColor(obj.OpaqueColor, phase);
                    }
                }
                else
                {
                    // With no row, only the texture controls get defaults; every other control
                    // keeps its previous values.
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_Texture(phase);
                    }
                }
                // Both the reset button and the slider carry the row view model in Tag, so code
                // holding either control can reach its row. While the button is unloaded the value
                // is kept in obj55TagDeferredValue.
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    if(obj55 != null)
                    {
                        StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj55, obj, null);
                    }
                    else {
                        this.obj55TagDeferredValue = obj;
                    }
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj59, obj, null);
                }
                this.CompleteUpdate(phase);
            }
            /// <summary>
            /// The label text also serves as its tooltip.
            /// </summary>
            private void Update_Label(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj54, obj, null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj54, obj, null);
                }
            }
            /// <summary>
            /// true realizes the reset button through FindName on the root grid, which calls
            /// Connect(55) and puts its Tag back. false unloads it and saves its Tag. The value is
            /// stored first so UpdateUnloadedElement can apply the same choice later.
            /// </summary>
            private void Update_HasOverride(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    obj55LoadDeferredValue = obj;
                    if (obj)
                    {
                        (obj53.Target as Microsoft.UI.Xaml.Controls.Grid).FindName("StudioRowReset");
                    }
                    else
                    {
                        if (this.obj55 != null)
                        {
                            global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(this.obj55);
                        }
                        this.DisconnectUnloadedObject(55);
                    }
                }
            }
            /// <summary>
            /// DATA_CHANGED lets view model notifications move the toggle after the first bind.
            /// </summary>
            private void Update_IsOn(global::System.Boolean obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj56, obj);
                }
            }
            /// <summary>
            /// Toggle visibility is set only on the first bind or a full update.
            /// </summary>
            private void Update_ToggleVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj56, obj);
                }
            }
            /// <summary>
            /// Visibility of the color drop-down button, set only on the first bind or a full
            /// update.
            /// </summary>
            private void Update_ColorVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj57, obj);
                }
            }
            /// <summary>
            /// The option list's items come from a read-only list of strings, set only on the first
            /// bind or a full update.
            /// </summary>
            private void Update_EnumOptions(global::System.Collections.Generic.IReadOnlyList<global::System.String> obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj58, obj, null);
                }
            }
            /// <summary>
            /// DATA_CHANGED lets a notification change the selected option after the first bind.
            /// </summary>
            private void Update_SelectedEnumIndex(global::System.Int32 obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj58, obj);
                }
            }
            /// <summary>
            /// Visibility of the option list, set only on the first bind or a full update.
            /// </summary>
            private void Update_EnumVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj58, obj);
                }
            }
            /// <summary>
            /// Slider lower bound, set only on the first bind or a full update.
            /// </summary>
            private void Update_Min(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Minimum(this.obj59, obj);
                }
            }
            /// <summary>
            /// Slider upper bound, set only on the first bind or a full update.
            /// </summary>
            private void Update_Max(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Maximum(this.obj59, obj);
                }
            }
            /// <summary>
            /// StepFrequency sets the slider's step size, set only on the first bind or a full
            /// update.
            /// </summary>
            private void Update_Step(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Slider_StepFrequency(this.obj59, obj);
                }
            }
            /// <summary>
            /// DATA_CHANGED lets notifications move the slider after the first bind.
            /// </summary>
            private void Update_Value(global::System.Double obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj59, obj);
                }
            }
            /// <summary>
            /// Slider visibility, set only on the first bind or a full update.
            /// </summary>
            private void Update_RangeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj59, obj);
                }
            }
            /// <summary>
            /// Shows or hides the whole texture panel obj60, on the first bind or a full update
            /// only.
            /// </summary>
            private void Update_TextureVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj60, obj);
                }
            }
            /// <summary>
            /// The texture subscription is moved before the values are read. A null texture resets
            /// the clear and reset buttons, file name, empty hint and thumbnail to their fallback
            /// values through five separate checks of the same mask.
            /// </summary>
            private void Update_Texture(global::TELNELIN.App.ViewModels.StudioTextureViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Texture(obj);
                if (obj != null)
                {
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Texture_ClearVisibility(obj.ClearVisibility, phase);
                        this.Update_Texture_ResetVisibility(obj.ResetVisibility, phase);
                        this.Update_Texture_FileName(obj.FileName, phase);
                        this.Update_Texture_EmptyVisibility(obj.EmptyVisibility, phase);
                        this.Update_Texture_Thumbnail(obj.Thumbnail, phase);
                    }
                }
                else
                {
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_Texture_ClearVisibility(phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_Texture_ResetVisibility(phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_Texture_FileName(phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_Texture_EmptyVisibility(phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.UpdateFallback_Texture_Thumbnail(phase);
                    }
                }
            }
            /// <summary>
            /// Visibility of the texture clear button obj62.
            /// </summary>
            private void Update_Texture_ClearVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj62, obj);
                }
            }
            /// <summary>
            /// Visibility of the texture reset button obj63, separate from the row's override reset
            /// button obj55.
            /// </summary>
            private void Update_Texture_ResetVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj63, obj);
                }
            }
            /// <summary>
            /// The texture file name shown in obj65.
            /// </summary>
            private void Update_Texture_FileName(global::System.String obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj65, obj, null);
                }
            }
            /// <summary>
            /// Visibility of the empty-texture hint obj66.
            /// </summary>
            private void Update_Texture_EmptyVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj66, obj);
                }
            }
            /// <summary>
            /// The thumbnail ImageSource is handed straight to Image obj67; a notification replaces
            /// it with the new source.
            /// </summary>
            private void Update_Texture_Thumbnail(global::Microsoft.UI.Xaml.Media.ImageSource obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(this.obj67, obj, null);
                }
            }
        }
    }
}
