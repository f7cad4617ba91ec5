// The rest of StudioPage's x:Bind binding classes as the XAML compiler writes them: the data-template
// plumbing (connection, phased processing, recycling), change tracking of the bound view models, and
// the history step template's updates from its markup.
#nullable disable
#pragma warning disable 1591, 0169, 0414, 0649

namespace TELNELIN.App.Views
{
    partial class StudioPage
    {
        private partial class StudioPage_obj658_Bindings
        {
            /// <summary>
            /// Writes one label string to two targets: the automation Name of the row's root
            /// Button, read through obj658.Target, and the Text of TextBlock obj659, so assistive
            /// tools announce exactly the text that is shown. The mask holds bit 0 and NOT_PHASED
            /// but not DATA_CHANGED. A phase-0 pass (1 &lt;&lt; 0 = 1) and a full Update both write
            /// the label, while a PropertyChanged_ call carrying only DATA_CHANGED writes nothing
            /// unless that flag shares a bit with the mask.
            /// </summary>
            private void Update_Label(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // The as cast yields null when Target is null or is not a Button, and that
                    // null is what the setter receives as its target. The TextBlock on the next
                    // line is a direct field, so it does not depend on this cast.
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj658.Target as global::Microsoft.UI.Xaml.Controls.Button, obj, null);
                    // The same string goes to the visible text, so the spoken name and the shown
                    // label cannot drift apart. A null label is passed to both setters unchanged,
                    // with null as the third argument in both calls.
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj659, obj, null);
                }
            }

            /// <summary>
            /// Sets the app's DisabledReason.Text attached property on the same root Button. Its
            /// mask adds DATA_CHANGED to bit 0 and NOT_PHASED. So besides the first fill and full
            /// refreshes, a "WhyNot" notification from the step view model reaches the button while
            /// the row is on screen, and the other three values are not rewritten.
            /// </summary>
            private void Update_WhyNot(string obj, int phase)
            {
                // The AND is non-zero when any one of the three flags is present in phase, so
                // DATA_CHANGED alone is enough to pass this test.
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj658.Target as global::Microsoft.UI.Xaml.Controls.Button, obj, null);
                }
            }

            /// <summary>
            /// Drives two elements, obj660 and obj662, from one Visibility value, so they always
            /// show or hide together. DATA_CHANGED is in the mask, so a change is applied while the
            /// row is live. Example: the step raises "CurrentVisibility" after its value becomes
            /// Collapsed. PropertyChanged_ reads Collapsed and calls this method with DATA_CHANGED,
            /// the test passes, and both elements collapse.
            /// </summary>
            private void Update_CurrentVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // Example with phase 1 from ProcessBindings: the mask 1 << 1 = 2 has no bit 0, so
                // both elements keep their current visibility unless 2 overlaps NOT_PHASED or
                // DATA_CHANGED.
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj660, obj);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj662, obj);
                }
            }

            /// <summary>
            /// Puts TimeLabel into obj661. Its mask matches Update_Label's and leaves out
            /// DATA_CHANGED, so the shown time is rewritten by phase-0 passes, by Update and
            /// Initialize, and by DataContextChangedHandler through Update. A "TimeLabel"
            /// notification on its own writes the time only if DATA_CHANGED shares a bit with bit 0
            /// or NOT_PHASED.
            /// </summary>
            private void Update_TimeLabel(string obj, int phase)
            {
                // Example: Update passes NOT_PHASED, the AND is non-zero and the text is written.
                // A property-change call passes DATA_CHANGED, and the AND is non-zero only if the
                // two constants overlap.
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj661, obj, null);
                }
            }

            /// <summary>
            /// Returns null whatever the id or target, so no element of this template is handed a
            /// connector of its own.
            /// </summary>
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            /// <summary>
            /// Handles DataContext changes on the row root for as long as it stays subscribed;
            /// ProcessBindings removes it on its first phase-0 pass. SetDataRoot drops the old
            /// step's listener even when it refuses a null value. So a null DataContext leaves
            /// dataRoot on the previous step and skips Update, and the targets keep showing the old
            /// values with no live listener behind them.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            /// <summary>
            /// Adapter for a list's ContainerContentChanging event. It passes args.Item,
            /// args.ItemIndex and args.Phase (a uint cast to int) to the overload below and returns
            /// the phase that overload picks. Every path there sets nextPhase to -1, so this result
            /// is always -1 and no later phase is requested for the container from here.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            /// <summary>
            /// Prepares the template for reuse by calling Recycle, which only drops the
            /// PropertyChanged subscription. dataRoot and every element's current value stay as
            /// they are until the next phase-0 pass replaces them.
            /// </summary>
            public void ResetTemplate()
            {
                this.Recycle();
            }

            /// <summary>
            /// Binds a container to item for one phase. Phase 0 does the one-time setup, then every
            /// phase, 0 included, pushes item's values with mask 1 &lt;&lt; phase. Example: phase 0
            /// gives 1, which matches the (1 &lt;&lt; 0) bit in all four Update_ methods, so every
            /// target is written. Phase 2 gives 4, which writes a target only if 4 shares a bit
            /// with NOT_PHASED or DATA_CHANGED in that method's mask.
            /// </summary>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                // Assigned before the switch so the out value is set on every path, phases other
                // than 0 included.
                nextPhase = -1;
                switch (phase)
                {
                    case 0:
                        nextPhase = -1;
                        // Stores the list's item as dataRoot and drops the previous step's
                        // listener, so a later Update or Initialize refreshes from the item the
                        // list assigned. The bool result is not needed here, because the values
                        // pushed below are read from item itself.
                        this.SetDataRoot(item);
                        // The handler is removed once per bindings object. While it stays
                        // attached, any DataContext change on the root calls SetDataRoot and
                        // Update again, which could replace the item the list assigned. The flag
                        // keeps later phase-0 passes on a recycled container from repeating the
                        // lookup.
                        if (!this.removedDataContextHandler)
                        {
                            this.removedDataContextHandler = true;
                            // The root is reached through obj658.Target. When that is null or not
                            // a FrameworkElement there is nothing to unsubscribe from, and because
                            // the flag above is already set, no later pass tries again.
                            global::Microsoft.UI.Xaml.FrameworkElement rootElement = this.obj658.Target as global::Microsoft.UI.Xaml.FrameworkElement;
                            if (rootElement != null)
                            {
                                rootElement.DataContextChanged -= this.DataContextChangedHandler;
                            }
                        }
                        // Setting initialized here means a following Initialize call finds the
                        // bindings already filled and skips a second Update.
                        this.initialized = true;
                        break;
                }
                // Casts item itself rather than reading dataRoot, so the values pushed in every
                // phase come from the list's current item. The shifted phase becomes the mask that
                // each Update_ method tests on its own.
                this.Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.HistoryStepViewModel>(item), 1 << phase);
            }

            /// <summary>
            /// Drops the subscription on the cached step, so a reused container no longer reacts to
            /// PropertyChanged from the step it showed before. dataRoot and initialized are left as
            /// they are.
            /// </summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
            }

            /// <summary>
            /// Refreshes only while initialized is false. After a phase-0 pass or an Update it
            /// returns without work. After StopTracking it refreshes once from dataRoot, which sets
            /// the flag again.
            /// </summary>
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Full refresh: NOT_PHASED is in the mask of all four Update_ methods, so every target
            /// is rewritten from dataRoot and the listener is attached again. With dataRoot null,
            /// Update_ only releases the listener and writes nothing, yet initialized still becomes
            /// true.
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            /// <summary>
            /// Detaches from the step's PropertyChanged and clears initialized, so the targets stop
            /// following the model until Initialize or Update runs. dataRoot is kept so that
            /// refresh has something to read.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            /// <summary>
            /// Every call ends in ArgumentException, whatever connectionId is given; the message
            /// states that there is nothing unloadable to disconnect.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Releases the old step's listener first, so even a refused null root leaves no
            /// subscription behind. A non-null root is cast to HistoryStepViewModel and stored, and
            /// true tells the caller a refresh is due. Null returns false and keeps the previous
            /// dataRoot. The new root is not subscribed here; Update_ does that when values are
            /// next pushed.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.HistoryStepViewModel>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Shared by every refresh path. The listener moves to obj before the setters run, so a
            /// change raised by obj from then on reaches PropertyChanged_. Each value is then
            /// handed on with the caller's mask, and every Update_ method tests that mask against
            /// its own bits.
            /// </summary>
            private void Update_(global::TELNELIN.App.ViewModels.HistoryStepViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                // A null obj skips all four setters, so the elements keep whatever they showed
                // before; only the listener changes.
                if (obj != null)
                {
                    this.Update_CurrentVisibility(obj.CurrentVisibility, phase);
                    this.Update_Label(obj.Label, phase);
                    this.Update_TimeLabel(obj.TimeLabel, phase);
                    this.Update_WhyNot(obj.WhyNot, phase);
                }
            }
            /// <summary>
            /// Holds the PropertyChanged subscription for one HistoryStepViewModel and routes its
            /// notifications back to the bindings. The step reaches this tracker through its
            /// handler delegate, while the tracker reaches the bindings only through a
            /// WeakReference. So a step that outlives its row does not keep the bindings, or the
            /// elements they reference, alive.
            /// </summary>
            private class StudioPage_obj658_BindingsTracking
            {
                /// <summary>
                /// Weak link to the owning bindings. It is set to null once its target is found
                /// collected; after that, TryGetBindingObject returns null without looking again.
                /// </summary>
                private global::System.WeakReference<StudioPage_obj658_Bindings> weakRefToBindingObj;

                public StudioPage_obj658_BindingsTracking(StudioPage_obj658_Bindings obj)
                {
                    this.weakRefToBindingObj = new global::System.WeakReference<StudioPage_obj658_Bindings>(obj);
                }

                /// <summary>
                /// Returns the bindings while they are alive. The first time it finds them
                /// collected, it clears the reference and unsubscribes from the cached step, so
                /// that step stops calling into a tracker that has nothing left to update.
                /// Notifications after that get null, and the caller drops them.
                /// </summary>
                public StudioPage_obj658_Bindings TryGetBindingObject()
                {
                    StudioPage_obj658_Bindings bindingObject = null;
                    if (this.weakRefToBindingObj != null)
                    {
                        // TryGetTarget leaves bindingObject null when the target has been
                        // collected, which is the case handled next.
                        this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            this.weakRefToBindingObj = null;
                            // Releasing here removes the handler from the cached step, so the step
                            // no longer calls into this tracker at all.
                            this.ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                /// <summary>
                /// Release is expressed as tracking null, so the single path in
                /// UpdateChildListeners_ handles both detaching and replacing.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_(null);
                }

                /// <summary>
                /// The step currently subscribed to, or null. It always names the object the
                /// handler is attached to, which lets the next switch unsubscribe from exactly that
                /// object.
                /// </summary>
                private global::TELNELIN.App.ViewModels.HistoryStepViewModel cache_;

                /// <summary>
                /// Moves the subscription from cache_ to obj. Passing the object already cached
                /// does nothing, so repeated refreshes never add a second handler; passing null
                /// only unsubscribes. Example: cache_ holds step A and obj is step B. The handler
                /// leaves A, cache_ is cleared, then B is stored and subscribed.
                /// </summary>
                public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.HistoryStepViewModel obj)
                {
                    if (obj != cache_)
                    {
                        if (cache_ != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_).PropertyChanged -= PropertyChanged_;
                            // Cleared straight after unsubscribing, so a null obj leaves the
                            // tracker with no cached step.
                            cache_ = null;
                        }
                        if (obj != null)
                        {
                            // Stored before the handler is attached, so cache_ names the
                            // subscribed step from this point on.
                            cache_ = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }

                /// <summary>
                /// Handles notifications from the cached step. Nothing happens if the bindings are
                /// gone or the sender is not a HistoryStepViewModel. A null or empty property name,
                /// which INotifyPropertyChanged uses to say that all properties may have changed,
                /// refreshes all four values. A known name refreshes only its own value, and any
                /// other name is ignored.
                /// </summary>
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj658_Bindings bindings = this.TryGetBindingObject();
                    // The pattern match binds obj to the sender, so values are read from the
                    // object that raised the event, not from dataRoot.
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.HistoryStepViewModel obj)
                    {
                        string propName = e.PropertyName;
                        // Every call from here passes DATA_CHANGED. CurrentVisibility and WhyNot
                        // always pass their masks, while Label and TimeLabel are written only if
                        // DATA_CHANGED shares a bit with bit 0 or NOT_PHASED.
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_CurrentVisibility(obj.CurrentVisibility, DATA_CHANGED);
                            bindings.Update_Label(obj.Label, DATA_CHANGED);
                            bindings.Update_TimeLabel(obj.TimeLabel, DATA_CHANGED);
                            bindings.Update_WhyNot(obj.WhyNot, DATA_CHANGED);
                        }
                        else
                        {
                            // Names are compared exactly and case-sensitively, so a property
                            // raised as "label" instead of "Label" falls to default and updates
                            // nothing.
                            switch (propName)
                            {
                                case "CurrentVisibility":
                                    bindings.Update_CurrentVisibility(obj.CurrentVisibility, DATA_CHANGED);
                                    break;
                                case "Label":
                                    bindings.Update_Label(obj.Label, DATA_CHANGED);
                                    break;
                                case "TimeLabel":
                                    bindings.Update_TimeLabel(obj.TimeLabel, DATA_CHANGED);
                                    break;
                                case "WhyNot":
                                    bindings.Update_WhyNot(obj.WhyNot, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private partial class StudioPage_obj43_Bindings
        {
            /// <summary>
            /// Stores each element of the module template as the markup connects it, with a fixed
            /// type per id: TextBlock for 44 and 46, UIElement for 45, 48 and 50, ItemsControl for
            /// 47 and RangeBase for 49. Ids outside 44 to 50 fall to default and are ignored, and a
            /// repeated id replaces the element stored before.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    case 44:
                        // WinRT.CastExtensions.As is the C#/WinRT cast helper, used so that
                        // projected WinRT objects come back as the projected control types.
                        this.obj44 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 45:
                        this.obj45 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 46:
                        this.obj46 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 47:
                        this.obj47 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        break;
                    case 48:
                        this.obj48 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 49:
                        this.obj49 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 50:
                        this.obj50 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// No connection id of the module template yields a connector; every call returns null.
            /// </summary>
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            /// <summary>
            /// The phase-0 pass of this template does not remove this handler. So while it is
            /// attached, each non-null DataContext replaces the StudioModuleViewModel in dataRoot
            /// and triggers a full Update, even after list processing has begun. A null DataContext
            /// only drops the listener.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            /// <summary>
            /// Returns -1 in every case, because the overload it forwards to never sets nextPhase
            /// to anything else.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            /// <summary>
            /// Recycling a module container releases only its listener on the
            /// StudioModuleViewModel. The elements keep their last values until the next phase-0
            /// pass overwrites them.
            /// </summary>
            public void ResetTemplate()
            {
                this.Recycle();
            }

            /// <summary>
            /// Phase 0 stores the module as dataRoot and sets initialized. Unlike the step and
            /// chain templates, it leaves any DataContextChanged subscription alone. Every phase
            /// then pushes the module's six values with mask 1 &lt;&lt; phase; phase 0 gives 1 and
            /// phase 1 gives 2.
            /// </summary>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch (phase)
                {
                    case 0:
                        nextPhase = -1;
                        this.SetDataRoot(item);
                        this.initialized = true;
                        break;
                }
                this.Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.StudioModuleViewModel>(item), 1 << phase);
            }

            /// <summary>
            /// Unsubscribes the tracker from the module's PropertyChanged and leaves dataRoot and
            /// initialized unchanged.
            /// </summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
            }

            /// <summary>
            /// Skips the refresh once ProcessBindings or Update has set initialized. Only a fresh
            /// bindings object, or one after StopTracking, refreshes here.
            /// </summary>
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Rewrites all six module values from dataRoot with NOT_PHASED and then sets
            /// initialized, even when dataRoot is null and nothing could be written.
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            /// <summary>
            /// Stops following the module's changes and clears initialized, so the next Initialize
            /// refreshes again from the kept dataRoot.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            /// <summary>
            /// Always throws ArgumentException: no connection id can be disconnected from the
            /// module template.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Drops the current listener, then accepts any non-null root, casts it to
            /// StudioModuleViewModel and returns true. Null returns false and leaves the old module
            /// in dataRoot.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.StudioModuleViewModel>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The tracker moves to the module first. Then Header, HueMaterial, Note,
            /// NoteVisibility, ResetVisibility and Rows are passed on in that order with one shared
            /// mask. A null module only drops the listener.
            /// </summary>
            private void Update_(global::TELNELIN.App.ViewModels.StudioModuleViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    this.Update_Header(obj.Header, phase);
                    this.Update_HueMaterial(obj.HueMaterial, phase);
                    this.Update_Note(obj.Note, phase);
                    this.Update_NoteVisibility(obj.NoteVisibility, phase);
                    this.Update_ResetVisibility(obj.ResetVisibility, phase);
                    this.Update_Rows(obj.Rows, phase);
                }
            }
        }

        private partial class StudioPage_obj472_Bindings
        {
            /// <summary>
            /// Connects the chain template's elements. Id 472, the template root, is wrapped in a
            /// WeakReference so the bindings do not keep it alive. Ids 473 to 485 are held
            /// strongly: TextBlocks at 473 to 475, a ScrollSafeComboBox at 476, StackPanels at 477
            /// and 482, Sliders at 478 to 481 and 485, and ToggleSwitches at 483 and 484. Other ids
            /// are ignored.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    case 472:
                        // Only this id is held weakly. ProcessBindings reads its Target again to
                        // find the element whose DataContextChanged handler it removes.
                        this.obj472 = new global::System.WeakReference(target);
                        break;
                    case 473:
                        this.obj473 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 474:
                        this.obj474 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 475:
                        this.obj475 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 476:
                        this.obj476 = global::WinRT.CastExtensions.As<global::TELNELIN.App.Controls.ScrollSafeComboBox>(target);
                        break;
                    case 477:
                        this.obj477 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 478:
                        this.obj478 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 479:
                        this.obj479 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 480:
                        this.obj480 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 481:
                        this.obj481 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    case 482:
                        this.obj482 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 483:
                        this.obj483 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 484:
                        this.obj484 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 485:
                        this.obj485 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// The chain template hands out no connectors: null comes back for every id.
            /// </summary>
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            /// <summary>
            /// Runs on a DataContext change of the chain root until the first phase-0 pass removes
            /// it. A non-null value becomes the CustomizeChainViewModel in dataRoot and all fifteen
            /// values are rewritten; a null one only drops the listener.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            /// <summary>
            /// Relays a ContainerContentChanging event to the overload below. Because that overload
            /// always reports -1, no further phase is requested from here.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            /// <summary>
            /// Releases the chain row's listener before reuse; the values shown stay until the next
            /// item is bound.
            /// </summary>
            public void ResetTemplate()
            {
                this.Recycle();
            }

            /// <summary>
            /// Phase 0 stores the chain as dataRoot, removes the DataContextChanged handler from
            /// the root at obj472 once per bindings object, and sets initialized. Every phase, 0
            /// included, then pushes the chain's values with mask 1 &lt;&lt; phase, so phase 0
            /// sends 1 and phase 1 sends 2.
            /// </summary>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch (phase)
                {
                    case 0:
                        nextPhase = -1;
                        this.SetDataRoot(item);
                        // The flag guards the lookup. The first phase-0 pass unsubscribes, and a
                        // recycled container skips the lookup on every later pass.
                        if (!this.removedDataContextHandler)
                        {
                            this.removedDataContextHandler = true;
                            // Reading Target gives null after the root is collected, and the as
                            // cast also yields null for anything that is not a FrameworkElement.
                            // In both cases there is no handler to remove.
                            global::Microsoft.UI.Xaml.FrameworkElement rootElement = this.obj472.Target as global::Microsoft.UI.Xaml.FrameworkElement;
                            if (rootElement != null)
                            {
                                rootElement.DataContextChanged -= this.DataContextChangedHandler;
                            }
                        }
                        this.initialized = true;
                        break;
                }
                this.Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.CustomizeChainViewModel>(item), 1 << phase);
            }

            /// <summary>
            /// Releases the tracker's subscription to the chain, so edits to a chain shown earlier
            /// no longer reach a reused row.
            /// </summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
            }

            /// <summary>
            /// Does nothing once initialized is true, so calling it after a phase-0 pass costs no
            /// second refresh.
            /// </summary>
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Full chain refresh with NOT_PHASED from dataRoot. initialized is set afterwards
            /// whether or not dataRoot held a chain.
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            /// <summary>
            /// Unsubscribes and clears initialized; the next Initialize rewrites the chain's values
            /// from dataRoot and subscribes again.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            /// <summary>
            /// Throws ArgumentException for every id given.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Listener first, then the root. Null returns false with dataRoot untouched; anything
            /// else is cast to CustomizeChainViewModel, stored, and reported with true.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.CustomizeChainViewModel>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Attaches the tracker to the chain, then passes fifteen values on with one mask. The
            /// calls run in alphabetical order of property name, which puts PresetOptions ahead of
            /// SelectedPreset. Keep that order if entries are rearranged, since a selector given
            /// its selection before its items can fail to find the match.
            /// </summary>
            private void Update_(global::TELNELIN.App.ViewModels.CustomizeChainViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    this.Update_AllowGrabbing(obj.AllowGrabbing, phase);
                    this.Update_AllowPosing(obj.AllowPosing, phase);
                    this.Update_AssetBadgeVisibility(obj.AssetBadgeVisibility, phase);
                    this.Update_CustomKnobsVisibility(obj.CustomKnobsVisibility, phase);
                    this.Update_Detail(obj.Detail, phase);
                    this.Update_Gravity(obj.Gravity, phase);
                    this.Update_Immobile(obj.Immobile, phase);
                    this.Update_LimitAngle(obj.LimitAngle, phase);
                    this.Update_LimitKnobVisibility(obj.LimitKnobVisibility, phase);
                    this.Update_Name(obj.Name, phase);
                    this.Update_PresetOptions(obj.PresetOptions, phase);
                    this.Update_Pull(obj.Pull, phase);
                    this.Update_RowVisibility(obj.RowVisibility, phase);
                    this.Update_SelectedPreset(obj.SelectedPreset, phase);
                    this.Update_Spring(obj.Spring, phase);
                }
            }
        }

        private partial class StudioPage_obj536_Bindings
        {
            /// <summary>
            /// The wardrobe asset template connects nothing here: every id falls to default and no
            /// element reference is stored.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    default:
                        break;
                }
            }

            /// <summary>
            /// Null for every id and target; the asset template gives out no connectors.
            /// </summary>
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            /// <summary>
            /// While attached, a non-null DataContext becomes the WardrobeAssetViewModel in
            /// dataRoot and triggers a full Update. A null one only drops the listener and keeps
            /// the previous asset.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            /// <summary>
            /// Forwards ContainerContentChanging for asset tiles and returns -1, the only value the
            /// overload below produces.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            /// <summary>
            /// Releases the asset listener through Recycle, so a reused tile stops tracking the
            /// asset it showed before.
            /// </summary>
            public void ResetTemplate()
            {
                this.Recycle();
            }

            /// <summary>
            /// Phase 0 stores the asset and sets initialized and, as in the module template, leaves
            /// DataContextChanged subscriptions alone. Each phase then pushes the asset's twelve
            /// values with 1 &lt;&lt; phase; for example, phase 3 gives 8.
            /// </summary>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch (phase)
                {
                    case 0:
                        nextPhase = -1;
                        this.SetDataRoot(item);
                        this.initialized = true;
                        break;
                }
                this.Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.WardrobeAssetViewModel>(item), 1 << phase);
            }

            /// <summary>
            /// Detaches from the current asset's PropertyChanged; dataRoot still points at that
            /// asset.
            /// </summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
            }

            /// <summary>
            /// Refreshes from dataRoot only while initialized is false.
            /// </summary>
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Writes all twelve asset values with NOT_PHASED and marks the bindings initialized.
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            /// <summary>
            /// After this, asset changes no longer reach the tile until Initialize or Update runs
            /// and subscribes again through Update_.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            /// <summary>
            /// Throws ArgumentException for any id.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Drops the listener, then stores a non-null root as WardrobeAssetViewModel and
            /// returns true; null returns false and keeps the old asset.
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.WardrobeAssetViewModel>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Moves the listener to the asset, then hands on the twelve values in alphabetical
            /// order, so Thumbnail is written just before ThumbnailVisibility. A null asset writes
            /// nothing.
            /// </summary>
            private void Update_(global::TELNELIN.App.ViewModels.WardrobeAssetViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    this.Update_ApplyBaseVisibility(obj.ApplyBaseVisibility, phase);
                    this.Update_CannotAutoSetupBadgeVisibility(obj.CannotAutoSetupBadgeVisibility, phase);
                    this.Update_ChooseVersionVisibility(obj.ChooseVersionVisibility, phase);
                    this.Update_CorruptBadgeVisibility(obj.CorruptBadgeVisibility, phase);
                    this.Update_CurrentBaseVisibility(obj.CurrentBaseVisibility, phase);
                    this.Update_LegacySdk2BadgeVisibility(obj.LegacySdk2BadgeVisibility, phase);
                    this.Update_MissingBadgeVisibility(obj.MissingBadgeVisibility, phase);
                    this.Update_NeedsMaterialsBadgeVisibility(obj.NeedsMaterialsBadgeVisibility, phase);
                    this.Update_PlaceholderVisibility(obj.PlaceholderVisibility, phase);
                    this.Update_RemoveBaseVisibility(obj.RemoveBaseVisibility, phase);
                    this.Update_Thumbnail(obj.Thumbnail, phase);
                    this.Update_ThumbnailVisibility(obj.ThumbnailVisibility, phase);
                }
            }
            private partial class StudioPage_obj536_BindingsTracking
            {
                /// <summary>
                /// Releasing means tracking null, so the asset tracker ends with no subscription
                /// and no cached asset.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_(null);
                }
            }
        }

        private partial class StudioPage_obj216_Bindings
        {
            /// <summary>
            /// Connects the test menu item template. Id 216 is the root and is held in a
            /// WeakReference. Ids 217 to 235 are held strongly: a ToggleButton at 218, a RangeBase
            /// at 224, a FontIcon at 233, five Images (222, 227, 229, 231, 234) each followed by a
            /// TextBlock, and UIElements for the rest. Other ids are ignored.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    case 216:
                        // Held weakly so the bindings do not keep the root alive. ProcessBindings
                        // reads its Target to unhook DataContextChanged.
                        this.obj216 = new global::System.WeakReference(target);
                        break;
                    case 217:
                        this.obj217 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 218:
                        this.obj218 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                        break;
                    case 219:
                        this.obj219 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 220:
                        this.obj220 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 221:
                        this.obj221 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 222:
                        this.obj222 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        break;
                    case 223:
                        this.obj223 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 224:
                        this.obj224 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 225:
                        this.obj225 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 226:
                        this.obj226 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 227:
                        this.obj227 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        break;
                    case 228:
                        this.obj228 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 229:
                        this.obj229 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        break;
                    case 230:
                        this.obj230 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 231:
                        this.obj231 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        break;
                    case 232:
                        this.obj232 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 233:
                        this.obj233 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 234:
                        this.obj234 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                        break;
                    case 235:
                        this.obj235 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Null for every id: the test menu item template offers no connector.
            /// </summary>
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }

            /// <summary>
            /// Until ProcessBindings unhooks it, a non-null DataContext on the test item root
            /// replaces dataRoot through SetDataRoot and triggers Update, while a null one skips
            /// Update.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (this.SetDataRoot(args.NewValue))
                {
                    this.Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            /// <summary>
            /// Same adapter as in the other templates, used for test menu rows; the answer is
            /// always -1.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                this.ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            /// <summary>
            /// Before reuse, only the test item's listener is released, through Recycle.
            /// </summary>
            public void ResetTemplate()
            {
                this.Recycle();
            }

            /// <summary>
            /// Phase 0 stores the TestMenuItemViewModel, removes the root's DataContextChanged
            /// handler once, and sets initialized. Every phase then pushes the item's values with 1
            /// &lt;&lt; phase. Example: a list's phase 0 gives mask 1 and its phase 1 gives mask 2.
            /// </summary>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch (phase)
                {
                    case 0:
                        nextPhase = -1;
                        this.SetDataRoot(item);
                        // Checked and set before the lookup, so even a root that has already been
                        // collected counts as handled, and later passes go straight to setting
                        // initialized.
                        if (!this.removedDataContextHandler)
                        {
                            this.removedDataContextHandler = true;
                            // Target is null once the root has been collected; in that case
                            // nothing is unsubscribed.
                            global::Microsoft.UI.Xaml.FrameworkElement rootElement = this.obj216.Target as global::Microsoft.UI.Xaml.FrameworkElement;
                            if (rootElement != null)
                            {
                                rootElement.DataContextChanged -= this.DataContextChangedHandler;
                            }
                        }
                        this.initialized = true;
                        break;
                }
                this.Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.TestMenuItemViewModel>(item), 1 << phase);
            }

            /// <summary>
            /// Unsubscribes from the test item the tracker holds, so a reused row stops reacting to
            /// it.
            /// </summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
            }

            /// <summary>
            /// Returns without work while initialized is true.
            /// </summary>
            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Full test item refresh from dataRoot with NOT_PHASED; initialized becomes true
            /// afterwards.
            /// </summary>
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            /// <summary>
            /// Ends live tracking and clears initialized; dataRoot remains for the next refresh.
            /// </summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            /// <summary>
            /// Any connection id ends in ArgumentException.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Starts false and is set by the first phase-0 pass, whether or not the root could
            /// still be reached. Nothing here resets it, so the handler is removed at most once per
            /// bindings object.
            /// </summary>
            private bool removedDataContextHandler = false;
        }

        private partial class StudioPage_obj339_Bindings
        {
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }
        }

        private partial class StudioPage_obj362_Bindings
        {
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }
        }

        private partial class StudioPage_obj467_Bindings
        {
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }
        }

        private partial class StudioPage_obj496_Bindings
        {
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }
            /// <summary>
            /// Tracks one CustomizeBlendshapeOutfitGroupViewModel for its bindings. As with the
            /// step tracker, the group reaches this object through the handler delegate while the
            /// bindings are reached only weakly, so a group that lives on does not hold its
            /// bindings alive.
            /// </summary>
            private class StudioPage_obj496_BindingsTracking
            {
                /// <summary>
                /// Null after the bindings are found collected; from then on every lookup yields
                /// null at once.
                /// </summary>
                private global::System.WeakReference<StudioPage_obj496_Bindings> weakRefToBindingObj;

                public StudioPage_obj496_BindingsTracking(StudioPage_obj496_Bindings obj)
                {
                    this.weakRefToBindingObj = new global::System.WeakReference<StudioPage_obj496_Bindings>(obj);
                }

                /// <summary>
                /// Resolves the bindings. When it first finds them gone, it clears the reference
                /// and unsubscribes from the group, so later group notifications stop arriving
                /// here.
                /// </summary>
                public StudioPage_obj496_Bindings TryGetBindingObject()
                {
                    StudioPage_obj496_Bindings bindingObject = null;
                    if (this.weakRefToBindingObj != null)
                    {
                        this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            this.weakRefToBindingObj = null;
                            this.ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                /// <summary>
                /// Switching to null releases the group subscription through the same path that
                /// replaces it.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_(null);
                }

                /// <summary>
                /// The group currently subscribed to, or null.
                /// </summary>
                private global::TELNELIN.App.ViewModels.CustomizeBlendshapeOutfitGroupViewModel cache_;

                /// <summary>
                /// Swaps the subscription from the cached group to obj. Passing the same group
                /// again does nothing, and null only detaches. Example: with group G cached,
                /// passing G leaves one handler on G, while passing H moves it from G to H.
                /// </summary>
                public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.CustomizeBlendshapeOutfitGroupViewModel obj)
                {
                    if (obj != cache_)
                    {
                        if (cache_ != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_).PropertyChanged -= PropertyChanged_;
                            cache_ = null;
                        }
                        if (obj != null)
                        {
                            cache_ = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }

                /// <summary>
                /// Routes group notifications. Nothing happens without live bindings or a sender of
                /// the group type. A null or empty name refreshes Header, Groups and
                /// GroupVisibility together with DATA_CHANGED, one of those three names refreshes
                /// only its own value, and any other name is dropped.
                /// </summary>
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj496_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.CustomizeBlendshapeOutfitGroupViewModel obj)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_Header(obj.Header, DATA_CHANGED);
                            bindings.Update_Groups(obj.Groups, DATA_CHANGED);
                            bindings.Update_GroupVisibility(obj.GroupVisibility, DATA_CHANGED);
                        }
                        else
                        {
                            // Exact, case-sensitive names. Objects inside Groups are not
                            // subscribed here, so changes they raise never reach this switch; only
                            // a new Groups value from the group itself does.
                            switch (propName)
                            {
                                case "Header":
                                    bindings.Update_Header(obj.Header, DATA_CHANGED);
                                    break;
                                case "Groups":
                                    bindings.Update_Groups(obj.Groups, DATA_CHANGED);
                                    break;
                                case "GroupVisibility":
                                    bindings.Update_GroupVisibility(obj.GroupVisibility, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private partial class StudioPage_obj53_Bindings
        {
            /// <summary>
            /// Writes the ToggleSwitch obj56's IsOn back to dataRoot.IsOn. Update sets initialized
            /// only after Update_ has run, so the IsOn written into the switch during the first
            /// fill is not copied back into the model. The guard also blocks writes after
            /// StopTracking and when there is no model.
            /// </summary>
            private void UpdateTwoWay_56_IsOn()
            {
                if (this.initialized && this.dataRoot != null)
                {
                    this.dataRoot.IsOn = this.obj56.IsOn;
                }
            }

            /// <summary>
            /// Copies the combo box obj58's SelectedIndex into dataRoot.SelectedEnumIndex under the
            /// same guard, so the index set on the control during the first fill is not echoed
            /// back. A SelectedIndex of -1, which Selector uses for no selection, is copied as it
            /// is.
            /// </summary>
            private void UpdateTwoWay_58_SelectedIndex()
            {
                if (this.initialized && this.dataRoot != null)
                {
                    this.dataRoot.SelectedEnumIndex = this.obj58.SelectedIndex;
                }
            }
            /// <summary>
            /// Tracks two objects for one control row: the StudioControlViewModel and a
            /// StudioTextureViewModel tracked as Texture, each with its own cache and handler. It
            /// also registers the callbacks that carry control edits back to the model. The
            /// bindings are reached only through a WeakReference.
            /// </summary>
            private class StudioPage_obj53_BindingsTracking
            {
                /// <summary>
                /// Cleared once the bindings are found collected.
                /// </summary>
                private global::System.WeakReference<StudioPage_obj53_Bindings> weakRefToBindingObj;

                public StudioPage_obj53_BindingsTracking(StudioPage_obj53_Bindings obj)
                {
                    this.weakRefToBindingObj = new global::System.WeakReference<StudioPage_obj53_Bindings>(obj);
                }

                /// <summary>
                /// Shared by both PropertyChanged handlers and both two-way callbacks. A collected
                /// bindings object makes it drop the reference and release both subscriptions,
                /// after which all four return without effect.
                /// </summary>
                public StudioPage_obj53_Bindings TryGetBindingObject()
                {
                    StudioPage_obj53_Bindings bindingObject = null;
                    if (this.weakRefToBindingObj != null)
                    {
                        this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            this.weakRefToBindingObj = null;
                            this.ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                /// <summary>
                /// Releases both subscriptions, the control's and its texture's, by tracking null
                /// for each.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_(null);
                    this.UpdateChildListeners_Texture(null);
                }

                /// <summary>
                /// The control view model currently subscribed to, or null.
                /// </summary>
                private global::TELNELIN.App.ViewModels.StudioControlViewModel cache_;

                /// <summary>
                /// Switches the control subscription to obj; the same object does nothing and null
                /// only detaches. The texture subscription is separate and is not touched here.
                /// </summary>
                public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.StudioControlViewModel obj)
                {
                    if (obj != cache_)
                    {
                        if (cache_ != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_).PropertyChanged -= PropertyChanged_;
                            cache_ = null;
                        }
                        if (obj != null)
                        {
                            cache_ = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }

                /// <summary>
                /// Routes control notifications with DATA_CHANGED. A null or empty name refreshes
                /// every bound value in the order listed, a known name refreshes one value, and
                /// unknown names are ignored. Changes raised by the texture object arrive in
                /// PropertyChanged_Texture instead.
                /// </summary>
                public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj53_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.StudioControlViewModel obj)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_Label(obj.Label, DATA_CHANGED);
                            bindings.Update_HasOverride(obj.HasOverride, DATA_CHANGED);
                            bindings.Update_IsOn(obj.IsOn, DATA_CHANGED);
                            bindings.Update_ToggleVisibility(obj.ToggleVisibility, DATA_CHANGED);
                            bindings.Update_ColorVisibility(obj.ColorVisibility, DATA_CHANGED);
                            // EnumOptions is written before SelectedEnumIndex, and Min, Max and
                            // Step before Value. Keep that order if entries are added, since a
                            // selector or range control fed from these can reject an index or
                            // clamp a value that does not yet fit its old items or limits.
                            bindings.Update_EnumOptions(obj.EnumOptions, DATA_CHANGED);
                            bindings.Update_SelectedEnumIndex(obj.SelectedEnumIndex, DATA_CHANGED);
                            bindings.Update_EnumVisibility(obj.EnumVisibility, DATA_CHANGED);
                            bindings.Update_Min(obj.Min, DATA_CHANGED);
                            bindings.Update_Max(obj.Max, DATA_CHANGED);
                            bindings.Update_Step(obj.Step, DATA_CHANGED);
                            bindings.Update_Value(obj.Value, DATA_CHANGED);
                            bindings.Update_RangeVisibility(obj.RangeVisibility, DATA_CHANGED);
                            bindings.Update_TextureVisibility(obj.TextureVisibility, DATA_CHANGED);
                            // This passes the texture object itself. Its inner values, such as
                            // FileName, are refreshed by PropertyChanged_Texture when the texture
                            // raises them.
                            bindings.Update_Texture(obj.Texture, DATA_CHANGED);
                            bindings.Update_AlphaBarWidth(obj.AlphaBarWidth, DATA_CHANGED);
                            bindings.Update_OpaqueColor(obj.OpaqueColor, DATA_CHANGED);
                        }
                        else
                        {
                            // Exact, case-sensitive match. Example: a model raising "Value"
                            // refreshes only Value, so if the same change also moves Min or Max,
                            // the model has to raise those names too for them to update.
                            switch (propName)
                            {
                                case "Label":
                                    bindings.Update_Label(obj.Label, DATA_CHANGED);
                                    break;
                                case "HasOverride":
                                    bindings.Update_HasOverride(obj.HasOverride, DATA_CHANGED);
                                    break;
                                case "IsOn":
                                    bindings.Update_IsOn(obj.IsOn, DATA_CHANGED);
                                    break;
                                case "ToggleVisibility":
                                    bindings.Update_ToggleVisibility(obj.ToggleVisibility, DATA_CHANGED);
                                    break;
                                case "ColorVisibility":
                                    bindings.Update_ColorVisibility(obj.ColorVisibility, DATA_CHANGED);
                                    break;
                                case "EnumOptions":
                                    bindings.Update_EnumOptions(obj.EnumOptions, DATA_CHANGED);
                                    break;
                                case "SelectedEnumIndex":
                                    bindings.Update_SelectedEnumIndex(obj.SelectedEnumIndex, DATA_CHANGED);
                                    break;
                                case "EnumVisibility":
                                    bindings.Update_EnumVisibility(obj.EnumVisibility, DATA_CHANGED);
                                    break;
                                case "Min":
                                    bindings.Update_Min(obj.Min, DATA_CHANGED);
                                    break;
                                case "Max":
                                    bindings.Update_Max(obj.Max, DATA_CHANGED);
                                    break;
                                case "Step":
                                    bindings.Update_Step(obj.Step, DATA_CHANGED);
                                    break;
                                case "Value":
                                    bindings.Update_Value(obj.Value, DATA_CHANGED);
                                    break;
                                case "RangeVisibility":
                                    bindings.Update_RangeVisibility(obj.RangeVisibility, DATA_CHANGED);
                                    break;
                                case "TextureVisibility":
                                    bindings.Update_TextureVisibility(obj.TextureVisibility, DATA_CHANGED);
                                    break;
                                case "Texture":
                                    bindings.Update_Texture(obj.Texture, DATA_CHANGED);
                                    break;
                                case "AlphaBarWidth":
                                    bindings.Update_AlphaBarWidth(obj.AlphaBarWidth, DATA_CHANGED);
                                    break;
                                case "OpaqueColor":
                                    bindings.Update_OpaqueColor(obj.OpaqueColor, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// The texture object currently subscribed to, or null. It is kept apart from
                /// cache_ so that swapping the texture does not disturb the control's own
                /// subscription.
                /// </summary>
                private global::TELNELIN.App.ViewModels.StudioTextureViewModel cache_Texture;

                /// <summary>
                /// Moves the texture subscription to obj by the same rules as the control's: the
                /// same object is a no-op, and null detaches.
                /// </summary>
                public void UpdateChildListeners_Texture(global::TELNELIN.App.ViewModels.StudioTextureViewModel obj)
                {
                    if (obj != cache_Texture)
                    {
                        if (cache_Texture != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Texture).PropertyChanged -= PropertyChanged_Texture;
                            cache_Texture = null;
                        }
                        if (obj != null)
                        {
                            cache_Texture = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Texture;
                        }
                    }
                }

                /// <summary>
                /// Routes texture notifications to the Update_Texture_ methods with DATA_CHANGED.
                /// Missing bindings, a sender of another type, or an unknown name produce no
                /// update, and an empty or null name refreshes all five texture values.
                /// </summary>
                public void PropertyChanged_Texture(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj53_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.StudioTextureViewModel obj)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_Texture_ClearVisibility(obj.ClearVisibility, DATA_CHANGED);
                            bindings.Update_Texture_ResetVisibility(obj.ResetVisibility, DATA_CHANGED);
                            bindings.Update_Texture_FileName(obj.FileName, DATA_CHANGED);
                            bindings.Update_Texture_EmptyVisibility(obj.EmptyVisibility, DATA_CHANGED);
                            bindings.Update_Texture_Thumbnail(obj.Thumbnail, DATA_CHANGED);
                        }
                        else
                        {
                            // Example: the texture raises "FileName", so only
                            // Update_Texture_FileName runs; Thumbnail and EmptyVisibility are
                            // updated only if their own names are raised as well.
                            switch (propName)
                            {
                                case "ClearVisibility":
                                    bindings.Update_Texture_ClearVisibility(obj.ClearVisibility, DATA_CHANGED);
                                    break;
                                case "ResetVisibility":
                                    bindings.Update_Texture_ResetVisibility(obj.ResetVisibility, DATA_CHANGED);
                                    break;
                                case "FileName":
                                    bindings.Update_Texture_FileName(obj.FileName, DATA_CHANGED);
                                    break;
                                case "EmptyVisibility":
                                    bindings.Update_Texture_EmptyVisibility(obj.EmptyVisibility, DATA_CHANGED);
                                    break;
                                case "Thumbnail":
                                    bindings.Update_Texture_Thumbnail(obj.Thumbnail, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Registers a dependency-property callback on ToggleSwitch.IsOnProperty. Each IsOn
                /// change, whether from the user or from a value written by the bindings, resolves
                /// the bindings weakly and calls UpdateTwoWay_56_IsOn. The token
                /// RegisterPropertyChangedCallback returns is not stored, so the callback stays on
                /// the switch; once the bindings are collected it finds null and does nothing.
                /// </summary>
                public void RegisterTwoWayListener_56(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) =>
                    {
                        // The lambda captures only this tracker, not the bindings, so the switch's
                        // callback does not keep the bindings alive.
                        StudioPage_obj53_Bindings bindings = this.TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_56_IsOn();
                        }
                    });
                }

                /// <summary>
                /// Same pattern for the ScrollSafeComboBox, watching
                /// Selector.SelectedIndexProperty. Every index change calls
                /// UpdateTwoWay_58_SelectedIndex while the bindings are alive.
                /// </summary>
                public void RegisterTwoWayListener_58(global::TELNELIN.App.Controls.ScrollSafeComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop) =>
                    {
                        // Looked up on every change, so after the bindings are collected the combo
                        // box's index changes do nothing here.
                        StudioPage_obj53_Bindings bindings = this.TryGetBindingObject();
                        if (bindings != null)
                        {
                            bindings.UpdateTwoWay_58_SelectedIndex();
                        }
                    });
                }
            }
        }

        private partial class StudioPage_obj1_Bindings
        {
            /// <summary>
            /// Connects the elements handled by the obj1 bindings. Ids run from 129 to 678 with
            /// gaps, and each id is cast to one fixed type. Examples: thirteen TeachingTips at 136
            /// to 148, eight Expanders at 245 to 252, and four SolidColorBrushes at 591 to 594,
            /// alongside InfoBars, ProgressRings, Selectors, RangeBases, ToggleSwitches, TextBoxes
            /// and TextBlocks. Ids in the gaps fall to default and are ignored.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch (connectionId)
                {
                    case 129:
                        this.obj129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 130:
                        this.obj130 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 131:
                        this.obj131 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 132:
                        this.obj132 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 133:
                        this.obj133 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 136:
                        this.obj136 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 137:
                        this.obj137 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 138:
                        this.obj138 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 139:
                        this.obj139 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 140:
                        this.obj140 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 141:
                        this.obj141 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 142:
                        this.obj142 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 143:
                        this.obj143 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 144:
                        this.obj144 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 145:
                        this.obj145 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 146:
                        this.obj146 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 147:
                        this.obj147 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 148:
                        this.obj148 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TeachingTip>(target);
                        break;
                    case 155:
                        this.obj155 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 156:
                        this.obj156 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 160:
                        this.obj160 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 161:
                        this.obj161 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    case 162:
                        this.obj162 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 163:
                        this.obj163 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 166:
                        this.obj166 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 167:
                        this.obj167 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 168:
                        this.obj168 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 169:
                        this.obj169 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 170:
                        this.obj170 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 171:
                        this.obj171 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 172:
                        this.obj172 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 198:
                        this.obj198 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 207:
                        this.obj207 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 208:
                        this.obj208 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 209:
                        this.obj209 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 210:
                        this.obj210 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 211:
                        this.obj211 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 212:
                        this.obj212 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.Selector>(target);
                        break;
                    case 213:
                        this.obj213 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.Selector>(target);
                        break;
                    case 214:
                        this.obj214 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        break;
                    case 236:
                        this.obj236 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 237:
                        this.obj237 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 238:
                        this.obj238 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 239:
                        this.obj239 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 240:
                        this.obj240 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 241:
                        this.obj241 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 242:
                        this.obj242 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 243:
                        this.obj243 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 244:
                        this.obj244 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 245:
                        this.obj245 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 246:
                        this.obj246 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 247:
                        this.obj247 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 248:
                        this.obj248 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 249:
                        this.obj249 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 250:
                        this.obj250 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 251:
                        this.obj251 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 252:
                        this.obj252 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                        break;
                    case 253:
                        this.obj253 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 254:
                        this.obj254 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 255:
                        this.obj255 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 256:
                        this.obj256 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 257:
                        this.obj257 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.Selector>(target);
                        break;
                    case 258:
                        this.obj258 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>(target);
                        break;
                    case 259:
                        this.obj259 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 260:
                        this.obj260 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 261:
                        this.obj261 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 262:
                        this.obj262 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 263:
                        this.obj263 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 264:
                        this.obj264 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 265:
                        this.obj265 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        break;
                    case 268:
                        this.obj268 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 269:
                        this.obj269 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 270:
                        this.obj270 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 271:
                        this.obj271 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 272:
                        this.obj272 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 273:
                        this.obj273 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 274:
                        this.obj274 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 275:
                        this.obj275 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 276:
                        this.obj276 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 277:
                        this.obj277 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 278:
                        this.obj278 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 279:
                        this.obj279 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 280:
                        this.obj280 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    // The ids jump from 280 to 504 here; any id between them reaches default and
                    // stores nothing.
                    case 504:
                        this.obj504 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 505:
                        this.obj505 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 506:
                        this.obj506 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 507:
                        this.obj507 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 508:
                        this.obj508 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 509:
                        this.obj509 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                        break;
                    case 510:
                        this.obj510 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 511:
                        this.obj511 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    case 512:
                        this.obj512 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 515:
                        this.obj515 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 516:
                        this.obj516 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ContentControl>(target);
                        break;
                    case 520:
                        this.obj520 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 522:
                        this.obj522 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 534:
                        this.obj534 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 555:
                        this.obj555 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 569:
                        this.obj569 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        break;
                    case 572:
                        this.obj572 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 573:
                        this.obj573 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 574:
                        this.obj574 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 575:
                        this.obj575 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 576:
                        this.obj576 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 577:
                        this.obj577 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 578:
                        this.obj578 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 579:
                        this.obj579 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 580:
                        this.obj580 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 581:
                        this.obj581 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.Selector>(target);
                        break;
                    case 582:
                        this.obj582 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 583:
                        this.obj583 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 584:
                        this.obj584 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 585:
                        this.obj585 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                        break;
                    case 586:
                        this.obj586 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase>(target);
                        break;
                    case 587:
                        this.obj587 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 588:
                        this.obj588 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 589:
                        this.obj589 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 590:
                        this.obj590 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 591:
                        // Ids 591 to 594 are stored as brushes, not UIElements, so whatever these
                        // bindings set on them goes to the brush object itself.
                        this.obj591 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.SolidColorBrush>(target);
                        break;
                    case 592:
                        this.obj592 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.SolidColorBrush>(target);
                        break;
                    case 593:
                        this.obj593 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.SolidColorBrush>(target);
                        break;
                    case 594:
                        this.obj594 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Media.SolidColorBrush>(target);
                        break;
                    case 599:
                        this.obj599 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 601:
                        this.obj601 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 602:
                        this.obj602 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 603:
                        this.obj603 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 604:
                        this.obj604 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 605:
                        this.obj605 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 607:
                        this.obj607 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        break;
                    case 645:
                        this.obj645 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        break;
                    case 647:
                        this.obj647 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 648:
                        this.obj648 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 650:
                        this.obj650 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 651:
                        this.obj651 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    case 652:
                        this.obj652 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 654:
                        this.obj654 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 655:
                        this.obj655 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 656:
                        this.obj656 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                        break;
                    case 663:
                        this.obj663 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    case 664:
                        this.obj664 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 668:
                        this.obj668 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    case 669:
                        this.obj669 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 670:
                        this.obj670 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 671:
                        this.obj671 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 672:
                        this.obj672 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 673:
                        this.obj673 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 674:
                        this.obj674 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Control>(target);
                        break;
                    case 675:
                        this.obj675 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    case 676:
                        this.obj676 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    case 677:
                        this.obj677 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 678:
                        this.obj678 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.UIElement>(target);
                        break;
                    default:
                        break;
                }
            }
            private partial class StudioPage_obj1_BindingsTracking
            {
                /// <summary>
                /// Releases all five subscriptions held for the obj1 bindings by tracking null for
                /// each: the PreviewViewModel, the WardrobeLibraryViewModel, the Abilities object,
                /// the TransformViewModel and the HistoryViewModel.
                /// </summary>
                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_Vm(null);
                    this.UpdateChildListeners_Library(null);
                    this.UpdateChildListeners_Abilities(null);
                    this.UpdateChildListeners_Transform(null);
                    this.UpdateChildListeners_History(null);
                }

                /// <summary>
                /// The PreviewViewModel currently subscribed to, or null.
                /// </summary>
                private global::TELNELIN.App.ViewModels.PreviewViewModel cache_Vm;

                /// <summary>
                /// Switches the preview subscription to obj. The same object is a no-op, null only
                /// detaches, and the four other subscriptions are not affected.
                /// </summary>
                public void UpdateChildListeners_Vm(global::TELNELIN.App.ViewModels.PreviewViewModel obj)
                {
                    if (obj != cache_Vm)
                    {
                        if (cache_Vm != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Vm).PropertyChanged -= PropertyChanged_Vm;
                            cache_Vm = null;
                        }
                        if (obj != null)
                        {
                            cache_Vm = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Vm;
                        }
                    }
                }

                /// <summary>
                /// Routes preview notifications with DATA_CHANGED. Without live bindings or a
                /// PreviewViewModel sender, nothing happens. A null or empty name refreshes every
                /// listed preview value in order, a known name refreshes just that value, and
                /// unknown names are ignored.
                /// </summary>
                public void PropertyChanged_Vm(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj1_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.PreviewViewModel obj)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_Vm_IsStreaming(obj.IsStreaming, DATA_CHANGED);
                            bindings.Update_Vm_StartVisibility(obj.StartVisibility, DATA_CHANGED);
                            bindings.Update_Vm_CompileOfferVisibility(obj.CompileOfferVisibility, DATA_CHANGED);
                            bindings.Update_Vm_RetryOfferVisibility(obj.RetryOfferVisibility, DATA_CHANGED);
                            bindings.Update_Vm_RecoveryOverlayVisibility(obj.RecoveryOverlayVisibility, DATA_CHANGED);
                            bindings.Update_Vm_ControlsVisibility(obj.ControlsVisibility, DATA_CHANGED);
                            bindings.Update_Vm_DiagnosticsText(obj.DiagnosticsText, DATA_CHANGED);
                            bindings.Update_Vm_TestWhyNot(obj.TestWhyNot, DATA_CHANGED);
                            bindings.Update_Vm_TestButtonVisibility(obj.TestButtonVisibility, DATA_CHANGED);
                            bindings.Update_Vm_TestStartErrorText(obj.TestStartErrorText, DATA_CHANGED);
                            bindings.Update_Vm_TestStartErrorVisibility(obj.TestStartErrorVisibility, DATA_CHANGED);
                            bindings.Update_Vm_TestStartCancelVisibility(obj.TestStartCancelVisibility, DATA_CHANGED);
                            bindings.Update_Vm_BusyWhyNot(obj.BusyWhyNot, DATA_CHANGED);
                            bindings.Update_Vm_ExitTestButtonVisibility(obj.ExitTestButtonVisibility, DATA_CHANGED);
                            bindings.Update_Vm_TestPanelVisibility(obj.TestPanelVisibility, DATA_CHANGED);
                            // GestureNames is refreshed before LeftGestureIndex and
                            // RightGestureIndex, a list ahead of the indexes into it. Keep that
                            // order if entries move, since a selector handed an index beyond its
                            // current items can drop it.
                            bindings.Update_Vm_GestureNames(obj.GestureNames, DATA_CHANGED);
                            bindings.Update_Vm_LeftGestureIndex(obj.LeftGestureIndex, DATA_CHANGED);
                            bindings.Update_Vm_RightGestureIndex(obj.RightGestureIndex, DATA_CHANGED);
                            bindings.Update_Vm_TestMenuItems(obj.TestMenuItems, DATA_CHANGED);
                            bindings.Update_Vm_TestStartWardrobeVisibility(obj.TestStartWardrobeVisibility, DATA_CHANGED);
                            // Customize passes the nested object itself. This handler is attached
                            // only to the preview model, so changes raised by that nested object
                            // do not come through here.
                            bindings.Update_Vm_Customize(obj.Customize, DATA_CHANGED);
                            bindings.Update_Vm_PlayModeNoticeOpen(obj.PlayModeNoticeOpen, DATA_CHANGED);
                            bindings.Update_Vm_PlayModeNoticeText(obj.PlayModeNoticeText, DATA_CHANGED);
                            bindings.Update_Vm_PlayModeStopVisibility(obj.PlayModeStopVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightSceneMode(obj.LightSceneMode, DATA_CHANGED);
                            bindings.Update_Vm_LightCustomVisibility(obj.LightCustomVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightWorldIndex(obj.LightWorldIndex, DATA_CHANGED);
                            bindings.Update_Vm_LightBaked(obj.LightBaked, DATA_CHANGED);
                            bindings.Update_Vm_LightBakedSwitchVisibility(obj.LightBakedSwitchVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightBakedNoteVisibility(obj.LightBakedNoteVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightColorWheelVisibility(obj.LightColorWheelVisibility, DATA_CHANGED);
                            bindings.Update_Vm_Backdrops(obj.Backdrops, DATA_CHANGED);
                            bindings.Update_Vm_LightBackgroundVisibility(obj.LightBackgroundVisibility, DATA_CHANGED);
                            bindings.Update_Vm_PostFxOffNoteVisibility(obj.PostFxOffNoteVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightVolumesNoteVisibility(obj.LightVolumesNoteVisibility, DATA_CHANGED);
                            bindings.Update_Vm_PostProcessingNoteVisibility(obj.PostProcessingNoteVisibility, DATA_CHANGED);
                            bindings.Update_Vm_BakedUnavailableNoteVisibility(obj.BakedUnavailableNoteVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightKeyAmbientVisibility(obj.LightKeyAmbientVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightWorldLights(obj.LightWorldLights, DATA_CHANGED);
                            bindings.Update_Vm_LightWorldLightsVisibility(obj.LightWorldLightsVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightEffectsOn(obj.LightEffectsOn, DATA_CHANGED);
                            bindings.Update_Vm_LightBloom(obj.LightBloom, DATA_CHANGED);
                            bindings.Update_Vm_LightEffectsWhyNot(obj.LightEffectsWhyNot, DATA_CHANGED);
                            bindings.Update_Vm_LightBloomThreshold(obj.LightBloomThreshold, DATA_CHANGED);
                            bindings.Update_Vm_LightToneIndex(obj.LightToneIndex, DATA_CHANGED);
                            bindings.Update_Vm_LightKeyYaw(obj.LightKeyYaw, DATA_CHANGED);
                            bindings.Update_Vm_LightKeyPitch(obj.LightKeyPitch, DATA_CHANGED);
                            bindings.Update_Vm_LightKeyIntensity(obj.LightKeyIntensity, DATA_CHANGED);
                            bindings.Update_Vm_LightKeyShadows(obj.LightKeyShadows, DATA_CHANGED);
                            bindings.Update_Vm_LightAmbientIntensity(obj.LightAmbientIntensity, DATA_CHANGED);
                            bindings.Update_Vm_LightAmbientGround(obj.LightAmbientGround, DATA_CHANGED);
                            bindings.Update_Vm_LightAmbientSky(obj.LightAmbientSky, DATA_CHANGED);
                            bindings.Update_Vm_LightKeyColor(obj.LightKeyColor, DATA_CHANGED);
                            bindings.Update_Vm_BackdropColor(obj.BackdropColor, DATA_CHANGED);
                            bindings.Update_Vm_LightingSaveWhyNot(obj.LightingSaveWhyNot, DATA_CHANGED);
                            bindings.Update_Vm_LightSaveVisibility(obj.LightSaveVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightingRevertWhyNot(obj.LightingRevertWhyNot, DATA_CHANGED);
                            bindings.Update_Vm_LightingPresetName(obj.LightingPresetName, DATA_CHANGED);
                            bindings.Update_Vm_LightingDirtyVisibility(obj.LightingDirtyVisibility, DATA_CHANGED);
                            bindings.Update_Vm_LightingPresets(obj.LightingPresets, DATA_CHANGED);
                            bindings.Update_Vm_IsRecovering(obj.IsRecovering, DATA_CHANGED);
                            bindings.Update_Vm_StatusText(obj.StatusText, DATA_CHANGED);
                            bindings.Update_Vm_CompileOfferText(obj.CompileOfferText, DATA_CHANGED);
                            bindings.Update_Vm_CompileRemoveVisibility(obj.CompileRemoveVisibility, DATA_CHANGED);
                            bindings.Update_Vm_CompileRepairVisibility(obj.CompileRepairVisibility, DATA_CHANGED);
                            bindings.Update_Vm_CompileTakeOffVisibility(obj.CompileTakeOffVisibility, DATA_CHANGED);
                            bindings.Update_Vm_CompileShowVisibility(obj.CompileShowVisibility, DATA_CHANGED);
                            bindings.Update_Vm_IsBusy(obj.IsBusy, DATA_CHANGED);
                            bindings.Update_Vm_NotPreviewableHintVisibility(obj.NotPreviewableHintVisibility, DATA_CHANGED);
                        }
                        else
                        {
                            // Case-sensitive match on the raised name. A property name shared with
                            // another view model, such as IsBusy or StatusText, is told apart by
                            // which handler received the event: IsBusy raised by the preview
                            // reaches Update_Vm_IsBusy, never Update_Library_IsBusy.
                            switch (propName)
                            {
                                case "IsStreaming":
                                    bindings.Update_Vm_IsStreaming(obj.IsStreaming, DATA_CHANGED);
                                    break;
                                case "StartVisibility":
                                    bindings.Update_Vm_StartVisibility(obj.StartVisibility, DATA_CHANGED);
                                    break;
                                case "CompileOfferVisibility":
                                    bindings.Update_Vm_CompileOfferVisibility(obj.CompileOfferVisibility, DATA_CHANGED);
                                    break;
                                case "RetryOfferVisibility":
                                    bindings.Update_Vm_RetryOfferVisibility(obj.RetryOfferVisibility, DATA_CHANGED);
                                    break;
                                case "RecoveryOverlayVisibility":
                                    bindings.Update_Vm_RecoveryOverlayVisibility(obj.RecoveryOverlayVisibility, DATA_CHANGED);
                                    break;
                                case "ControlsVisibility":
                                    bindings.Update_Vm_ControlsVisibility(obj.ControlsVisibility, DATA_CHANGED);
                                    break;
                                case "DiagnosticsText":
                                    bindings.Update_Vm_DiagnosticsText(obj.DiagnosticsText, DATA_CHANGED);
                                    break;
                                case "TestWhyNot":
                                    bindings.Update_Vm_TestWhyNot(obj.TestWhyNot, DATA_CHANGED);
                                    break;
                                case "TestButtonVisibility":
                                    bindings.Update_Vm_TestButtonVisibility(obj.TestButtonVisibility, DATA_CHANGED);
                                    break;
                                case "TestStartErrorText":
                                    bindings.Update_Vm_TestStartErrorText(obj.TestStartErrorText, DATA_CHANGED);
                                    break;
                                case "TestStartErrorVisibility":
                                    bindings.Update_Vm_TestStartErrorVisibility(obj.TestStartErrorVisibility, DATA_CHANGED);
                                    break;
                                case "TestStartCancelVisibility":
                                    bindings.Update_Vm_TestStartCancelVisibility(obj.TestStartCancelVisibility, DATA_CHANGED);
                                    break;
                                case "BusyWhyNot":
                                    bindings.Update_Vm_BusyWhyNot(obj.BusyWhyNot, DATA_CHANGED);
                                    break;
                                case "ExitTestButtonVisibility":
                                    bindings.Update_Vm_ExitTestButtonVisibility(obj.ExitTestButtonVisibility, DATA_CHANGED);
                                    break;
                                case "TestPanelVisibility":
                                    bindings.Update_Vm_TestPanelVisibility(obj.TestPanelVisibility, DATA_CHANGED);
                                    break;
                                // Replacing GestureNames refreshes the list alone.
                                // LeftGestureIndex and RightGestureIndex are rewritten only when
                                // their own names are raised or on a full refresh.
                                case "GestureNames":
                                    bindings.Update_Vm_GestureNames(obj.GestureNames, DATA_CHANGED);
                                    break;
                                case "LeftGestureIndex":
                                    bindings.Update_Vm_LeftGestureIndex(obj.LeftGestureIndex, DATA_CHANGED);
                                    break;
                                case "RightGestureIndex":
                                    bindings.Update_Vm_RightGestureIndex(obj.RightGestureIndex, DATA_CHANGED);
                                    break;
                                case "TestMenuItems":
                                    bindings.Update_Vm_TestMenuItems(obj.TestMenuItems, DATA_CHANGED);
                                    break;
                                case "TestStartWardrobeVisibility":
                                    bindings.Update_Vm_TestStartWardrobeVisibility(obj.TestStartWardrobeVisibility, DATA_CHANGED);
                                    break;
                                case "Customize":
                                    bindings.Update_Vm_Customize(obj.Customize, DATA_CHANGED);
                                    break;
                                case "PlayModeNoticeOpen":
                                    bindings.Update_Vm_PlayModeNoticeOpen(obj.PlayModeNoticeOpen, DATA_CHANGED);
                                    break;
                                case "PlayModeNoticeText":
                                    bindings.Update_Vm_PlayModeNoticeText(obj.PlayModeNoticeText, DATA_CHANGED);
                                    break;
                                case "PlayModeStopVisibility":
                                    bindings.Update_Vm_PlayModeStopVisibility(obj.PlayModeStopVisibility, DATA_CHANGED);
                                    break;
                                // Only LightSceneMode is refreshed. Values such as
                                // LightCustomVisibility update only when the model raises their
                                // own names as well.
                                case "LightSceneMode":
                                    bindings.Update_Vm_LightSceneMode(obj.LightSceneMode, DATA_CHANGED);
                                    break;
                                case "LightCustomVisibility":
                                    bindings.Update_Vm_LightCustomVisibility(obj.LightCustomVisibility, DATA_CHANGED);
                                    break;
                                case "LightWorldIndex":
                                    bindings.Update_Vm_LightWorldIndex(obj.LightWorldIndex, DATA_CHANGED);
                                    break;
                                case "LightBaked":
                                    bindings.Update_Vm_LightBaked(obj.LightBaked, DATA_CHANGED);
                                    break;
                                case "LightBakedSwitchVisibility":
                                    bindings.Update_Vm_LightBakedSwitchVisibility(obj.LightBakedSwitchVisibility, DATA_CHANGED);
                                    break;
                                case "LightBakedNoteVisibility":
                                    bindings.Update_Vm_LightBakedNoteVisibility(obj.LightBakedNoteVisibility, DATA_CHANGED);
                                    break;
                                case "LightColorWheelVisibility":
                                    bindings.Update_Vm_LightColorWheelVisibility(obj.LightColorWheelVisibility, DATA_CHANGED);
                                    break;
                                case "Backdrops":
                                    bindings.Update_Vm_Backdrops(obj.Backdrops, DATA_CHANGED);
                                    break;
                                case "LightBackgroundVisibility":
                                    bindings.Update_Vm_LightBackgroundVisibility(obj.LightBackgroundVisibility, DATA_CHANGED);
                                    break;
                                case "PostFxOffNoteVisibility":
                                    bindings.Update_Vm_PostFxOffNoteVisibility(obj.PostFxOffNoteVisibility, DATA_CHANGED);
                                    break;
                                case "LightVolumesNoteVisibility":
                                    bindings.Update_Vm_LightVolumesNoteVisibility(obj.LightVolumesNoteVisibility, DATA_CHANGED);
                                    break;
                                case "PostProcessingNoteVisibility":
                                    bindings.Update_Vm_PostProcessingNoteVisibility(obj.PostProcessingNoteVisibility, DATA_CHANGED);
                                    break;
                                case "BakedUnavailableNoteVisibility":
                                    bindings.Update_Vm_BakedUnavailableNoteVisibility(obj.BakedUnavailableNoteVisibility, DATA_CHANGED);
                                    break;
                                case "LightKeyAmbientVisibility":
                                    bindings.Update_Vm_LightKeyAmbientVisibility(obj.LightKeyAmbientVisibility, DATA_CHANGED);
                                    break;
                                case "LightWorldLights":
                                    bindings.Update_Vm_LightWorldLights(obj.LightWorldLights, DATA_CHANGED);
                                    break;
                                case "LightWorldLightsVisibility":
                                    bindings.Update_Vm_LightWorldLightsVisibility(obj.LightWorldLightsVisibility, DATA_CHANGED);
                                    break;
                                case "LightEffectsOn":
                                    bindings.Update_Vm_LightEffectsOn(obj.LightEffectsOn, DATA_CHANGED);
                                    break;
                                case "LightBloom":
                                    bindings.Update_Vm_LightBloom(obj.LightBloom, DATA_CHANGED);
                                    break;
                                case "LightEffectsWhyNot":
                                    bindings.Update_Vm_LightEffectsWhyNot(obj.LightEffectsWhyNot, DATA_CHANGED);
                                    break;
                                case "LightBloomThreshold":
                                    bindings.Update_Vm_LightBloomThreshold(obj.LightBloomThreshold, DATA_CHANGED);
                                    break;
                                case "LightToneIndex":
                                    bindings.Update_Vm_LightToneIndex(obj.LightToneIndex, DATA_CHANGED);
                                    break;
                                case "LightKeyYaw":
                                    bindings.Update_Vm_LightKeyYaw(obj.LightKeyYaw, DATA_CHANGED);
                                    break;
                                case "LightKeyPitch":
                                    bindings.Update_Vm_LightKeyPitch(obj.LightKeyPitch, DATA_CHANGED);
                                    break;
                                case "LightKeyIntensity":
                                    bindings.Update_Vm_LightKeyIntensity(obj.LightKeyIntensity, DATA_CHANGED);
                                    break;
                                case "LightKeyShadows":
                                    bindings.Update_Vm_LightKeyShadows(obj.LightKeyShadows, DATA_CHANGED);
                                    break;
                                case "LightAmbientIntensity":
                                    bindings.Update_Vm_LightAmbientIntensity(obj.LightAmbientIntensity, DATA_CHANGED);
                                    break;
                                case "LightAmbientGround":
                                    bindings.Update_Vm_LightAmbientGround(obj.LightAmbientGround, DATA_CHANGED);
                                    break;
                                case "LightAmbientSky":
                                    bindings.Update_Vm_LightAmbientSky(obj.LightAmbientSky, DATA_CHANGED);
                                    break;
                                case "LightKeyColor":
                                    bindings.Update_Vm_LightKeyColor(obj.LightKeyColor, DATA_CHANGED);
                                    break;
                                case "BackdropColor":
                                    bindings.Update_Vm_BackdropColor(obj.BackdropColor, DATA_CHANGED);
                                    break;
                                case "LightingSaveWhyNot":
                                    bindings.Update_Vm_LightingSaveWhyNot(obj.LightingSaveWhyNot, DATA_CHANGED);
                                    break;
                                case "LightSaveVisibility":
                                    bindings.Update_Vm_LightSaveVisibility(obj.LightSaveVisibility, DATA_CHANGED);
                                    break;
                                case "LightingRevertWhyNot":
                                    bindings.Update_Vm_LightingRevertWhyNot(obj.LightingRevertWhyNot, DATA_CHANGED);
                                    break;
                                case "LightingPresetName":
                                    bindings.Update_Vm_LightingPresetName(obj.LightingPresetName, DATA_CHANGED);
                                    break;
                                case "LightingDirtyVisibility":
                                    bindings.Update_Vm_LightingDirtyVisibility(obj.LightingDirtyVisibility, DATA_CHANGED);
                                    break;
                                case "LightingPresets":
                                    bindings.Update_Vm_LightingPresets(obj.LightingPresets, DATA_CHANGED);
                                    break;
                                case "IsRecovering":
                                    bindings.Update_Vm_IsRecovering(obj.IsRecovering, DATA_CHANGED);
                                    break;
                                case "StatusText":
                                    bindings.Update_Vm_StatusText(obj.StatusText, DATA_CHANGED);
                                    break;
                                case "CompileOfferText":
                                    bindings.Update_Vm_CompileOfferText(obj.CompileOfferText, DATA_CHANGED);
                                    break;
                                case "CompileRemoveVisibility":
                                    bindings.Update_Vm_CompileRemoveVisibility(obj.CompileRemoveVisibility, DATA_CHANGED);
                                    break;
                                case "CompileRepairVisibility":
                                    bindings.Update_Vm_CompileRepairVisibility(obj.CompileRepairVisibility, DATA_CHANGED);
                                    break;
                                case "CompileTakeOffVisibility":
                                    bindings.Update_Vm_CompileTakeOffVisibility(obj.CompileTakeOffVisibility, DATA_CHANGED);
                                    break;
                                case "CompileShowVisibility":
                                    bindings.Update_Vm_CompileShowVisibility(obj.CompileShowVisibility, DATA_CHANGED);
                                    break;
                                // This IsBusy is the preview's own flag; the library and history
                                // flags have their own cases in their handlers.
                                case "IsBusy":
                                    bindings.Update_Vm_IsBusy(obj.IsBusy, DATA_CHANGED);
                                    break;
                                case "NotPreviewableHintVisibility":
                                    bindings.Update_Vm_NotPreviewableHintVisibility(obj.NotPreviewableHintVisibility, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// The WardrobeLibraryViewModel currently subscribed to, or null.
                /// </summary>
                private global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel cache_Library;

                /// <summary>
                /// Moves the library subscription to obj without touching the others. The same
                /// object is a no-op, and null detaches.
                /// </summary>
                public void UpdateChildListeners_Library(global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel obj)
                {
                    if (obj != cache_Library)
                    {
                        if (cache_Library != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Library).PropertyChanged -= PropertyChanged_Library;
                            cache_Library = null;
                        }
                        if (obj != null)
                        {
                            cache_Library = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Library;
                        }
                    }
                }

                /// <summary>
                /// Routes library notifications to the Update_Library_ methods with DATA_CHANGED.
                /// An empty or null name refreshes all of them, a listed name refreshes one, and
                /// any other name refreshes none.
                /// </summary>
                public void PropertyChanged_Library(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj1_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel obj)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_Library_IsBusy(obj.IsBusy, DATA_CHANGED);
                            bindings.Update_Library_BusyText(obj.BusyText, DATA_CHANGED);
                            bindings.Update_Library_BusyWhyNot(obj.BusyWhyNot, DATA_CHANGED);
                            bindings.Update_Library_OutfitSwitchVisibility(obj.OutfitSwitchVisibility, DATA_CHANGED);
                            bindings.Update_Library_ShaderNoticeOpen(obj.ShaderNoticeOpen, DATA_CHANGED);
                            bindings.Update_Library_ShaderNoticeSeverity(obj.ShaderNoticeSeverity, DATA_CHANGED);
                            bindings.Update_Library_ShaderNoticeText(obj.ShaderNoticeText, DATA_CHANGED);
                            bindings.Update_Library_CompanionNoticeOpen(obj.CompanionNoticeOpen, DATA_CHANGED);
                            bindings.Update_Library_CompanionNoticeText(obj.CompanionNoticeText, DATA_CHANGED);
                            bindings.Update_Library_AttachNoticeOpen(obj.AttachNoticeOpen, DATA_CHANGED);
                            bindings.Update_Library_AttachNoticeText(obj.AttachNoticeText, DATA_CHANGED);
                            bindings.Update_Library_TapRefusedOpen(obj.TapRefusedOpen, DATA_CHANGED);
                            bindings.Update_Library_TapRefusedText(obj.TapRefusedText, DATA_CHANGED);
                        }
                        else
                        {
                            // Case-sensitive match. For example, "ShaderNoticeSeverity" updates
                            // only the severity and leaves the notice's open state and text as
                            // they were.
                            switch (propName)
                            {
                                case "IsBusy":
                                    bindings.Update_Library_IsBusy(obj.IsBusy, DATA_CHANGED);
                                    break;
                                case "BusyText":
                                    bindings.Update_Library_BusyText(obj.BusyText, DATA_CHANGED);
                                    break;
                                case "BusyWhyNot":
                                    bindings.Update_Library_BusyWhyNot(obj.BusyWhyNot, DATA_CHANGED);
                                    break;
                                case "OutfitSwitchVisibility":
                                    bindings.Update_Library_OutfitSwitchVisibility(obj.OutfitSwitchVisibility, DATA_CHANGED);
                                    break;
                                // Each notice has an Open flag and a Text, refreshed separately. A
                                // model that changes both has to raise both names, or an empty
                                // name, for the notice to update fully.
                                case "ShaderNoticeOpen":
                                    bindings.Update_Library_ShaderNoticeOpen(obj.ShaderNoticeOpen, DATA_CHANGED);
                                    break;
                                case "ShaderNoticeSeverity":
                                    bindings.Update_Library_ShaderNoticeSeverity(obj.ShaderNoticeSeverity, DATA_CHANGED);
                                    break;
                                case "ShaderNoticeText":
                                    bindings.Update_Library_ShaderNoticeText(obj.ShaderNoticeText, DATA_CHANGED);
                                    break;
                                case "CompanionNoticeOpen":
                                    bindings.Update_Library_CompanionNoticeOpen(obj.CompanionNoticeOpen, DATA_CHANGED);
                                    break;
                                case "CompanionNoticeText":
                                    bindings.Update_Library_CompanionNoticeText(obj.CompanionNoticeText, DATA_CHANGED);
                                    break;
                                case "AttachNoticeOpen":
                                    bindings.Update_Library_AttachNoticeOpen(obj.AttachNoticeOpen, DATA_CHANGED);
                                    break;
                                case "AttachNoticeText":
                                    bindings.Update_Library_AttachNoticeText(obj.AttachNoticeText, DATA_CHANGED);
                                    break;
                                case "TapRefusedOpen":
                                    bindings.Update_Library_TapRefusedOpen(obj.TapRefusedOpen, DATA_CHANGED);
                                    break;
                                case "TapRefusedText":
                                    bindings.Update_Library_TapRefusedText(obj.TapRefusedText, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// The TransformViewModel currently subscribed to, or null.
                /// </summary>
                private global::TELNELIN.App.ViewModels.TransformViewModel cache_Transform;

                /// <summary>
                /// Switches the transform subscription to obj; the same object does nothing, and
                /// null detaches.
                /// </summary>
                public void UpdateChildListeners_Transform(global::TELNELIN.App.ViewModels.TransformViewModel obj)
                {
                    if (obj != cache_Transform)
                    {
                        if (cache_Transform != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Transform).PropertyChanged -= PropertyChanged_Transform;
                            cache_Transform = null;
                        }
                        if (obj != null)
                        {
                            cache_Transform = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Transform;
                        }
                    }
                }

                /// <summary>
                /// Routes transform notifications with DATA_CHANGED. A null or empty name refreshes
                /// every transform value listed below, in order, a known name refreshes one, and
                /// other names are ignored. The full list is long, so one empty-name notification
                /// does far more work than a named one.
                /// </summary>
                public void PropertyChanged_Transform(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj1_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.TransformViewModel obj)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_Transform_HeaderVisibility(obj.HeaderVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IntroText(obj.IntroText, DATA_CHANGED);
                            bindings.Update_Transform_BonesGateVisibility(obj.BonesGateVisibility, DATA_CHANGED);
                            bindings.Update_Transform_NotHumanoidVisibility(obj.NotHumanoidVisibility, DATA_CHANGED);
                            bindings.Update_Transform_AutoSyncStatusText(obj.AutoSyncStatusText, DATA_CHANGED);
                            bindings.Update_Transform_AutoSyncStatusVisibility(obj.AutoSyncStatusVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsAvatarNotInScene(obj.IsAvatarNotInScene, DATA_CHANGED);
                            bindings.Update_Transform_IsErrorOpen(obj.IsErrorOpen, DATA_CHANGED);
                            bindings.Update_Transform_ErrorText(obj.ErrorText, DATA_CHANGED);
                            bindings.Update_Transform_NoBoneHintVisibility(obj.NoBoneHintVisibility, DATA_CHANGED);
                            // Each section has an expanded flag followed by a visibility value,
                            // for example IsSkeletonExpanded with TreeVisibility. They are
                            // refreshed back to back here, but each has its own case in the
                            // switch.
                            bindings.Update_Transform_IsSkeletonExpanded(obj.IsSkeletonExpanded, DATA_CHANGED);
                            bindings.Update_Transform_TreeVisibility(obj.TreeVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsObjectsExpanded(obj.IsObjectsExpanded, DATA_CHANGED);
                            bindings.Update_Transform_ObjectsVisibility(obj.ObjectsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsTransformExpanded(obj.IsTransformExpanded, DATA_CHANGED);
                            bindings.Update_Transform_RowsVisibility(obj.RowsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsAttachmentExpanded(obj.IsAttachmentExpanded, DATA_CHANGED);
                            bindings.Update_Transform_AttachmentVisibility(obj.AttachmentVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsPlugExpanded(obj.IsPlugExpanded, DATA_CHANGED);
                            bindings.Update_Transform_PlugsSectionVisibility(obj.PlugsSectionVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsSocketExpanded(obj.IsSocketExpanded, DATA_CHANGED);
                            bindings.Update_Transform_SocketsSectionVisibility(obj.SocketsSectionVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsAnchorsExpanded(obj.IsAnchorsExpanded, DATA_CHANGED);
                            bindings.Update_Transform_AnchorsSectionVisibility(obj.AnchorsSectionVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsSurfaceExpanded(obj.IsSurfaceExpanded, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceVisibility(obj.SurfaceVisibility, DATA_CHANGED);
                            bindings.Update_Transform_ResetEverythingVisibility(obj.ResetEverythingVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceStateText(obj.SurfaceStateText, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceSettingsVisibility(obj.SurfaceSettingsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceTargetText(obj.SurfaceTargetText, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceUpIndex(obj.SurfaceUpIndex, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceKeepRotation(obj.SurfaceKeepRotation, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceOffsetCm(obj.SurfaceOffsetCm, DATA_CHANGED);
                            bindings.Update_Transform_SurfaceOffsetText(obj.SurfaceOffsetText, DATA_CHANGED);
                            bindings.Update_Transform_AddAnchorVisibility(obj.AddAnchorVisibility, DATA_CHANGED);
                            bindings.Update_Transform_AnchorEditVisibility(obj.AnchorEditVisibility, DATA_CHANGED);
                            bindings.Update_Transform_AnchorStateText(obj.AnchorStateText, DATA_CHANGED);
                            bindings.Update_Transform_AnchorStateVisibility(obj.AnchorStateVisibility, DATA_CHANGED);
                            bindings.Update_Transform_AnchorOnBoneText(obj.AnchorOnBoneText, DATA_CHANGED);
                            bindings.Update_Transform_AnchorName(obj.AnchorName, DATA_CHANGED);
                            bindings.Update_Transform_AddSocketVisibility(obj.AddSocketVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketEditVisibility(obj.SocketEditVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketOnBoneText(obj.SocketOnBoneText, DATA_CHANGED);
                            bindings.Update_Transform_OwnedSocketVisibility(obj.OwnedSocketVisibility, DATA_CHANGED);
                            bindings.Update_Transform_ShippedSocketVisibility(obj.ShippedSocketVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketStateText(obj.SocketStateText, DATA_CHANGED);
                            bindings.Update_Transform_SocketStateVisibility(obj.SocketStateVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketSettingsVisibility(obj.SocketSettingsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketPassthroughText(obj.SocketPassthroughText, DATA_CHANGED);
                            bindings.Update_Transform_SocketPassthroughVisibility(obj.SocketPassthroughVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketDeformationHeader(obj.SocketDeformationHeader, DATA_CHANGED);
                            bindings.Update_Transform_SocketDeformation(obj.SocketDeformation, DATA_CHANGED);
                            bindings.Update_Transform_SocketModeVisibility(obj.SocketModeVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketLegacyHeader(obj.SocketLegacyHeader, DATA_CHANGED);
                            bindings.Update_Transform_SocketLegacyCompatible(obj.SocketLegacyCompatible, DATA_CHANGED);
                            bindings.Update_Transform_SocketMenuHeader(obj.SocketMenuHeader, DATA_CHANGED);
                            bindings.Update_Transform_SocketMenuToggle(obj.SocketMenuToggle, DATA_CHANGED);
                            bindings.Update_Transform_SocketMenuNameVisibility(obj.SocketMenuNameVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketAutoHeader(obj.SocketAutoHeader, DATA_CHANGED);
                            bindings.Update_Transform_SocketIncludeInAuto(obj.SocketIncludeInAuto, DATA_CHANGED);
                            bindings.Update_Transform_SocketIconHeader(obj.SocketIconHeader, DATA_CHANGED);
                            bindings.Update_Transform_SocketIconClearVisibility(obj.SocketIconClearVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketIconText(obj.SocketIconText, DATA_CHANGED);
                            bindings.Update_Transform_SocketIconImage(obj.SocketIconImage, DATA_CHANGED);
                            bindings.Update_Transform_SocketMenuNameHeader(obj.SocketMenuNameHeader, DATA_CHANGED);
                            bindings.Update_Transform_SocketMenuName(obj.SocketMenuName, DATA_CHANGED);
                            bindings.Update_Transform_SocketModeHeader(obj.SocketModeHeader, DATA_CHANGED);
                            // SocketModeNames comes before SocketModeIndex, just as AttachOptions
                            // comes before AttachIndex further down. Putting lists ahead of their
                            // indexes keeps a selector from being handed an index that its old
                            // items cannot satisfy.
                            bindings.Update_Transform_SocketModeNames(obj.SocketModeNames, DATA_CHANGED);
                            bindings.Update_Transform_SocketModeIndex(obj.SocketModeIndex, DATA_CHANGED);
                            bindings.Update_Transform_SocketModeHintText(obj.SocketModeHintText, DATA_CHANGED);
                            bindings.Update_Transform_SocketModeHintVisibility(obj.SocketModeHintVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketTitle(obj.SocketTitle, DATA_CHANGED);
                            bindings.Update_Transform_RemoveSocketVisibility(obj.RemoveSocketVisibility, DATA_CHANGED);
                            bindings.Update_Transform_RestoreSocketVisibility(obj.RestoreSocketVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SocketName(obj.SocketName, DATA_CHANGED);
                            bindings.Update_Transform_StandardSocketsWhyNot(obj.StandardSocketsWhyNot, DATA_CHANGED);
                            bindings.Update_Transform_RemoveStandardSocketsVisibility(obj.RemoveStandardSocketsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_StandardSocketsStatusVisibility(obj.StandardSocketsStatusVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsAddingStandardSockets(obj.IsAddingStandardSockets, DATA_CHANGED);
                            bindings.Update_Transform_StandardSocketsStatusText(obj.StandardSocketsStatusText, DATA_CHANGED);
                            bindings.Update_Transform_PlugCarriedSeveralText(obj.PlugCarriedSeveralText, DATA_CHANGED);
                            bindings.Update_Transform_PlugCarriedSeveralVisibility(obj.PlugCarriedSeveralVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugTitle(obj.PlugTitle, DATA_CHANGED);
                            bindings.Update_Transform_PlugTargetVisibility(obj.PlugTargetVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugOnBoneText(obj.PlugOnBoneText, DATA_CHANGED);
                            bindings.Update_Transform_RemovePlugVisibility(obj.RemovePlugVisibility, DATA_CHANGED);
                            bindings.Update_Transform_RestorePlugVisibility(obj.RestorePlugVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugAxisVisibility(obj.PlugAxisVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugPoseEditedVisibility(obj.PlugPoseEditedVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugStateText(obj.PlugStateText, DATA_CHANGED);
                            bindings.Update_Transform_PlugStateVisibility(obj.PlugStateVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugSettingsVisibility(obj.PlugSettingsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugResolvedText(obj.PlugResolvedText, DATA_CHANGED);
                            bindings.Update_Transform_PlugResolvedVisibility(obj.PlugResolvedVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugNoMeshText(obj.PlugNoMeshText, DATA_CHANGED);
                            bindings.Update_Transform_PlugNoMeshVisibility(obj.PlugNoMeshVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugDeformationHeader(obj.PlugDeformationHeader, DATA_CHANGED);
                            bindings.Update_Transform_PlugDeformation(obj.PlugDeformation, DATA_CHANGED);
                            bindings.Update_Transform_PlugDeformationSettingsVisibility(obj.PlugDeformationSettingsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugLengthHeader(obj.PlugLengthHeader, DATA_CHANGED);
                            // PlugAutoLength comes before PlugLength and
                            // PlugLengthFieldVisibility, and the radius values that follow keep
                            // the same order.
                            bindings.Update_Transform_PlugAutoLength(obj.PlugAutoLength, DATA_CHANGED);
                            bindings.Update_Transform_PlugLength(obj.PlugLength, DATA_CHANGED);
                            bindings.Update_Transform_PlugLengthFieldVisibility(obj.PlugLengthFieldVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugRadiusHeader(obj.PlugRadiusHeader, DATA_CHANGED);
                            bindings.Update_Transform_PlugAutoRadius(obj.PlugAutoRadius, DATA_CHANGED);
                            bindings.Update_Transform_PlugRadius(obj.PlugRadius, DATA_CHANGED);
                            bindings.Update_Transform_PlugRadiusFieldVisibility(obj.PlugRadiusFieldVisibility, DATA_CHANGED);
                            bindings.Update_Transform_PlugHipAvoidanceVisibility(obj.PlugHipAvoidanceVisibility, DATA_CHANGED);
                            bindings.Update_Transform_LollipopSectionVisibility(obj.LollipopSectionVisibility, DATA_CHANGED);
                            bindings.Update_Transform_LollipopReasonText(obj.LollipopReasonText, DATA_CHANGED);
                            bindings.Update_Transform_LollipopReasonVisibility(obj.LollipopReasonVisibility, DATA_CHANGED);
                            bindings.Update_Transform_LollipopControlsVisibility(obj.LollipopControlsVisibility, DATA_CHANGED);
                            bindings.Update_Transform_LollipopStatusVisibility(obj.LollipopStatusVisibility, DATA_CHANGED);
                            bindings.Update_Transform_IsLollipopBusy(obj.IsLollipopBusy, DATA_CHANGED);
                            bindings.Update_Transform_LollipopStatusText(obj.LollipopStatusText, DATA_CHANGED);
                            bindings.Update_Transform_LollipopWhyNot(obj.LollipopWhyNot, DATA_CHANGED);
                            bindings.Update_Transform_LollipopWells(obj.LollipopWells, DATA_CHANGED);
                            bindings.Update_Transform_PlugHipAvoidanceHeader(obj.PlugHipAvoidanceHeader, DATA_CHANGED);
                            bindings.Update_Transform_PlugHipAvoidance(obj.PlugHipAvoidance, DATA_CHANGED);
                            bindings.Update_Transform_PlugAutorigHeader(obj.PlugAutorigHeader, DATA_CHANGED);
                            bindings.Update_Transform_PlugAutorig(obj.PlugAutorig, DATA_CHANGED);
                            bindings.Update_Transform_PlugOverrunHeader(obj.PlugOverrunHeader, DATA_CHANGED);
                            bindings.Update_Transform_PlugOverrun(obj.PlugOverrun, DATA_CHANGED);
                            bindings.Update_Transform_AttachmentText(obj.AttachmentText, DATA_CHANGED);
                            bindings.Update_Transform_EditInsteadText(obj.EditInsteadText, DATA_CHANGED);
                            bindings.Update_Transform_EditInsteadVisibility(obj.EditInsteadVisibility, DATA_CHANGED);
                            bindings.Update_Transform_AttachOptions(obj.AttachOptions, DATA_CHANGED);
                            bindings.Update_Transform_AttachIndex(obj.AttachIndex, DATA_CHANGED);
                            bindings.Update_Transform_AttachVisibility(obj.AttachVisibility, DATA_CHANGED);
                            bindings.Update_Transform_AttachLegacyVisibility(obj.AttachLegacyVisibility, DATA_CHANGED);
                            bindings.Update_Transform_AttachedLockedText(obj.AttachedLockedText, DATA_CHANGED);
                            bindings.Update_Transform_AttachedLockedVisibility(obj.AttachedLockedVisibility, DATA_CHANGED);
                            bindings.Update_Transform_Groups(obj.Groups, DATA_CHANGED);
                            bindings.Update_Transform_ResetAllVisibility(obj.ResetAllVisibility, DATA_CHANGED);
                            bindings.Update_Transform_ShowItemBones(obj.ShowItemBones, DATA_CHANGED);
                            bindings.Update_Transform_PrimaryOnly(obj.PrimaryOnly, DATA_CHANGED);
                            bindings.Update_Transform_SelectedBoneName(obj.SelectedBoneName, DATA_CHANGED);
                            bindings.Update_Transform_EditTargetText(obj.EditTargetText, DATA_CHANGED);
                            bindings.Update_Transform_EditTargetVisibility(obj.EditTargetVisibility, DATA_CHANGED);
                            bindings.Update_Transform_SelectedBoneRole(obj.SelectedBoneRole, DATA_CHANGED);
                            bindings.Update_Transform_SelectedBoneRoleVisibility(obj.SelectedBoneRoleVisibility, DATA_CHANGED);
                            bindings.Update_Transform_BreadcrumbVisibility(obj.BreadcrumbVisibility, DATA_CHANGED);
                            bindings.Update_Transform_BreadcrumbText(obj.BreadcrumbText, DATA_CHANGED);
                            bindings.Update_Transform_SelectionKindText(obj.SelectionKindText, DATA_CHANGED);
                        }
                        else
                        {
                            // Exact, case-sensitive names. Because each case refreshes one value,
                            // a change that also affects a paired value has to raise both names
                            // for both to update.
                            switch (propName)
                            {
                                case "HeaderVisibility":
                                    bindings.Update_Transform_HeaderVisibility(obj.HeaderVisibility, DATA_CHANGED);
                                    break;
                                case "IntroText":
                                    bindings.Update_Transform_IntroText(obj.IntroText, DATA_CHANGED);
                                    break;
                                case "BonesGateVisibility":
                                    bindings.Update_Transform_BonesGateVisibility(obj.BonesGateVisibility, DATA_CHANGED);
                                    break;
                                case "NotHumanoidVisibility":
                                    bindings.Update_Transform_NotHumanoidVisibility(obj.NotHumanoidVisibility, DATA_CHANGED);
                                    break;
                                case "AutoSyncStatusText":
                                    bindings.Update_Transform_AutoSyncStatusText(obj.AutoSyncStatusText, DATA_CHANGED);
                                    break;
                                case "AutoSyncStatusVisibility":
                                    bindings.Update_Transform_AutoSyncStatusVisibility(obj.AutoSyncStatusVisibility, DATA_CHANGED);
                                    break;
                                case "IsAvatarNotInScene":
                                    bindings.Update_Transform_IsAvatarNotInScene(obj.IsAvatarNotInScene, DATA_CHANGED);
                                    break;
                                case "IsErrorOpen":
                                    bindings.Update_Transform_IsErrorOpen(obj.IsErrorOpen, DATA_CHANGED);
                                    break;
                                case "ErrorText":
                                    bindings.Update_Transform_ErrorText(obj.ErrorText, DATA_CHANGED);
                                    break;
                                case "NoBoneHintVisibility":
                                    bindings.Update_Transform_NoBoneHintVisibility(obj.NoBoneHintVisibility, DATA_CHANGED);
                                    break;
                                case "IsSkeletonExpanded":
                                    bindings.Update_Transform_IsSkeletonExpanded(obj.IsSkeletonExpanded, DATA_CHANGED);
                                    break;
                                case "TreeVisibility":
                                    bindings.Update_Transform_TreeVisibility(obj.TreeVisibility, DATA_CHANGED);
                                    break;
                                case "IsObjectsExpanded":
                                    bindings.Update_Transform_IsObjectsExpanded(obj.IsObjectsExpanded, DATA_CHANGED);
                                    break;
                                case "ObjectsVisibility":
                                    bindings.Update_Transform_ObjectsVisibility(obj.ObjectsVisibility, DATA_CHANGED);
                                    break;
                                case "IsTransformExpanded":
                                    bindings.Update_Transform_IsTransformExpanded(obj.IsTransformExpanded, DATA_CHANGED);
                                    break;
                                case "RowsVisibility":
                                    bindings.Update_Transform_RowsVisibility(obj.RowsVisibility, DATA_CHANGED);
                                    break;
                                case "IsAttachmentExpanded":
                                    bindings.Update_Transform_IsAttachmentExpanded(obj.IsAttachmentExpanded, DATA_CHANGED);
                                    break;
                                case "AttachmentVisibility":
                                    bindings.Update_Transform_AttachmentVisibility(obj.AttachmentVisibility, DATA_CHANGED);
                                    break;
                                case "IsPlugExpanded":
                                    bindings.Update_Transform_IsPlugExpanded(obj.IsPlugExpanded, DATA_CHANGED);
                                    break;
                                case "PlugsSectionVisibility":
                                    bindings.Update_Transform_PlugsSectionVisibility(obj.PlugsSectionVisibility, DATA_CHANGED);
                                    break;
                                case "IsSocketExpanded":
                                    bindings.Update_Transform_IsSocketExpanded(obj.IsSocketExpanded, DATA_CHANGED);
                                    break;
                                case "SocketsSectionVisibility":
                                    bindings.Update_Transform_SocketsSectionVisibility(obj.SocketsSectionVisibility, DATA_CHANGED);
                                    break;
                                case "IsAnchorsExpanded":
                                    bindings.Update_Transform_IsAnchorsExpanded(obj.IsAnchorsExpanded, DATA_CHANGED);
                                    break;
                                case "AnchorsSectionVisibility":
                                    bindings.Update_Transform_AnchorsSectionVisibility(obj.AnchorsSectionVisibility, DATA_CHANGED);
                                    break;
                                case "IsSurfaceExpanded":
                                    bindings.Update_Transform_IsSurfaceExpanded(obj.IsSurfaceExpanded, DATA_CHANGED);
                                    break;
                                case "SurfaceVisibility":
                                    bindings.Update_Transform_SurfaceVisibility(obj.SurfaceVisibility, DATA_CHANGED);
                                    break;
                                case "ResetEverythingVisibility":
                                    bindings.Update_Transform_ResetEverythingVisibility(obj.ResetEverythingVisibility, DATA_CHANGED);
                                    break;
                                case "SurfaceStateText":
                                    bindings.Update_Transform_SurfaceStateText(obj.SurfaceStateText, DATA_CHANGED);
                                    break;
                                case "SurfaceSettingsVisibility":
                                    bindings.Update_Transform_SurfaceSettingsVisibility(obj.SurfaceSettingsVisibility, DATA_CHANGED);
                                    break;
                                case "SurfaceTargetText":
                                    bindings.Update_Transform_SurfaceTargetText(obj.SurfaceTargetText, DATA_CHANGED);
                                    break;
                                case "SurfaceUpIndex":
                                    bindings.Update_Transform_SurfaceUpIndex(obj.SurfaceUpIndex, DATA_CHANGED);
                                    break;
                                case "SurfaceKeepRotation":
                                    bindings.Update_Transform_SurfaceKeepRotation(obj.SurfaceKeepRotation, DATA_CHANGED);
                                    break;
                                // SurfaceOffsetCm and SurfaceOffsetText are separate cases, so
                                // raising only the number leaves the text as it was.
                                case "SurfaceOffsetCm":
                                    bindings.Update_Transform_SurfaceOffsetCm(obj.SurfaceOffsetCm, DATA_CHANGED);
                                    break;
                                case "SurfaceOffsetText":
                                    bindings.Update_Transform_SurfaceOffsetText(obj.SurfaceOffsetText, DATA_CHANGED);
                                    break;
                                case "AddAnchorVisibility":
                                    bindings.Update_Transform_AddAnchorVisibility(obj.AddAnchorVisibility, DATA_CHANGED);
                                    break;
                                case "AnchorEditVisibility":
                                    bindings.Update_Transform_AnchorEditVisibility(obj.AnchorEditVisibility, DATA_CHANGED);
                                    break;
                                case "AnchorStateText":
                                    bindings.Update_Transform_AnchorStateText(obj.AnchorStateText, DATA_CHANGED);
                                    break;
                                case "AnchorStateVisibility":
                                    bindings.Update_Transform_AnchorStateVisibility(obj.AnchorStateVisibility, DATA_CHANGED);
                                    break;
                                case "AnchorOnBoneText":
                                    bindings.Update_Transform_AnchorOnBoneText(obj.AnchorOnBoneText, DATA_CHANGED);
                                    break;
                                case "AnchorName":
                                    bindings.Update_Transform_AnchorName(obj.AnchorName, DATA_CHANGED);
                                    break;
                                case "AddSocketVisibility":
                                    bindings.Update_Transform_AddSocketVisibility(obj.AddSocketVisibility, DATA_CHANGED);
                                    break;
                                case "SocketEditVisibility":
                                    bindings.Update_Transform_SocketEditVisibility(obj.SocketEditVisibility, DATA_CHANGED);
                                    break;
                                case "SocketOnBoneText":
                                    bindings.Update_Transform_SocketOnBoneText(obj.SocketOnBoneText, DATA_CHANGED);
                                    break;
                                case "OwnedSocketVisibility":
                                    bindings.Update_Transform_OwnedSocketVisibility(obj.OwnedSocketVisibility, DATA_CHANGED);
                                    break;
                                case "ShippedSocketVisibility":
                                    bindings.Update_Transform_ShippedSocketVisibility(obj.ShippedSocketVisibility, DATA_CHANGED);
                                    break;
                                case "SocketStateText":
                                    bindings.Update_Transform_SocketStateText(obj.SocketStateText, DATA_CHANGED);
                                    break;
                                case "SocketStateVisibility":
                                    bindings.Update_Transform_SocketStateVisibility(obj.SocketStateVisibility, DATA_CHANGED);
                                    break;
                                case "SocketSettingsVisibility":
                                    bindings.Update_Transform_SocketSettingsVisibility(obj.SocketSettingsVisibility, DATA_CHANGED);
                                    break;
                                case "SocketPassthroughText":
                                    bindings.Update_Transform_SocketPassthroughText(obj.SocketPassthroughText, DATA_CHANGED);
                                    break;
                                case "SocketPassthroughVisibility":
                                    bindings.Update_Transform_SocketPassthroughVisibility(obj.SocketPassthroughVisibility, DATA_CHANGED);
                                    break;
                                case "SocketDeformationHeader":
                                    bindings.Update_Transform_SocketDeformationHeader(obj.SocketDeformationHeader, DATA_CHANGED);
                                    break;
                                case "SocketDeformation":
                                    bindings.Update_Transform_SocketDeformation(obj.SocketDeformation, DATA_CHANGED);
                                    break;
                                case "SocketModeVisibility":
                                    bindings.Update_Transform_SocketModeVisibility(obj.SocketModeVisibility, DATA_CHANGED);
                                    break;
                                case "SocketLegacyHeader":
                                    bindings.Update_Transform_SocketLegacyHeader(obj.SocketLegacyHeader, DATA_CHANGED);
                                    break;
                                case "SocketLegacyCompatible":
                                    bindings.Update_Transform_SocketLegacyCompatible(obj.SocketLegacyCompatible, DATA_CHANGED);
                                    break;
                                case "SocketMenuHeader":
                                    bindings.Update_Transform_SocketMenuHeader(obj.SocketMenuHeader, DATA_CHANGED);
                                    break;
                                case "SocketMenuToggle":
                                    bindings.Update_Transform_SocketMenuToggle(obj.SocketMenuToggle, DATA_CHANGED);
                                    break;
                                case "SocketMenuNameVisibility":
                                    bindings.Update_Transform_SocketMenuNameVisibility(obj.SocketMenuNameVisibility, DATA_CHANGED);
                                    break;
                                case "SocketAutoHeader":
                                    bindings.Update_Transform_SocketAutoHeader(obj.SocketAutoHeader, DATA_CHANGED);
                                    break;
                                case "SocketIncludeInAuto":
                                    bindings.Update_Transform_SocketIncludeInAuto(obj.SocketIncludeInAuto, DATA_CHANGED);
                                    break;
                                case "SocketIconHeader":
                                    bindings.Update_Transform_SocketIconHeader(obj.SocketIconHeader, DATA_CHANGED);
                                    break;
                                case "SocketIconClearVisibility":
                                    bindings.Update_Transform_SocketIconClearVisibility(obj.SocketIconClearVisibility, DATA_CHANGED);
                                    break;
                                case "SocketIconText":
                                    bindings.Update_Transform_SocketIconText(obj.SocketIconText, DATA_CHANGED);
                                    break;
                                case "SocketIconImage":
                                    bindings.Update_Transform_SocketIconImage(obj.SocketIconImage, DATA_CHANGED);
                                    break;
                                case "SocketMenuNameHeader":
                                    bindings.Update_Transform_SocketMenuNameHeader(obj.SocketMenuNameHeader, DATA_CHANGED);
                                    break;
                                case "SocketMenuName":
                                    bindings.Update_Transform_SocketMenuName(obj.SocketMenuName, DATA_CHANGED);
                                    break;
                                case "SocketModeHeader":
                                    bindings.Update_Transform_SocketModeHeader(obj.SocketModeHeader, DATA_CHANGED);
                                    break;
                                case "SocketModeNames":
                                    bindings.Update_Transform_SocketModeNames(obj.SocketModeNames, DATA_CHANGED);
                                    break;
                                // A new SocketModeIndex alone does not refresh SocketModeHintText
                                // or SocketModeHintVisibility; those update only when their own
                                // names are raised.
                                case "SocketModeIndex":
                                    bindings.Update_Transform_SocketModeIndex(obj.SocketModeIndex, DATA_CHANGED);
                                    break;
                                case "SocketModeHintText":
                                    bindings.Update_Transform_SocketModeHintText(obj.SocketModeHintText, DATA_CHANGED);
                                    break;
                                case "SocketModeHintVisibility":
                                    bindings.Update_Transform_SocketModeHintVisibility(obj.SocketModeHintVisibility, DATA_CHANGED);
                                    break;
                                case "SocketTitle":
                                    bindings.Update_Transform_SocketTitle(obj.SocketTitle, DATA_CHANGED);
                                    break;
                                case "RemoveSocketVisibility":
                                    bindings.Update_Transform_RemoveSocketVisibility(obj.RemoveSocketVisibility, DATA_CHANGED);
                                    break;
                                case "RestoreSocketVisibility":
                                    bindings.Update_Transform_RestoreSocketVisibility(obj.RestoreSocketVisibility, DATA_CHANGED);
                                    break;
                                case "SocketName":
                                    bindings.Update_Transform_SocketName(obj.SocketName, DATA_CHANGED);
                                    break;
                                case "StandardSocketsWhyNot":
                                    bindings.Update_Transform_StandardSocketsWhyNot(obj.StandardSocketsWhyNot, DATA_CHANGED);
                                    break;
                                case "RemoveStandardSocketsVisibility":
                                    bindings.Update_Transform_RemoveStandardSocketsVisibility(obj.RemoveStandardSocketsVisibility, DATA_CHANGED);
                                    break;
                                case "StandardSocketsStatusVisibility":
                                    bindings.Update_Transform_StandardSocketsStatusVisibility(obj.StandardSocketsStatusVisibility, DATA_CHANGED);
                                    break;
                                case "IsAddingStandardSockets":
                                    bindings.Update_Transform_IsAddingStandardSockets(obj.IsAddingStandardSockets, DATA_CHANGED);
                                    break;
                                case "StandardSocketsStatusText":
                                    bindings.Update_Transform_StandardSocketsStatusText(obj.StandardSocketsStatusText, DATA_CHANGED);
                                    break;
                                case "PlugCarriedSeveralText":
                                    bindings.Update_Transform_PlugCarriedSeveralText(obj.PlugCarriedSeveralText, DATA_CHANGED);
                                    break;
                                case "PlugCarriedSeveralVisibility":
                                    bindings.Update_Transform_PlugCarriedSeveralVisibility(obj.PlugCarriedSeveralVisibility, DATA_CHANGED);
                                    break;
                                case "PlugTitle":
                                    bindings.Update_Transform_PlugTitle(obj.PlugTitle, DATA_CHANGED);
                                    break;
                                case "PlugTargetVisibility":
                                    bindings.Update_Transform_PlugTargetVisibility(obj.PlugTargetVisibility, DATA_CHANGED);
                                    break;
                                case "PlugOnBoneText":
                                    bindings.Update_Transform_PlugOnBoneText(obj.PlugOnBoneText, DATA_CHANGED);
                                    break;
                                case "RemovePlugVisibility":
                                    bindings.Update_Transform_RemovePlugVisibility(obj.RemovePlugVisibility, DATA_CHANGED);
                                    break;
                                case "RestorePlugVisibility":
                                    bindings.Update_Transform_RestorePlugVisibility(obj.RestorePlugVisibility, DATA_CHANGED);
                                    break;
                                case "PlugAxisVisibility":
                                    bindings.Update_Transform_PlugAxisVisibility(obj.PlugAxisVisibility, DATA_CHANGED);
                                    break;
                                case "PlugPoseEditedVisibility":
                                    bindings.Update_Transform_PlugPoseEditedVisibility(obj.PlugPoseEditedVisibility, DATA_CHANGED);
                                    break;
                                case "PlugStateText":
                                    bindings.Update_Transform_PlugStateText(obj.PlugStateText, DATA_CHANGED);
                                    break;
                                case "PlugStateVisibility":
                                    bindings.Update_Transform_PlugStateVisibility(obj.PlugStateVisibility, DATA_CHANGED);
                                    break;
                                case "PlugSettingsVisibility":
                                    bindings.Update_Transform_PlugSettingsVisibility(obj.PlugSettingsVisibility, DATA_CHANGED);
                                    break;
                                case "PlugResolvedText":
                                    bindings.Update_Transform_PlugResolvedText(obj.PlugResolvedText, DATA_CHANGED);
                                    break;
                                case "PlugResolvedVisibility":
                                    bindings.Update_Transform_PlugResolvedVisibility(obj.PlugResolvedVisibility, DATA_CHANGED);
                                    break;
                                case "PlugNoMeshText":
                                    bindings.Update_Transform_PlugNoMeshText(obj.PlugNoMeshText, DATA_CHANGED);
                                    break;
                                case "PlugNoMeshVisibility":
                                    bindings.Update_Transform_PlugNoMeshVisibility(obj.PlugNoMeshVisibility, DATA_CHANGED);
                                    break;
                                case "PlugDeformationHeader":
                                    bindings.Update_Transform_PlugDeformationHeader(obj.PlugDeformationHeader, DATA_CHANGED);
                                    break;
                                case "PlugDeformation":
                                    bindings.Update_Transform_PlugDeformation(obj.PlugDeformation, DATA_CHANGED);
                                    break;
                                case "PlugDeformationSettingsVisibility":
                                    bindings.Update_Transform_PlugDeformationSettingsVisibility(obj.PlugDeformationSettingsVisibility, DATA_CHANGED);
                                    break;
                                case "PlugLengthHeader":
                                    bindings.Update_Transform_PlugLengthHeader(obj.PlugLengthHeader, DATA_CHANGED);
                                    break;
                                case "PlugAutoLength":
                                    bindings.Update_Transform_PlugAutoLength(obj.PlugAutoLength, DATA_CHANGED);
                                    break;
                                case "PlugLength":
                                    bindings.Update_Transform_PlugLength(obj.PlugLength, DATA_CHANGED);
                                    break;
                                case "PlugLengthFieldVisibility":
                                    bindings.Update_Transform_PlugLengthFieldVisibility(obj.PlugLengthFieldVisibility, DATA_CHANGED);
                                    break;
                                case "PlugRadiusHeader":
                                    bindings.Update_Transform_PlugRadiusHeader(obj.PlugRadiusHeader, DATA_CHANGED);
                                    break;
                                case "PlugAutoRadius":
                                    bindings.Update_Transform_PlugAutoRadius(obj.PlugAutoRadius, DATA_CHANGED);
                                    break;
                                case "PlugRadius":
                                    bindings.Update_Transform_PlugRadius(obj.PlugRadius, DATA_CHANGED);
                                    break;
                                case "PlugRadiusFieldVisibility":
                                    bindings.Update_Transform_PlugRadiusFieldVisibility(obj.PlugRadiusFieldVisibility, DATA_CHANGED);
                                    break;
                                case "PlugHipAvoidanceVisibility":
                                    bindings.Update_Transform_PlugHipAvoidanceVisibility(obj.PlugHipAvoidanceVisibility, DATA_CHANGED);
                                    break;
                                case "LollipopSectionVisibility":
                                    bindings.Update_Transform_LollipopSectionVisibility(obj.LollipopSectionVisibility, DATA_CHANGED);
                                    break;
                                case "LollipopReasonText":
                                    bindings.Update_Transform_LollipopReasonText(obj.LollipopReasonText, DATA_CHANGED);
                                    break;
                                case "LollipopReasonVisibility":
                                    bindings.Update_Transform_LollipopReasonVisibility(obj.LollipopReasonVisibility, DATA_CHANGED);
                                    break;
                                case "LollipopControlsVisibility":
                                    bindings.Update_Transform_LollipopControlsVisibility(obj.LollipopControlsVisibility, DATA_CHANGED);
                                    break;
                                case "LollipopStatusVisibility":
                                    bindings.Update_Transform_LollipopStatusVisibility(obj.LollipopStatusVisibility, DATA_CHANGED);
                                    break;
                                case "IsLollipopBusy":
                                    bindings.Update_Transform_IsLollipopBusy(obj.IsLollipopBusy, DATA_CHANGED);
                                    break;
                                case "LollipopStatusText":
                                    bindings.Update_Transform_LollipopStatusText(obj.LollipopStatusText, DATA_CHANGED);
                                    break;
                                case "LollipopWhyNot":
                                    bindings.Update_Transform_LollipopWhyNot(obj.LollipopWhyNot, DATA_CHANGED);
                                    break;
                                case "LollipopWells":
                                    bindings.Update_Transform_LollipopWells(obj.LollipopWells, DATA_CHANGED);
                                    break;
                                case "PlugHipAvoidanceHeader":
                                    bindings.Update_Transform_PlugHipAvoidanceHeader(obj.PlugHipAvoidanceHeader, DATA_CHANGED);
                                    break;
                                case "PlugHipAvoidance":
                                    bindings.Update_Transform_PlugHipAvoidance(obj.PlugHipAvoidance, DATA_CHANGED);
                                    break;
                                case "PlugAutorigHeader":
                                    bindings.Update_Transform_PlugAutorigHeader(obj.PlugAutorigHeader, DATA_CHANGED);
                                    break;
                                case "PlugAutorig":
                                    bindings.Update_Transform_PlugAutorig(obj.PlugAutorig, DATA_CHANGED);
                                    break;
                                case "PlugOverrunHeader":
                                    bindings.Update_Transform_PlugOverrunHeader(obj.PlugOverrunHeader, DATA_CHANGED);
                                    break;
                                case "PlugOverrun":
                                    bindings.Update_Transform_PlugOverrun(obj.PlugOverrun, DATA_CHANGED);
                                    break;
                                case "AttachmentText":
                                    bindings.Update_Transform_AttachmentText(obj.AttachmentText, DATA_CHANGED);
                                    break;
                                case "EditInsteadText":
                                    bindings.Update_Transform_EditInsteadText(obj.EditInsteadText, DATA_CHANGED);
                                    break;
                                case "EditInsteadVisibility":
                                    bindings.Update_Transform_EditInsteadVisibility(obj.EditInsteadVisibility, DATA_CHANGED);
                                    break;
                                // Replacing AttachOptions refreshes only the list. AttachIndex is
                                // rewritten only when its own name is raised or on a full refresh.
                                case "AttachOptions":
                                    bindings.Update_Transform_AttachOptions(obj.AttachOptions, DATA_CHANGED);
                                    break;
                                case "AttachIndex":
                                    bindings.Update_Transform_AttachIndex(obj.AttachIndex, DATA_CHANGED);
                                    break;
                                case "AttachVisibility":
                                    bindings.Update_Transform_AttachVisibility(obj.AttachVisibility, DATA_CHANGED);
                                    break;
                                case "AttachLegacyVisibility":
                                    bindings.Update_Transform_AttachLegacyVisibility(obj.AttachLegacyVisibility, DATA_CHANGED);
                                    break;
                                case "AttachedLockedText":
                                    bindings.Update_Transform_AttachedLockedText(obj.AttachedLockedText, DATA_CHANGED);
                                    break;
                                case "AttachedLockedVisibility":
                                    bindings.Update_Transform_AttachedLockedVisibility(obj.AttachedLockedVisibility, DATA_CHANGED);
                                    break;
                                // This is the transform's own Groups. The Groups property of the
                                // blendshape outfit group is handled by the obj496 tracker, not by
                                // this handler.
                                case "Groups":
                                    bindings.Update_Transform_Groups(obj.Groups, DATA_CHANGED);
                                    break;
                                case "ResetAllVisibility":
                                    bindings.Update_Transform_ResetAllVisibility(obj.ResetAllVisibility, DATA_CHANGED);
                                    break;
                                case "ShowItemBones":
                                    bindings.Update_Transform_ShowItemBones(obj.ShowItemBones, DATA_CHANGED);
                                    break;
                                case "PrimaryOnly":
                                    bindings.Update_Transform_PrimaryOnly(obj.PrimaryOnly, DATA_CHANGED);
                                    break;
                                case "SelectedBoneName":
                                    bindings.Update_Transform_SelectedBoneName(obj.SelectedBoneName, DATA_CHANGED);
                                    break;
                                case "EditTargetText":
                                    bindings.Update_Transform_EditTargetText(obj.EditTargetText, DATA_CHANGED);
                                    break;
                                case "EditTargetVisibility":
                                    bindings.Update_Transform_EditTargetVisibility(obj.EditTargetVisibility, DATA_CHANGED);
                                    break;
                                case "SelectedBoneRole":
                                    bindings.Update_Transform_SelectedBoneRole(obj.SelectedBoneRole, DATA_CHANGED);
                                    break;
                                case "SelectedBoneRoleVisibility":
                                    bindings.Update_Transform_SelectedBoneRoleVisibility(obj.SelectedBoneRoleVisibility, DATA_CHANGED);
                                    break;
                                case "BreadcrumbVisibility":
                                    bindings.Update_Transform_BreadcrumbVisibility(obj.BreadcrumbVisibility, DATA_CHANGED);
                                    break;
                                case "BreadcrumbText":
                                    bindings.Update_Transform_BreadcrumbText(obj.BreadcrumbText, DATA_CHANGED);
                                    break;
                                case "SelectionKindText":
                                    bindings.Update_Transform_SelectionKindText(obj.SelectionKindText, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// The HistoryViewModel currently subscribed to, or null.
                /// </summary>
                private global::TELNELIN.App.ViewModels.HistoryViewModel cache_History;

                /// <summary>
                /// Moves the history subscription to obj. The same object is a no-op, null
                /// detaches, and the other four subscriptions stay as they are.
                /// </summary>
                public void UpdateChildListeners_History(global::TELNELIN.App.ViewModels.HistoryViewModel obj)
                {
                    if (obj != cache_History)
                    {
                        if (cache_History != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_History).PropertyChanged -= PropertyChanged_History;
                            cache_History = null;
                        }
                        if (obj != null)
                        {
                            cache_History = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_History;
                        }
                    }
                }

                /// <summary>
                /// Routes history notifications to the Update_History_ methods with DATA_CHANGED:
                /// all twelve on an empty or null name, one on a matching name, and none otherwise.
                /// </summary>
                public void PropertyChanged_History(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    StudioPage_obj1_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.HistoryViewModel obj)
                    {
                        string propName = e.PropertyName;
                        if (string.IsNullOrEmpty(propName))
                        {
                            bindings.Update_History_HasStatus(obj.HasStatus, DATA_CHANGED);
                            bindings.Update_History_StatusText(obj.StatusText, DATA_CHANGED);
                            bindings.Update_History_UndoWhyNot(obj.UndoWhyNot, DATA_CHANGED);
                            bindings.Update_History_UndoTip(obj.UndoTip, DATA_CHANGED);
                            bindings.Update_History_RedoWhyNot(obj.RedoWhyNot, DATA_CHANGED);
                            bindings.Update_History_RedoTip(obj.RedoTip, DATA_CHANGED);
                            bindings.Update_History_ProgressVisibility(obj.ProgressVisibility, DATA_CHANGED);
                            bindings.Update_History_IsBusy(obj.IsBusy, DATA_CHANGED);
                            bindings.Update_History_ProgressText(obj.ProgressText, DATA_CHANGED);
                            bindings.Update_History_EmptyVisibility(obj.EmptyVisibility, DATA_CHANGED);
                            // Steps passes the step collection itself. Changes raised by objects
                            // inside Steps are not subscribed here; the step template's tracker
                            // follows each HistoryStepViewModel that it shows.
                            bindings.Update_History_Steps(obj.Steps, DATA_CHANGED);
                            bindings.Update_History_JumpWhyNot(obj.JumpWhyNot, DATA_CHANGED);
                        }
                        else
                        {
                            // Case-sensitive match. This StatusText belongs to the history, and
                            // the preview's StatusText is handled in PropertyChanged_Vm.
                            switch (propName)
                            {
                                case "HasStatus":
                                    bindings.Update_History_HasStatus(obj.HasStatus, DATA_CHANGED);
                                    break;
                                case "StatusText":
                                    bindings.Update_History_StatusText(obj.StatusText, DATA_CHANGED);
                                    break;
                                case "UndoWhyNot":
                                    bindings.Update_History_UndoWhyNot(obj.UndoWhyNot, DATA_CHANGED);
                                    break;
                                case "UndoTip":
                                    bindings.Update_History_UndoTip(obj.UndoTip, DATA_CHANGED);
                                    break;
                                case "RedoWhyNot":
                                    bindings.Update_History_RedoWhyNot(obj.RedoWhyNot, DATA_CHANGED);
                                    break;
                                case "RedoTip":
                                    bindings.Update_History_RedoTip(obj.RedoTip, DATA_CHANGED);
                                    break;
                                case "ProgressVisibility":
                                    bindings.Update_History_ProgressVisibility(obj.ProgressVisibility, DATA_CHANGED);
                                    break;
                                case "IsBusy":
                                    bindings.Update_History_IsBusy(obj.IsBusy, DATA_CHANGED);
                                    break;
                                case "ProgressText":
                                    bindings.Update_History_ProgressText(obj.ProgressText, DATA_CHANGED);
                                    break;
                                case "EmptyVisibility":
                                    bindings.Update_History_EmptyVisibility(obj.EmptyVisibility, DATA_CHANGED);
                                    break;
                                // A new Steps collection does not refresh EmptyVisibility; that
                                // value updates only when its own name is raised.
                                case "Steps":
                                    bindings.Update_History_Steps(obj.Steps, DATA_CHANGED);
                                    break;
                                case "JumpWhyNot":
                                    bindings.Update_History_JumpWhyNot(obj.JumpWhyNot, DATA_CHANGED);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

            }
        }
    }
}
#pragma warning restore 1591, 0169, 0414, 0649
