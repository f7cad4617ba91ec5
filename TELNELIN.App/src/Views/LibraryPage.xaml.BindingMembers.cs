// Members of LibraryPage's x:Bind binding classes that the XAML compiler output in this folder uses and no
// piece of it holds: each binding object's data root, state flags, phase constants, element fields and
// the update steps its pieces call.
#nullable disable
#pragma warning disable 1591, 0169, 0414, 0649

namespace TELNELIN.App.Views
{
    partial class LibraryPage
    {
        private partial class LibraryPage_obj1_Bindings
        {
            private partial class LibraryPage_obj1_BindingsTracking
            {

                /// <summary>
                /// Moves the PropertyChanged subscription from the cached Intake view model to obj.
                /// Passing the instance already cached does nothing, so a repeated update never
                /// subscribes twice. Passing null only unsubscribes and clears the cache.
                /// </summary>
                public void UpdateChildListeners_Intake(global::TELNELIN.App.ViewModels.WardrobeViewModel obj)
                {
                    if (obj != cache_Intake)
                    {
                        // The old view model is unsubscribed before the cache is cleared.
                        // Otherwise it would keep calling PropertyChanged_Intake after this
                        // tracker moved on.
                        if (cache_Intake != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Intake).PropertyChanged -= PropertyChanged_Intake;
                            cache_Intake = null;
                        }
                        // With a null obj, cache_Intake stays null and nothing is listened to
                        // until a non-null view model arrives.
                        if (obj != null)
                        {
                            cache_Intake = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Intake;
                        }
                    }
                }

                /// <summary>
                /// Uses the same swap as UpdateChildListeners_Intake, for the textures view model
                /// and PropertyChanged_Textures.
                /// </summary>
                public void UpdateChildListeners_Textures(global::TELNELIN.App.ViewModels.LibraryTexturesViewModel obj)
                {
                    if (obj != cache_Textures)
                    {
                        if (cache_Textures != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_Textures).PropertyChanged -= PropertyChanged_Textures;
                            cache_Textures = null;
                        }
                        if (obj != null)
                        {
                            cache_Textures = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Textures;
                        }
                    }
                }

                /// <summary>
                /// Any property change on the textures view model re-runs Update_Textures for that
                /// sender. The event is dropped when TryGetBindingObject yields no binding object,
                /// or when the sender is not a LibraryTexturesViewModel.
                /// </summary>
                public void PropertyChanged_Textures(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    LibraryPage_obj1_Bindings bindings = this.TryGetBindingObject();
                    if (bindings != null && sender is global::TELNELIN.App.ViewModels.LibraryTexturesViewModel obj)
                    {
                        // DATA_CHANGED marks this as a data change rather than a first or phased
                        // load, so update steps whose phase mask includes that bit run again.
                        bindings.Update_Textures(obj, DATA_CHANGED);
                    }
                }
            }
        }

        private partial class LibraryPage_obj77_Bindings
        {
            /// <summary>
            /// These are the top two bits of an int, kept clear of the low per-phase bits. For
            /// example, a mask of (1 &lt;&lt; 0) | NOT_PHASED | DATA_CHANGED passes phase 0, an
            /// unphased update or a data change.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private LibraryPage_obj77_BindingsTracking bindingsTracking;

            /// <summary>
            /// The tracker is handed this object at construction and reaches it later through
            /// TryGetBindingObject.
            /// </summary>
            public LibraryPage_obj77_Bindings()
            {
                this.bindingsTracking = new LibraryPage_obj77_BindingsTracking(this);
            }
            /// <summary>
            /// This is the item the template row shows, taken from the root element's DataContext.
            /// </summary>
            private global::TELNELIN.App.ViewModels.ImportItemViewModel dataRoot;
            private bool initialized = false;
            /// <summary>
            /// The template root is held through a WeakReference, so this binding object does not
            /// keep the element alive.
            /// </summary>
            private global::System.WeakReference obj77;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj78;
            private global::TELNELIN.App.Controls.IntakeRowActions obj79;
            private global::Microsoft.UI.Xaml.Controls.ProgressBar obj80;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj81;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj82;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj83;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj84;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj85;
            private global::Microsoft.UI.Xaml.Controls.Image obj86;
            /// <summary>
            /// This flag records whether the DataContextChanged handler has been taken off the
            /// template root.
            /// </summary>
            private bool removedDataContextHandler = false;
        }

    }
}
#pragma warning restore 1591, 0169, 0414, 0649
