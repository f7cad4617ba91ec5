#pragma warning disable 1591

namespace TELNELIN.App.Views
{
    /// <summary>
    /// Page
    /// </summary>
    public sealed partial class LibraryPage : global::Microsoft.UI.Xaml.Controls.Page, global::TELNELIN.App.Views.ITitleBarHost, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// LibraryPage_obj77_Bindings
        /// </summary>
        private partial class LibraryPage_obj77_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, ILibraryPage_Bindings
        {
            /// <summary>
            /// Connect()
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 77:
                        {
                            this.obj77 = new global::System.WeakReference((global::Microsoft.UI.Xaml.Controls.Border)target);
                        }
                        break;
                    case 78:
                        {
                            this.obj78 = (global::Microsoft.UI.Xaml.Controls.ProgressRing)target;
                        }
                        break;
                    case 79:
                        {
                            this.obj79 = (global::TELNELIN.App.Controls.IntakeRowActions)target;
                        }
                        break;
                    case 80:
                        {
                            this.obj80 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target;
                        }
                        break;
                    case 81:
                        {
                            this.obj81 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                        }
                        break;
                    case 82:
                        {
                            this.obj82 = (global::Microsoft.UI.Xaml.Controls.HyperlinkButton)target;
                        }
                        break;
                    case 83:
                        {
                            this.obj83 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                        }
                        break;
                    case 84:
                        {
                            this.obj84 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                        }
                        break;
                    case 85:
                        {
                            this.obj85 = (global::Microsoft.UI.Xaml.Controls.FontIcon)target;
                        }
                        break;
                    case 86:
                        {
                            this.obj86 = (global::Microsoft.UI.Xaml.Controls.Image)target;
                        }
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// GetBindingConnector(int connectionId, object target)
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                 return null; 
            }
        
            // DataContext
        
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                 if (SetDataRoot(args.NewValue))
                 {
                        Update();
                 }
            }
        
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotSupportedException();
            }
        
            // IDataTemplateComponent
        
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
        
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch(phase)
                {
                    case 0:
                        nextPhase = -1;
                        this.SetDataRoot(item);
                        if (!removedDataContextHandler)
                        {
                            removedDataContextHandler = true;
                            if (obj77.Target is global::Microsoft.UI.Xaml.Controls.Border element77)
                            {
                                element77.DataContextChanged -= DataContextChangedHandler;
                            }
                        }
                        this.initialized = true;
                        break;
                }
                Update_((global::TELNELIN.App.ViewModels.ImportItemViewModel) item, 1 << phase);
            }

            // Recycle - Cleanup method for {x:Bind} bindings in a DataTemplate     
            public void Recycle() 
            {
                bindingsTracking.ReleaseAllListeners();
            }
            
            // Initialize
            
            public void Initialize()
            {
                if (!this.initialized)
                {
                    Update();
                }
            }
        
            public void Update()
            { 
                 this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }
        
            public void StopTracking()
            {
                bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
        
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
        
            public bool SetDataRoot(object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = (global::TELNELIN.App.ViewModels.ImportItemViewModel)newDataRoot;
                    return true;
                }
                return false;
            }
        
            // Update methods for each path node used in binding steps.
            private void Update_(global::TELNELIN.App.ViewModels.ImportItemViewModel obj, int phase)
            {
                
                this.bindingsTracking.UpdateChildListeners_(obj);
                
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_InFlightVisibility(obj.InFlightVisibility, phase);
                        this.Update_IsProcessing(obj.IsProcessing, phase);
                        this.Update_ProgressVisibility(obj.ProgressVisibility, phase);
                        this.Update_DownloadPercent(obj.DownloadPercent, phase);
                        this.Update_IsDownloadIndeterminate(obj.IsDownloadIndeterminate, phase);
                        this.Update_DownloadBarVisibility(obj.DownloadBarVisibility, phase);
                        this.Update_StatusText(obj.StatusText, phase);
                        this.Update_ProductLinkVisibility(obj.ProductLinkVisibility, phase);
                    }
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_FileName(obj.FileName, phase);
                    }
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_DuplicateVisibility(obj.DuplicateVisibility, phase);
                        this.Update_PlaceholderVisibility(obj.PlaceholderVisibility, phase);
                        this.Update_Thumbnail(obj.Thumbnail, phase);
                        this.Update_ThumbnailVisibility(obj.ThumbnailVisibility, phase);
                    }
                }
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_TELNELIN_App_Controls_IntakeRowActions_Item(this.obj79, obj, null);
                }
            }
            private void Update_InFlightVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    if (this.obj77.Target is global::Microsoft.UI.Xaml.Controls.Border element77)
                    {
                        global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(element77, obj);
                    }
                }
            }
            private void Update_IsProcessing(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj78, obj);
                }
            }
            private void Update_ProgressVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj78, obj);
                }
            }
            private void Update_DownloadPercent(double obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj80, obj);
                }
            }
            private void Update_IsDownloadIndeterminate(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressBar_IsIndeterminate(this.obj80, obj);
                }
            }
            private void Update_DownloadBarVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj80, obj);
                }
            }
            private void Update_StatusText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj81, obj, null);
                }
            }
            private void Update_ProductLinkVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj82, obj);
                }
            }
            private void Update_FileName(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj83, obj, null);
                }
            }
            private void Update_DuplicateVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj84, obj);
                }
            }
            private void Update_PlaceholderVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj85, obj);
                }
            }
            private void Update_Thumbnail(global::Microsoft.UI.Xaml.Media.ImageSource obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(this.obj86, obj, null);
                }
            }
            private void Update_ThumbnailVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj86, obj);
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private class LibraryPage_obj77_BindingsTracking
            {
                global::System.WeakReference<LibraryPage_obj77_Bindings> weakRefToBindingObj; 
        
                public LibraryPage_obj77_BindingsTracking(LibraryPage_obj77_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<LibraryPage_obj77_Bindings>(obj);
                }
        
                public LibraryPage_obj77_Bindings TryGetBindingObject()
                {
                    LibraryPage_obj77_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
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
                    LibraryPage_obj77_Bindings bindingObj = TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        string propertyName = e.PropertyName;
                        global::TELNELIN.App.ViewModels.ImportItemViewModel obj = sender as global::TELNELIN.App.ViewModels.ImportItemViewModel;
                        if (string.IsNullOrEmpty(propertyName))
                        {
                            if (obj != null)
                            {
                                bindingObj.Update_InFlightVisibility(obj.InFlightVisibility, DATA_CHANGED);
                                bindingObj.Update_IsProcessing(obj.IsProcessing, DATA_CHANGED);
                                bindingObj.Update_ProgressVisibility(obj.ProgressVisibility, DATA_CHANGED);
                                bindingObj.Update_DownloadPercent(obj.DownloadPercent, DATA_CHANGED);
                                bindingObj.Update_IsDownloadIndeterminate(obj.IsDownloadIndeterminate, DATA_CHANGED);
                                bindingObj.Update_DownloadBarVisibility(obj.DownloadBarVisibility, DATA_CHANGED);
                                bindingObj.Update_StatusText(obj.StatusText, DATA_CHANGED);
                                bindingObj.Update_ProductLinkVisibility(obj.ProductLinkVisibility, DATA_CHANGED);
                                bindingObj.Update_DuplicateVisibility(obj.DuplicateVisibility, DATA_CHANGED);
                                bindingObj.Update_PlaceholderVisibility(obj.PlaceholderVisibility, DATA_CHANGED);
                                bindingObj.Update_Thumbnail(obj.Thumbnail, DATA_CHANGED);
                                bindingObj.Update_ThumbnailVisibility(obj.ThumbnailVisibility, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propertyName)
                            {
                                case "InFlightVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_InFlightVisibility(obj.InFlightVisibility, DATA_CHANGED);
                                    }
                                    break;
                                case "IsProcessing":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_IsProcessing(obj.IsProcessing, DATA_CHANGED);
                                    }
                                    break;
                                case "ProgressVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_ProgressVisibility(obj.ProgressVisibility, DATA_CHANGED);
                                    }
                                    break;
                                case "DownloadPercent":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_DownloadPercent(obj.DownloadPercent, DATA_CHANGED);
                                    }
                                    break;
                                case "IsDownloadIndeterminate":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_IsDownloadIndeterminate(obj.IsDownloadIndeterminate, DATA_CHANGED);
                                    }
                                    break;
                                case "DownloadBarVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_DownloadBarVisibility(obj.DownloadBarVisibility, DATA_CHANGED);
                                    }
                                    break;
                                case "StatusText":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_StatusText(obj.StatusText, DATA_CHANGED);
                                    }
                                    break;
                                case "ProductLinkVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_ProductLinkVisibility(obj.ProductLinkVisibility, DATA_CHANGED);
                                    }
                                    break;
                                case "DuplicateVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_DuplicateVisibility(obj.DuplicateVisibility, DATA_CHANGED);
                                    }
                                    break;
                                case "PlaceholderVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_PlaceholderVisibility(obj.PlaceholderVisibility, DATA_CHANGED);
                                    }
                                    break;
                                case "Thumbnail":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_Thumbnail(obj.Thumbnail, DATA_CHANGED);
                                    }
                                    break;
                                case "ThumbnailVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_ThumbnailVisibility(obj.ThumbnailVisibility, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                    }
                }
                public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.ImportItemViewModel obj)
                {
                    LibraryPage_obj77_Bindings bindingObj = TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        if (bindingObj.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindingObj.dataRoot).PropertyChanged -= PropertyChanged_;
                        }
             
                        if (obj != null)
                        {
                            bindingObj.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// LibraryPage_obj1_Bindings
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_Views_AppSettingsOverlay_AppSettingsOverlay_obj1_BindingsWinRTTypeDetails))]
        private partial class LibraryPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ILibraryPage_Bindings
        {
            private global::TELNELIN.App.Views.LibraryPage dataRoot;
        
            private bool initialized = false;
        
            private const int NOT_PHASED = (1 << 31);
        
            private const int DATA_CHANGED = (1 << 30);
        
            // Fields for each control that has x:Bind markup
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj68;
            private global::Microsoft.UI.Xaml.Controls.ListView obj69;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj70;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj71;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj73;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj75;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj88;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj89;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj90;
        
            private LibraryPage_obj1_BindingsTracking bindingsTracking;
        
            public LibraryPage_obj1_Bindings()
            {
                bindingsTracking = new LibraryPage_obj1_BindingsTracking(this);
            }
        
            /// <summary>
            /// Connect()
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 68:
                        {
                            this.obj68 = (global::Microsoft.UI.Xaml.Controls.InfoBar)target;
                        }
                        break;
                    case 69:
                        {
                            this.obj69 = (global::Microsoft.UI.Xaml.Controls.ListView)target;
                        }
                        break;
                    case 70:
                        {
                            this.obj70 = (global::Microsoft.UI.Xaml.Controls.TeachingTip)target;
                        }
                        break;
                    case 71:
                        {
                            this.obj71 = (global::Microsoft.UI.Xaml.Controls.TeachingTip)target;
                        }
                        break;
                    case 73:
                        {
                            this.obj73 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target;
                        }
                        break;
                    case 75:
                        {
                            this.obj75 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target;
                        }
                        break;
                    case 88:
                        {
                            this.obj88 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                        }
                        break;
                    case 89:
                        {
                            this.obj89 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                        }
                        break;
                    case 90:
                        {
                            this.obj90 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target;
                        }
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// GetBindingConnector(int connectionId, object target)
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null; 
            }
            
            public void Initialize()
            {
                if (!this.initialized)
                {
                    Update();
                }
            }
        
            public void Update()
            { 
                 this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }
        
            public void StopTracking()
            {
                bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
        
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
        
            public bool SetDataRoot(object newDataRoot)
            {
                bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = (global::TELNELIN.App.Views.LibraryPage)newDataRoot;
                    return true;
                }
                return false;
            }

            // Activated event handler for Page.
            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                Initialize();
            }

            // Loading event handler for Page.
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                Initialize();
            }

            // Update methods for each path node used in binding steps.
            private void Update_(global::TELNELIN.App.Views.LibraryPage obj, int phase)
            {
                if ((global::Microsoft.UI.Xaml.Controls.Page) obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Library(obj.Library, phase);
                    }
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_ImportFileButton(obj.ImportFileButton, phase);
                        this.Update_HomeButton(obj.HomeButton, phase);
                    }
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Intake(obj.Intake, phase);
                        this.Update_Textures(obj.Textures, phase);
                    }
                }
            }
            private void Update_Library(global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel obj, int phase)
            {
                
                this.bindingsTracking.UpdateChildListeners_Library(obj);
                
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Library_IsBusy(obj.IsBusy, phase);
                        this.Update_Library_BusyText(obj.BusyText, phase);
                        this.Update_Library_BusyWhyNot(obj.BusyWhyNot, phase);
                    }
                }
            }
            private void Update_Library_IsBusy(bool obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj68, obj);
                }
            }
            private void Update_Library_BusyText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj68, obj, null);
                }
            }
            private void Update_Library_BusyWhyNot(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj69, obj, null);
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj90, obj, null);
                }
            }
            private void Update_ImportFileButton(global::Microsoft.UI.Xaml.Controls.Button obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj70, obj, null);
                }
            }
            private void Update_HomeButton(global::Microsoft.UI.Xaml.Controls.Button obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj71, obj, null);
                }
            }
            private void Update_Intake(global::TELNELIN.App.ViewModels.WardrobeViewModel obj, int phase)
            {
                
                this.bindingsTracking.UpdateChildListeners_Intake(obj);
                
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Intake_ImportingStripVisibility(obj.ImportingStripVisibility, phase);
                    }
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_Intake_Items(obj.Items, phase);
                    }
                }
            }
            private void Update_Intake_ImportingStripVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj73, obj);
                }
            }
            private void Update_Intake_Items(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.ImportItemViewModel> obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj75, obj, null);
                }
            }
            private void Update_Textures(global::TELNELIN.App.ViewModels.LibraryTexturesViewModel obj, int phase)
            {
                
                this.bindingsTracking.UpdateChildListeners_Textures(obj);
                
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Textures_CountLabel(obj.CountLabel, phase);
                    }
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_Textures_EmptyText(obj.EmptyText, phase);
                    }
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                    {
                        this.Update_Textures_EmptyVisibility(obj.EmptyVisibility, phase);
                    }
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        this.Update_Textures_Visible(obj.Visible, phase);
                    }
                }
            }
            private void Update_Textures_CountLabel(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj88, obj, null);
                }
            }
            private void Update_Textures_EmptyText(string obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj89, obj, null);
                }
            }
            private void Update_Textures_EmptyVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj89, obj);
                }
            }
            private void Update_Textures_Visible(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.LibraryTextureRowViewModel> obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.LibraryPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj90, obj, null);
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private partial class LibraryPage_obj1_BindingsTracking
            {
                global::System.WeakReference<LibraryPage_obj1_Bindings> weakRefToBindingObj; 
        
                private global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel cache_Library;
                private global::TELNELIN.App.ViewModels.WardrobeViewModel cache_Intake;
                private global::TELNELIN.App.ViewModels.LibraryTexturesViewModel cache_Textures;
        
                public LibraryPage_obj1_BindingsTracking(LibraryPage_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<LibraryPage_obj1_Bindings>(obj);
                }
        
                public LibraryPage_obj1_Bindings TryGetBindingObject()
                {
                    LibraryPage_obj1_Bindings bindingObj = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObj);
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
                    UpdateChildListeners_Library(null);
                    UpdateChildListeners_Intake(null);
                    UpdateChildListeners_Textures(null);
                }
        
                public void PropertyChanged_Library(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    LibraryPage_obj1_Bindings bindingObj = TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        string propertyName = e.PropertyName;
                        global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel obj = sender as global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel;
                        if (string.IsNullOrEmpty(propertyName))
                        {
                            if (obj != null)
                            {
                                bindingObj.Update_Library_IsBusy(obj.IsBusy, DATA_CHANGED);
                                bindingObj.Update_Library_BusyText(obj.BusyText, DATA_CHANGED);
                                bindingObj.Update_Library_BusyWhyNot(obj.BusyWhyNot, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propertyName)
                            {
                                case "IsBusy":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_Library_IsBusy(obj.IsBusy, DATA_CHANGED);
                                    }
                                    break;
                                case "BusyText":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_Library_BusyText(obj.BusyText, DATA_CHANGED);
                                    }
                                    break;
                                case "BusyWhyNot":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_Library_BusyWhyNot(obj.BusyWhyNot, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                    }
                }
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
        
                public void PropertyChanged_Intake(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    LibraryPage_obj1_Bindings bindingObj = TryGetBindingObject();
                    if (bindingObj != null)
                    {
                        string propertyName = e.PropertyName;
                        global::TELNELIN.App.ViewModels.WardrobeViewModel obj = sender as global::TELNELIN.App.ViewModels.WardrobeViewModel;
                        if (string.IsNullOrEmpty(propertyName))
                        {
                            if (obj != null)
                            {
                                bindingObj.Update_Intake_ImportingStripVisibility(obj.ImportingStripVisibility, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propertyName)
                            {
                                case "ImportingStripVisibility":
                                    if (obj != null)
                                    {
                                        bindingObj.Update_Intake_ImportingStripVisibility(obj.ImportingStripVisibility, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}


#pragma warning restore 1591
