/*
 * Keeps the elements of several list-item templates on the studio page in step with the view model
 * each template shows. Each bindings class holds the template's elements by connection id, writes
 * view-model values into them, and keeps a nested tracking object subscribed to the current view
 * model's PropertyChanged. A phase number becomes the bit mask 1 << phase, while a full refresh
 * uses the NOT_PHASED bit and change notifications use DATA_CHANGED. Each Update_ method writes
 * only when the mask overlaps the bits it accepts. SetDataRoot, Recycle and StopTracking unhook
 * the subscription before another item is bound, so a reused container stops reacting to its
 * previous view model.
 */
namespace TELNELIN.App.Views
{
    /// <summary>
    /// StudioPage
    /// </summary>
    public sealed partial class StudioPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::TELNELIN.App.Views.ITitleBarHost
    {
        private partial class StudioPage_obj216_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension,
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            /// <summary>
            /// Listens to a TestMenuItemViewModel for its bindings object. It routes each change
            /// notification to the matching Update_ method of that object, and it can drop its
            /// subscription once the bindings object has been collected.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            private class StudioPage_obj216_BindingsTracking
            {
                /// <summary>
                /// Because this reference is weak, the view model's event subscription does not
                /// keep the bindings object or its elements alive. It becomes null for good once
                /// the target is found collected.
                /// </summary>
                private global::System.WeakReference<StudioPage_obj216_Bindings> weakRefToBindingObj; 

                public StudioPage_obj216_BindingsTracking(StudioPage_obj216_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<StudioPage_obj216_Bindings>(obj);
                }

                /// <summary>
                /// Returns the live bindings object, or null if it is gone. Every handler calls
                /// this first, so a notification that arrives after collection does nothing.
                /// </summary>
                public StudioPage_obj216_Bindings TryGetBindingObject()
                {
                    StudioPage_obj216_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
                        if (bindingObj == null)
                        {
                            // The field is cleared before ReleaseAllListeners runs. That call
                            // comes back into this method through UpdateChildListeners_, finds the
                            // field null and returns at once, so the recursion ends.
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObj;
                }

                /// <summary>
                /// Passing null makes UpdateChildListeners_ unsubscribe from the current dataRoot
                /// without subscribing to anything new. dataRoot itself keeps its value.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_(null);
                }

                /// <summary>
                /// Runs on the view model's PropertyChanged. Only the four properties that can
                /// change after binding are handled here. Margin, visibilities, Icon and
                /// DisplayName are written only on a phase-0 pass or a full refresh.
                /// </summary>
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj216_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        TELNELIN.App.ViewModels.TestMenuItemViewModel obj = sender as TELNELIN.App.ViewModels.TestMenuItemViewModel;
                        // A null or empty property name means every property may have changed, so
                        // all four notifiable values are pushed again.
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (obj != null)
                            {
                                // DATA_CHANGED is 1 << 30. It overlaps the mask 1 | NOT_PHASED |
                                // DATA_CHANGED tested by these four Update_ methods, but gives
                                // zero against 1 | NOT_PHASED, so no other element is touched.
                                bindings.Update_IsChecked(obj.IsChecked, DATA_CHANGED);
                                bindings.Update_SliderValue(obj.SliderValue, DATA_CHANGED);
                                bindings.Update_OpenVisibility(obj.OpenVisibility, DATA_CHANGED);
                                bindings.Update_ChevronGlyph(obj.ChevronGlyph, DATA_CHANGED);
                            }
                            return;
                        }
                        // Property names outside these four cases fall through and are ignored.
                        switch (propName)
                        {
                            case "IsChecked":
                                // A sender that is not a TestMenuItemViewModel makes the cast
                                // yield null, and the notification is dropped.
                                if (obj != null)
                                {
                                    bindings.Update_IsChecked(obj.IsChecked, DATA_CHANGED);
                                }
                                break;
                            case "SliderValue":
                                if (obj != null)
                                {
                                    bindings.Update_SliderValue(obj.SliderValue, DATA_CHANGED);
                                }
                                break;
                            case "OpenVisibility":
                                if (obj != null)
                                {
                                    bindings.Update_OpenVisibility(obj.OpenVisibility, DATA_CHANGED);
                                }
                                break;
                            case "ChevronGlyph":
                                if (obj != null)
                                {
                                    bindings.Update_ChevronGlyph(obj.ChevronGlyph, DATA_CHANGED);
                                }
                                break;
                        }
                    }
                }

                /// <summary>
                /// Moves the subscription from the old dataRoot to obj. The old handler is removed
                /// before the new one is added, so rebinding the same object leaves exactly one
                /// subscription. A null obj only unsubscribes.
                /// </summary>
                public void UpdateChildListeners_(TELNELIN.App.ViewModels.TestMenuItemViewModel obj)
                {
                    StudioPage_obj216_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= this.PropertyChanged_;
                        }
                        if (obj != null)
                        {
                            // dataRoot is written here as well as in SetDataRoot, so a phased
                            // Update_ call also makes its item the current root.
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_;
                        }
                    }
                }
            };

            /// <summary>
            /// Unhooks the previous view model first, even when newDataRoot is null. On null it
            /// returns false and leaves dataRoot unchanged, which lets callers skip the refresh.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.TestMenuItemViewModel>(newDataRoot);
                    return true;
                }
                return false;
            }

            // Update methods for each path node used in binding steps.
            private void Update_(global::TELNELIN.App.ViewModels.TestMenuItemViewModel obj, int phase)
            {
                // Moves the subscription first. With a null obj this only unsubscribes, and no
                // element is written.
                bindingsTracking.UpdateChildListeners_(obj);

                if (obj != null)
                {
                    // A phase-0 pass gives mask 1, and a full refresh gives NOT_PHASED. Either one
                    // passes here, while a DATA_CHANGED-only call skips these one-time values.
                    if ((phase & (1 | NOT_PHASED)) != 0)
                    {
                        Update_Margin((global::Microsoft.UI.Xaml.Thickness) obj.Margin, phase);
                        Update_SubMenuVisibility((global::Microsoft.UI.Xaml.Visibility) obj.SubMenuVisibility, phase);
                    }
                    // IsChecked also accepts DATA_CHANGED because PropertyChanged_ can push it
                    // later.
                    if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_IsChecked((System.Boolean) obj.IsChecked, phase);
                    }
                    if ((phase & (1 | NOT_PHASED)) != 0)
                    {
                        Update_ToggleVisibility((global::Microsoft.UI.Xaml.Visibility) obj.ToggleVisibility, phase);
                        Update_ButtonVisibility((global::Microsoft.UI.Xaml.Visibility) obj.ButtonVisibility, phase);
                        Update_RadialVisibility((global::Microsoft.UI.Xaml.Visibility) obj.RadialVisibility, phase);
                        Update_UnsupportedVisibility((global::Microsoft.UI.Xaml.Visibility) obj.UnsupportedVisibility, phase);
                        // Icon, IconVisibility and DisplayName each fan out to five elements, as
                        // their Update_ methods below show.
                        Update_Icon((global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage) obj.Icon, phase);
                        Update_IconVisibility((global::Microsoft.UI.Xaml.Visibility) obj.IconVisibility, phase);
                        Update_DisplayName((System.String) obj.DisplayName, phase);
                    }
                    // These three, like IsChecked above, are the values PropertyChanged_
                    // refreshes.
                    if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_SliderValue((System.Double) obj.SliderValue, phase);
                        Update_OpenVisibility((global::Microsoft.UI.Xaml.Visibility) obj.OpenVisibility, phase);
                        Update_ChevronGlyph((System.String) obj.ChevronGlyph, phase);
                    }
                }
            }
            /// <summary>
            /// The root panel is held through a weak reference, so the element must be fetched from
            /// Target each time.
            /// </summary>
            private void Update_Margin(global::Microsoft.UI.Xaml.Thickness obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    // Skips the write when the panel has been collected or Target is not a
                    // StackPanel.
                    if (obj216.Target as global::Microsoft.UI.Xaml.Controls.StackPanel != null)
                    {
                        StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj216.Target as global::Microsoft.UI.Xaml.Controls.StackPanel, obj);
                    }
                }
            }
            /// <summary>
            /// The sub-menu visibility drives element 217 alone.
            /// </summary>
            private void Update_SubMenuVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj217, obj);
                }
            }
            /// <summary>
            /// The bool is wrapped in a Nullable because the toggle setter takes bool?. A
            /// view-model value therefore never produces the indeterminate state.
            /// </summary>
            private void Update_IsChecked(global::System.Boolean obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj218, new global::System.Nullable<global::System.Boolean>(obj), null);
                }
            }
            /// <summary>
            /// Element 218 gets both its checked state and its visibility from this template.
            /// </summary>
            private void Update_ToggleVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj218, obj);
                }
            }
            private void Update_ButtonVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj219, obj);
                }
            }
            private void Update_RadialVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj220, obj);
                }
            }
            private void Update_UnsupportedVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj221, obj);
                }
            }
            /// <summary>
            /// The same bitmap is written to five Image elements, so every visual variant of the
            /// row shows one icon.
            /// </summary>
            private void Update_Icon(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj222, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj227, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj229, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj231, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj234, obj, null);
                }
            }
            /// <summary>
            /// Shows or hides the same five images that Update_Icon fills.
            /// </summary>
            private void Update_IconVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj222, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj227, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj229, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj231, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj234, obj);
                }
            }
            /// <summary>
            /// The display name goes to five text blocks, one for each visual variant of the row.
            /// </summary>
            private void Update_DisplayName(global::System.String obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj223, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj228, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj230, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj232, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj235, obj, null);
                }
            }
            /// <summary>
            /// Sets the Value of element 224, a RangeBase-derived control, from SliderValue.
            /// </summary>
            private void Update_SliderValue(global::System.Double obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj224, obj);
                }
            }
            /// <summary>
            /// Two elements share the open-state visibility, so both change together when
            /// OpenVisibility is raised.
            /// </summary>
            private void Update_OpenVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj225, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj226, obj);
                }
            }
            /// <summary>
            /// Replaces the FontIcon glyph of element 233 whenever ChevronGlyph changes.
            /// </summary>
            private void Update_ChevronGlyph(global::System.String obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj233, obj, null);
                }
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_Views_StudioPage_StudioPage_obj452_BindingsWinRTTypeDetails))]
        private partial class StudioPage_obj339_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension,
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            /// <summary>
            /// Current LollipopColorWellViewModel. It is set by SetDataRoot and by the tracking
            /// object's UpdateChildListeners_.
            /// </summary>
            private global::TELNELIN.App.ViewModels.LollipopColorWellViewModel dataRoot;

            /// <summary>
            /// True once a phase-0 pass or Update has run. Initialize reads it to avoid a second
            /// full refresh.
            /// </summary>
            private bool initialized = false;
            /// <summary>
            /// Bit 31 (int.MinValue). It marks a full refresh and lies above any phase bit, so it
            /// passes every Update_ check.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            /// <summary>
            /// Bit 30. It marks a push from PropertyChanged_ and passes only the checks of values
            /// that can change later.
            /// </summary>
            private const int DATA_CHANGED = (1 << 30);
            /// <summary>
            /// Set the first time phase 0 runs, so the root Grid's DataContextChanged handler is
            /// removed only once.
            /// </summary>
            private bool removedDataContextHandler;

            /// <summary>
            /// The root Grid is held weakly, while the inner elements below are held directly.
            /// </summary>
            private global::System.WeakReference obj339;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj340;
            private global::Microsoft.UI.Xaml.Controls.DropDownButton obj341;
            private global::Microsoft.UI.Xaml.Shapes.Rectangle obj342;
            private global::Microsoft.UI.Xaml.Media.SolidColorBrush obj343;
            /// <summary>
            /// The wheel color picker receives the whole view model as its Tag in Update_.
            /// </summary>
            private global::TELNELIN.App.Controls.WheelColorPicker obj345;

            /// <summary>
            /// Same tracking pattern as the menu-item template, applied to a
            /// LollipopColorWellViewModel with three notifiable properties: Hex, AlphaBarWidth and
            /// OpaqueColor.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            private class StudioPage_obj339_BindingsTracking
            {
                private global::System.WeakReference<StudioPage_obj339_Bindings> weakRefToBindingObj; 

                public StudioPage_obj339_BindingsTracking(StudioPage_obj339_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<StudioPage_obj339_Bindings>(obj);
                }

                public StudioPage_obj339_Bindings TryGetBindingObject()
                {
                    StudioPage_obj339_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
                        // A collected bindings object is detected here. Clearing the reference
                        // before ReleaseAllListeners stops the call from re-entering this method.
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
                    UpdateChildListeners_(null);
                }

                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj339_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        TELNELIN.App.ViewModels.LollipopColorWellViewModel obj = sender as TELNELIN.App.ViewModels.LollipopColorWellViewModel;
                        // An empty name refreshes all three notifiable values. Label is absent
                        // because it is set only on phase 0 or a full refresh.
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (obj != null)
                            {
                                bindings.Update_Hex(obj.Hex, DATA_CHANGED);
                                bindings.Update_AlphaBarWidth(obj.AlphaBarWidth, DATA_CHANGED);
                                bindings.Update_OpaqueColor(obj.OpaqueColor, DATA_CHANGED);
                            }
                            return;
                        }
                        // Unknown property names are ignored.
                        switch (propName)
                        {
                            case "Hex":
                                if (obj != null)
                                {
                                    bindings.Update_Hex(obj.Hex, DATA_CHANGED);
                                }
                                break;
                            case "AlphaBarWidth":
                                if (obj != null)
                                {
                                    bindings.Update_AlphaBarWidth(obj.AlphaBarWidth, DATA_CHANGED);
                                }
                                break;
                            case "OpaqueColor":
                                if (obj != null)
                                {
                                    bindings.Update_OpaqueColor(obj.OpaqueColor, DATA_CHANGED);
                                }
                                break;
                        }
                    }
                }

                /// <summary>
                /// Unsubscribes from the stored dataRoot, then, when obj is non-null, stores it and
                /// subscribes. A null obj therefore only detaches.
                /// </summary>
                public void UpdateChildListeners_(TELNELIN.App.ViewModels.LollipopColorWellViewModel obj)
                {
                    StudioPage_obj339_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= this.PropertyChanged_;
                        }
                        if (obj != null)
                        {
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_;
                        }
                    }
                }
            };

            /// <summary>
            /// Created in the constructor with this bindings object as its weak target.
            /// </summary>
            private StudioPage_obj339_BindingsTracking bindingsTracking;

            public StudioPage_obj339_Bindings()
            {
                bindingsTracking = new StudioPage_obj339_BindingsTracking(this);
            }

            // Connect()
            public void Connect(int connectionId, global::System.Object target)
            {
                // Stores each element by its connection id. Ids not listed here are ignored.
                switch(connectionId)
                {
                    case 339:
                        // Only the root Grid is wrapped in a WeakReference, so every later use
                        // reads Target and checks for null.
                        this.obj339 = new global::System.WeakReference((global::System.Object)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                        break;
                    case 340:
                        this.obj340 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 341:
                        this.obj341 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.DropDownButton>(target);
                        break;
                    case 342:
                        this.obj342 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Rectangle>(target);
                        break;
                    case 343:
                        this.obj343 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.SolidColorBrush>(target);
                        break;
                    case 345:
                        this.obj345 = global::WinRT.CastExtensions.As<global::TELNELIN.App.Controls.WheelColorPicker>(target);
                        break;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
            {
                // No element in this template has its own connector, so null is always returned.
                return null;
            }
            /// <summary>
            /// Used while the template is not being driven by ProcessBindings. A null new
            /// DataContext makes SetDataRoot return false, so the elements keep their values, but
            /// the old listener is already detached.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Adapts the container event to the phase-based overload. nextPhase stays -1 here, so
            /// no further phase is requested.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)(args.Phase), out nextPhase);
                return nextPhase;
            }
            /// <summary>
            /// Resetting the template only releases the view-model listener, through Recycle.
            /// </summary>
            public void ResetTemplate()
            {
                Recycle();
            }
            /// <summary>
            /// ProcessBindings
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                // Phase 0 is the first pass for a container. It binds the item and takes over from
                // the DataContextChanged path.
                nextPhase = -1;
                switch(phase)
                {
                    case 0: // ContainerContentChangingEventArgs
                        nextPhase = -1;
                        SetDataRoot(item);
                        // Once containers drive updates, the DataContextChanged handler is removed
                        // so the same item is not also bound through DataContext.
                        if (!removedDataContextHandler)
                        {
                            removedDataContextHandler = true;
                            // The weakly held Grid may already be gone, in which case there is no
                            // handler to remove.
                            global::Microsoft.UI.Xaml.Controls.Grid element339 = obj339.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                            if (element339 != null)
                            {
                                element339.DataContextChanged -= DataContextChangedHandler;
                            }
                        }
                        // Marked initialized before the update so a later Initialize does not
                        // repeat it.
                        initialized = true;
                        // Phase 0 becomes mask 1 << 0 = 1, which passes every check in Update_.
                        Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.LollipopColorWellViewModel>(item), (1 << (int)phase));
                        break;
                    default:
                        // Other phases give higher bits. Phase 2, for example, gives 4, which
                        // overlaps neither 1 | NOT_PHASED nor 1 | NOT_PHASED | DATA_CHANGED, so
                        // only the listener is moved.
                        Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.LollipopColorWellViewModel>(item), (1 << (int)phase));
                        break;
                }
            }
            /// <summary>
            /// Recycle - implementing IDataTemplateComponent based on x:DataType
            /// </summary>
            public void Recycle()
            {
                // Only the listener is released. Element values stay as they are until the next
                // item is bound.
                bindingsTracking.ReleaseAllListeners();
            }

            /// <summary>
            /// Initialize
            /// </summary>
            public void Initialize()
            {
                // Runs a full refresh only if neither Update nor a phase-0 pass has already run.
                if (!initialized)
                {
                    Update();
                }
            }
            
            /// <summary>
            /// Update
            /// </summary>
            public void Update()
            {
                // NOT_PHASED passes every mask, so all bound values are written from the stored
                // dataRoot. A null dataRoot only detaches listeners and clears the picker's Tag.
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }

            /// <summary>
            /// StopTracking
            /// </summary>
            public void StopTracking()
            {
                // Clearing initialized lets the next Initialize refresh everything again.
                bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                // This template has no element that can be unloaded, so any id is rejected with
                // ArgumentException.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Detaches the old view model before storing the new one. It returns false on null,
            /// without changing dataRoot.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.LollipopColorWellViewModel>(newDataRoot);
                    return true;
                }
                return false;
            }

            // Update methods for each path node used in binding steps.
            private void Update_(global::TELNELIN.App.ViewModels.LollipopColorWellViewModel obj, int phase)
            {
                // Follows the same mask rules as the other templates: Label is written only on
                // phase 0 or a full refresh, and the three notifiable values also on DATA_CHANGED.
                bindingsTracking.UpdateChildListeners_(obj);

                if (obj != null)
                {
                    if ((phase & (1 | NOT_PHASED)) != 0)
                    {
                        Update_Label((System.String) obj.Label, phase);
                    }
                    if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_Hex((System.String) obj.Hex, phase);
                        Update_AlphaBarWidth((System.Double) obj.AlphaBarWidth, phase);
                        Update_OpaqueColor((global::Windows.UI.Color) obj.OpaqueColor, phase);
                    }
                }
                // This write sits outside the null check, so a null item still passes null to the
                // picker's Tag on phase 0 or a full refresh.
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj345, obj, null);
                }
            }
            /// <summary>
            /// One label feeds three places: the root Grid's automation name when the Grid is still
            /// alive, the visible TextBlock, and the drop-down button's automation name.
            /// </summary>
            private void Update_Label(global::System.String obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED)) != 0)
                {
                    if (obj339.Target as global::Microsoft.UI.Xaml.Controls.Grid != null)
                    {
                        StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj339.Target as global::Microsoft.UI.Xaml.Controls.Grid, obj, null);
                    }
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj340, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj341, obj, null);
                }
            }
            /// <summary>
            /// The hex string is exposed as the drop-down button's automation item status, so it
            /// updates when Hex changes.
            /// </summary>
            private void Update_Hex(global::System.String obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_ItemStatus(obj341, obj, null);
                }
            }
            /// <summary>
            /// The alpha bar's width comes directly from AlphaBarWidth, in the same units the view
            /// model uses.
            /// </summary>
            private void Update_AlphaBarWidth(global::System.Double obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(obj342, obj);
                }
            }
            /// <summary>
            /// Recolors the brush of the swatch, so changing OpaqueColor updates the fill without
            /// replacing the brush.
            /// </summary>
            private void Update_OpaqueColor(global::Windows.UI.Color obj, int phase)
            {
                if ((phase & (1 | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(obj343, obj);
                }
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_Views_StudioPage_StudioPage_obj452_BindingsWinRTTypeDetails))]
        private partial class StudioPage_obj362_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension,
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            /// <summary>
            /// Current TransformGroupViewModel, assigned by SetDataRoot.
            /// </summary>
            private global::TELNELIN.App.ViewModels.TransformGroupViewModel dataRoot;

            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private bool removedDataContextHandler;

            /// <summary>
            /// The root Grid is held weakly, as in the other templates.
            /// </summary>
            private global::System.WeakReference obj362;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj363;
            /// <summary>
            /// Elements 364, 365 and 366 can be disconnected through DisconnectUnloadedObject,
            /// which sets these fields to null.
            /// </summary>
            private global::Microsoft.UI.Xaml.Controls.Border obj364;
            private bool obj364LoadDeferredValue;
            private global::Microsoft.UI.Xaml.Controls.Border obj365;
            private bool obj365LoadDeferredValue;
            private global::Microsoft.UI.Xaml.Controls.Button obj366;
            private bool obj366LoadDeferredValue;
            /// <summary>
            /// Holds the button's automation name read just before it is disconnected. Connect
            /// writes it back when the button is connected again.
            /// </summary>
            private global::System.String obj366NameDeferredValue;
            /// <summary>
            /// Holds the button's Tag across a disconnect, in the same way as the saved automation
            /// name.
            /// </summary>
            private global::System.Object obj366TagDeferredValue;
            private global::TELNELIN.App.Controls.SafeNumberBox obj367;
            private global::TELNELIN.App.Controls.SafeNumberBox obj368;
            private global::TELNELIN.App.Controls.SafeNumberBox obj369;
            private global::System.Collections.Generic.Queue<int> UnloadedElementsToUpdate = new global::System.Collections.Generic.Queue<int>();

            private StudioPage_obj362_BindingsTracking bindingsTracking;

            /// <summary>
            /// The tracking object gets a weak reference back to this instance.
            /// </summary>
            public StudioPage_obj362_Bindings()
            {
                bindingsTracking = new StudioPage_obj362_BindingsTracking(this);
            }

            // Connect()
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                    case 362:
                        this.obj362 = new global::System.WeakReference((global::System.Object)global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                        break;
                    case 363:
                        this.obj363 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 364:
                        this.obj364 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 365:
                        this.obj365 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 366:
                        // On reconnection, the saved automation name and Tag are written back, so
                        // the button regains the values it had before it was unloaded.
                        this.obj366 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        if(this.obj366 != null)
                        {
                            StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj366, this.obj366NameDeferredValue, null);
                        }
                        if(this.obj366 != null)
                        {
                            StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj366, this.obj366TagDeferredValue, null);
                        }
                        break;
                    case 367:
                        this.obj367 = global::WinRT.CastExtensions.As<global::TELNELIN.App.Controls.SafeNumberBox>(target);
                        // Each number box is handed to the tracking object as soon as it is
                        // connected, so its edits can be observed. This happens again on every
                        // Connect call for that id.
                        bindingsTracking.RegisterTwoWayListener_367(this.obj367);
                        break;
                    case 368:
                        this.obj368 = global::WinRT.CastExtensions.As<global::TELNELIN.App.Controls.SafeNumberBox>(target);
                        bindingsTracking.RegisterTwoWayListener_368(this.obj368);
                        break;
                    case 369:
                        this.obj369 = global::WinRT.CastExtensions.As<global::TELNELIN.App.Controls.SafeNumberBox>(target);
                        bindingsTracking.RegisterTwoWayListener_369(this.obj369);
                        break;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
            {
                return null;
            }
            /// <summary>
            /// A null DataContext is ignored apart from detaching the old listener, because
            /// SetDataRoot returns false.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Always returns -1, so the container asks for no later phase.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)(args.Phase), out nextPhase);
                return nextPhase;
            }
            public void ResetTemplate()
            {
                Recycle();
            }
            /// <summary>
            /// ProcessBindings
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch(phase)
                {
                    case 0: // ContainerContentChangingEventArgs
                        nextPhase = -1;
                        SetDataRoot(item);
                        // The root Grid's DataContextChanged handler is removed once, on the first
                        // phase-0 pass, after which containers drive binding.
                        if (!removedDataContextHandler)
                        {
                            removedDataContextHandler = true;
                            global::Microsoft.UI.Xaml.Controls.Grid element362 = obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                            if (element362 != null)
                            {
                                element362.DataContextChanged -= DataContextChangedHandler;
                            }
                        }
                        initialized = true;
                        // The phase is turned into the same one-bit mask, so phase 0 gives 1.
                        Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.TransformGroupViewModel>(item), (1 << (int)phase));
                        break;
                    default:
                        Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.TransformGroupViewModel>(item), (1 << (int)phase));
                        break;
                }
            }
            /// <summary>
            /// Recycle - implementing IDataTemplateComponent based on x:DataType
            /// </summary>
            public void Recycle()
            {
                // Releases only the view-model listener. Elements keep their values.
                bindingsTracking.ReleaseAllListeners();
            }

            /// <summary>
            /// Initialize
            /// </summary>
            public void Initialize()
            {
                // Skipped when a phase-0 pass or Update already marked the bindings initialized.
                if (!initialized)
                {
                    Update();
                }
            }
            
            /// <summary>
            /// Update
            /// </summary>
            public void Update()
            {
                // Full refresh from the stored view model, using the NOT_PHASED mask.
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }

            /// <summary>
            /// StopTracking
            /// </summary>
            public void StopTracking()
            {
                // Detaches the listener and clears initialized, so Initialize will refresh again.
                bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            /// <summary>
            /// Drops the reference to an element that is being unloaded. Only ids 364, 365 and 366
            /// are accepted.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                switch(connectionId)
                {
                    case 364:
                        if (obj364 != null)
                        {
                            obj364 = null;
                        }
                        break;
                    case 365:
                        if (obj365 != null)
                        {
                            obj365 = null;
                        }
                        break;
                    case 366:
                        if (obj366 != null)
                        {
                            // The name and Tag are read before the reference is dropped, because
                            // Connect needs them to restore the button after it reloads.
                            this.obj366NameDeferredValue = global::Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(obj366);
                            this.obj366TagDeferredValue = obj366.Tag;
                            obj366 = null;
                        }
                        break;
                    default:
                        // Any other id is not unloadable in this template, so an ArgumentException
                        // is thrown.
                        throw new global::System.ArgumentException("Invalid connectionId.");
                }
            }
        }
    }
}
