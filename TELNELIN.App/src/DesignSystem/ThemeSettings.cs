/*
 * Holds the app's light/dark choice and accent choice as static state and pushes them into XAML
 * resources, registered root elements and window title bars. The Theme and Accent setters
 * normalise their input and call Reapply. Reapply rewrites accent brushes in the application
 * resources, in every live page skin and in the app background, reassigns RequestedTheme on each
 * live root, and then raises Changed. Initialize supplies the UI dispatcher, which system colour
 * changes are marshalled onto. Most surface colours come from fixed seeds retinted to the active
 * accent's hue through an HSL round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.UI.ViewManagement;

namespace TELNELIN.App.DesignSystem;

public static class ThemeSettings
{
    /// <summary>
    /// These are the stored setting values. The Theme setter compares exactly, so any string other
    /// than Dark or Light, including "dark" in lower case, becomes System.
    /// </summary>
    public const string ThemeSystem = "System";
    public const string ThemeDark = "Dark";
    public const string ThemeLight = "Light";
    /// <summary>
    /// The Accent setter accepts only Orchid, and every other value becomes System. ThemeSystem and
    /// AccentSystem share the same text.
    /// </summary>
    public const string AccentSystem = "System";
    public const string AccentOrchid = "Orchid";

    /// <summary>
    /// This fixed family is used whenever Accent is Orchid. It is also the system accent until
    /// Initialize reads the real one.
    /// </summary>
    private static readonly AccentFamily Orchid = new(
        Base:   Rgb(0xC86BFA), // Orchid, the Studio accent
        Light1: Rgb(0xD488FB),
        Light2: Rgb(0xDFA5FC),
        Light3: Rgb(0xEBC2FD),
        Dark1:  Rgb(0xB156E8),
        Dark2:  Rgb(0x9A41D6),
        Dark3:  Rgb(0x822CC4));

    // Ink, not black, on a bright accent fill.
    private static readonly Color InkOnAccent = Rgb(0x1B1023);

    // The neutral surfaces, as (dark seed, light seed); each is retinted to the
    // active accent's hue.
    private static readonly (string Key, Color Dark, Color Light)[] NeutralSurfaceSeeds =
    [
        ("StudioPanelBrush",        Argb(0xE6, 0x1A1626), Argb(0xF2, 0xFFFFFF)),
        ("StudioPanelHoverBrush",   Argb(0xE6, 0x231D31), Argb(0xFF, 0xEFEAF6)),
        ("StudioPanelPressedBrush", Argb(0xE6, 0x120E1B), Argb(0xFF, 0xE3DCEE)),
        ("StudioMediaScrimBrush",   Argb(0x99, 0x131521), Argb(0xB3, 0xF4F1F7)),
        ("StudioBusyScrimBrush",    Argb(0xB3, 0x131521), Argb(0xB3, 0xF4F1F7)),
        ("StudioOverlayScrimBrush", Argb(0xF2, 0x131521), Argb(0xF2, 0xF4F1F7)),
    ];

    // The stage backdrop's gradient stops, night and day, retinted to the accent.
    private static readonly Color[] NightStops =
        [Rgb(0x1B1730), Rgb(0x131521), Rgb(0x0D0E17)];
    /// <summary>
    /// DayStops must keep the same length as NightStops. ApplyAccent rewrites a backdrop only when
    /// its stop count equals NightStops.Length, and then indexes either array with the same
    /// counter.
    /// </summary>
    private static readonly Color[] DayStops =
        [Rgb(0xF7F5FA), Rgb(0xF1EDF6), Rgb(0xEAE5F1)];

    // The flat app background is seeded as a brand colour, so the differently
    // named Microsoft accent tokens cannot recolour it by accident.
    private static readonly Color DarkAppBackground = Rgb(0x131521);
    private static readonly Color LightAppBackground = Rgb(0xF4F1F7);

    // A completed download celebrates in the accent's own family: under dark the
    // brightest steps lead, under light the base and the darker steps.
    public static IReadOnlyList<Color> CelebrationSwatches => EffectiveIsDark
        ? [ActiveAccent.Light3, ActiveAccent.Light2, ActiveAccent.Light1, ActiveAccent.Base, ActiveAccent.Dark1]
        : [ActiveAccent.Base, ActiveAccent.Dark1, ActiveAccent.Dark2, ActiveAccent.Dark3, ActiveAccent.Light1];

    /// <summary>
    /// The single UISettings instance serves both the system colour reads and the
    /// ColorValuesChanged subscription.
    /// </summary>
    private static readonly UISettings Ui = new();
    /// <summary>
    /// Page skins are held weakly. Dead entries are pruned only when another skin is attached, and
    /// ApplySkinValues skips collected ones.
    /// </summary>
    private static readonly List<WeakReference<ResourceDictionary>> Skins = [];
    /// <summary>
    /// Roots are pruned only in RegisterRoot, and only by whether the root element is still alive.
    /// The window reference is not checked.
    /// </summary>
    private static readonly List<RootEntry> Roots = [];

    // DWMWA_BORDER_COLOR, Windows 11 22000+; DWMWA_COLOR_DEFAULT restores the
    // system title-bar border.
    private const uint DwmwaBorderColor = 34;
    /// <summary>
    /// This value is passed with DwmwaBorderColor when the built-in accent is not active, so the
    /// border returns to the system colour.
    /// </summary>
    private const uint DwmColorDefault = 0xFFFFFFFF;

    /// <summary>
    /// The attribute value is passed by reference along with its byte size, as ApplyTitleBar does
    /// with a uint colour.
    /// </summary>
    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, uint attribute, ref uint value, uint size);

    /// <summary>
    /// The system state is assumed dark until Initialize reads the real background.
    /// </summary>
    private static bool _systemIsDark = true;
    private static AccentFamily _systemAccent = Orchid;
    private static string _theme = ThemeSystem;
    private static string _accent = AccentSystem;
    /// <summary>
    /// This stays null until Initialize runs. While it is null, OnColorValuesChanged enqueues
    /// nothing, so system changes are dropped.
    /// </summary>
    private static DispatcherQueue? _dispatcher;

    /// <summary>
    /// This is raised at the end of every Reapply with a null sender. RegisterRoot and AttachSkin
    /// do not raise it.
    /// </summary>
    public static event EventHandler? Changed;

    public static string Theme
    {
        get => _theme;
        set
        {
            var next = value is ThemeDark or ThemeLight ? value : ThemeSystem;
            if (_theme != next)
            {
                _theme = next;
                // No flip is needed here. Either the effective theme changes, so ApplyRoot's
                // assignment re-resolves resources by itself, or it stays the same and nothing
                // needs re-resolving.
                Reapply(refreshThemeResources: false);
            }
        }
    }

    // Which colours tint the Studio brand tokens.
    public static string Accent
    {
        get => _accent;
        set
        {
            var next = value == AccentOrchid ? value : AccentSystem;
            if (_accent != next)
            {
                _accent = next;
                // The brush colours change while the theme may stay the same, so each root is
                // flipped before reassignment to force theme resources to resolve again.
                Reapply(refreshThemeResources: true);
            }
        }
    }

    // GetColorValue(Background) answers the *system's* dark setting, which is not
    // what the app draws with once the user has chosen otherwise. Everything that
    // must match the window reads this instead.
    public static bool EffectiveIsDark => _theme switch
    {
        ThemeDark => true,
        ThemeLight => false,
        _ => _systemIsDark,
    };

    /// <summary>
    /// Roots and the title bar are driven by this value, not by the system setting.
    /// </summary>
    public static ElementTheme EffectiveElementTheme =>
        EffectiveIsDark ? ElementTheme.Dark : ElementTheme.Light;

    /// <summary>
    /// This reads the system appearance and accent once and then follows changes through
    /// UISettings. Each call adds another ColorValuesChanged handler.
    /// </summary>
    public static void Initialize(DispatcherQueue dispatcher)
    {
        _dispatcher = dispatcher;
        _systemIsDark = ReadSystemIsDark();
        _systemAccent = ReadSystemAccent();
        Ui.ColorValuesChanged += OnColorValuesChanged;
    }

    /// <summary>
    /// This prunes dead roots, records the root together with its window, and rewrites the skin
    /// values whenever the root's actual theme changes. Each call adds one more ActualThemeChanged
    /// handler to that root.
    /// </summary>
    public static void RegisterRoot(FrameworkElement root, Window window)
    {
        Roots.RemoveAll(entry => !entry.Root.TryGetTarget(out _));
        Roots.Add(new RootEntry(new(root), new(window)));
        root.ActualThemeChanged += (_, _) => ApplySkinValues();
        ApplySkinValues();
        // Set the opposite theme first so ApplyRoot's assignment re-resolves the
        // theme resources.
        root.RequestedTheme = EffectiveIsDark ? ElementTheme.Light : ElementTheme.Dark;
        // This assigns the effective theme, which differs from the flipped value just set, and
        // then styles the window's title bar.
        ApplyRoot(root, window);
    }

    // Adopts the Studio tokens as this page's resources, then applies the current
    // accent immediately.
    public static void AttachSkin(ResourceDictionary pageResources)
    {
        // Only the first merged dictionary whose "Default" bucket holds StudioAccentBrush is
        // adopted. If none matches, the page is neither tracked nor tinted.
        foreach (var merged in pageResources.MergedDictionaries)
        {
            if (!merged.ThemeDictionaries.ContainsKey("Default"))
            {
                continue;
            }

            if (merged.ThemeDictionaries["Default"] is ResourceDictionary dark
                && dark.ContainsKey("StudioAccentBrush"))
            {
                // Collected skins are dropped before the new one is added, so the list grows only
                // with live dictionaries.
                Skins.RemoveAll(skin => !skin.TryGetTarget(out _));
                Skins.Add(new(merged));
                ApplyAccent(merged);
                return;
            }
        }
    }

    // Resolves against the effective theme. Indexing the dictionary directly would
    // read the system theme and silently disagree with an explicit Light/Dark choice.
    public static T Skin<T>(ResourceDictionary pageResources, string key) where T : class
    {
        // "Default" serves as the dark bucket and "Light" as the light one, matching the keys
        // ApplyAccent writes.
        var wanted = EffectiveIsDark ? "Default" : ThemeLight;
        foreach (var merged in pageResources.MergedDictionaries)
        {
            // Within each merged dictionary, the themed bucket is checked before its own untheemed
            // keys, and the first merged dictionary holding the key wins.
            if (merged.ThemeDictionaries.ContainsKey(wanted)
                && merged.ThemeDictionaries[wanted] is ResourceDictionary bucket
                && bucket.ContainsKey(key))
            {
                return (T)bucket[key]!;
            }

            if (merged.ContainsKey(key))
            {
                return (T)merged[key]!;
            }
        }

        // When no merged dictionary has the key, the page dictionary's own indexer answers. A
        // value of the wrong type makes the cast throw InvalidCastException.
        return (T)pageResources[key];
    }

    /// <summary>
    /// The active accent is Orchid only when chosen explicitly. Otherwise it is the system family
    /// last read by Initialize or OnColorValuesChanged.
    /// </summary>
    private static AccentFamily ActiveAccent => _accent == AccentOrchid ? Orchid : _systemAccent;

    /// <summary>
    /// The order is the application accent ladder, then every live skin, then the app background.
    /// RequestedTheme is not touched here.
    /// </summary>
    private static void ApplySkinValues()
    {
        ApplyAccentToApplication();
        foreach (var skin in Skins)
        {
            if (skin.TryGetTarget(out var tokens))
            {
                ApplyAccent(tokens);
            }
        }

        ApplyAppResources();
    }

    // The dark app background in the active accent's hue.
    public static Color StageNightColor => Retint(DarkAppBackground, ActiveAccent.Base);

    private static void Reapply(bool refreshThemeResources)
    {
        ApplySkinValues();
        foreach (var entry in Roots)
        {
            if (entry.Root.TryGetTarget(out var root))
            {
                if (refreshThemeResources)
                {
                    // Flip first so ApplyRoot's assignment re-resolves theme resources.
                    root.RequestedTheme = EffectiveIsDark ? ElementTheme.Light : ElementTheme.Dark;
                }

                // The window may already have been collected. In that case window is null and
                // ApplyRoot skips the title bar.
                entry.Window.TryGetTarget(out var window);
                ApplyRoot(root, window);
            }
        }
        // Subscribers run only after every root has its new theme, so anything reading
        // EffectiveIsDark sees the final state.
        Changed?.Invoke(null, EventArgs.Empty);
    }

    private static void ApplyRoot(FrameworkElement root, Window? window)
    {
        root.RequestedTheme = EffectiveElementTheme;
        if (window is not null)
        {
            ApplyTitleBar(window);
        }
    }

    private static void ApplyTitleBar(Window window)
    {
        var titleBar = window.AppWindow.TitleBar;
        // The caption glyph is white under dark and near-black under light. The hover and pressed
        // fills are translucent copies of it: 0x19 is about 10% opacity, 0x29 about 16%, and the
        // inactive glyph at 0x66 about 40%.
        var glyph = EffectiveIsDark ? Rgb(0xFFFFFF) : Rgb(0x1B1721);

        // Transparent button backgrounds let the window's own surface show behind the caption
        // buttons.
        titleBar.ButtonBackgroundColor = Color.FromArgb(0, 0, 0, 0);
        titleBar.ButtonInactiveBackgroundColor = Color.FromArgb(0, 0, 0, 0);
        titleBar.ButtonForegroundColor = glyph;
        titleBar.ButtonHoverForegroundColor = glyph;
        titleBar.ButtonPressedForegroundColor = glyph;
        titleBar.ButtonInactiveForegroundColor = WithAlpha(glyph, 0x66);
        titleBar.ButtonHoverBackgroundColor = WithAlpha(glyph, 0x19);
        titleBar.ButtonPressedBackgroundColor = WithAlpha(glyph, 0x29);

        // The window border takes the built-in accent; under the system accent
        // the system's own border is restored.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
        // DWM expects a COLORREF laid out as 0x00BBGGRR. Orchid's R=0xC8, G=0x6B, B=0xFA pack to
        // 0x00FA6BC8.
        var colour = _accent == AccentOrchid
            ? (uint)(Orchid.Base.R | (Orchid.Base.G << 8) | (Orchid.Base.B << 16))
            : DwmColorDefault;
        DwmSetWindowAttribute(hwnd, DwmwaBorderColor, ref colour, sizeof(uint));
    }

    private static void ApplyAccent(ResourceDictionary skin)
    {
        // The family is read once, so both theme buckets are tinted from the same accent.
        var family = ActiveAccent;

        // Both buckets are rewritten whatever the current theme is, so a later flip between light
        // and dark already finds the right values.
        foreach (var themeKey in new[] { "Default", ThemeLight })
        {
            if (!skin.ThemeDictionaries.ContainsKey(themeKey)
                || skin.ThemeDictionaries[themeKey] is not ResourceDictionary tokens)
            {
                continue;
            }

            var light = themeKey == ThemeLight;

            // The accent ink: the deeper step on light, the base on dark.
            var color = light ? family.Dark2 : family.Base;
            SetBrush(tokens, "StudioAccentBrush", color);
            // The stroke alpha is 61 on light (about 24%) and 46 on dark (about 18%). The chip and
            // hover stroke use the same pattern with their own alphas.
            SetBrush(tokens, "StudioPanelStrokeBrush", WithAlpha(color, light ? (byte)61 : (byte)46));
            SetBrush(tokens, "StudioChipBrush", WithAlpha(color, light ? (byte)36 : (byte)51));
            SetBrush(tokens, "StudioPanelHoverStrokeBrush", WithAlpha(color, light ? (byte)102 : (byte)82));

            // The hero surface of every filled button and badge.
            var floor = light ? family.Dark1 : family.Base;
            SetBrush(tokens, "StudioHeroBrush", floor);
            SetBrush(tokens, "StudioHeroHoverBrush", light ? family.Base : family.Light1);
            SetBrush(tokens, "StudioHeroPressedBrush", light ? family.Dark2 : family.Dark1);

            // Ink or white on the hero, judged on the floor's own luminance.
            SetBrush(tokens, "StudioOnHeroBrush", OnAccent(floor));

            foreach (var (key, darkSeed, lightSeed) in NeutralSurfaceSeeds)
            {
                // Each neutral seed keeps its own alpha and lightness and takes on the accent's
                // hue.
                SetBrush(tokens, key, Retint(light ? lightSeed : darkSeed, family.Base));
            }

            ApplyStockControlAccent(tokens, family, light);

            // Only a linear backdrop with exactly three stops is retinted. Any other shape is left
            // as authored.
            if (tokens.ContainsKey("StageBackdropBrush")
                && tokens["StageBackdropBrush"] is LinearGradientBrush backdrop
                && backdrop.GradientStops.Count == NightStops.Length)
            {
                var stops = light ? DayStops : NightStops;
                for (var i = 0; i < stops.Length; i++)
                {
                    backdrop.GradientStops[i].Color = Retint(stops[i], family.Base);
                }
            }

            if (tokens.ContainsKey("StageFloorBrush")
                && tokens["StageFloorBrush"] is RadialGradientBrush floorGlow
                && floorGlow.GradientStops.Count == 2)
            {
                // The floor glow fades from the accent ink at alpha 89 (about 35%) to fully
                // transparent.
                floorGlow.GradientStops[0].Color = WithAlpha(color, 89);
                floorGlow.GradientStops[1].Color = WithAlpha(color, 0);
            }
        }
    }

    /// <summary>
    /// This overrides the WinUI control resource keys inside this theme bucket. SetBrush adds any
    /// key that is missing, so every entry in the table ends up present.
    /// </summary>
    private static void ApplyStockControlAccent(ResourceDictionary tokens, AccentFamily family, bool light)
    {
        var hover = light ? family.Base : family.Light1;
        var pressed = light ? family.Dark2 : family.Dark1;

        // Every stock control is a filled accent surface: the dark step with its
        // own ink on light, the base on dark.
        var paint = light ? family.Dark1 : family.Base;
        // The foreground is chosen from the paint colour's luminance, so filled buttons stay
        // readable on either a pale or a deep accent.
        var inky = OnAccent(paint);
        var link = light ? family.Dark1 : family.Light1;
        var linkHover = light ? family.Dark2 : family.Light2;

        foreach (var (key, value) in new (string Key, Color Value)[]
        {
            ("AccentFillColorDefaultBrush", paint),
            ("AccentFillColorSecondaryBrush", pressed),
            ("AccentFillColorTertiaryBrush", light ? family.Dark3 : family.Dark2),
            ("AccentFillColorSelectedTextBackgroundBrush", family.Base),
            ("AccentButtonBackground", paint),
            ("AccentButtonBackgroundPointerOver", hover),
            ("AccentButtonBackgroundPressed", pressed),
            ("AccentButtonForeground", inky),
            ("AccentButtonForegroundPointerOver", inky),
            ("AccentButtonForegroundPressed", inky),
            ("ProgressBarForeground", paint),
            ("ToggleButtonBackgroundChecked", paint),
            ("ToggleButtonBackgroundCheckedPointerOver", hover),
            ("ToggleButtonBackgroundCheckedPressed", pressed),
            ("ToggleSwitchFillOn", paint),
            ("ToggleSwitchFillOnPointerOver", hover),
            ("ToggleSwitchFillOnPressed", pressed),
            ("ToggleSwitchStrokeOn", paint),
            ("ToggleSwitchStrokeOnPointerOver", hover),
            ("ToggleSwitchStrokeOnPressed", pressed),
            ("SliderThumbBackground", paint),
            ("SliderThumbBackgroundPointerOver", hover),
            ("SliderThumbBackgroundPressed", pressed),
            ("SliderTrackValueFill", paint),
            ("SliderTrackValueFillPointerOver", hover),
            ("SliderTrackValueFillPressed", pressed),
            ("RadioButtonOuterEllipseCheckedStroke", paint),
            ("RadioButtonOuterEllipseCheckedStrokePointerOver", hover),
            ("RadioButtonOuterEllipseCheckedStrokePressed", pressed),
            ("RadioButtonOuterEllipseCheckedFill", paint),
            ("RadioButtonOuterEllipseCheckedFillPointerOver", hover),
            ("RadioButtonOuterEllipseCheckedFillPressed", pressed),
            ("CheckBoxCheckBackgroundFillChecked", paint),
            ("CheckBoxCheckBackgroundFillCheckedPointerOver", hover),
            ("CheckBoxCheckBackgroundFillCheckedPressed", pressed),
            ("CheckBoxCheckBackgroundStrokeChecked", paint),
            ("CheckBoxCheckBackgroundStrokeCheckedPointerOver", hover),
            ("CheckBoxCheckBackgroundStrokeCheckedPressed", pressed),
            ("HyperlinkButtonForeground", link),
            ("HyperlinkButtonForegroundPointerOver", linkHover),
            ("HyperlinkButtonForegroundPressed", family.Base),
        })
        {
            SetBrush(tokens, key, value);
        }

    }

    // The application-wide SystemAccentColor ladder follows the active accent.
    private static void ApplyAccentToApplication()
    {
        // Without a current Application there are no resources to tint, and the method returns
        // quietly.
        var resources = Microsoft.UI.Xaml.Application.Current?.Resources;
        if (resources is null)
        {
            return;
        }

        var family = ActiveAccent;
        // These entries are Color values, not brushes. They are replaced outright rather than
        // mutated.
        resources["SystemAccentColor"] = family.Base;
        resources["SystemAccentColorLight1"] = family.Light1;
        resources["SystemAccentColorLight2"] = family.Light2;
        resources["SystemAccentColorLight3"] = family.Light3;
        resources["SystemAccentColorDark1"] = family.Dark1;
        resources["SystemAccentColorDark2"] = family.Dark2;
        resources["SystemAccentColorDark3"] = family.Dark3;
    }

    /// <summary>
    /// An existing SolidColorBrush is recoloured in place, so elements already holding that brush
    /// update. A missing key, or a key holding another kind of brush, is replaced by a new
    /// SolidColorBrush.
    /// </summary>
    private static void SetBrush(ResourceDictionary tokens, string key, Color color)
    {
        if (tokens.ContainsKey(key) && tokens[key] is SolidColorBrush brush)
        {
            brush.Color = color;
        }
        else
        {
            tokens[key] = new SolidColorBrush(color);
        }
    }

    private static void OnColorValuesChanged(UISettings sender, object args)
    {
        // The work is queued onto the UI dispatcher because it touches XAML resources and
        // elements.
        _dispatcher?.TryEnqueue(() =>
        {
            var system = ReadSystemIsDark();
            var accent = ReadSystemAccent();
            var appearanceChanged = _systemIsDark != system;
            // AccentFamily is a record struct, so this compares all seven colours.
            var accentChanged = _systemAccent != accent;
            // ColorValuesChanged fires without an actual swatch change too.
            if (!appearanceChanged && !accentChanged)
            {
                return;
            }

            _systemIsDark = system;
            _systemAccent = accent;
            // A flip is forced only when the accent changed. An appearance change alone alters
            // EffectiveIsDark only under the System theme, and the plain reassignment then
            // re-resolves resources.
            Reapply(refreshThemeResources: accentChanged);
        });
    }

    private static bool ReadSystemIsDark()
    {
        // The background's red channel decides. For example, black (R=0) counts as dark and white
        // (R=255) as light.
        var background = Ui.GetColorValue(UIColorType.Background);
        return background.R < 128;
    }

    private static AccentFamily ReadSystemAccent()
    {
        // All seven accent steps are read from the system at once, to be compared and applied as
        // one family.
        return new(
            Base: Ui.GetColorValue(UIColorType.Accent),
            Light1: Ui.GetColorValue(UIColorType.AccentLight1),
            Light2: Ui.GetColorValue(UIColorType.AccentLight2),
            Light3: Ui.GetColorValue(UIColorType.AccentLight3),
            Dark1: Ui.GetColorValue(UIColorType.AccentDark1),
            Dark2: Ui.GetColorValue(UIColorType.AccentDark2),
            Dark3: Ui.GetColorValue(UIColorType.AccentDark3));
    }

    // Retints AppBackgroundBrush in both theme buckets of the application's
    // merged dictionaries.
    private static void ApplyAppResources()
    {
        var resources = Microsoft.UI.Xaml.Application.Current?.Resources;
        if (resources is null)
        {
            return;
        }

        var family = ActiveAccent;
        // Every merged dictionary is scanned, and both theme buckets are retinted wherever
        // AppBackgroundBrush exists.
        foreach (var merged in resources.MergedDictionaries)
        foreach (var key in new[] { "Default", ThemeLight })
        {
            if (merged.ThemeDictionaries.ContainsKey(key)
                && merged.ThemeDictionaries[key] is ResourceDictionary dictionary
                && dictionary.ContainsKey("AppBackgroundBrush"))
            {
                var keySeed = key == ThemeLight ? LightAppBackground : DarkAppBackground;
                SetBrush(dictionary, "AppBackgroundBrush", Retint(keySeed, family.Base));
            }
        }
    }

    // Foreground that reads on `fill`, judged on the fill's perceived luminance
    // (0.299/0.587/0.114 weighting).
    private static Color OnAccent(Color fill)
    {
        // The weights follow the Rec. 601 luma formula. The threshold of 150 splits ink from
        // white.
        var luminance = 0.299 * fill.R + 0.587 * fill.G + 0.114 * fill.B;
        return luminance > 150 ? InkOnAccent : Rgb(0xFFFFFF);
    }

    // Retints a seed by replacing its hue (and keeping true neutrals neutral). The
    // seed's own alpha rides through untouched.
    private static Color Retint(Color seed, Color accent)
    {
        var (hue, accentSaturation, _) = ToHsl(accent);
        var (_, seedSaturation, lightness) = ToHsl(seed);
        // An accent with saturation below 0.08 counts as grey, so the result drops to a neutral
        // grey of the seed's lightness. Otherwise the seed keeps its own saturation and lightness
        // and takes the accent's hue; Orchid's hue is about 279°.
        var tinted = FromHsl(hue, accentSaturation < 0.08 ? 0 : seedSaturation, lightness);
        return Color.FromArgb(seed.A, tinted.R, tinted.G, tinted.B);
    }

    /// <summary>
    /// This returns hue in degrees from 0 to 360, with saturation and lightness from 0 to 1. Any
    /// grey returns hue 0 and saturation 0.
    /// </summary>
    private static (double Hue, double Saturation, double Lightness) ToHsl(Color color)
    {
        var red = color.R / 255.0;
        var green = color.G / 255.0;
        var blue = color.B / 255.0;

        var max = Math.Max(red, Math.Max(green, blue));
        var min = Math.Min(red, Math.Min(green, blue));
        var lightness = (max + min) / 2;
        if (max == min)
        {
            return (0, 0, lightness);
        }

        var delta = max - min;
        var saturation = lightness > 0.5 ? delta / (2 - max - min) : delta / (max + min);
        // When red is the maximum and green is below blue, adding 6 keeps the hue positive. For
        // example, a magenta-leaning red lands near 300° to 360° instead of going negative.
        var hue = max == red
            ? (green - blue) / delta + (green < blue ? 6 : 0)
            : max == green
                ? (blue - red) / delta + 2
                : (red - green) / delta + 4;
        return (hue * 60, saturation, lightness);
    }

    private static Color FromHsl(double hue, double saturation, double lightness)
    {
        // This folds any hue, including a negative one, into 0 to 360 before the sector is chosen.
        hue = ((hue % 360) + 360) % 360;

        var c = (1 - Math.Abs((2 * lightness) - 1)) * saturation;
        var x = c * (1 - Math.Abs((hue / 60 % 2) - 1));
        var m = lightness - (c / 2);

        // Each 60° sector selects which channels take the chroma and the intermediate value.
        // Adding m afterwards lifts all three channels to the target lightness.
        var (red, green, blue) = hue switch
        {
            < 60 => (c, x, 0.0),
            < 120 => (x, c, 0.0),
            < 180 => (0.0, c, x),
            < 240 => (0.0, x, c),
            < 300 => (x, 0.0, c),
            _ => (c, 0.0, x),
        };

        return Color.FromArgb(
            0xFF,
            (byte)Math.Round((red + m) * 255),
            (byte)Math.Round((green + m) * 255),
            (byte)Math.Round((blue + m) * 255));
    }

    /// <summary>
    /// The byte casts keep only the low eight bits. For example, 0xC86BFA shifted right by 8 is
    /// 0xC86B, which becomes 0x6B.
    /// </summary>
    private static Color Rgb(int rgb) => Color.FromArgb(
        0xFF,
        (byte)(rgb >> 16),
        (byte)(rgb >> 8),
        (byte)rgb);

    /// <summary>
    /// This is the same packing as Rgb, with an explicit alpha for translucent surfaces.
    /// </summary>
    private static Color Argb(byte alpha, int rgb) => Color.FromArgb(
        alpha,
        (byte)(rgb >> 16),
        (byte)(rgb >> 8),
        (byte)rgb);

    private static Color WithAlpha(Color color, byte alpha) => Color.FromArgb(alpha, color.R, color.G, color.B);

    /// <summary>
    /// These are the seven steps of one accent ramp. Value equality over every step lets
    /// OnColorValuesChanged detect a changed system accent.
    /// </summary>
    private readonly record struct AccentFamily(
        Color Base,
        Color Light1,
        Color Light2,
        Color Light3,
        Color Dark1,
        Color Dark2,
        Color Dark3);

    /// <summary>
    /// Both references are weak, so registering a root does not keep the page or its window alive.
    /// </summary>
    private readonly record struct RootEntry(
        WeakReference<FrameworkElement> Root,
        WeakReference<Microsoft.UI.Xaml.Window> Window);
}
