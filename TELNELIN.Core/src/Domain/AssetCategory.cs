using System.Text.Json.Serialization;

namespace TELNELIN.Core.Domain;

// Value spellings carry the `telnelin-meta.json` wire contract and the persisted list rows.
// Unity glue: `TELNELIN.Workflow.AssetCategory` - keep spellings in lock-step (the meta file is the contract).
public enum AssetCategory
{
    /// <summary>
    /// Renaming a member changes the stored spelling and breaks existing meta files and rows.
    /// </summary>
    Unknown,
    Base,
    Outfit,
    Hair,
    Accessory,
    Retexture,
    Gimmick,
    Shader,
    Plug,
    World,
    Clothing,
    Avatar,
    Texture,
    Hairstyle,
    Shoes,
    Script,
    Headwear,
    Gloves,
    FaceAccessory,
    Earring,
    Boots,
    Pose,
    Lollipop,
    ColorModifier,
    BaseModel,
    Accessories,
    Weapon,
    WaveAnimation,
    Vehicle,
    Texture2D,
    Teeth,
    Style,
    Pupil,
    Prop,
    Preset,
    Poiyomi,
    Pet,
    Mouth,
    MotionPack,
    ModifiedFile,
    Material,
    MadeForWorldsAvatar,
    FaceTattoo,
    Eyelash,
    Eyebrows,
    EyeTattoo,
    Expression,
    Body,
    Blushing,
    Ability
}
