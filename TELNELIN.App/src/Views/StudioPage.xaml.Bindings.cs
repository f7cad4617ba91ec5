#pragma warning disable 1591

namespace TELNELIN.App.Views
{
    partial class StudioPage: global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// StudioPage_obj1_Bindings implementation.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        private partial class StudioPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            private partial class StudioPage_obj1_BindingsTracking
            {
                /// <summary>
                /// The view model instance this tracker is subscribed to, or null when there is
                /// none. UpdateChildListeners_Abilities compares each new instance against it to
                /// avoid adding the handler twice. It also uses it to remove the handler later,
                /// because detaching needs the same instance the handler was added to.
                /// </summary>
                private global::TELNELIN.App.ViewModels.AbilitiesViewModel cache_Abilities;

                    /// <summary>
                    /// Handler added to the cached view model's PropertyChanged event. It changes
                    /// nothing unless a binding object is available and the sender is an
                    /// AbilitiesViewModel. Property names it does not recognise are ignored, so the
                    /// handler never throws for an unexpected name.
                    /// </summary>
                    public void PropertyChanged_Abilities(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                    {
                        // The binding object is looked up on every event rather than held in this
                        // tracker. When the lookup returns null, the notification is dropped and
                        // no bound value is updated.
                        StudioPage_obj1_Bindings bindings = TryGetBindingObject();
                        if (bindings != null)
                        {
                            string propertyName = e.PropertyName;
                            // By the INotifyPropertyChanged convention, a null or empty name means
                            // any property may have changed. For example, a notification named ""
                            // takes this branch and refreshes everything, while one named
                            // "BusyText" reaches only the BusyText case below.
                            if (string.IsNullOrEmpty(propertyName))
                            {
                                // If the sender is not an AbilitiesViewModel, nothing is refreshed
                                // and the handler simply ends. The pattern variable gives typed
                                // access to the properties read below.
                                if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel PropertyObject)
                                {
                                    // Each call reads the property from the sender as it stands
                                    // now; the event arguments carry only a name, never a value.
                                    // The calls run one after another in this order. The list here
                                    // covers the same properties as the switch cases below, so a
                                    // new bound property has to be added in both places.
                                    bindings.Update_Abilities_SyncWhyNot(PropertyObject.SyncWhyNot, DATA_CHANGED);
                                    bindings.Update_Abilities_BudgetText(PropertyObject.BudgetText, DATA_CHANGED);
                                    bindings.Update_Abilities_BudgetMax(PropertyObject.BudgetMax, DATA_CHANGED);
                                    bindings.Update_Abilities_BudgetValue(PropertyObject.BudgetValue, DATA_CHANGED);
                                    bindings.Update_Abilities_BudgetBarVisibility(PropertyObject.BudgetBarVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_BudgetBreakdownText(PropertyObject.BudgetBreakdownText, DATA_CHANGED);
                                    bindings.Update_Abilities_BudgetBreakdownVisibility(PropertyObject.BudgetBreakdownVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_GoGoLocoIndex(PropertyObject.GoGoLocoIndex, DATA_CHANGED);
                                    bindings.Update_Abilities_GoGoLocoWhyNot(PropertyObject.GoGoLocoWhyNot, DATA_CHANGED);
                                    bindings.Update_Abilities_GoGoLocoStatusVisibility(PropertyObject.GoGoLocoStatusVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_GoGoLocoBuiltInVisibility(PropertyObject.GoGoLocoBuiltInVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_OutfitSwitchDisabledReason(PropertyObject.OutfitSwitchDisabledReason, DATA_CHANGED);
                                    bindings.Update_Abilities_TestAbilitiesWhyNot(PropertyObject.TestAbilitiesWhyNot, DATA_CHANGED);
                                    bindings.Update_Abilities_ShippedGateVisibility(PropertyObject.ShippedGateVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_ShippedStaleVisibility(PropertyObject.ShippedStaleVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_ShippedPlayModeVisibility(PropertyObject.ShippedPlayModeVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_AutoSyncStatusText(PropertyObject.AutoSyncStatusText, DATA_CHANGED);
                                    bindings.Update_Abilities_AutoSyncStatusVisibility(PropertyObject.AutoSyncStatusVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_IsOverBudget(PropertyObject.IsOverBudget, DATA_CHANGED);
                                    bindings.Update_Abilities_IsSyncErrorOpen(PropertyObject.IsSyncErrorOpen, DATA_CHANGED);
                                    bindings.Update_Abilities_SyncErrorText(PropertyObject.SyncErrorText, DATA_CHANGED);
                                    bindings.Update_Abilities_IsSkippedNoticeOpen(PropertyObject.IsSkippedNoticeOpen, DATA_CHANGED);
                                    bindings.Update_Abilities_SkippedNoticeText(PropertyObject.SkippedNoticeText, DATA_CHANGED);
                                    bindings.Update_Abilities_IsBusy(PropertyObject.IsBusy, DATA_CHANGED);
                                    bindings.Update_Abilities_BusyText(PropertyObject.BusyText, DATA_CHANGED);
                                    bindings.Update_Abilities_EmptyHintVisibility(PropertyObject.EmptyHintVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_TopLevelDropVisibility(PropertyObject.TopLevelDropVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_NotInMenuVisibility(PropertyObject.NotInMenuVisibility, DATA_CHANGED);
                                    bindings.Update_Abilities_NotInMenuHeaderText(PropertyObject.NotInMenuHeaderText, DATA_CHANGED);
                                    bindings.Update_Abilities_IsGoGoLocoBusy(PropertyObject.IsGoGoLocoBusy, DATA_CHANGED);
                                    bindings.Update_Abilities_GoGoLocoStatusText(PropertyObject.GoGoLocoStatusText, DATA_CHANGED);
                                    return;
                                }
                            }
                            else
                            {
                                // Matching is an exact, case-sensitive string comparison. A name
                                // that differs in case or spelling from every label here falls to
                                // default and updates nothing. Renaming a view model property
                                // without renaming its label therefore stops that binding from
                                // refreshing, and no error is raised.
                                switch (propertyName)
                                {
                                    // Each case repeats the sender type check on its own. If the
                                    // check fails, the case breaks without any update, which gives
                                    // the same result as an unknown name.
                                    case "SyncWhyNot":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel SyncWhyNotPropertyValue)
                                        {
                                            bindings.Update_Abilities_SyncWhyNot(SyncWhyNotPropertyValue.SyncWhyNot, DATA_CHANGED);
                                        }
                                        break;
                                    // Only the budget text is refreshed here; BudgetMax and
                                    // BudgetValue have their own cases. A view model that changes
                                    // the budget must raise a notification for each of these
                                    // properties it wants pushed to the page.
                                    case "BudgetText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel BudgetTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_BudgetText(BudgetTextPropertyValue.BudgetText, DATA_CHANGED);
                                        }
                                        break;
                                    case "BudgetMax":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel BudgetMaxPropertyValue)
                                        {
                                            bindings.Update_Abilities_BudgetMax(BudgetMaxPropertyValue.BudgetMax, DATA_CHANGED);
                                        }
                                        break;
                                    case "BudgetValue":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel BudgetValuePropertyValue)
                                        {
                                            bindings.Update_Abilities_BudgetValue(BudgetValuePropertyValue.BudgetValue, DATA_CHANGED);
                                        }
                                        break;
                                    // The visibility of the budget bar is a property separate from
                                    // the values shown in it. Raising BudgetValue alone leaves the
                                    // bar's visibility as it was last pushed.
                                    case "BudgetBarVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel BudgetBarVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_BudgetBarVisibility(BudgetBarVisibilityPropertyValue.BudgetBarVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    // The breakdown text and its visibility are refreshed by
                                    // different names. Raising only BudgetBreakdownText updates
                                    // the text and leaves the visibility target unchanged.
                                    case "BudgetBreakdownText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel BudgetBreakdownTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_BudgetBreakdownText(BudgetBreakdownTextPropertyValue.BudgetBreakdownText, DATA_CHANGED);
                                        }
                                        break;
                                    case "BudgetBreakdownVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel BudgetBreakdownVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_BudgetBreakdownVisibility(BudgetBreakdownVisibilityPropertyValue.BudgetBreakdownVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    // The index is forwarded exactly as read from the sender; no
                                    // range check happens in this handler.
                                    case "GoGoLocoIndex":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel GoGoLocoIndexPropertyValue)
                                        {
                                            bindings.Update_Abilities_GoGoLocoIndex(GoGoLocoIndexPropertyValue.GoGoLocoIndex, DATA_CHANGED);
                                        }
                                        break;
                                    // The GoGoLoco reason text, status visibility, built-in
                                    // visibility and status text each have their own case.
                                    // Changing one of them pushes only that value.
                                    case "GoGoLocoWhyNot":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel GoGoLocoWhyNotPropertyValue)
                                        {
                                            bindings.Update_Abilities_GoGoLocoWhyNot(GoGoLocoWhyNotPropertyValue.GoGoLocoWhyNot, DATA_CHANGED);
                                        }
                                        break;
                                    case "GoGoLocoStatusVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel GoGoLocoStatusVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_GoGoLocoStatusVisibility(GoGoLocoStatusVisibilityPropertyValue.GoGoLocoStatusVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    case "GoGoLocoBuiltInVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel GoGoLocoBuiltInVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_GoGoLocoBuiltInVisibility(GoGoLocoBuiltInVisibilityPropertyValue.GoGoLocoBuiltInVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    // The disabled-reason value is forwarded as it stands,
                                    // including null if the sender holds null.
                                    case "OutfitSwitchDisabledReason":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel OutfitSwitchDisabledReasonPropertyValue)
                                        {
                                            bindings.Update_Abilities_OutfitSwitchDisabledReason(OutfitSwitchDisabledReasonPropertyValue.OutfitSwitchDisabledReason, DATA_CHANGED);
                                        }
                                        break;
                                    case "TestAbilitiesWhyNot":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel TestAbilitiesWhyNotPropertyValue)
                                        {
                                            bindings.Update_Abilities_TestAbilitiesWhyNot(TestAbilitiesWhyNotPropertyValue.TestAbilitiesWhyNot, DATA_CHANGED);
                                        }
                                        break;
                                    // The three Shipped visibility properties (gate, stale and
                                    // play mode) are independent cases. A notification for one of
                                    // them flips only its own target.
                                    case "ShippedGateVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel ShippedGateVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_ShippedGateVisibility(ShippedGateVisibilityPropertyValue.ShippedGateVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    case "ShippedStaleVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel ShippedStaleVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_ShippedStaleVisibility(ShippedStaleVisibilityPropertyValue.ShippedStaleVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    case "ShippedPlayModeVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel ShippedPlayModeVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_ShippedPlayModeVisibility(ShippedPlayModeVisibilityPropertyValue.ShippedPlayModeVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    // The auto-sync status text and its visibility are separate
                                    // properties. A view model that shows a new status needs to
                                    // raise both names for both targets to change.
                                    case "AutoSyncStatusText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel AutoSyncStatusTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_AutoSyncStatusText(AutoSyncStatusTextPropertyValue.AutoSyncStatusText, DATA_CHANGED);
                                        }
                                        break;
                                    case "AutoSyncStatusVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel AutoSyncStatusVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_AutoSyncStatusVisibility(AutoSyncStatusVisibilityPropertyValue.AutoSyncStatusVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    // IsOverBudget is refreshed only when its own name is raised.
                                    // A change to BudgetValue does not push it again, so the view
                                    // model must raise this name as well when the budget state
                                    // changes.
                                    case "IsOverBudget":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel IsOverBudgetPropertyValue)
                                        {
                                            bindings.Update_Abilities_IsOverBudget(IsOverBudgetPropertyValue.IsOverBudget, DATA_CHANGED);
                                        }
                                        break;
                                    // The open flag and the error text are separate cases. Raising
                                    // only IsSyncErrorOpen leaves the SyncErrorText target holding
                                    // whatever was pushed last.
                                    case "IsSyncErrorOpen":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel IsSyncErrorOpenPropertyValue)
                                        {
                                            bindings.Update_Abilities_IsSyncErrorOpen(IsSyncErrorOpenPropertyValue.IsSyncErrorOpen, DATA_CHANGED);
                                        }
                                        break;
                                    case "SyncErrorText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel SyncErrorTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_SyncErrorText(SyncErrorTextPropertyValue.SyncErrorText, DATA_CHANGED);
                                        }
                                        break;
                                    // The skipped-notice flag and its text follow the same split
                                    // as the sync error: each name updates only its own target.
                                    case "IsSkippedNoticeOpen":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel IsSkippedNoticeOpenPropertyValue)
                                        {
                                            bindings.Update_Abilities_IsSkippedNoticeOpen(IsSkippedNoticeOpenPropertyValue.IsSkippedNoticeOpen, DATA_CHANGED);
                                        }
                                        break;
                                    case "SkippedNoticeText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel SkippedNoticeTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_SkippedNoticeText(SkippedNoticeTextPropertyValue.SkippedNoticeText, DATA_CHANGED);
                                        }
                                        break;
                                    // IsBusy and BusyText are refreshed independently.
                                    // IsGoGoLocoBusy further down is a separate flag with its own
                                    // case and target, so raising one busy flag does not touch the
                                    // other.
                                    case "IsBusy":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel IsBusyPropertyValue)
                                        {
                                            bindings.Update_Abilities_IsBusy(IsBusyPropertyValue.IsBusy, DATA_CHANGED);
                                        }
                                        break;
                                    case "BusyText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel BusyTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_BusyText(BusyTextPropertyValue.BusyText, DATA_CHANGED);
                                        }
                                        break;
                                    // The empty-hint visibility is read as a plain property of the
                                    // sender. This handler does not derive it from any other
                                    // value.
                                    case "EmptyHintVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel EmptyHintVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_EmptyHintVisibility(EmptyHintVisibilityPropertyValue.EmptyHintVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    case "TopLevelDropVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel TopLevelDropVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_TopLevelDropVisibility(TopLevelDropVisibilityPropertyValue.TopLevelDropVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    // The not-in-menu visibility and its header text are two
                                    // names, and each updates only its own target.
                                    case "NotInMenuVisibility":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel NotInMenuVisibilityPropertyValue)
                                        {
                                            bindings.Update_Abilities_NotInMenuVisibility(NotInMenuVisibilityPropertyValue.NotInMenuVisibility, DATA_CHANGED);
                                        }
                                        break;
                                    case "NotInMenuHeaderText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel NotInMenuHeaderTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_NotInMenuHeaderText(NotInMenuHeaderTextPropertyValue.NotInMenuHeaderText, DATA_CHANGED);
                                        }
                                        break;
                                    case "IsGoGoLocoBusy":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel IsGoGoLocoBusyPropertyValue)
                                        {
                                            bindings.Update_Abilities_IsGoGoLocoBusy(IsGoGoLocoBusyPropertyValue.IsGoGoLocoBusy, DATA_CHANGED);
                                        }
                                        break;
                                    case "GoGoLocoStatusText":
                                        if (sender is global::TELNELIN.App.ViewModels.AbilitiesViewModel GoGoLocoStatusTextPropertyValue)
                                        {
                                            bindings.Update_Abilities_GoGoLocoStatusText(GoGoLocoStatusTextPropertyValue.GoGoLocoStatusText, DATA_CHANGED);
                                        }
                                        break;
                                    // This case receives the names of properties this page does
                                    // not track, including any the view model raises for its own
                                    // use. They are ignored.
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    /// <summary>
                    /// Moves the PropertyChanged subscription to obj. Passing the cached instance
                    /// again does nothing, and passing null detaches from the current instance.
                    /// Passing a different instance detaches the old one first. Example: the cache
                    /// holds A and the method is called with B, so the handler is removed from A,
                    /// the cache becomes B, and the handler is added to B; a second call with B
                    /// then changes nothing.
                    /// </summary>
                    public void UpdateChildListeners_Abilities(global::TELNELIN.App.ViewModels.AbilitiesViewModel obj)
                    {
                        // Skipping an unchanged instance prevents the handler from being added a
                        // second time. A second subscription would make every notification run its
                        // update twice.
                        if (obj != cache_Abilities)
                        {
                            // The old instance is detached before the new one is attached, so
                            // after the swap it can no longer push its values into this page.
                            if (cache_Abilities != null)
                            {
                                ((global::System.ComponentModel.INotifyPropertyChanged) cache_Abilities).PropertyChanged -= PropertyChanged_Abilities;
                                // The field is cleared right away so that, when obj is null, the
                                // tracker ends with no cached instance rather than one it no
                                // longer listens to.
                                cache_Abilities = null;
                            }
                            if (obj != null)
                            {
                                // The cache is set before the handler is added, so the field
                                // already names the subscribed instance when the next call
                                // compares against it or detaches. The interface cast requires obj
                                // to implement INotifyPropertyChanged, and it reaches the event
                                // even when the interface is implemented explicitly.
                                cache_Abilities = obj;
                                ((global::System.ComponentModel.INotifyPropertyChanged) obj).PropertyChanged += PropertyChanged_Abilities;
                            }
                        }
                    }
            }
        }
    }
}
#pragma warning restore 1591
