using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using WinRT;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI.Core;
using WinRT.Interop;
#nullable disable
namespace TELNELIN.App.Views{
    public sealed partial class StudioPage: Microsoft.UI.Xaml.Controls.Page, Microsoft.UI.Xaml.Markup.IComponentConnector, ITitleBarHost {
        private partial class StudioPage_obj536_Bindings:Microsoft.UI.Xaml.IDataTemplateExtension, Microsoft.UI.Xaml.Markup.IDataTemplateComponent, Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings{
                partial class StudioPage_obj536_BindingsTracking
                {
                    public void PropertyChanged_(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                    {
                        StudioPage_obj536_Bindings bindings = TryGetBindingObject();
                        if(bindings != null)
                        {
                            string propertyName = e.PropertyName;
                            global::TELNELIN.App.ViewModels.WardrobeAssetViewModel dataSource_CurrentBaseVisibility1 = sender as global::TELNELIN.App.ViewModels.WardrobeAssetViewModel;
                            if(string.IsNullOrEmpty(propertyName))
                            {
                                if(dataSource_CurrentBaseVisibility1 != null)
                                {
                                    bindings.Update_CurrentBaseVisibility(dataSource_CurrentBaseVisibility1.CurrentBaseVisibility, DATA_CHANGED);
                                    bindings.Update_ApplyBaseVisibility(dataSource_CurrentBaseVisibility1.ApplyBaseVisibility, DATA_CHANGED);
                                    bindings.Update_RemoveBaseVisibility(dataSource_CurrentBaseVisibility1.RemoveBaseVisibility, DATA_CHANGED);
                                    bindings.Update_ChooseVersionVisibility(dataSource_CurrentBaseVisibility1.ChooseVersionVisibility, DATA_CHANGED);
                                    bindings.Update_MissingBadgeVisibility(dataSource_CurrentBaseVisibility1.MissingBadgeVisibility, DATA_CHANGED);
                                    bindings.Update_CorruptBadgeVisibility(dataSource_CurrentBaseVisibility1.CorruptBadgeVisibility, DATA_CHANGED);
                                    bindings.Update_NeedsMaterialsBadgeVisibility(dataSource_CurrentBaseVisibility1.NeedsMaterialsBadgeVisibility, DATA_CHANGED);
                                    bindings.Update_CannotAutoSetupBadgeVisibility(dataSource_CurrentBaseVisibility1.CannotAutoSetupBadgeVisibility, DATA_CHANGED);
                                    bindings.Update_LegacySdk2BadgeVisibility(dataSource_CurrentBaseVisibility1.LegacySdk2BadgeVisibility, DATA_CHANGED);
                                    bindings.Update_PlaceholderVisibility(dataSource_CurrentBaseVisibility1.PlaceholderVisibility, DATA_CHANGED);
                                    bindings.Update_Thumbnail(dataSource_CurrentBaseVisibility1.Thumbnail, DATA_CHANGED);
                                    bindings.Update_ThumbnailVisibility(dataSource_CurrentBaseVisibility1.ThumbnailVisibility, DATA_CHANGED);
                                }
                            }
                            else
                            {
                                switch(propertyName)
                                {
                                    case "CurrentBaseVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_CurrentBaseVisibility(dataSource_CurrentBaseVisibility1.CurrentBaseVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "ApplyBaseVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_ApplyBaseVisibility(dataSource_CurrentBaseVisibility1.ApplyBaseVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "RemoveBaseVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_RemoveBaseVisibility(dataSource_CurrentBaseVisibility1.RemoveBaseVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "ChooseVersionVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_ChooseVersionVisibility(dataSource_CurrentBaseVisibility1.ChooseVersionVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "MissingBadgeVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_MissingBadgeVisibility(dataSource_CurrentBaseVisibility1.MissingBadgeVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "CorruptBadgeVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_CorruptBadgeVisibility(dataSource_CurrentBaseVisibility1.CorruptBadgeVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "NeedsMaterialsBadgeVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_NeedsMaterialsBadgeVisibility(dataSource_CurrentBaseVisibility1.NeedsMaterialsBadgeVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "CannotAutoSetupBadgeVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_CannotAutoSetupBadgeVisibility(dataSource_CurrentBaseVisibility1.CannotAutoSetupBadgeVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "LegacySdk2BadgeVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_LegacySdk2BadgeVisibility(dataSource_CurrentBaseVisibility1.LegacySdk2BadgeVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "PlaceholderVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_PlaceholderVisibility(dataSource_CurrentBaseVisibility1.PlaceholderVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "Thumbnail":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_Thumbnail(dataSource_CurrentBaseVisibility1.Thumbnail, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "ThumbnailVisibility":
                                    {
                                        if(dataSource_CurrentBaseVisibility1 != null)
                                        {
                                            bindings.Update_ThumbnailVisibility(dataSource_CurrentBaseVisibility1.ThumbnailVisibility, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    default:
                                    break;
                                }
                            }
                        }
                    }

                    public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.WardrobeAssetViewModel obj)
                    {
                        StudioPage_obj536_Bindings bindings = TryGetBindingObject();
                        if(bindings != null)
                        {
                            if(bindings.dataRoot != null)
                            {
                                ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                            }

                            if(obj != null)
                            {
                                bindings.dataRoot = obj.As<global::TELNELIN.App.ViewModels.WardrobeAssetViewModel>();
                                ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                            }
                        }
                    }
                }
            }
        
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2606")]
[global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
[global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_Views_StudioPage_StudioPage_obj452_BindingsWinRTTypeDetails))]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private class StudioPage_obj596_Bindings:Microsoft.UI.Xaml.IDataTemplateExtension, Microsoft.UI.Xaml.Markup.IDataTemplateComponent, Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            private global::TELNELIN.App.ViewModels.BackdropSwatch dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private bool removedDataContextHandler = false;

            // Update methods for each path node used in binding steps.
            private void Update_(global::TELNELIN.App.ViewModels.BackdropSwatch obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if(obj != null)
                {
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_Id(obj.Id, phase);
                        Update_DisplayName(obj.DisplayName, phase);
                        Update_AutomationId(obj.AutomationId, phase);
                    }
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 1))) != 0)
                    {
                        Update_IsSelected(obj.IsSelected, phase);
                        Update_Color(obj.Color, phase);
                    }
                }
            }

            private void Update_Id(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    if (obj596.Target as global::Microsoft.UI.Xaml.Controls.Button != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj596.Target as global::Microsoft.UI.Xaml.Controls.Button, obj, null);
                    }
                }
            }
            private void Update_DisplayName(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    if (obj596.Target as global::Microsoft.UI.Xaml.Controls.Button != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj596.Target as global::Microsoft.UI.Xaml.Controls.Button, obj, null);
                    }
                    if (obj596.Target as global::Microsoft.UI.Xaml.Controls.Button != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj596.Target as global::Microsoft.UI.Xaml.Controls.Button, obj, null);
                    }
                }
            }
            private void Update_AutomationId(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    if (obj596.Target as global::Microsoft.UI.Xaml.Controls.Button != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_AutomationId(obj596.Target as global::Microsoft.UI.Xaml.Controls.Button, obj, null);
                    }
                }
            }
            private void Update_IsSelected(global::System.Boolean obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 1))) != 0)
                {
                    Update_IsSelected_Cast_IsSelected_To_Visibility((obj == true) ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }

            private void Update_IsSelected_Cast_IsSelected_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 1))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj597, obj);
                }
            }
            private void Update_Color(global::Windows.UI.Color obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 1))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(this.obj598, obj);
                }
            }

            // IDataTemplateComponent interface methods

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch(phase)
                {
                    case 0:
                    nextPhase = -1;
                    this.SetDataRoot(item);

                    if(!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        var element = obj596.Target as global::Microsoft.UI.Xaml.Controls.Button;
                        if(element != null) element.DataContextChanged -= DataContextChangedHandler;
                    }
                    initialized = true;
                    break;
                }
                Update_(item.As<global::TELNELIN.App.ViewModels.BackdropSwatch>(), 1 << phase);
            }

            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if(SetDataRoot(args.NewValue))
                {
                   Update();
                }
            }
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }


            /// <summary>
            /// Disable binding and cleanup event handlers.
            ///</summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
                
            }

            /// <summary>
            /// Initialize will update all element bindings with the current data context.
            ///</summary>
            public void Initialize()
            {
                if(!initialized)
                {
                    Update();
                }
                
            }

            /// <summary>
            /// Update will update all element bindings with the current data context.
            ///</summary>
            public void Update()
            {
                
                this.Update_(this.dataRoot, NOT_PHASED);
                
                initialized = true;
            }

            /// <summary>
            /// StopTracking will disable binding on all binding targets and cleanup event handlers.
            ///</summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
                                  
            /// <summary>
            /// SetDataRoot will update the bindings data root type and invoke any tracking listeners.
            ///</summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if(newDataRoot != null)
                {
                   this.dataRoot = newDataRoot.As<global::TELNELIN.App.ViewModels.BackdropSwatch>();
                   return true;
                }
                return false;
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2606")]
                    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                class StudioPage_obj596_BindingsTracking
                {
                    System.WeakReference<StudioPage_obj596_Bindings> weakRefToBindingObj; 
                    public StudioPage_obj596_BindingsTracking(StudioPage_obj596_Bindings obj)
                    {
                        weakRefToBindingObj = new System.WeakReference<StudioPage_obj596_Bindings>(obj);
                    }

                    public StudioPage_obj596_Bindings TryGetBindingObject()
                    {
                        StudioPage_obj596_Bindings bindingObject = null;
                        if (this.weakRefToBindingObj != null) 
                        {
                            this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                            if (bindingObject == null) 
                            {
                                this.weakRefToBindingObj = null; 
                                ReleaseAllListeners();
                            }
                        }
                        return bindingObject;
                    }

                    public void ReleaseAllListeners()
                    {
                        UpdateChildListeners_(null);
                    }

                    public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                    {
                        StudioPage_obj596_Bindings bindings = TryGetBindingObject();
                        if(bindings != null)
                        {
                            string propertyName = e.PropertyName;
                            global::TELNELIN.App.ViewModels.BackdropSwatch dataSource_IsSelected1 = sender as global::TELNELIN.App.ViewModels.BackdropSwatch;
                            if(string.IsNullOrEmpty(propertyName))
                            {
                                if(dataSource_IsSelected1 != null)
                                {
                                    bindings.Update_IsSelected(dataSource_IsSelected1.IsSelected, DATA_CHANGED);
                                    bindings.Update_Color(dataSource_IsSelected1.Color, DATA_CHANGED);
                                }
                            }
                            else
                            {
                                switch(propertyName)
                                {
                                    case "IsSelected":
                                    {
                                        if(dataSource_IsSelected1 != null)
                                        {
                                            bindings.Update_IsSelected(dataSource_IsSelected1.IsSelected, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    case "Color":
                                    {
                                        if(dataSource_IsSelected1 != null)
                                        {
                                            bindings.Update_Color(dataSource_IsSelected1.Color, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    default:
                                    break;
                                }
                            }
                        }
                    }

                    public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.BackdropSwatch obj)
                    {
                        StudioPage_obj596_Bindings bindings = TryGetBindingObject();
                        if(bindings != null)
                        {
                            if(bindings.dataRoot != null)
                            {
                                ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                            }

                            if(obj != null)
                            {
                                bindings.dataRoot = obj.As<global::TELNELIN.App.ViewModels.BackdropSwatch>();
                                ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                            }
                        }
                    }
                }
        
            private global::System.WeakReference obj596;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj597;
            private global::Microsoft.UI.Xaml.Media.SolidColorBrush obj598;
            private StudioPage_obj596_BindingsTracking bindingsTracking;

            public StudioPage_obj596_Bindings()
            {
                bindingsTracking = new StudioPage_obj596_BindingsTracking(this);
            }

            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 596:
                    this.obj596 = new global::System.WeakReference(target.As<global::Microsoft.UI.Xaml.Controls.Button>());
                    break;
                    case 597:
                    this.obj597 = target.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>();
                    break;
                    case 598:
                    this.obj598 = target.As<global::Microsoft.UI.Xaml.Media.SolidColorBrush>();
                    break;
                    default:
                    break;
                }
            }
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null; 
            }
        }
        
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2606")]
[global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
[global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_Views_StudioPage_StudioPage_obj452_BindingsWinRTTypeDetails))]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private class StudioPage_obj609_Bindings:Microsoft.UI.Xaml.IDataTemplateExtension, Microsoft.UI.Xaml.Markup.IDataTemplateComponent, Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            private global::TELNELIN.App.ViewModels.LightingPresetRow dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private bool removedDataContextHandler = false;

            // Update methods for each path node used in binding steps.
            private void Update_(global::TELNELIN.App.ViewModels.LightingPresetRow obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if(obj != null)
                {
                    if((phase & (NOT_PHASED | (1 << 0))) != 0)
                    {
                        Update_Id(obj.Id, phase);
                        Update_DisplayName(obj.DisplayName, phase);
                        Update_AutomationId(obj.AutomationId, phase);
                        Update_UserOnlyVisibility(obj.UserOnlyVisibility, phase);
                    }
                    if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 1))) != 0)
                    {
                        Update_IsSelected(obj.IsSelected, phase);
                    }
                }
            }

            private void Update_Id(global::System.Guid obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj610, obj.As<global::System.Object>(), null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj612, obj.As<global::System.Object>(), null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj613, obj.As<global::System.Object>(), null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj614, obj.As<global::System.Object>(), null);
                }
            }
            private void Update_DisplayName(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj610, obj, null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj611, obj, null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj616, obj, null);
                }
            }
            private void Update_AutomationId(global::System.String obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_AutomationId(this.obj610, obj, null);
                }
            }
            private void Update_UserOnlyVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj613, obj);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj614, obj);
                }
            }
            private void Update_IsSelected(global::System.Boolean obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 1))) != 0)
                {
                    Update_IsSelected_Cast_IsSelected_To_Visibility((obj == true) ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }

            private void Update_IsSelected_Cast_IsSelected_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 1))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj615, obj);
                }
            }

            // IDataTemplateComponent interface methods

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                switch(phase)
                {
                    case 0:
                    nextPhase = -1;
                    this.SetDataRoot(item);

                    if(!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        var element = obj609.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        if(element != null) element.DataContextChanged -= DataContextChangedHandler;
                    }
                    initialized = true;
                    break;
                }
                Update_(item.As<global::TELNELIN.App.ViewModels.LightingPresetRow>(), 1 << phase);
            }

            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if(SetDataRoot(args.NewValue))
                {
                   Update();
                }
            }
            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }


            /// <summary>
            /// Disable binding and cleanup event handlers.
            ///</summary>
            public void Recycle()
            {
                this.bindingsTracking.ReleaseAllListeners();
                
            }

            /// <summary>
            /// Initialize will update all element bindings with the current data context.
            ///</summary>
            public void Initialize()
            {
                if(!initialized)
                {
                    Update();
                }
                
            }

            /// <summary>
            /// Update will update all element bindings with the current data context.
            ///</summary>
            public void Update()
            {
                
                this.Update_(this.dataRoot, NOT_PHASED);
                
                initialized = true;
            }

            /// <summary>
            /// StopTracking will disable binding on all binding targets and cleanup event handlers.
            ///</summary>
            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }
                                  
            /// <summary>
            /// SetDataRoot will update the bindings data root type and invoke any tracking listeners.
            ///</summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if(newDataRoot != null)
                {
                   this.dataRoot = newDataRoot.As<global::TELNELIN.App.ViewModels.LightingPresetRow>();
                   return true;
                }
                return false;
            }
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2606")]
                    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                class StudioPage_obj609_BindingsTracking
                {
                    System.WeakReference<StudioPage_obj609_Bindings> weakRefToBindingObj; 
                    public StudioPage_obj609_BindingsTracking(StudioPage_obj609_Bindings obj)
                    {
                        weakRefToBindingObj = new System.WeakReference<StudioPage_obj609_Bindings>(obj);
                    }

                    public StudioPage_obj609_Bindings TryGetBindingObject()
                    {
                        StudioPage_obj609_Bindings bindingObject = null;
                        if (this.weakRefToBindingObj != null) 
                        {
                            this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                            if (bindingObject == null) 
                            {
                                this.weakRefToBindingObj = null; 
                                ReleaseAllListeners();
                            }
                        }
                        return bindingObject;
                    }

                    public void ReleaseAllListeners()
                    {
                        UpdateChildListeners_(null);
                    }

                    public void PropertyChanged_(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                    {
                        StudioPage_obj609_Bindings bindings = TryGetBindingObject();
                        if(bindings != null)
                        {
                            string propertyName = e.PropertyName;
                            global::TELNELIN.App.ViewModels.LightingPresetRow dataSource_IsSelected1 = sender as global::TELNELIN.App.ViewModels.LightingPresetRow;
                            if(string.IsNullOrEmpty(propertyName))
                            {
                                if(dataSource_IsSelected1 != null)
                                {
                                    bindings.Update_IsSelected(dataSource_IsSelected1.IsSelected, DATA_CHANGED);
                                }
                            }
                            else
                            {
                                switch(propertyName)
                                {
                                    case "IsSelected":
                                    {
                                        if(dataSource_IsSelected1 != null)
                                        {
                                            bindings.Update_IsSelected(dataSource_IsSelected1.IsSelected, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                    default:
                                    break;
                                }
                            }
                        }
                    }

                    public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.LightingPresetRow obj)
                    {
                        StudioPage_obj609_Bindings bindings = TryGetBindingObject();
                        if(bindings != null)
                        {
                            if(bindings.dataRoot != null)
                            {
                                ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= PropertyChanged_;
                            }

                            if(obj != null)
                            {
                                bindings.dataRoot = obj.As<global::TELNELIN.App.ViewModels.LightingPresetRow>();
                                ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                            }
                        }
                    }
                }
        
            private global::System.WeakReference obj609;
            private global::Microsoft.UI.Xaml.Controls.Button obj610;
            private global::Microsoft.UI.Xaml.Controls.DropDownButton obj611;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj612;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj613;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj614;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj615;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj616;
            private StudioPage_obj609_BindingsTracking bindingsTracking;

            public StudioPage_obj609_Bindings()
            {
                bindingsTracking = new StudioPage_obj609_BindingsTracking(this);
            }

            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 609:
                    this.obj609 = new global::System.WeakReference(target.As<global::Microsoft.UI.Xaml.Controls.Grid>());
                    break;
                    case 610:
                    this.obj610 = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                    break;
                    case 611:
                    this.obj611 = target.As<global::Microsoft.UI.Xaml.Controls.DropDownButton>();
                    break;
                    case 612:
                    this.obj612 = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                    break;
                    case 613:
                    this.obj613 = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                    break;
                    case 614:
                    this.obj614 = target.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>();
                    break;
                    case 615:
                    this.obj615 = target.As<global::Microsoft.UI.Xaml.Controls.FontIcon>();
                    break;
                    case 616:
                    this.obj616 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                    default:
                    break;
                }
            }
            
            [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null; 
            }
        }
        
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler","3.0.0.2606")]
[global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
[global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_Views_StudioPage_StudioPage_obj452_BindingsWinRTTypeDetails))]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private partial class StudioPage_obj658_Bindings:Microsoft.UI.Xaml.IDataTemplateExtension, Microsoft.UI.Xaml.Markup.IDataTemplateComponent, Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            private global::TELNELIN.App.ViewModels.HistoryStepViewModel dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private bool removedDataContextHandler = false;
        
            private global::System.WeakReference obj658;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj659;
            private global::Microsoft.UI.Xaml.Controls.Border obj660;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj661;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj662;
            private StudioPage_obj658_BindingsTracking bindingsTracking;

            public StudioPage_obj658_Bindings()
            {
                bindingsTracking = new StudioPage_obj658_BindingsTracking(this);
            }

            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 658:
                    this.obj658 = new global::System.WeakReference(target.As<global::Microsoft.UI.Xaml.Controls.Button>());
                    break;
                    case 659:
                    this.obj659 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                    case 660:
                    this.obj660 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    break;
                    case 661:
                    this.obj661 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                    case 662:
                    this.obj662 = target.As<global::Microsoft.UI.Xaml.Controls.FontIcon>();
                    break;
                    default:
                    break;
                }
            }

        }
}
}
