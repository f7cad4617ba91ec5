/*
 * Keeps a fixed lookup set of script GUID strings and also exposes two of its entries as named
 * constants. The set is built once by the static initializer and handed out through the read-only
 * set interface, so code holding All can test membership but cannot add or remove entries through
 * it.
 */
namespace TELNELIN.Detection;

// `m_Script` GUIDs of MonoBehaviours that belong to avatar frameworks rather than to the asset itself.
internal static class AvatarComponentGuids
{
    /// <summary>
    /// One entry that also appears inside All. All refers to this constant by name rather than
    /// repeating the literal, so changing the value here changes both places together.
    /// </summary>
    internal const string ModularAvatarMergeArmature = "2df373bf91cf30b4bbd495e11cb1a2ec";

    /// <summary>
    /// Same arrangement as the constant above: the value lives here and All includes it by name, so
    /// a membership test against All also succeeds for this GUID.
    /// </summary>
    internal const string ModularAvatarMenuInstaller = "7ef83cb0c23d4d7c9d41021e544a1978";

    /// <summary>
    /// Membership ignores case through OrdinalIgnoreCase, so a GUID read in upper or mixed case
    /// still matches these lower-case literals. The collection initializer calls HashSet.Add for
    /// each entry, so a repeated string would be dropped silently rather than raising an error,
    /// leaving the set one smaller than the number of listed lines.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlySet<string> All = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
    {
        "67cc4cb7839cd3741b63733d5adf0442",
        "e41c5d0c41074360bc33887977722a4d",
        "a8d5b07828ba4eefb9acc305478369d0",
        "6fd7cab7d93b403280f2f9da978d8a4f",
        "42581d8044b64899834d3d515ab3a144",
        "e362b3df8a3d478c82bf5ffe18f622e6",
        "ba18e6eae93342fd8774b3f3f132928a",
        "49bb23f95a7baca4186efa68bc5891b6",
        "0adf335711644e34b6c635e94ae61fa7",
        "b259b73280ead4e4fbbdafc5e29175d1",
        "97e46a47dd8a425eb4ce9411defe313d",
        "1fad1419b52a42ae89b0df52eb861e47",
        ModularAvatarMenuInstaller,
        "3b29d45007c5493d926d2cd45a489529",
        "1bb122659f724ebf85fe095ac02dc339",
        ModularAvatarMergeArmature,
        "229dd561ca024a6588e388160921a70f",
        "762726b8618cac7419e39bdc2b572b3d",
        "560fdafd46c74b2db6422fdf0e7f2363",
        "4e6bb6a99e499d2489ccf296662fa3cd",
        "a162bb8ec7e24a5abcf457887f1df3fa",
        "1895bf16884f4064f8e9550e7493c205",
        "a5bf908a199a4648845ebe2fd3b5a4bd",
        "71a96d4ea0c344f39e277d82035bf9bd",
        "8c8a67d5c01849629fa90c3b2eded93f",
        "04802bf95b218724a9f4b97003067857",
        "7e949680c0864ee7b441d9b2c93b890b",
        "09a660aa9d4e47d992adcac5a05dd808",
        "2db441f589c3407bb6fb5f02ff8ab541",
        "934543afe4744213b5621aa13a67e3b4",
        "89c938d7d8a741df99f2eda501b3a6fe",
        "33dac8cfeaeb4c399ddd90597f849f70",
        "0e2d9f1d69e34b92a96e6cc162770fad",
        "e113c01563a14226b5e863befe6fe769",
        "660848d04d7443b5b6fcfb627e6be5ea",
        "f8e2c9a1b3d44c6d9a7e5f2c1b8d3e4f",
        "96a7b00b1dae4a02b61b29bf02241063",
        "da7788c69fae9ff4abae088a0dc92c5b",
        "8c38d6a064dbe9b91f24ee30e85c3c4f",
        "d9e94e501a2d4c95bff3d5601013d923",
        "19d6be1140c9472cbc89e515ffd74126",
        "8028d33728ef49f5b9d44b564480aeff",
        "2d4cd252f8c146639507ecd55bc2b48a",
        "703106f8586c4f64b5aa39b6b4676684",
        "f70fb861c8004cd4b5af94fd3fd7da0e",
        "26089cfa1cdd4901ad7650f312669353",
        "325fd324ef90492c8b08804b6f62cc0d",
        "a93df76833a04889b400fea362da558c",
        "62488ce102aa93e4b82c4e864ce2d8f4",
        "20329659ce304935acccbb043aeb3c9c",
        "63d518a37a53491c80d63a7f46a178af",
        "0556b75ec8ef4868ab20ce8404c1edae",
        "2fd77bd470834be2861d36c929588b6f",
        "e669ae62d2734783847b8ab34e452617",
        "acf2b2f991ee840d2a8ef37261ff8291",
        "1d42113ec3c34311b1548e7f0cbf46f2",
        "9c47a2477e3743d48a58cab026e1416d",
        "2650884bd6834672915418cf56ffbfde",
        "d95379eb5690423ebd102a3902be341b",
        "885785ecaa724d6d8bb45dd0d62241f7",
        "61169fc9b8aa6df4291a9fe95d961ec2",
        "92c51c31bb4e473d896f4f0e824d35b2",
        "9c28afa2e4d445a5b6c8beffa8daa0e2",
        "a9fd0617dd174314b0a375fb2188510c",
        "b87714a042f7485184e185edd88fec6c",
        "71ba6c5e4332471bb8048f7890eaab73",
        "9ce1c76e60ae89645b7a36efc489cdba",
        "8ad67726f6714ccbbb27913837ce7b15",
        "7b270464bef14d6dbb216759c19a83a6",
    };
}
