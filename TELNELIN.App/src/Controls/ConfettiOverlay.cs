/*
 * Drops a burst of confetti over whatever lies beneath, without taking any pointer input. Burst
 * adds 60 rectangles to one shared canvas, each with a random size, colour, tilt and start point
 * just above the top edge. Each piece gets its own storyboard that animates its Canvas.Top down
 * past the bottom edge and then removes it. Bursts can overlap, since each piece cleans up after
 * itself.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;
using TELNELIN.App.DesignSystem;

namespace TELNELIN.App.Controls;

/// <summary>
/// A hit-test-transparent layer that throws a short burst of confetti, for the guided tour's
/// finale. With motion turned off a burst shows nothing.
/// </summary>
public sealed partial class ConfettiOverlay : UserControl
{
    private const int PieceCount = 60;
    /// <summary>
    /// Each fall lasts 1600 ms plus up to 599 ms, after a start delay of up to 399 ms, so a burst
    /// is over within about 2.6 s.
    /// </summary>
    private static readonly TimeSpan FallTime = TimeSpan.FromMilliseconds(1600);
    private static readonly Color[] Palette =
    [
        Colors.Gold, Colors.DeepSkyBlue, Colors.HotPink, Colors.LimeGreen, Colors.Orange, Colors.MediumPurple,
    ];

    private readonly Canvas _canvas = new();
    private readonly Random _random = new();

    public ConfettiOverlay()
    {
        // Clicks pass through to the controls below.
        IsHitTestVisible = false;
        Content = _canvas;
    }

    /// <summary>Drops one burst of pieces from the top edge; each piece is removed when it lands.</summary>
    public void Burst()
    {
        // Before layout the size is zero, so every piece would start at left 0 and stop at a top
        // of 20.
        if (!MotionSettings.MotionEnabled || ActualWidth <= 0 || ActualHeight <= 0)
        {
            return;
        }

        for (var i = 0; i < PieceCount; i++)
        {
            var piece = new Rectangle
            {
                Width = 6 + _random.NextDouble() * 6,
                Height = 10 + _random.NextDouble() * 6,
                Fill = new SolidColorBrush(Palette[_random.Next(Palette.Length)]),
                RenderTransform = new RotateTransform { Angle = _random.Next(360) },
            };
            Canvas.SetLeft(piece, _random.NextDouble() * ActualWidth);
            // Pieces are at most 16 tall, so a top of -20 keeps them out of view until they fall.
            Canvas.SetTop(piece, -20);
            _canvas.Children.Add(piece);

            // The end point is fixed from the height at burst time, 20 past the bottom edge.
            var fall = new DoubleAnimation
            {
                From = -20,
                To = ActualHeight + 20,
                Duration = FallTime + TimeSpan.FromMilliseconds(_random.Next(600)),
                BeginTime = TimeSpan.FromMilliseconds(_random.Next(400)),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn },
            };
            Storyboard.SetTarget(fall, piece);
            // An attached property needs the parenthesised path form.
            Storyboard.SetTargetProperty(fall, "(Canvas.Top)");
            var board = new Storyboard { Children = { fall } };
            // Removing each piece on completion keeps repeated bursts from piling up children on
            // the canvas.
            board.Completed += (_, _) => _canvas.Children.Remove(piece);
            board.Begin();
        }
    }
}
