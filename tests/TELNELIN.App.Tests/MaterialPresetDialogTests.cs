using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Tests.Core.Unity;
using Xunit;

namespace TELNELIN.App.Tests;

/// <summary>
/// The Studio's presets dialog through its view model, on the Customize panel as the Studio joins it, Core joined
/// as the App joins it (AddTelnelinCore) and the Unity Editor stand-in answering the bridge.
/// </summary>
[Collection(UnityEditorStandInCollection.Name)]
public sealed class MaterialPresetDialogTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromMinutes(2);

    [Fact]
    public async Task A_preset_saved_from_one_material_is_renamed_applied_to_two_ticked_materials_and_deleted()
    {
        await using var unity = StandInEditor.Create(project => project.BaseInstanceName = "Avatar");
        var strings = new KeyStrings();
        var library = unity.Get<MaterialPresetLibraryService>();
        var panel = ActivatorUtilities.CreateInstance<CustomizePanelViewModel>(unity.Services, strings);
        await panel.OpenAsync(unity.Project.Id).WaitAsync(Patience);
        // The stand-in's avatar lists no renderers, so the panel is given the rows it would read from three lilToon ones.
        var body = Material(panel, "Body", "#FF8040FF", 0.25);
        Material(panel, "Hair", "#202020FF", 0.5);
        Material(panel, "Skirt", "#FFFFFFFF", 0.75);
        var customization = unity.Get<ICustomizationService>();

        // As the Studio opens it on its material, the shader description read through the editor.
        var dialog = await MaterialPresetDialogViewModel.OpenAsync(strings, library, panel, body,
            () => customization.GetMaterialDescriptionAsync(unity.Project.Id, "Body", 0)).WaitAsync(Patience);
        foreach (var row in dialog.Picker.VisibleRows
            .Where(r => r.Label is "Customize_Module_MainColor_Color" or "Customize_Module_Shadow_Border").ToList())
            row.IsChecked = true;
        Assert.Equal(MaterialPresetWhyNot.NameNeededKey, dialog.SaveNewWhyNot?.Key);
        dialog.Name = "Warm";
        Assert.Null(dialog.SaveNewWhyNot);
        var saved = dialog.SaveNew();

        Assert.Equal(["Warm"], dialog.Presets.Select(p => p.Name));
        Assert.Equal(2, saved.Controls.Count);
        Assert.Equal(2, dialog.Picker.TickedKeys.Count);
        dialog.Name = " ";
        Assert.Equal(MaterialPresetWhyNot.NameNeededKey, dialog.SaveEditedWhyNot?.Key);
        dialog.Name = "Warmer";
        dialog.SaveEdited();
        Assert.Equal([(saved.Id, "Warmer")], library.GetAll().Select(p => (p.Id, p.Name)));

        Assert.DoesNotContain("syncMaterialOverrides", unity.BridgeMethods());
        foreach (var target in dialog.Targets)
            target.IsChecked = target.Label is "Hair · HairMat" or "Skirt · SkirtMat";
        Assert.Null(dialog.ApplyWhyNot);
        Assert.Equal(4, dialog.Apply());
        // Each merge is committed with a sync of the materials into the scene.
        for (var waited = TimeSpan.Zero; !unity.BridgeMethods().Contains("syncMaterialOverrides") && waited < Patience; waited += TimeSpan.FromMilliseconds(100))
            await Task.Delay(100);
        Assert.Contains("syncMaterialOverrides", unity.BridgeMethods());
        foreach (var material in new[] { "HairMat", "SkirtMat" })
        {
            var entry = customization.FindMaterialGroupCustomization(unity.Project.Id, $"Assets/Avatar/{material}.mat")!;
            Assert.Equal("#FF8040FF", Assert.Single(entry.Colors).Hex);
            Assert.Equal(0.25, Assert.Single(entry.Floats).Value);
        }
        Assert.Null(customization.FindMaterialGroupCustomization(unity.Project.Id, "Assets/Avatar/BodyMat.mat"));

        dialog.Delete();
        Assert.Empty(dialog.Presets);
        Assert.Empty(library.GetAll());
    }

    /// <summary>A material row as the panel builds it from the editor's read.</summary>
    private static CustomizeMaterialViewModel Material(CustomizePanelViewModel panel, string renderer, string color, double shadowBorder)
    {
        var view = new MaterialSlotView(renderer, renderer, 0, renderer + "Mat", $"Assets/Avatar/{renderer}Mat.mat", ShaderFamily.LilToon, false, [], null!, null!, null,
            ShaderName: "lilToon",
            LiveColors: new Dictionary<string, string> { ["_Color"] = color },
            LiveFloats: new Dictionary<string, double> { ["_ShadowBorder"] = shadowBorder });
        var material = (CustomizeMaterialViewModel)Activator.CreateInstance(typeof(CustomizeMaterialViewModel),
            BindingFlags.NonPublic | BindingFlags.Instance, null, [panel, view, Array.Empty<TextureCandidate>()], null)!;
        panel.Materials.Add(material);
        return material;
    }

    /// <summary>Each string is its key (the App's resources load only under WinUI).</summary>
    private sealed class KeyStrings : ILocalizedStrings
    {
        public string this[string key] => key;

        public string Format(string key, params object[] arguments) => key;
    }
}
