using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace TELNELIN.App.Views;

/// <summary>
/// One line of text that scrolls sideways, back and forth, when it is wider than its room; text
/// that fits stands still. With <see cref="AutoStart"/> the scroll starts by itself whenever the
/// text or the room changes; otherwise only <see cref="Start"/> starts it.
/// </summary>
public sealed partial class MarqueeText : UserControl
{
    private const double PixelsPerSecond = 30;

    private readonly TextBlock _text = new() { TextWrapping = TextWrapping.NoWrap, VerticalAlignment = VerticalAlignment.Center };
    private readonly TranslateTransform _shift = new();
    private readonly Canvas _lane = new();
    private Storyboard? _scroll;

    public MarqueeText()
    {
        _text.RenderTransform = _shift;
        _lane.Children.Add(_text);
        Content = _lane;
        SizeChanged += (_, e) =>
        {
            _lane.Clip = new RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, e.NewSize.Width, e.NewSize.Height) };
            _lane.Height = _text.ActualHeight;
            if (AutoStart)
                Start();
        };
        Unloaded += (_, _) => Stop();
    }

    /// <summary>The text shown.</summary>
    public string Text
    {
        get => _text.Text;
        set
        {
            _text.Text = value ?? string.Empty;
            _text.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            _lane.Height = _text.DesiredSize.Height;
            if (AutoStart)
                Start();
        }
    }

    /// <summary>Whether the scroll starts by itself when the text or the room changes.</summary>
    public bool AutoStart { get; set; }

    /// <summary>Starts scrolling if the text is wider than the room; else puts it back at its start.</summary>
    public void Start()
    {
        Stop();
        _text.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        var overflow = _text.DesiredSize.Width - ActualWidth;
        if (overflow <= 0 || ActualWidth <= 0)
            return;
        var run = new DoubleAnimation
        {
            From = 0,
            To = -overflow,
            Duration = TimeSpan.FromSeconds(overflow / PixelsPerSecond),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever,
            BeginTime = TimeSpan.FromSeconds(1),
        };
        Storyboard.SetTarget(run, _shift);
        Storyboard.SetTargetProperty(run, "X");
        _scroll = new Storyboard();
        _scroll.Children.Add(run);
        _scroll.Begin();
    }

    /// <summary>Stops scrolling and puts the text back at its start.</summary>
    public void Stop()
    {
        _scroll?.Stop();
        _scroll = null;
        _shift.X = 0;
    }
}
