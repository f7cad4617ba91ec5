using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.UI;

namespace TELNELIN.App.Controls;

/// <summary>
/// A colour wheel with a hex box, shown in the Studio's colour flyouts. <see cref="Seed"/> sets the
/// colour it opens on without counting as an edit; every change the user makes on the wheel, or a
/// hex typed and confirmed, raises <see cref="ColorEdited"/>. Committing is the flyout's business.
/// </summary>
public sealed partial class WheelColorPicker : UserControl
{
    private readonly ColorPicker _wheel = new()
    {
        ColorSpectrumShape = ColorSpectrumShape.Ring,
        IsAlphaEnabled = true,
        IsHexInputVisible = false,
        IsMoreButtonVisible = false,
    };

    private readonly TextBox _hex = new() { MaxLength = 9 };
    private bool _seeding;

    public WheelColorPicker()
    {
        _wheel.ColorChanged += (_, args) =>
        {
            _hex.Text = ToHex(args.NewColor);
            if (!_seeding)
                ColorEdited?.Invoke(this, args.NewColor);
        };
        _hex.KeyDown += (_, e) =>
        {
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                CommitPendingHex();
                e.Handled = true;
            }
        };
        _hex.LostFocus += (_, _) => CommitPendingHex();
        Content = new StackPanel { Spacing = 8, Children = { _wheel, _hex } };
    }

    /// <summary>Raised for each colour the user picks (not for <see cref="Seed"/>).</summary>
    public event TypedEventHandler<WheelColorPicker, Color>? ColorEdited;

    /// <summary>Whether the wheel offers an alpha slider (on by default).</summary>
    public bool IsAlphaEnabled
    {
        get => _wheel.IsAlphaEnabled;
        set => _wheel.IsAlphaEnabled = value;
    }

    /// <summary>The colour shown.</summary>
    public Color Color => _wheel.Color;

    /// <summary>Shows <paramref name="color"/> as the starting colour without raising an edit.</summary>
    public void Seed(Color color)
    {
        _seeding = true;
        try
        {
            _wheel.Color = color;
            _hex.Text = ToHex(color);
        }
        finally
        {
            _seeding = false;
        }
    }

    /// <summary>
    /// Applies a hex value typed but not yet confirmed. An unreadable value is put back to the
    /// current colour; an unchanged one raises nothing.
    /// </summary>
    public void CommitPendingHex()
    {
        if (TryParseHex(_hex.Text, out var color))
        {
            if (color != _wheel.Color)
                _wheel.Color = color;
        }
        else
        {
            _hex.Text = ToHex(_wheel.Color);
        }
    }

    private static string ToHex(Color c) =>
        c.A == 255 ? $"#{c.R:X2}{c.G:X2}{c.B:X2}" : $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}";

    /// <summary>Reads #RRGGBB or #AARRGGBB, with or without the leading #.</summary>
    private static bool TryParseHex(string? text, out Color color)
    {
        color = default;
        var s = text?.Trim().TrimStart('#') ?? string.Empty;
        if ((s.Length != 6 && s.Length != 8)
            || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
        {
            return false;
        }

        var a = s.Length == 8 ? (byte)(v >> 24) : (byte)255;
        color = Color.FromArgb(a, (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        return true;
    }
}
