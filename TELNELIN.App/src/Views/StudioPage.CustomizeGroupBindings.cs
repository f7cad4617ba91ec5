using System;
using System.Diagnostics;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.UI;
using Microsoft.Win32;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2606")]
    [System.Diagnostics.DebuggerNonUserCode]
    private partial class StudioPage_obj467_Bindings :
        global::Microsoft.UI.Xaml.IDataTemplateExtension,
        Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
        Microsoft.UI.Xaml.Markup.IComponentConnector,
        IStudioPage_Bindings
    {
        private global::TELNELIN.App.ViewModels.CustomizeChainGroupViewModel dataRoot;

        private bool initialized = false;
        private const int NOT_PHASED = (1 << 31);
        private const int DATA_CHANGED = (1 << 30);

        private bool removedDataContextHandler = false;

        private global::System.WeakReference obj467;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj468;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj469;
        private global::Microsoft.UI.Xaml.Controls.ItemsControl obj470;
        private StudioPage_obj467_BindingsTracking bindingsTracking;

        public StudioPage_obj467_Bindings()
        {
            bindingsTracking = new StudioPage_obj467_BindingsTracking(this);
        }

        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
                case 467:
                {
                    this.obj467 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target));
                    bindingsTracking.RegisterTwoWayListener_467(this.obj467.Target as global::Microsoft.UI.Xaml.Controls.Expander);
                }
                break;

                case 468:
                {
                    this.obj468 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;

                case 469:
                {
                    this.obj469 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;

                case 470:
                {
                    this.obj470 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;

                default:
                break;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2606")]
        [System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }
        public void DataContextChangedHandler(Microsoft.UI.Xaml.FrameworkElement sender, Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            if(SetDataRoot(args.NewValue))
            {
                Update();
            }
        }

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

        /// <summary>
        /// ProcessBindings(Object, Int32, Int32, Int32)
        /// </summary>
        public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
        {
            nextPhase = -1;
            if(phase == 0)
            {
                SetDataRoot(item);
                if(!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    var element = this.obj467.Target as global::Microsoft.UI.Xaml.Controls.Expander;
                    if(element != null)
                    {
                        element.DataContextChanged -= DataContextChangedHandler;
                    }
                }
                initialized = true;
            }
            Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.CustomizeChainGroupViewModel>(item), 1 << phase);
        }

        /// <summary>
        /// Recycle()
        /// </summary>
        public void Recycle()
        {
            bindingsTracking.ReleaseAllListeners();
        }

        /// <summary>
        /// Initialize()
        /// </summary>
        public void Initialize()
        {
            if(!initialized)
            {
                Update();
            }
        }
        
        /// <summary>
        /// Update()
        /// </summary>
        public void Update()
        {
            Update_(this.dataRoot, NOT_PHASED);
            initialized = true;
        }

        /// <summary>
        /// StopTracking()
        /// </summary>
        public void StopTracking()
        {
            bindingsTracking.ReleaseAllListeners();
            this.initialized = false;
        }

        public void DisconnectUnloadedObject(int connectionId)
        {
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        /// <summary>
        /// SetDataRoot(Object)
        /// </summary>
        public bool SetDataRoot(object newDataRoot)
        {
            bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
                this.dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.CustomizeChainGroupViewModel>(newDataRoot);
                return true;
            }
            return false;
        }

        // Update methods for each path node used in binding steps.
        private void Update_(global::TELNELIN.App.ViewModels.CustomizeChainGroupViewModel obj, int phase)
        {
            this.bindingsTracking.UpdateChildListeners_(obj);

            if(obj != null)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
                {
                    Update_IsExpanded(obj.IsExpanded, phase);
                    Update_GroupVisibility(obj.GroupVisibility, phase);
                }
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    Update_Header(obj.Header, phase);
                    Update_CountLabel(obj.CountLabel, phase);
                    Update_Chains(obj.Chains, phase);
                }
            }
        }
        private void Update_IsExpanded(global::System.Boolean obj, int phase)
        {
            if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                if(this.obj467.Target as global::Microsoft.UI.Xaml.Controls.Expander != null)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded((this.obj467.Target as global::Microsoft.UI.Xaml.Controls.Expander), obj);
                }
            }
        }
        private void Update_GroupVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                if(this.obj467.Target as global::Microsoft.UI.Xaml.Controls.Expander != null)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((this.obj467.Target as global::Microsoft.UI.Xaml.Controls.Expander), obj);
                }
            }
        }
        private void Update_Header(global::System.String obj, int phase)
        {
            if((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj468, obj, null);
            }
        }
        private void Update_CountLabel(global::System.String obj, int phase)
        {
            if((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj469, obj, null);
            }
        }
        private void Update_Chains(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.CustomizeChainViewModel> obj, int phase)
        {
            if((phase & (NOT_PHASED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj470, obj, null);
            }
        }

        // IStudioPage_Bindings

        private void UpdateTwoWay_467_IsExpanded()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.IsExpanded = (this.obj467.Target as global::Microsoft.UI.Xaml.Controls.Expander).IsExpanded;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2606")]
        [System.Diagnostics.DebuggerNonUserCode()]
        private class StudioPage_obj467_BindingsTracking
        {
            global::System.WeakReference<StudioPage.StudioPage_obj467_Bindings> weakRefToBindingObj; 

            public StudioPage_obj467_BindingsTracking(StudioPage_obj467_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<StudioPage.StudioPage_obj467_Bindings>(obj);
            }

            public StudioPage_obj467_Bindings TryGetBindingObject()
            {
                StudioPage_obj467_Bindings bindingObject = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObject);
                    if (bindingObject == null)
                    {
                        weakRefToBindingObj = null;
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
                StudioPage_obj467_Bindings bindingObject = TryGetBindingObject();
                if (bindingObject != null)
                {
                    string propName = e.PropertyName;
                    CustomizeChainGroupViewModel dataSourceObj = sender as CustomizeChainGroupViewModel;
                    if(string.IsNullOrEmpty(propName))
                    {
                        if(dataSourceObj != null)
                        {
                            bindingObject.Update_IsExpanded(dataSourceObj.IsExpanded, DATA_CHANGED);
                            bindingObject.Update_GroupVisibility(dataSourceObj.GroupVisibility, DATA_CHANGED);
                        }
                        return;
                    }
                    switch(propName)
                    {
                        case "IsExpanded":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_IsExpanded(dataSourceObj.IsExpanded, DATA_CHANGED);
                            }
                        }
                        break;
                        case "GroupVisibility":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_GroupVisibility(dataSourceObj.GroupVisibility, DATA_CHANGED);
                            }
                        }
                        break;
                        default:
                        break;
                    }
                }
            }

            public void UpdateChildListeners_(TELNELIN.App.ViewModels.CustomizeChainGroupViewModel obj)
            {
                StudioPage_obj467_Bindings bindingObject = TryGetBindingObject();
                if (bindingObject != null)
                {
                    if(bindingObject.dataRoot != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)bindingObject.dataRoot).PropertyChanged -= PropertyChanged_;
                    }
                    if (obj != null)
                    {
                        bindingObject.dataRoot = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                    }
                }
            }

            public void RegisterTwoWayListener_467(global::Microsoft.UI.Xaml.Controls.Expander sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Expander.IsExpandedProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj467_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_467_IsExpanded();
                        }
                    }
                );
            }

        }
    }

    private partial class StudioPage_obj472_Bindings :
        global::Microsoft.UI.Xaml.IDataTemplateExtension,
        Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
        Microsoft.UI.Xaml.Markup.IComponentConnector,
        IStudioPage_Bindings
    {
        private void Update_Gravity(global::System.Double obj, int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj481, obj);
            }
        }

        private void Update_LimitKnobVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj482, obj);
            }
        }

        private void Update_AllowGrabbing(global::System.Boolean obj, int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj483, obj);
            }
        }

        private void Update_AllowPosing(global::System.Boolean obj, int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj484, obj);
            }
        }

        private void Update_LimitAngle(global::System.Double obj, int phase)
        {
            if ((phase & (NOT_PHASED | DATA_CHANGED | (1 << 0))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj485, obj);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2606")]
        [System.Diagnostics.DebuggerNonUserCode()]
        private class StudioPage_obj472_BindingsTracking
        {
            global::System.WeakReference<StudioPage.StudioPage_obj472_Bindings> weakRefToBindingObj; 

            public StudioPage_obj472_BindingsTracking(StudioPage_obj472_Bindings obj)
            {
                weakRefToBindingObj = new global::System.WeakReference<StudioPage.StudioPage_obj472_Bindings>(obj);
            }

            public StudioPage_obj472_Bindings TryGetBindingObject()
            {
                StudioPage_obj472_Bindings bindingObject = null;
                if (weakRefToBindingObj != null)
                {
                    weakRefToBindingObj.TryGetTarget(out bindingObject);
                    if (bindingObject == null)
                    {
                        weakRefToBindingObj = null;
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
                StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                if (bindingObject != null)
                {
                    string propName = e.PropertyName;
                    CustomizeChainViewModel dataSourceObj = sender as CustomizeChainViewModel;
                    if(string.IsNullOrEmpty(propName))
                    {
                        if(dataSourceObj != null)
                        {
                            bindingObject.Update_RowVisibility(dataSourceObj.RowVisibility, DATA_CHANGED);
                            bindingObject.Update_SelectedPreset(dataSourceObj.SelectedPreset, DATA_CHANGED);
                            bindingObject.Update_CustomKnobsVisibility(dataSourceObj.CustomKnobsVisibility, DATA_CHANGED);
                            bindingObject.Update_Pull(dataSourceObj.Pull, DATA_CHANGED);
                            bindingObject.Update_Spring(dataSourceObj.Spring, DATA_CHANGED);
                            bindingObject.Update_Immobile(dataSourceObj.Immobile, DATA_CHANGED);
                            bindingObject.Update_Gravity(dataSourceObj.Gravity, DATA_CHANGED);
                            bindingObject.Update_LimitKnobVisibility(dataSourceObj.LimitKnobVisibility, DATA_CHANGED);
                            bindingObject.Update_AllowGrabbing(dataSourceObj.AllowGrabbing, DATA_CHANGED);
                            bindingObject.Update_AllowPosing(dataSourceObj.AllowPosing, DATA_CHANGED);
                            bindingObject.Update_LimitAngle(dataSourceObj.LimitAngle, DATA_CHANGED);
                        }
                        return;
                    }
                    switch(propName)
                    {
                        case "RowVisibility":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_RowVisibility(dataSourceObj.RowVisibility, DATA_CHANGED);
                            }
                        }
                        break;
                        case "SelectedPreset":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_SelectedPreset(dataSourceObj.SelectedPreset, DATA_CHANGED);
                            }
                        }
                        break;
                        case "CustomKnobsVisibility":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_CustomKnobsVisibility(dataSourceObj.CustomKnobsVisibility, DATA_CHANGED);
                            }
                        }
                        break;
                        case "Pull":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_Pull(dataSourceObj.Pull, DATA_CHANGED);
                            }
                        }
                        break;
                        case "Spring":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_Spring(dataSourceObj.Spring, DATA_CHANGED);
                            }
                        }
                        break;
                        case "Immobile":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_Immobile(dataSourceObj.Immobile, DATA_CHANGED);
                            }
                        }
                        break;
                        case "Gravity":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_Gravity(dataSourceObj.Gravity, DATA_CHANGED);
                            }
                        }
                        break;
                        case "LimitKnobVisibility":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_LimitKnobVisibility(dataSourceObj.LimitKnobVisibility, DATA_CHANGED);
                            }
                        }
                        break;
                        case "AllowGrabbing":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_AllowGrabbing(dataSourceObj.AllowGrabbing, DATA_CHANGED);
                            }
                        }
                        break;
                        case "AllowPosing":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_AllowPosing(dataSourceObj.AllowPosing, DATA_CHANGED);
                            }
                        }
                        break;
                        case "LimitAngle":
                        {
                            if(dataSourceObj != null)
                            {
                                bindingObject.Update_LimitAngle(dataSourceObj.LimitAngle, DATA_CHANGED);
                            }
                        }
                        break;
                        default:
                        break;
                    }
                }
            }

            public void UpdateChildListeners_(TELNELIN.App.ViewModels.CustomizeChainViewModel obj)
            {
                StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                if (bindingObject != null)
                {
                    if(bindingObject.dataRoot != null)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)bindingObject.dataRoot).PropertyChanged -= PropertyChanged_;
                    }
                    if (obj != null)
                    {
                        bindingObject.dataRoot = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_;
                    }
                }
            }

            public void RegisterTwoWayListener_476(global::TELNELIN.App.Controls.ScrollSafeComboBox sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_476_SelectedItem();
                        }
                    }
                );
            }

            public void RegisterTwoWayListener_478(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_478_Value();
                        }
                    }
                );
            }

            public void RegisterTwoWayListener_479(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_479_Value();
                        }
                    }
                );
            }

            public void RegisterTwoWayListener_480(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_480_Value();
                        }
                    }
                );
            }

            public void RegisterTwoWayListener_481(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_481_Value();
                        }
                    }
                );
            }

            public void RegisterTwoWayListener_483(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_483_IsOn();
                        }
                    }
                );
            }

            public void RegisterTwoWayListener_484(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_484_IsOn();
                        }
                    }
                );
            }

            public void RegisterTwoWayListener_485(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
            {
                sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, 
                    (sender, dp) =>
                    {
                        StudioPage_obj472_Bindings bindingObject = TryGetBindingObject();
                        if(bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_485_Value();
                        }
                    }
                );
            }

        }

        // IStudioPage_Bindings

        private void UpdateTwoWay_476_SelectedItem()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.SelectedPreset = (global::TELNELIN.App.ViewModels.ChainPresetOption)(this.obj476.SelectedItem);
            }
        }
        private void UpdateTwoWay_478_Value()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.Pull = this.obj478.Value;
            }
        }
        private void UpdateTwoWay_479_Value()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.Spring = this.obj479.Value;
            }
        }
        private void UpdateTwoWay_480_Value()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.Immobile = this.obj480.Value;
            }
        }
        private void UpdateTwoWay_481_Value()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.Gravity = this.obj481.Value;
            }
        }
        private void UpdateTwoWay_483_IsOn()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.AllowGrabbing = this.obj483.IsOn;
            }
        }
        private void UpdateTwoWay_484_IsOn()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.AllowPosing = this.obj484.IsOn;
            }
        }
        private void UpdateTwoWay_485_Value()
        {
            if (this.initialized && dataRoot != null)
            {
                dataRoot.LimitAngle = this.obj485.Value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2606")]
    [System.Diagnostics.DebuggerNonUserCode]
    private partial class StudioPage_obj496_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
    {
        private global::TELNELIN.App.ViewModels.CustomizeBlendshapeOutfitGroupViewModel dataRoot;

        private bool initialized = false;
        private const int NOT_PHASED = (1 << 31);
        private const int DATA_CHANGED = (1 << 30);

        private bool removedDataContextHandler = false;

        private global::System.WeakReference obj496;
        private global::Microsoft.UI.Xaml.Controls.TextBlock obj497;
        private global::Microsoft.UI.Xaml.Controls.ItemsControl obj498;
        private StudioPage_obj496_BindingsTracking bindingsTracking;

        public StudioPage_obj496_Bindings()
        {
            bindingsTracking = new StudioPage_obj496_BindingsTracking(this);
        }

        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
                case 496:
                {
                    this.obj496 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target));
                }
                break;

                case 497:
                {
                    this.obj497 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;

                case 498:
                {
                    this.obj498 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ItemsControl>(target);
                }
                break;

                default:
                break;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2606")]
        [System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }
        public void DataContextChangedHandler(Microsoft.UI.Xaml.FrameworkElement sender, Microsoft.UI.Xaml.DataContextChangedEventArgs args)
        {
            if(SetDataRoot(args.NewValue))
            {
                Update();
            }
        }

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

        /// <summary>
        /// ProcessBindings(Object, Int32, Int32, Int32)
        /// </summary>
        public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
        {
            nextPhase = -1;
            if(phase == 0)
            {
                SetDataRoot(item);
                if(!removedDataContextHandler)
                {
                    removedDataContextHandler = true;
                    var element = this.obj496.Target as global::Microsoft.UI.Xaml.Controls.StackPanel;
                    if(element != null)
                    {
                        element.DataContextChanged -= DataContextChangedHandler;
                    }
                }
                initialized = true;
            }
            Update_(global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.CustomizeBlendshapeOutfitGroupViewModel>(item), 1 << phase);
        }

        /// <summary>
        /// Recycle()
        /// </summary>
        public void Recycle()
        {
            bindingsTracking.ReleaseAllListeners();
        }

        /// <summary>
        /// Initialize()
        /// </summary>
        public void Initialize()
        {
            if(!initialized)
            {
                Update();
            }
        }
        
        /// <summary>
        /// Update()
        /// </summary>
        public void Update()
        {
            Update_(this.dataRoot, NOT_PHASED);
            initialized = true;
        }

        /// <summary>
        /// StopTracking()
        /// </summary>
        public void StopTracking()
        {
            bindingsTracking.ReleaseAllListeners();
            this.initialized = false;
        }

        public void DisconnectUnloadedObject(int connectionId)
        {
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }

        /// <summary>
        /// SetDataRoot(Object)
        /// </summary>
        public bool SetDataRoot(object newDataRoot)
        {
            bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
                this.dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.CustomizeBlendshapeOutfitGroupViewModel>(newDataRoot);
                return true;
            }
            return false;
        }
    }
}
