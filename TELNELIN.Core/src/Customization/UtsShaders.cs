/*
 * Maps Unity asset GUIDs to stock UTS2 shader names and reads each name into a UtsVariant of
 * boolean tags. The Names table becomes Known during type initialization by parsing every name
 * with TryParse, so the catalog and the parser must agree or the class cannot be used at all.
 * TryGet and All only read Known, which is built once and never changed here. TryParse also works
 * on its own for any shader name or file stem: it normalizes separators, strips the prefix and
 * extension, collects directory and underscore tags, sets a flag per tag, then applies the base
 * and shading-or-outline check.
 */
using System.Linq;

namespace TELNELIN.Core.Customization;

// The closed catalog of stock Unity Chan Toon Shader UTS2 shaders, keyed by the
// Unity asset GUID in their `.meta` sibling. Names are read as variant tags; a
// name carrying a tag outside the UTS2 naming grammar fails rather than being
// accepted.
public static class UtsShaders
{
    // The common `<root>/` prefix every UTS2 shader name carries, and stripped
    // before the family and variant tags are read. Matched case-insensitively.
    private const string NamePrefix = "UnityChanToonShader/";

    // Every catalogued shader: the asset GUID, as carried in its `.meta` sibling,
    // to the stock shader name. This is the whole inventory the lookup accepts.
    private static readonly Dictionary<string, string> Names =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["295fec4a7029edd4eb9522bef07f41ce"] = "UnityChanToonShader/NoOutline/AngelRing/ToonColor_ShadingGradeMap",
            ["e32270aa38f4b664b90f04cc475fdb81"] = "UnityChanToonShader/NoOutline/AngelRing/ToonColor_ShadingGradeMap_StencilOut",
            ["29a860a3f3c4cec43ab821338e28eac8"] = "UnityChanToonShader/NoOutline/AngelRing/ToonColor_ShadingGradeMap_TransClipping",
            ["d5d9c1f4718235248ad37448b0c74c68"] = "UnityChanToonShader/NoOutline/AngelRing/ToonColor_ShadingGradeMap_TransClipping_StencilOut",
            ["9aadc53d7cdc63f4898ea042aa9d853b"] = "UnityChanToonShader/AngelRing/Toon_ShadingGradeMap",
            ["415f07ab6fd766048ac6f8c2f2b406a9"] = "UnityChanToonShader/AngelRing/Toon_ShadingGradeMap_StencilOut",
            ["b2a70923168ea0c40a3051a013c93a8a"] = "UnityChanToonShader/AngelRing/Toon_ShadingGradeMap_TransClipping",
            ["d1e11a558d143f14c864edf263332764"] = "UnityChanToonShader/AngelRing/Toon_ShadingGradeMap_TransClipping_StencilOut",
            ["23e399973d807464fb195291a44a614c"] = "UnityChanToonShader/Mobile/AngelRing/Toon_ShadingGradeMap",
            ["8d33e4e4084e5af449f3e762fecce3c9"] = "UnityChanToonShader/Mobile/AngelRing/Toon_ShadingGradeMap_StencilOut",
            ["3a1af221400a61a4b94bae19aa79da2b"] = "UnityChanToonShader/Tessellation/AngelRing/Toon_ShadingGradeMap",
            ["18c9172cdf36a344f9aca9bbc0e7002d"] = "UnityChanToonShader/Tessellation/AngelRing/Toon_ShadingGradeMap_StencilOut",
            ["54a94f776a43a074c8c2d205bb934005"] = "UnityChanToonShader/Tessellation/AngelRing/Toon_ShadingGradeMap_TransClipping",
            ["d496a1c70c797ad43836d5bfff575b5f"] = "UnityChanToonShader/Tessellation/AngelRing/Toon_ShadingGradeMap_TransClipping_StencilOut",
            ["a1449ab672051624ca3160737b630f5e"] = "UnityChanToonShader/Tessellation/Light/AngelRing/Toon_ShadingGradeMap",
            ["79d3dc54c32b69b42be17c48d33575f2"] = "UnityChanToonShader/Tessellation/Light/AngelRing/Toon_ShadingGradeMap_StencilOut",
            ["1d10c7840eb6ba74c889a27f14ba6081"] = "UnityChanToonShader/Mobile/Toon_DoubleShadeWithFeather",
            ["88791c14394118d42a5e176b433af322"] = "UnityChanToonShader/Mobile/Toon_DoubleShadeWithFeather_Clipping",
            ["41f4ee183cb66ad40bc74a9f8f944974"] = "UnityChanToonShader/Mobile/Toon_DoubleShadeWithFeather_Clipping_StencilMask",
            ["dec01cbdbc5b8da4ca8671815cda1557"] = "UnityChanToonShader/Mobile/Toon_DoubleShadeWithFeather_StencilMask",
            ["55e8b9eeaaff205469365133fe7bc744"] = "UnityChanToonShader/Mobile/Toon_DoubleShadeWithFeather_StencilOut",
            ["d4c592285a93c3844aafdaafffc07ec7"] = "UnityChanToonShader/Mobile/Toon_DoubleShadeWithFeather_TransClipping",
            ["100d373b596f44d49ac9bb944d671d32"] = "UnityChanToonShader/Mobile/Toon_DoubleShadeWithFeather_TransClipping_StencilMask",
            ["96d4d9f975e6c8849bd1a5c06acfae84"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather",
            ["ccd13b7f8710b264ea8bd3bc4f51f9e4"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_Clipping",
            ["9c3978743d5db18448a8b945c723a6eb"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_Clipping_StencilMask",
            ["d7da29588857e774bb0650f1fae494c6"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_Clipping_StencilOut",
            ["315897103223dab42a0746aa65ec251a"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_StencilMask",
            ["2e5cc2da6af713844956264245e092e4"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_StencilOut",
            ["369d674ae1ba36249bb00e2f73b0cd10"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_TransClipping",
            ["8600b2bec3ae31145afa80084df20c61"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_TransClipping_StencilMask",
            ["43d0eeb4c46f52841b0941e99ac9b16b"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_TransClipping_StencilOut",
            ["97b7edb5fc0f5744c9b264c2224a0b1e"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_Transparent",
            ["3b20fc0febd34f94baf0304bf47841d8"] = "UnityChanToonShader/NoOutline/ToonColor_DoubleShadeWithFeather_Transparent_StencilOut",
            ["af8454e09b3a41448a4140e792059446"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap",
            ["6439813c08a1f8947bb0ca6599499dd7"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap_StencilMask",
            ["b39692f1382224b4cbe21c12ae51c639"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap_StencilOut",
            ["cd7e85b59edbb7740841003baeb510b5"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap_TransClipping",
            ["6b4b6d07944415f44b1fc2f0fc24535f"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap_TransClipping_StencilMask",
            ["31c75b34739dfc64fb57bf49005e942d"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap_TransClipping_StencilOut",
            ["7737ca8c4e3939f4086a6e08f93c2ebd"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap_Transparent",
            ["be27d4be45de7dd4ab2e69c992876edb"] = "UnityChanToonShader/NoOutline/ToonColor_ShadingGradeMap_Transparent_StencilOut",
            ["e987cf9cca0941042aa68d1dd51ee20f"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather",
            ["5b8a1502578ed764c9880a7be65c9672"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_Clipping",
            ["682e6e6cf60a51040ade19437a3f53e2"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_Clipping_StencilMask",
            ["148d1eca2cf299e4eb949d15c4cf95ee"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_Clipping_StencilOut",
            ["97df86a7afe06ef41b2a2c242b10593e"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_StencilMask",
            ["b179fb8a87955a347b5f594a18b43475"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_StencilOut",
            ["60fe384b76fb67d40bc7e38411073dd6"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_TransClipping",
            ["4a20b66d106d3f5409f759b5193ecdc2"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_TransClipping_StencilMask",
            ["a7842aa9522c7584cae2169b8e1ddb86"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_TransClipping_StencilOut",
            ["0cb6c9e6216a91e4a9d38cd2acb4ccb6"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_Transparent",
            ["f28bba8b2f259bb40b697d91849c8794"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_DoubleShadeWithFeather_Transparent_StencilOut",
            ["01494e58d87212f44ab51d29caea84e4"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap",
            ["24c20b8ed5be113499b40f4e3b6b03e6"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap_StencilMask",
            ["9cf7e8eb46e9128438d50adf7a841de6"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap_StencilOut",
            ["3c39a77fda28b5043a7a17c7877cf7b2"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap_TransClipping",
            ["bf840a439c33c8b4a99d52e6c3d8511f"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap_TransClipping_StencilMask",
            ["8eff803eae89c994fae3acf2f686fafa"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap_TransClipping_StencilOut",
            ["0959cb8822a344c4da890457e668fdc9"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap_Transparent",
            ["6d115cf94d14d1842a56dfff76b57f42"] = "UnityChanToonShader/Tessellation/NoOutline/ToonColor_ShadingGradeMap_Transparent_StencilOut",
            ["9baf30ce95c751649b14d96da3a4b4d5"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather",
            ["345def18d0906d544b7d12b050937392"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_Clipping",
            ["7a735f9b121d96349b6da0a077299424"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_Clipping_StencilMask",
            ["ed7fba947f3bccb4cbc78f55d7a56a70"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_Clipping_StencilOut",
            ["036bc90bfe3475b4c9fadb85d0520621"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_StencilMask",
            ["0a1e4c9dcc0e9ea4db38ae9cb5059608"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_StencilOut",
            ["e8e7d781c3155254b9ea8956c5bd1218"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_TransClipping",
            ["79add09e32e5c4541980118f6c4045b6"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_TransClipping_StencilMask",
            ["fb47be5a840097b45bac228446468ef3"] = "UnityChanToonShader/Toon_DoubleShadeWithFeather_TransClipping_StencilOut",
            ["a3214384442742648aa664ef0039d397"] = "UnityChanToonShader/Tessellation/Light/Toon_DoubleShadeWithFeather",
            ["3073cd2564e4cde45a19c05e0012d22a"] = "UnityChanToonShader/Tessellation/Light/Toon_DoubleShadeWithFeather_StencilMask",
            ["7e7690a767a07da4f943439680e70db8"] = "UnityChanToonShader/Tessellation/Light/Toon_DoubleShadeWithFeather_StencilOut",
            ["356dd5af8f0d40e41b647d3d0a0555c1"] = "UnityChanToonShader/Tessellation/Light/Toon_ShadingGradeMap",
            ["ffadecfbd9e31f840ba4109fea0f0436"] = "UnityChanToonShader/Tessellation/Light/Toon_ShadingGradeMap_StencilMask",
            ["98ac5d198a471494da681b7b8d1e1727"] = "UnityChanToonShader/Tessellation/Light/Toon_ShadingGradeMap_StencilOut",
            ["1f248db3b28fc5f44aabd7aca618bd1e"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather",
            ["f0b2fc9b8a189134da9c7d24f361caf4"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_Clipping",
            ["8c94ee3046ef0574f87f6b658b4e4691"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_Clipping_StencilMask",
            ["c4aed8662ca0f194284f3ab649e66d23"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_Clipping_StencilOut",
            ["08c65988dc25d9f44b791fcc18fb543a"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_StencilMask",
            ["f937ea4ce96dfbe448afc0fb671198e5"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_StencilOut",
            ["3fb99ac3775edeb4aa9530db5a614c92"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_TransClipping",
            ["9855f226cd8152d4e99085272aceede6"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_TransClipping_StencilMask",
            ["2a0d4af863770404faee6488b86fe3c9"] = "UnityChanToonShader/Tessellation/Toon_DoubleShadeWithFeather_TransClipping_StencilOut",
            ["183ea557143786346b1bfc862ad22636"] = "UnityChanToonShader/Tessellation/Toon_ShadingGradeMap",
            ["0d799eb857c0e2c45bbdfb2c033d33e6"] = "UnityChanToonShader/Tessellation/Toon_ShadingGradeMap_StencilMask",
            ["e667137c8b6fd3d4390fc364b2e5c70b"] = "UnityChanToonShader/Tessellation/Toon_ShadingGradeMap_StencilOut",
            ["feba437d8ff93f745a78828529e9a272"] = "UnityChanToonShader/Tessellation/Toon_ShadingGradeMap_TransClipping",
            ["8d1395a9f4bfad44d8fddd0f2af19b1e"] = "UnityChanToonShader/Tessellation/Toon_ShadingGradeMap_TransClipping_StencilMask",
            ["08c6bb334aed21c4198cf46b71ebca2d"] = "UnityChanToonShader/Tessellation/Toon_ShadingGradeMap_TransClipping_StencilOut",
            ["ca035891872022e4f80c952b3916e450"] = "UnityChanToonShader/Toon_ShadingGradeMap",
            ["aa2e05ed58ca15441bd0989f008da78b"] = "UnityChanToonShader/Toon_ShadingGradeMap_StencilMask",
            ["923058fda1b61544b93d91eeee772086"] = "UnityChanToonShader/Toon_ShadingGradeMap_StencilOut",
            ["aebd33b74ef849a4882b4a8d55f0f0c9"] = "UnityChanToonShader/Toon_ShadingGradeMap_TransClipping",
            ["0a05dd221bacbb448afac3d63e6bd833"] = "UnityChanToonShader/Toon_ShadingGradeMap_TransClipping_StencilMask",
            ["67212ac11ff43b04a833d3986b997a9f"] = "UnityChanToonShader/Toon_ShadingGradeMap_TransClipping_StencilOut",
            ["f90e11a40dcf4f745ae6b21b857943fa"] = "UnityChanToonShader/Mobile/Toon_ShadingGradeMap",
            ["206c554c8b0c60041a9d242385f543d3"] = "UnityChanToonShader/Mobile/Toon_ShadingGradeMap_StencilMask",
            ["cfc201757f2519c4bb6ef9265a046582"] = "UnityChanToonShader/Mobile/Toon_ShadingGradeMap_StencilOut",
            ["cce1da34c52aff745adf0222f56a356c"] = "UnityChanToonShader/Mobile/Toon_ShadingGradeMap_TransClipping",
            ["e88039bab21b7894e918126e8fce5d1b"] = "UnityChanToonShader/Mobile/Toon_ShadingGradeMap_TransClipping_StencilMask",
            ["4876871966ca2344793e439d7391d7b0"] = "UnityChanToonShader/Tessellation/NoOutline/AngelRing/ToonColor_ShadingGradeMap",
            ["7c48bdc9fed28c14b8ad0748673b1369"] = "UnityChanToonShader/Tessellation/NoOutline/AngelRing/ToonColor_ShadingGradeMap_StencilOut",
            ["d3fb22770ec830b43bdb5ccb973e6f76"] = "UnityChanToonShader/Tessellation/NoOutline/AngelRing/ToonColor_ShadingGradeMap_TransClipping",
            ["11e8f1e181e558a47a387492d3ecdb88"] = "UnityChanToonShader/Tessellation/NoOutline/AngelRing/ToonColor_ShadingGradeMap_TransClipping_StencilOut",
            ["2e2edd12fbf6bcb4ea1f34c17ee42df5"] = "UnityChanToonShader/Helper/Toon_OutlineObject_StencilOut",
            ["42a47eda2ed77084c9136507eadb8641"] = "UnityChanToonShader/Helper/Toon_OutlineObject",
            ["06cae78b869a3234bab02eeb52197e1c"] = "UnityChanToonShader/Tessellation/Helper/Toon_OutlineObject_StencilOut",
            ["1847c44f729b68e49ba63610abdf9132"] = "UnityChanToonShader/Tessellation/Helper/Toon_OutlineObject",
        };

    // The catalogued shaders, each the stock GUID paired with its stock shader
    // and flat variant tags. A catalog name that does not parse is an
    // authoring error and fails fast.
    private static readonly Dictionary<string, UtsShader> Known =
        Names.ToDictionary(
            kv =>
            {
                // Keys stay the catalog GUIDs; both dictionaries compare OrdinalIgnoreCase, so
                // keys that are unique in Names stay unique here and ToDictionary cannot throw for
                // a duplicate key.
                var (guid, name) = kv;
                return guid;
            },
            kv =>
            {
                var (guid, name) = kv;
                // Every catalog name is parsed when the type is initialized. A single name that
                // TryParse rejects throws here, and the first use of the class then fails with a
                // TypeInitializationException, so a catalog entry carrying a new tag also needs a
                // new case in TryParse.
                return TryParse(name, out var variant)
                    ? new UtsShader(guid, name, variant)
                    : throw new InvalidOperationException($"unparseable UTS2 shader name: {name}");
            },
            StringComparer.OrdinalIgnoreCase);

    // Every catalogued shader, in no particular order.
    public static IReadOnlyCollection<UtsShader> All => Known.Values;

    // Looks an asset GUID up in the catalog. The GUID is carried in the file's
    // `.meta` sibling; a miss means this build's catalog does not know the GUID.
    public static bool TryGet(string assetGuid, out UtsShader shader)
    {
        // A null GUID throws rather than reporting a miss; the lookup ignores case, so upper- and
        // lower-case spellings of the same GUID find the same entry.
        ArgumentNullException.ThrowIfNull(assetGuid);

        // On a miss TryGetValue leaves shader at its default value, which the null-forgiving
        // operator hides from the compiler, so callers must check the return value before using
        // it.
        return Known.TryGetValue(assetGuid, out shader!);
    }

    // Parses a shader name or a bare filename stem into its flat variant tags.
    // Directory tags are read only from a full `UnityChanToonShader/<path>/`
    // name; a trailing `.shader` extension is dropped.
    public static bool TryParse(string? shaderNameOrFileStem, out UtsVariant variant)
    {
        // The out value must be assigned on every path; each early false return leaves it null
        // despite its non-nullable type.
        variant = null!;

        // Null, empty and whitespace-only input is rejected before any parsing.
        if (string.IsNullOrWhiteSpace(shaderNameOrFileStem))
        {
            return false;
        }

        // Backslashes are normalized so a name written with Windows-style separators, such as
        // `UnityChanToonShader\Mobile\Toon_ShadingGradeMap`, splits exactly like its slash form.
        var name = shaderNameOrFileStem.Replace('\\', '/');
        // A full name is recognized only by the prefix including its trailing slash, so
        // `UnityChanToonShaderX/...` or a bare `UnityChanToonShader` is not a full name, and the
        // prefix itself is never read as a tag.
        var fullName = name.StartsWith(NamePrefix, StringComparison.OrdinalIgnoreCase);

        if (fullName)
        {
            // For example, `UnityChanToonShader/Mobile/Toon_ShadingGradeMap` becomes
            // `Mobile/Toon_ShadingGradeMap`.
            name = name[NamePrefix.Length..];
        }

        // The last slash separates the directory tags from the shader's own name; -1 means there
        // are no directories.
        var lastSlash = name.LastIndexOf('/');
        // Directory segments count as tags only for full names. For a path without the prefix,
        // such as `Assets/Shaders/Toon_ShadingGradeMap.shader`, the folders are skipped rather
        // than rejected as unknown tags. Empty segments from doubled slashes are dropped.
        var familyTokens = fullName && lastSlash >= 0
            ? name[..lastSlash].Split('/', StringSplitOptions.RemoveEmptyEntries)
            : Array.Empty<string>();
        // The last segment is the shader's own name, e.g. `Toon_ShadingGradeMap_StencilOut` from
        // `Mobile/AngelRing/Toon_ShadingGradeMap_StencilOut`.
        var shaderName = lastSlash < 0 ? name : name[(lastSlash + 1)..];

        // The extension is stripped only from the last segment and matched without case, so
        // `Toon_OutlineObject.SHADER` also becomes `Toon_OutlineObject`.
        if (shaderName.EndsWith(".shader", StringComparison.OrdinalIgnoreCase))
        {
            // Drops as many trailing characters as `.shader` is long.
            shaderName = shaderName[..^".shader".Length];
        }

        // Directory tags come first, then the underscore-separated tags, with empty pieces from
        // `__` or a trailing `_` dropped. Their order does not affect the result, because each tag
        // only sets flags.
        var tokens = familyTokens.Concat(shaderName.Split('_', StringSplitOptions.RemoveEmptyEntries));
        // Each flag starts false and a tag can only set it to true, so a repeated tag changes
        // nothing.
        var toon = false;
        var clipping = false;
        var transClipping = false;
        var shadingGradeMap = false;
        var angelRing = false;
        var stencilMask = false;
        var stencilOut = false;
        var mobile = false;
        var tessellation = false;
        var light = false;
        var outlined = false;
        // shading marks a shading family (DoubleShadeWithFeather or ShadingGradeMap) and shaftUv a
        // toon base (Toon or ToonColor); both feed only the check after the loop and are not
        // passed into the variant.
        var shading = false;
        var shaftUv = false;

        // The first unrecognized tag returns false at once, leaving variant null and skipping the
        // remaining tags.
        foreach (var token in tokens)
        {
            // Tags match case-sensitively, unlike the prefix and extension, so `toon` or
            // `CLIPPING` is an unknown tag and the whole name is rejected.
            switch (token)
            {
                // `Toon` counts as a toon base and also sets toon, which later feeds the first
                // variant flag; `ToonColor` counts only as a base.
                case "Toon":
                    toon = true;
                    shaftUv = true;
                    break;
                case "ToonColor":
                    shaftUv = true;
                    break;
                case "DoubleShadeWithFeather":
                    shading = true;
                    break;
                case "ShadingGradeMap":
                    shading = true;
                    shadingGradeMap = true;
                    break;
                // The outline object takes the place of a shading family in the check after the
                // loop.
                case "OutlineObject":
                    outlined = true;
                    break;
                case "Clipping":
                    clipping = true;
                    break;
                case "TransClipping":
                    transClipping = true;
                    break;
                // `Transparent` folds into the same flag as `TransClipping`, so the variant cannot
                // tell a `_Transparent` name from a `_TransClipping` one.
                case "Transparent":
                    transClipping = true;
                    break;
                case "StencilMask":
                    stencilMask = true;
                    break;
                case "StencilOut":
                    stencilOut = true;
                    break;
                case "AngelRing":
                    angelRing = true;
                    break;
                case "Mobile":
                    mobile = true;
                    break;
                case "Tessellation":
                    tessellation = true;
                    break;
                // `Light` sets its own flag whether or not `Tessellation` is present; in the
                // catalog it appears only after `Tessellation`.
                case "Light":
                    light = true;
                    break;
                case "NoOutline":
                    // The outline is derived from the `Toon` tag, so this
                    // tag carries nothing of its own.
                    break;
                case "Helper":
                    // A directory only; the variant comes from the other tags.
                    break;
                default:
                    // An unrecognized tag means the name is outside the UTS2
                    // naming grammar; refusing to guess keeps the boundary
                    // fail-closed.
                    return false;
            }
        }

        // A shader needs a toon base tag and exactly one of a shading family
        // or the outline object.
        if (!shaftUv || shading == outlined)
        {
            // For example, `Toon_Clipping` has neither a shading family nor the outline object,
            // `Toon_ShadingGradeMap_OutlineObject` has both, and `Clipping_ShadingGradeMap` lacks
            // a toon base, so all three are rejected.
            return false;
        }

        // Worked example: `UnityChanToonShader/Mobile/AngelRing/Toon_ShadingGradeMap_StencilOut`
        // yields the tags Mobile, AngelRing, Toon, ShadingGradeMap and StencilOut, so the first
        // flag, shadingGradeMap, angelRing, stencilOut and mobile come out true and the rest
        // false. For `UnityChanToonShader/Helper/Toon_OutlineObject`, toon and outlined are both
        // set, so the first flag comes out false and only the last one is true.
        variant = new UtsVariant(
            toon && !outlined,
            clipping,
            transClipping,
            shadingGradeMap,
            angelRing,
            stencilMask,
            stencilOut,
            mobile,
            tessellation,
            light,
            outlined);

        return true;
    }
}
