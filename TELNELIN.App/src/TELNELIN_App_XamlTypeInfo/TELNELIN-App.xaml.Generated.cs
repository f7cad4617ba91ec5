/*
 * Exposes members of the StudioPage, UnityRepairDialog and UploadWizardDialog views through
 * untyped methods on the partial XamlTypeInfoProvider class. Each method takes the target view as
 * object, casts it to the view type that declares the member, and then reads or writes one
 * property, so callers can reach these members without knowing their types at compile time. The
 * getter and setter for the same member share a number in their names, as get_205 and set_205 do
 * for BrokenEditor.
 */
namespace TELNELIN.App.TELNELIN_App_XamlTypeInfo
{
    using global::System;
    using global::System.CodeDom.Compiler;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Media;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Like every getter below, this cast throws InvalidCastException when the instance is not
        /// a StudioPage. A null instance passes the cast but then fails on the member read with a
        /// NullReferenceException. The property value is returned as object, boxed if it is a value
        /// type.
        /// </summary>
        private object get_197_StudioPage_Abilities(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).Abilities;
        }

        private object get_198_StudioPage_Transform(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).Transform;
        }

        private object get_199_StudioPage_History(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).History;
        }

        private object get_200_StudioPage_TitleBarDragRegion(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).TitleBarDragRegion;
        }

        private object get_201_StudioPage_ActiveProjectId(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).ActiveProjectId;
        }

        private object get_202_StudioPage_ActiveProjectName(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).ActiveProjectName;
        }

        private object get_203_StudioPage_LeaveBlock(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).LeaveBlock;
        }

        private object get_204_StudioPage_IsProjectLoading(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).IsProjectLoading;
        }

        private object get_205_UnityRepairDialog_BrokenEditor(object instance)
        {
            return ((global::TELNELIN.App.Views.UnityRepairDialog)instance).BrokenEditor;
        }
        /// <summary>
        /// This is the only setter here, so BrokenEditor is the one member that can be written this
        /// way. Value is cast to UnityInstallation, so a value of any other type throws
        /// InvalidCastException before the dialog receives it.
        /// </summary>
        private void set_205_UnityRepairDialog_BrokenEditor(object instance, object Value)
        {
            ((global::TELNELIN.App.Views.UnityRepairDialog)instance).BrokenEditor = (global::TELNELIN.Core.Setup.UnityInstallation)Value;
        }

        /// <summary>
        /// The UploadWizardDialog members numbered 206 to 210 are read-only through this class
        /// because none of them has a matching set method.
        /// </summary>
        private object get_206_UploadWizardDialog_Uploaded(object instance)
        {
            return ((global::TELNELIN.App.Views.UploadWizardDialog)instance).Uploaded;
        }

        private object get_207_UploadWizardDialog_LiteRequest(object instance)
        {
            return ((global::TELNELIN.App.Views.UploadWizardDialog)instance).LiteRequest;
        }

        private object get_208_UploadWizardDialog_LiteUpdateRequest(object instance)
        {
            return ((global::TELNELIN.App.Views.UploadWizardDialog)instance).LiteUpdateRequest;
        }

        private object get_209_UploadWizardDialog_ReachedRank(object instance)
        {
            return ((global::TELNELIN.App.Views.UploadWizardDialog)instance).ReachedRank;
        }

        private object get_210_UploadWizardDialog_DeleteLiteRequested(object instance)
        {
            return ((global::TELNELIN.App.Views.UploadWizardDialog)instance).DeleteLiteRequested;
        }
    }
}
