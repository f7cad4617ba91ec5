/*
 * Shows news posts as a scrolling stack of cards in an overlay, with paging by buttons or keys and
 * closing by Escape, a close button or a tap on the scrim. OpenAsync fetches posts for the app
 * language and beta channel and builds one card per post, with its body rendered into a
 * RichTextBlock. If the first post was unread, it advances the stored read marker and raises
 * ReadChanged. Cover and inline images load in the background under the open's cancellation token,
 * so a newer open or Release stops them. _current, the position text and the paging buttons'
 * disabled reasons are kept in step by JumpTo, OnScrollViewChanged and UpdatePosition.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.News;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;

namespace TELNELIN.App.Views;

public sealed partial class NewsOverlay : UserControl
{
    /// <summary>
    /// One item per fetched post, in feed order; cleared at the start of every open.
    /// </summary>
    public BoundCollection<NewsCardItem> Cards { get; } = new();

    private readonly INewsFeed _feed;
    private readonly IAppSettingsService _settings;
    private readonly IUpdateService _updates;
    private readonly ILocalizedStrings _strings;
    /// <summary>
    /// Token source of the latest open; OpenAsync compares against it so that only the newest call
    /// hides the spinner.
    /// </summary>
    private CancellationTokenSource? _open;
    /// <summary>
    /// Zero-based index into Cards; shown to the reader as _current + 1.
    /// </summary>
    private int _current; // the post the reader is on

    public NewsOverlay()
    {
        _feed = App.Services.GetRequiredService<INewsFeed>();
        _settings = App.Services.GetRequiredService<IAppSettingsService>();
        _updates = App.Services.GetRequiredService<IUpdateService>();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();

        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
    }

    public event EventHandler? CloseRequested;
    public event EventHandler? ReadChanged;

    public void FocusOverlay() => Focus(FocusState.Programmatic);

    public async Task OpenAsync()
    {
        // Cancelling the previous open makes its pending fetch return early and stops its image
        // loads from touching the new cards.
        _open?.Cancel();
        var open = _open = new CancellationTokenSource();
        Cards.Clear();
        EmptyText.Visibility = Visibility.Collapsed;
        Busy.Visibility = Visibility.Visible;
        Busy.IsActive = true;
        _current = 0;
        // With no cards this blanks the position text, and with Busy active it gives both paging
        // buttons a busy reason.
        UpdatePosition();

        IReadOnlyList<NewsPost> posts;
        // A cancelled fetch returns quietly, while other exceptions propagate after the finally.
        // The finally hides the spinner only while this open is still current, so a newer open's
        // spinner stays up.
        try { posts = await _feed.GetPostsAsync(NewsLocaleFor(), _updates.IsFollowingBeta, open.Token); }
        catch (OperationCanceledException) { return; }
        finally { if (_open == open && !UiLifetime.App.Ended("newsOpen")) { Busy.IsActive = false; Busy.Visibility = Visibility.Collapsed; } }

        // Rechecked after the await: a newer open or app shutdown means this result is dropped.
        if (open.IsCancellationRequested || UiLifetime.App.Ended("newsOpen")) return;

        // Opening the overlay marks the newest post as read.
        var marker = _settings.Current.NewsReadThrough;
        // The marker is read once before any advance, so each card's unread flag reflects the
        // state from before this open.
        foreach (var post in posts)
            Cards.Add(new NewsCardItem(
                post,
                _strings[post.Kind == NewsPostKind.Release ? "News_KindRelease" : "News_KindAnnouncement"],
                post.Date.ToDateTime(TimeOnly.MinValue).ToString("d", System.Globalization.CultureInfo.CurrentCulture),
                NewsReadMarker.IsUnread(post, marker),
                BuildBody(post, open.Token)));

        EmptyText.Visibility = posts.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Starts the reader at the first card without animation, whatever the scroll offset was on
        // the last open.
        Scroller.ChangeView(null, 0, null, disableAnimation: true);
        UpdatePosition();

        if (posts.Count > 0 && NewsReadMarker.IsUnread(posts[0], marker))
        {
            // The lambda advances from s.NewsReadThrough at update time rather than from the
            // marker captured above.
            _settings.Update(s => s with { NewsReadThrough = NewsReadMarker.Advance(s.NewsReadThrough, posts[0]) });
            ReadChanged?.Invoke(this, EventArgs.Empty);
        }

        foreach (var card in Cards)
        {
            var cover = card.Post.Cover;
            // Started only after every card exists, so each load has its card to fill; failures go
            // to FireAndForget under this label.
            if (cover is not null) LoadCoverAsync(card, cover, open.Token).FireAndForget($"{nameof(NewsOverlay)}.Cover");
        }
    }

    internal static NewsLocale NewsLocaleFor() => AppLanguage.IsJapanese ? NewsLocale.Japanese : NewsLocale.English;

    /// <summary>
    /// Cancels the current open's fetch and image loads but leaves the cards that are already
    /// shown.
    /// </summary>
    public void Release() => _open?.Cancel();

    private async Task LoadCoverAsync(NewsCardItem card, Uri cover, CancellationToken cancellationToken)
    {
        var local = await _feed.GetImageAsync(cover, cancellationToken);
        // A null path leaves the card without a cover; a cancelled or shut-down open leaves it
        // untouched.
        if (local is not null && !cancellationToken.IsCancellationRequested && !UiLifetime.App.Ended("newsCover"))
            card.Cover = new BitmapImage(new Uri(local));
    }

    // Every block, stacked, so the card itself is the only thing that scrolls.
    private RichTextBlock BuildBody(NewsPost post, CancellationToken cancellationToken)
    {
        // One RichTextBlock holds all blocks, so the body has no scroller of its own.
        var body = new RichTextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 14, LineHeight = 22 };

        foreach (var block in post.Blocks)
        {
            switch (block)
            {
                case NewsHeading h:
                    var heading = Paragraph(h.Runs, new Thickness(0, 14, 0, 4));
                    heading.FontWeight = FontWeights.SemiBold;
                    // Level 2 headings get 17, and any other level gets 15.
                    heading.FontSize = h.Level == 2 ? 17 : 15;
                    body.Blocks.Add(heading);
                    break;
                case NewsParagraph p:
                    body.Blocks.Add(Paragraph(p.Runs, new Thickness(0, 0, 0, 10)));
                    break;
                case NewsList l:
                    for (int i = 0; i < l.Items.Count; i++)
                    {
                        var last = i == l.Items.Count - 1;
                        // A left margin of 18 with a TextIndent of -14 starts the marker 4 units
                        // in, and wrapped lines align at 18. The last item gets a 10 bottom gap to
                        // close the list; other items get 4.
                        var item = Paragraph(l.Items[i], new Thickness(18, 0, 0, last ? 10 : 4));
                        item.TextIndent = -14;
                        // Inserted before the item's own runs; for example, the third item of an
                        // ordered list begins "3. ".
                        item.Inlines.Insert(0, new Run { Text = l.Ordered ? $"{i + 1}. " : "•  " });
                        body.Blocks.Add(item);
                    }
                    break;
                case NewsImage image:
                    var picture = new Image { Stretch = Stretch.Uniform, MaxHeight = 360 };
                    // The alt text becomes the accessible name at once, while the picture fills in
                    // later from LoadImageAsync.
                    AutomationProperties.SetName(picture, image.Alt);
                    LoadImageAsync(picture, image.Source, cancellationToken).FireAndForget($"{nameof(NewsOverlay)}.Image");
                    var frame = new Paragraph { Margin = new Thickness(0, 4, 0, 10) };
                    frame.Inlines.Add(new InlineUIContainer { Child = picture });
                    body.Blocks.Add(frame);
                    break;
            }
        }

        return body;
    }

    private async Task LoadImageAsync(Image picture, Uri source, CancellationToken cancellationToken)
    {
        var local = await _feed.GetImageAsync(source, cancellationToken);
        if (local is not null && !cancellationToken.IsCancellationRequested && !UiLifetime.App.Ended("newsImage"))
            picture.Source = new BitmapImage(new Uri(local));
    }

    private static Paragraph Paragraph(IReadOnlyList<NewsRun> runs, Thickness margin)
    {
        var paragraph = new Paragraph { Margin = margin };
        foreach (var r in runs)
        {
            var run = new Run { Text = r.Text };
            if (r.Bold) run.FontWeight = FontWeights.SemiBold;
            if (r.Italic) run.FontStyle = Windows.UI.Text.FontStyle.Italic;
            // A linked run is wrapped in a Hyperlink that shows the absolute URI as a tooltip and
            // opens it through ShellLauncher on click.
            if (r.Link is { } link)
            {
                var span = new Hyperlink();
                ToolTipService.SetToolTip(span, link.AbsoluteUri);
                span.Click += (_, _) => ShellLauncher.TryOpenUrl(link.AbsoluteUri);
                span.Inlines.Add(run);
                paragraph.Inlines.Add(span);
            }
            else
                paragraph.Inlines.Add(run);
        }
        return paragraph;
    }

    private void OnPreviousClick(object sender, RoutedEventArgs e) => JumpTo(_current - 1);

    private void OnNextClick(object sender, RoutedEventArgs e) => JumpTo(_current + 1);

    private void JumpTo(int index)
    {
        // Out-of-range indexes and cards without a realized container do nothing, and _current
        // stays as it was.
        if (index < 0 || index >= Cards.Count || CardTop(index) is not { } top) return;
        _current = index;
        UpdatePosition();
        Scroller.ChangeView(null, top, null, disableAnimation: !MotionSettings.MotionEnabled);
    }

    private double? CardTop(int index)
    {
        // Returns the card's top in CardsHost coordinates, or null when no container exists for
        // that index.
        if (CardsHost.ContainerFromIndex(index) is not UIElement container) return null;
        return container.TransformToVisual(CardsHost).TransformPoint(new Point(0, 0)).Y;
    }

    private void OnScrollViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        // Skipping intermediate views updates the position only once scrolling settles.
        if (e.IsIntermediate || Cards.Count == 0) return;
        var index = IndexAtOffset(Scroller.VerticalOffset);
        // Only reached once there is no higher offset to scroll to.
        var atBottom = Scroller.ScrollableHeight > 0 && Scroller.VerticalOffset >= Scroller.ScrollableHeight - 1;
        // Near the bottom, short last cards can never reach the top, so the offset alone would map
        // to an earlier card. For example, after jumping to card 4, the offset maps to 3 and the
        // max keeps 4.
        _current = atBottom ? Math.Max(index, _current) : index;
        UpdatePosition();
    }

    private int IndexAtOffset(double offset)
    {
        var current = 0;
        for (var i = 0; i < Cards.Count; i++)
            if (CardTop(i) is { } top && top <= offset + 24) current = i;
        return current;
    }

    private void UpdatePosition()
    {
        PositionText.Text = Cards.Count == 0
            ? ""
            : _strings.Format("News_PositionFormat", _current + 1, Cards.Count);
        var busy = Busy.IsActive;
        // Previous is checked as the newer-post direction and Next as the older one, each from
        // busy, the card count and _current.
        DisabledReason.SetText(PreviousButton, ReasonText.Of(ShellWhyNot.NewerPost(busy, Cards.Count, _current), _strings));
        DisabledReason.SetText(NextButton, ReasonText.Of(ShellWhyNot.OlderPost(busy, Cards.Count, _current), _strings));
    }

    /// <summary>
    /// Handled on the preview pass so the arrow and page keys page between cards instead of being
    /// taken by inner controls.
    /// </summary>
    private void OnOverlayPreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case VirtualKey.PageUp:
            case VirtualKey.Up:
                JumpTo(_current - 1);
                e.Handled = true;
                break;
            case VirtualKey.PageDown:
            case VirtualKey.Down:
                JumpTo(_current + 1);
                e.Handled = true;
                break;
        }
    }

    private void OnOverlayKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Escape) return;
        e.Handled = true;
        RaiseClose();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        RaiseClose();
    }

    private void OnScrimTapped(object sender, TappedRoutedEventArgs e)
    {
        // Only a tap that starts on the scrim itself closes; taps inside the panel that bubble up
        // are ignored.
        if (ReferenceEquals(e.OriginalSource, Scrim)) RaiseClose();
    }

    private void RaiseClose()
    {
        // The overlay does not hide itself; hiding it is left to whoever handles CloseRequested.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
