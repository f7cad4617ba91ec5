using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>
/// The twins of <see cref="PlugOverride"/>'s settable fields: the value each <b>unoverridden</b>
/// field carries in the scene, in the same record shape as the comparison it drives. Read from the
/// scene's shipped stamp when it carries one; otherwise from the scene's current values for every
/// setting the edit leaves untouched.
/// </summary>
public sealed record PlugShippedValues(
    bool? Deformation,
    bool? Autorig,
    bool? Overrun,
    bool? AutoLength,
    double? Length,
    bool? AutoRadius,
    double? Radius,
    bool? HipAvoidance
)
{
    /// <summary>
    /// The twins from a read scene and its working edits — the scene's shipped stamp when present,
    /// else the scene's values for the settings <paramref name="edit"/> leaves untouched.
    /// </summary>
    public static PlugShippedValues From(BridgePlugInfo scene, PlugOverride edit)
    {
        // The stamp branch returns without reading edit, so a null edit is allowed here; the
        // fallback treats null edit as touching nothing.
        ArgumentNullException.ThrowIfNull(scene);

        // A shipped stamp wins outright: its twins are used even for settings the edit writes.
        if (scene.Shipped is { } twins)
            return new PlugShippedValues(
                Deformation: twins.Deformation,
                Autorig: twins.Autorig,
                Overrun: twins.Overrun,
                AutoLength: twins.AutoLength,
                Length: twins.Length,
                AutoRadius: twins.AutoRadius,
                Radius: twins.Radius,
                HipAvoidance: twins.HipAvoidance);

        // An untouched setting keeps the scene value as its twin; a touched one gets null, which
        // Matches treats as no twin.
        // Local functions cannot be overloaded, so one generic form serves the bool and double twins.
        static T? Written<T>(T priorValue, bool untouched) where T : struct => untouched ? priorValue : null;
        // A null edit counts every setting as untouched, so every twin is the scene's value.
        bool Untouched(PlugSetting setting) => edit?.Has(setting) != true;
        // Each axis's two fields ride together — a touched axis means neither twin is the scene's,
        // so Length and AutoLength are written twins or neither, and the same for the radius axis.
        bool lengthHeld = Untouched(PlugSetting.Length);
        // Length and radius each gate two fields with one setting, so a written Length also drops
        // the AutoLength twin.
        bool radiusHeld = Untouched(PlugSetting.Radius);

        return new PlugShippedValues(
            Deformation: Written(scene.Deformation, Untouched(PlugSetting.Deformation)),
            Autorig: Written(scene.Autorig, Untouched(PlugSetting.Autorig)),
            Overrun: Written(scene.Overrun, Untouched(PlugSetting.Overrun)),
            AutoLength: Written(scene.AutoLength, lengthHeld),
            Length: Written(scene.Length, lengthHeld),
            AutoRadius: Written(scene.AutoRadius, radiusHeld),
            Radius: Written(scene.Radius, radiusHeld),
            HipAvoidance: Written(scene.HipAvoidance, Untouched(PlugSetting.HipAvoidance)));
    }

    /// <summary>
    /// Whether <paramref name="edit"/> writes <paramref name="setting"/> and its written copy equals
    /// this twin of it. An unset single-field edit matches nothing; on the length and radius axes an
    /// unwritten half counts as matching.
    /// </summary>
    public bool Matches(PlugOverride edit, PlugSetting setting)
    {
        ArgumentNullException.ThrowIfNull(edit);

        // An edit that doesn't write the setting never matches, so Prune leaves unwritten settings
        // alone.
        if (!edit.Has(setting))
            return false;

        // Single-field settings need both sides present and equal; the axis settings pass when
        // each written half equals its twin, so an axis with AutoLength written and Length
        // unwritten compares AutoLength only.
        return setting switch
        {
            PlugSetting.Deformation => edit.Deformation is { } d && Deformation is { } sd && d == sd,
            PlugSetting.Autorig => edit.Autorig is { } a && Autorig is { } sa && a == sa,
            PlugSetting.Overrun => edit.Overrun is { } o && Overrun is { } so && o == so,
            PlugSetting.Length => Same(edit.AutoLength, AutoLength) && Same(edit.Length, Length),
            PlugSetting.Radius => Same(edit.AutoRadius, AutoRadius) && Same(edit.Radius, Radius),
            PlugSetting.HipAvoidance => edit.HipAvoidance is { } h && HipAvoidance is { } sh && h == sh,
            _ => false,
        };
    }

    /// <summary>
    /// Prunes <paramref name="edit"/> of every setting whose written copy already matches this twin.
    /// </summary>
    /// <returns>The twins pruned.</returns>
    public int Prune(PlugOverride edit)
    {
        ArgumentNullException.ThrowIfNull(edit);

        int pruned = 0;
        // Clearing inside the loop is fine because each setting is tested once against the edit as
        // left by the earlier clears.
        foreach (PlugSetting setting in Enum.GetValues<PlugSetting>())
        {
            if (!Matches(edit, setting))
                continue;
            edit.Clear(setting);
            pruned++;
        }
        return pruned;
    }

    /// <summary>
    /// The letters ('d','a','o','L','l','R','r','h') of the settings <paramref name="edit"/> leaves
    /// unwritten whose scene value no longer matches the scene's shipped stamp. Empty when the scene
    /// carries no stamp or the edit removes the plug.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="scene"/> is null.</exception>
    public static string Unrestored(BridgePlugInfo scene, PlugOverride edit)
    {
        ArgumentNullException.ThrowIfNull(scene);

        // A null edit still reports drift; only a removal or a missing stamp yields the empty
        // string.
        if (scene.Shipped is not { } evidence || edit?.Removed == true)
            return string.Empty;

        System.Text.StringBuilder drift = new();
        void Flag(bool drifted, char letter)
        {
            if (drifted)
                drift.Append(letter);
        }

        Flag(edit?.Deformation is null && scene.Deformation != evidence.Deformation, 'd');
        Flag(edit?.Autorig is null && scene.Autorig != evidence.Autorig, 'a');
        Flag(edit?.Overrun is null && scene.Overrun != evidence.Overrun, 'o');
        Flag(edit?.AutoLength is null && scene.AutoLength != evidence.AutoLength, 'L');
        // Lengths and radii compare within 1e-06, so scene 0.1000004 against stamp 0.1 is not
        // drift.
        Flag(edit?.Length is null && Math.Abs(scene.Length - evidence.Length) > 1e-06, 'l');
        Flag(edit?.AutoRadius is null && scene.AutoRadius != evidence.AutoRadius, 'R');
        Flag(edit?.Radius is null && Math.Abs(scene.Radius - evidence.Radius) > 1e-06, 'r');
        Flag(edit?.HipAvoidance is null && scene.HipAvoidance != evidence.HipAvoidance, 'h');
        // Letters come out in fixed order, e.g. drifted deformation and radius give "dr".
        return drift.ToString();
    }

    /// <summary>Whether a written value equals its shipped twin; an unwritten value always matches, a written one against a missing twin never does.</summary>
    private static bool Same<T>(T? written, T? shipped) where T : struct =>
        written is not { } w || (shipped is { } s && EqualityComparer<T>.Default.Equals(w, s));
}
