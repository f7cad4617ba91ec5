using TELNELIN.Core.Customization;
using TELNELIN.Core.Import;
using Xunit;

namespace TELNELIN.Tests.Core.Import;

/// <summary>A UTS2 material as Unity saves it, converted to lilToon.</summary>
public sealed class UtsToLilToonTests
{
    [Fact]
    public void Convert_gives_the_second_shade_the_first_shade_map_when_the_material_reuses_it()
    {
        // The text follows Unity's serialized form, including the trailing space after
        // m_ShaderKeywords and the final blank line. There is no _2nd_ShadeMap entry.
        var material = UnityMaterialText.TryParse("""
            %YAML 1.1
            %TAG !u! tag:unity3d.com,2011:
            --- !u!21 &2100000
            Material:
              serializedVersion: 6
              m_Name: Body
              m_Shader: {fileID: 4800000, guid: 0123456789abcdef0123456789abcdef, type: 3}
              m_ShaderKeywords: 
              m_CustomRenderQueue: -1
              m_SavedProperties:
                serializedVersion: 3
                m_TexEnvs:
                - _1st_ShadeMap:
                    m_Texture: {fileID: 2800000, guid: 11111111111111111111111111111111, type: 3}
                    m_Scale: {x: 1, y: 1}
                    m_Offset: {x: 0, y: 0}
                - _MainTex:
                    m_Texture: {fileID: 2800000, guid: 22222222222222222222222222222222, type: 3}
                    m_Scale: {x: 1, y: 1}
                    m_Offset: {x: 0, y: 0}
                m_Floats:
                - _Use_1stAs2nd: 1
                m_Colors:
                - _BaseColor: {r: 1, g: 1, b: 1, a: 1}

            """);
        // With all eleven flags off, only the material's own _Use_1stAs2nd value can give the
        // second shade a texture.
        var plain = new UtsVariant(false, false, false, false, false, false, false, false, false, false, false);

        var rewrite = UtsToLilToon.Convert(material!, plain);

        // _Use_1stAs2nd: 1 means the first shade map also serves the second shade, so the lilToon
        // second shadow texture must be that same texture.
        Assert.Equal(material!.Textures["_1st_ShadeMap"], rewrite!.Textures!["_Shadow2ndColorTex"]);
    }
}
