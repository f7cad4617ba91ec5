namespace TELNELIN.App.Views
{
    partial class StudioPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::TELNELIN.App.Views.ITitleBarHost
    {
        /// <summary>
        /// StudioPage_obj362_Bindings
        /// </summary>
        private partial class StudioPage_obj362_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::TELNELIN.App.Views.StudioPage.IStudioPage_Bindings
        {
            // Update methods for each control that has {x:Load} markup.  The code in each method
            // is the code that gets executed when the control gets 'loaded' at runtime.
            private void UpdateUnloadedElement(int connectionId)
            {
                switch(connectionId)
                {
                    case 364:
                        if (obj364LoadDeferredValue == true)
                        {
                            global::Microsoft.UI.Xaml.FrameworkElement element364 = obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                            element364.FindName("TransformGroupLockedChip");
                        }
                        else  // element hasn't been loaded, so we need to see if we need to unload or disconnect it
                        {
                            if (obj364 != null)
                            {
                                global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(obj364);
                            }
                            DisconnectUnloadedObject(364);
                        }
                        break;
                    case 365:
                        if (obj365LoadDeferredValue == true)
                        {
                            global::Microsoft.UI.Xaml.FrameworkElement element365 = obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                            element365.FindName("TransformGroupUniformChip");
                        }
                        else  // element hasn't been loaded, so we need to see if we need to unload or disconnect it
                        {
                            if (obj365 != null)
                            {
                                global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(obj365);
                            }
                            DisconnectUnloadedObject(365);
                        }
                        break;
                    case 366:
                        if (obj366LoadDeferredValue == true)
                        {
                            global::Microsoft.UI.Xaml.FrameworkElement element366 = obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                            element366.FindName("TransformGroupResetButton");
                        }
                        else  // element hasn't been loaded, so we need to see if we need to unload or disconnect it
                        {
                            if (obj366 != null)
                            {
                                global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(obj366);
                            }
                            DisconnectUnloadedObject(366);
                        }
                        break;
                    default:
                        throw new global::System.ArgumentException("Invalid connectionId.");
                }
            }

            /// <summary>
            /// SetDataRoot
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    global::TELNELIN.App.ViewModels.TransformGroupViewModel oldDataRoot = this.dataRoot;
                    oldDataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.ViewModels.TransformGroupViewModel>(newDataRoot);
                    this.dataRoot = oldDataRoot;
                    return true;
                }
                return false;
            }
    
            /// <summary>
            /// CompleteUpdate
            /// </summary>
            private void CompleteUpdate(int phase)
            {
                while (this.UnloadedElementsToUpdate.Count > 0)
                {
                    UpdateUnloadedElement(this.UnloadedElementsToUpdate.Dequeue());
                }
            }
    
            /// <summary>
            /// Update_
            /// </summary>
            private void Update_(global::TELNELIN.App.ViewModels.TransformGroupViewModel obj, int phase)
            {
                bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_Visibility(obj.Visibility, phase);
                        Update_Header(obj.Header, phase);
                        Update_IsLocked(obj.IsLocked, phase);
                        Update_IsUniform(obj.IsUniform, phase);
                        Update_HasOverride(obj.HasOverride, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                    {
                        Update_ResetAutomationName(obj.ResetAutomationName, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_FieldASpan(obj.FieldASpan, phase);
                        Update_LabelA(obj.LabelA, phase);
                        Update_EditWhyNot(obj.EditWhyNot, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                    {
                        Update_AutomationIdA(obj.AutomationIdA, phase);
                        Update_SmallChange(obj.SmallChange, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_A(obj.A, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                    {
                        Update_LabelB(obj.LabelB, phase);
                        Update_AutomationIdB(obj.AutomationIdB, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_B(obj.B, phase);
                        Update_AxisFieldVisibility(obj.AxisFieldVisibility, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                    {
                        Update_LabelC(obj.LabelC, phase);
                        Update_AutomationIdC(obj.AutomationIdC, phase);
                    }
                    if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        Update_C(obj.C, phase);
                    }
                }
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    if (this.obj366 != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj366, obj, null);
                    }
                    else
                    {
                        this.obj366TagDeferredValue = obj;
                    }
                }
                CompleteUpdate(phase);
            }
    
            /// <summary>
            /// Update_Visibility
            /// </summary>
            private void Update_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    if (this.obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid, obj);
                    }
                }
            }
            /// <summary>
            /// Update_Header
            /// </summary>
            private void Update_Header(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj363, obj, null);
                }
            }
            /// <summary>
            /// Update_IsLocked
            /// </summary>
            private void Update_IsLocked(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.obj364LoadDeferredValue = obj;
                    if (obj == true)
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element364 = this.obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        element364.FindName("TransformGroupLockedChip");
                    }
                    else
                    {
                        if (this.obj364 != null)
                        {
                            global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(this.obj364);
                        }
                        DisconnectUnloadedObject(364);
                    }
                }
            }
            /// <summary>
            /// Update_IsUniform
            /// </summary>
            private void Update_IsUniform(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.obj365LoadDeferredValue = obj;
                    if (obj == true)
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element365 = this.obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        element365.FindName("TransformGroupUniformChip");
                    }
                    else
                    {
                        if (this.obj365 != null)
                        {
                            global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(this.obj365);
                        }
                        DisconnectUnloadedObject(365);
                    }
                }
            }
            /// <summary>
            /// Update_HasOverride
            /// </summary>
            private void Update_HasOverride(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.obj366LoadDeferredValue = obj;
                    if (obj == true)
                    {
                        global::Microsoft.UI.Xaml.FrameworkElement element366 = this.obj362.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        element366.FindName("TransformGroupResetButton");
                    }
                    else
                    {
                        if (this.obj366 != null)
                        {
                            global::Microsoft.UI.Xaml.Markup.XamlMarkupHelper.UnloadObject(this.obj366);
                        }
                        DisconnectUnloadedObject(366);
                    }
                }
            }
            /// <summary>
            /// Update_ResetAutomationName
            /// </summary>
            private void Update_ResetAutomationName(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    if (this.obj366 != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj366, obj, null);
                    }
                    else
                    {
                        this.obj366NameDeferredValue = obj;
                    }
                }
            }
            /// <summary>
            /// Update_FieldASpan
            /// </summary>
            private void Update_FieldASpan(int obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Grid_ColumnSpan(this.obj367, obj);
                }
            }
            /// <summary>
            /// Update_LabelA
            /// </summary>
            private void Update_LabelA(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Header(this.obj367, obj, null);
                }
            }
            /// <summary>
            /// Update_EditWhyNot
            /// </summary>
            private void Update_EditWhyNot(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj367, obj, null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj368, obj, null);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj369, obj, null);
                }
            }
            /// <summary>
            /// Update_AutomationIdA
            /// </summary>
            private void Update_AutomationIdA(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_AutomationId(this.obj367, obj, null);
                }
            }
            /// <summary>
            /// Update_SmallChange
            /// </summary>
            private void Update_SmallChange(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_SmallChange(this.obj367, obj);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_SmallChange(this.obj368, obj);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_SmallChange(this.obj369, obj);
                }
            }
            /// <summary>
            /// Update_A
            /// </summary>
            private void Update_A(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Value(this.obj367, obj);
                }
            }
            /// <summary>
            /// Update_LabelB
            /// </summary>
            private void Update_LabelB(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Header(this.obj368, obj, null);
                }
            }
            /// <summary>
            /// Update_AutomationIdB
            /// </summary>
            private void Update_AutomationIdB(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_AutomationId(this.obj368, obj, null);
                }
            }
            /// <summary>
            /// Update_B
            /// </summary>
            private void Update_B(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Value(this.obj368, obj);
                }
            }
            /// <summary>
            /// Update_AxisFieldVisibility
            /// </summary>
            private void Update_AxisFieldVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj368, obj);
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj369, obj);
                }
            }
            /// <summary>
            /// Update_LabelC
            /// </summary>
            private void Update_LabelC(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Header(this.obj369, obj, null);
                }
            }
            /// <summary>
            /// Update_AutomationIdC
            /// </summary>
            private void Update_AutomationIdC(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_AutomationId(this.obj369, obj, null);
                }
            }
            /// <summary>
            /// Update_C
            /// </summary>
            private void Update_C(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_NumberBox_Value(this.obj369, obj);
                }
            }
            /// <summary>
            /// UpdateTwoWay_367_Value
            /// </summary>
            private void UpdateTwoWay_367_Value()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        this.dataRoot.A = this.obj367.Value;
                    }
                }
            }
            /// <summary>
            /// UpdateTwoWay_368_Value
            /// </summary>
            private void UpdateTwoWay_368_Value()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        this.dataRoot.B = this.obj368.Value;
                    }
                }
            }
            /// <summary>
            /// UpdateTwoWay_369_Value
            /// </summary>
            private void UpdateTwoWay_369_Value()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        this.dataRoot.C = this.obj369.Value;
                    }
                }
            }
    
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private class StudioPage_obj362_BindingsTracking
            {
                global::System.WeakReference<global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings> weakRefToBindingObj; 
                
                public StudioPage_obj362_BindingsTracking(global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings>(obj);
                }
            
                public global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings TryGetBindingObject()
                {
                    global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings bindingObject = null;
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
                    global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings bindingObject = TryGetBindingObject();
                    if (bindingObject != null)
                    {
                        string propName = e.PropertyName;
                        global::TELNELIN.App.ViewModels.TransformGroupViewModel dataRoot = sender as global::TELNELIN.App.ViewModels.TransformGroupViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataRoot != null)
                            {
                                bindingObject.Update_Visibility(dataRoot.Visibility, DATA_CHANGED);
                                bindingObject.Update_Header(dataRoot.Header, DATA_CHANGED);
                                bindingObject.Update_IsLocked(dataRoot.IsLocked, DATA_CHANGED);
                                bindingObject.Update_IsUniform(dataRoot.IsUniform, DATA_CHANGED);
                                bindingObject.Update_HasOverride(dataRoot.HasOverride, DATA_CHANGED);
                                bindingObject.Update_FieldASpan(dataRoot.FieldASpan, DATA_CHANGED);
                                bindingObject.Update_LabelA(dataRoot.LabelA, DATA_CHANGED);
                                bindingObject.Update_EditWhyNot(dataRoot.EditWhyNot, DATA_CHANGED);
                                bindingObject.Update_A(dataRoot.A, DATA_CHANGED);
                                bindingObject.Update_B(dataRoot.B, DATA_CHANGED);
                                bindingObject.Update_AxisFieldVisibility(dataRoot.AxisFieldVisibility, DATA_CHANGED);
                                bindingObject.Update_C(dataRoot.C, DATA_CHANGED);
                            }
                        }
                        else {
                            switch (propName) {
                              case "Visibility":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_Visibility(dataRoot.Visibility, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "Header":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_Header(dataRoot.Header, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "IsLocked":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_IsLocked(dataRoot.IsLocked, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "IsUniform":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_IsUniform(dataRoot.IsUniform, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "HasOverride":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_HasOverride(dataRoot.HasOverride, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "FieldASpan":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_FieldASpan(dataRoot.FieldASpan, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "LabelA":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_LabelA(dataRoot.LabelA, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "EditWhyNot":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_EditWhyNot(dataRoot.EditWhyNot, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "A":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_A(dataRoot.A, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "B":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_B(dataRoot.B, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "AxisFieldVisibility":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_AxisFieldVisibility(dataRoot.AxisFieldVisibility, DATA_CHANGED);
                                    }
                                }
                                break;
                              case "C":
                                {
                                    if (dataRoot != null)
                                    {
                                        bindingObject.Update_C(dataRoot.C, DATA_CHANGED);
                                    }
                                }
                                break;
                            }
                        }
                        bindingObject.CompleteUpdate(DATA_CHANGED);
                    }
                }
                
                public void UpdateChildListeners_(global::TELNELIN.App.ViewModels.TransformGroupViewModel obj)
                {
                    global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings bindingObject = TryGetBindingObject();
                    if (bindingObject != null)
                    {
                        if (bindingObject.dataRoot != null)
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
                
                public void RegisterTwoWayListener_367(global::TELNELIN.App.Controls.SafeNumberBox sourceObject)
                {
                    ((global::Microsoft.UI.Xaml.DependencyObject)sourceObject).RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (sender, prop) => 
                    {
                        global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings bindingObject = TryGetBindingObject();
                        if (bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_367_Value();
                        }
                    });
                }
                
                public void RegisterTwoWayListener_368(global::TELNELIN.App.Controls.SafeNumberBox sourceObject)
                {
                    ((global::Microsoft.UI.Xaml.DependencyObject)sourceObject).RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (sender, prop) => 
                    {
                        global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings bindingObject = TryGetBindingObject();
                        if (bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_368_Value();
                        }
                    });
                }
                
                public void RegisterTwoWayListener_369(global::TELNELIN.App.Controls.SafeNumberBox sourceObject)
                {
                    ((global::Microsoft.UI.Xaml.DependencyObject)sourceObject).RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (sender, prop) => 
                    {
                        global::TELNELIN.App.Views.StudioPage.StudioPage_obj362_Bindings bindingObject = TryGetBindingObject();
                        if (bindingObject != null)
                        {
                            bindingObject.UpdateTwoWay_369_Value();
                        }
                    });
                }
                
            }
        }
    }

    partial class StudioPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::TELNELIN.App.Views.ITitleBarHost
    {
        /// <summary>
        /// StudioPage_obj373_Bindings
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_Views_StudioPage_StudioPage_obj452_BindingsWinRTTypeDetails))]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        private class StudioPage_obj373_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::TELNELIN.App.Views.StudioPage.IStudioPage_Bindings
        {
            // Fields for each {x:Bind} markup expression.
            private global::Microsoft.UI.Xaml.Controls.TreeViewNode dataRoot;
            private bool initialized = false;
            // Value for DATA_CHANGED Phase
            private const int DATA_CHANGED = (1 << 30);
            // Value for NOT_PHASED Phase
            private const int NOT_PHASED = (1 << 31);
            // Whether the generated code removed the DataContextChanged
            // handler from a FrameworkElement and replaced it with a local
            // handler.
            private bool removedDataContextHandler = false;
            // Create a weak reference to the strongly-typed object.
            private global::System.WeakReference obj373;
            private global::Microsoft.UI.Xaml.Controls.Button obj374;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj375;
            private global::Microsoft.UI.Xaml.Controls.Border obj376;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj377;
            private global::Microsoft.UI.Xaml.Controls.Border obj378;
            private global::Microsoft.UI.Xaml.Controls.Border obj379;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj380;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj381;
    
            /// <summary>
            /// StudioPage_obj373_Bindings
            /// </summary>
            public StudioPage_obj373_Bindings()
            {
            }
    
    
            /// <summary>
            /// Connect
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 373:
                        this.obj373 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target));
                        break;
                    case 374:
                        this.obj374 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 375:
                        this.obj375 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 376:
                        this.obj376 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 377:
                        this.obj377 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 378:
                        this.obj378 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 379:
                        this.obj379 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 380:
                        this.obj380 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 381:
                        this.obj381 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    default:
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }

            /// <summary>
            /// Handler for DataContextChanged event used to update the
            /// {x:Bind} data structure when {Binding} is used in the markup for
            /// the same element.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }
    
            /// <summary>
            /// Processes the item's {x:Bind} bindings based on the Phase and
            /// setting 'nextPhase' to the next phase the item should be processed.
            /// </summary>
            /// <returns>
            /// Whether any bindings with the current phase were processed on the item.
            /// </returns>
            public bool ProcessBinding(uint phase)
            {
                // StudioPage_obj373_Bindings.ProcessBinding is not used by generated code.
                throw new global::System.NotSupportedException();
            }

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

            /// <summary>
            /// Processes the item's bindings. 
            /// 
            /// The Nullable type signature is used so the Bindings class can be
            /// used with a ListViewBase.ContainerContentChanging event. Note that
            /// the args.ItemContainer can be null, which allows this function to do
            /// the work of DataTemplate.SetBinding without allocating a binding
            /// container.
            /// </summary>
            /// <returns>
            /// The item's new next phase.
            /// </returns>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        global::Microsoft.UI.Xaml.Controls.Grid element373 = obj373.Target as global::Microsoft.UI.Xaml.Controls.Grid;
                        if (element373 != null)
                        {
                            element373.DataContextChanged -= new global::Windows.Foundation.TypedEventHandler<global::Microsoft.UI.Xaml.FrameworkElement, global::Microsoft.UI.Xaml.DataContextChangedEventArgs>(this.DataContextChangedHandler);
                        }
                    }
    
                    initialized = true;
                }
                Update_(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TreeViewNode>(item), 1 << phase);
            }

            /// <summary>
            /// Recycles the container.  For the compiled bindings, this currently
            /// does nothing.
            /// </summary>
            public void Recycle()
            {
            }

            /// <summary>
            /// Sets the initial values for data flowing to bindings.
            /// </summary>
            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }

            /// <summary>
            /// Load the initial values for all the bindings.
            /// </summary>
            public void Update()
            {
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }
            public void StopTracking()
            {
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// SetDataRoot
            /// </summary>
            public bool SetDataRoot(object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    global::Microsoft.UI.Xaml.Controls.TreeViewNode oldDataRoot = this.dataRoot;
                    oldDataRoot = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TreeViewNode>(newDataRoot);
                    this.dataRoot = oldDataRoot;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Update_
            /// </summary>
            private void Update_(global::Microsoft.UI.Xaml.Controls.TreeViewNode obj, int phase)
            {
                if (obj != null)
                {
                    // Always set the value on the first-phase "NOT_PHASED"
                    // or if the property is marked with the current phase
                    if ((phase & (NOT_PHASED | (1 << 0)) )!= 0)
                    {
                        Update_Content((global::System.Object) obj.Content, phase);
                    }
                }
            }
    
            /// <summary>
            /// Update_Content
            /// </summary>
            private void Update_Content(global::System.Object obj, int phase)
            {
                if (obj != null)
                {
                    // Always set the value on the first-phase "NOT_PHASED"
                    // or if the property is marked with the current phase
                    if ((phase & (NOT_PHASED | (1 << 0)) )!= 0)
                    {
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel((TELNELIN.App.ViewModels.TransformObjectRowViewModel) obj, phase);
                    }
                }
            }
    
            /// <summary>
            /// Update_Content_Cast_Content_To_TransformObjectRowViewModel
            /// </summary>
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel(global::TELNELIN.App.ViewModels.TransformObjectRowViewModel obj, int phase)
            {
                if (obj != null)
                {
                    // Always set the value on the first-phase "NOT_PHASED"
                    // or if the property is marked with the current phase
                    if ((phase & (NOT_PHASED | (1 << 0)) )!= 0)
                    {
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_DisplayName(obj.DisplayName, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_ResetVisibility(obj.ResetVisibility, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_KindVisibility(obj.KindVisibility, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_WhereText(obj.WhereText, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_WhereVisibility(obj.WhereVisibility, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_LockedVisibility(obj.LockedVisibility, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_StateVisibility(obj.StateVisibility, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_StateText(obj.StateText, phase);
                        Update_Content_Cast_Content_To_TransformObjectRowViewModel_KindText(obj.KindText, phase);
                    }
                }
                if ((phase & (NOT_PHASED | (1 << 0)) )!= 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(this.obj374, obj, null);
                }
            }

            // Update methods for each path node used in binding steps.
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_DisplayName(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    if (this.obj373.Target as global::Microsoft.UI.Xaml.Controls.Grid != null)
                    {
                        global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj373.Target as global::Microsoft.UI.Xaml.Controls.Grid, obj, null);
                    }
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj375, obj, null);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_ResetVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj374, obj);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_KindVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj376, obj);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_WhereText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj377, obj, null);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_WhereVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj377, obj);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_LockedVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj378, obj);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_StateVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj379, obj);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_StateText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj380, obj, null);
                }
            }
            private void Update_Content_Cast_Content_To_TransformObjectRowViewModel_KindText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj381, obj, null);
                }
            }
        }
    }
}
