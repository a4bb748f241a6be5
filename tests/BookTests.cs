/*
 * xUnit tests that open the book through Kit, drive it with scripted taps, drags, key presses and
 * waits, and then check BookController state, the music AudioSource and the lines printed through
 * Host. Player advances time, so each timed assertion depends on the waits run before it. The
 * first group checks what a reader does and hears. The second group checks config parsing, page
 * clamping and wrapping, the drag threshold, word trimming and the missing-word colours. Most
 * tests open the book afresh through Kit.Book, Kit.Read or Kit.Start. MissingWordColoursAlternate
 * calls WordButton directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// J4-J11 and the book's rules: config parsing, page turning, music, narration, words.
public class BookTests
{
    // ---- jobs ----

    [Theory]
    [InlineData("tap 768 724", true, "Start Reading To")]
    [InlineData("tap 768 524", false, "Start Reading")]
    public void StartReadingTurnsToPageOne(string tap, bool readTo, string analytics)
    {
        // In both rows, "wait 5" lets the turn from the title finish before page 1 is expected as
        // current. The first row must set readTo and log the "Start Reading To" event.
        BookController book = Kit.Book();
        Kit.Run(tap);
        Assert.True(Kit.Printed("[audio] play buttonClip"));
        Assert.True(Kit.Printed("[analytics] event Title / " + analytics + " / "));
        Assert.Equal(readTo, book.readTo);
        Kit.Run("wait 5");
        Assert.Equal(1, book.currentPageIndex);
    }

    [Theory]
    [InlineData("tap 368 174", "randyClip")]
    [InlineData("tap 1168 174", "daddyClip")]
    public void CreditButtonPlaysItsClipWithTheMusicDucked(string tap, string clip)
    {
        BookController book = Kit.Book();
        // Waiting three seconds lets the music reach full volume before the tap, so the later drop
        // to 0.25 can only come from the credit clip.
        Kit.Run("wait 3");
        Assert.Equal(1f, book.music.volume, 3);
        // Three tenths of a second after the tap, the clip has been played and the music is ducked
        // to a quarter of its volume. Two seconds later, it must be back at 1.
        Kit.Run(tap, "wait 0.3");
        Assert.True(Kit.Printed("[audio] play " + clip));
        Assert.Equal(0.25f, book.music.volume, 3);
        Kit.Run("wait 2");
        Assert.Equal(1f, book.music.volume, 3);
    }

    [Fact]
    public void CurlBackButtonAndEscapeTurnPagesWithTheirMusic()
    {
        BookController book = Kit.Read();
        Assert.Equal("page_1_music", book.music.clip.name);
        // The tap at the top right turns forward. While page 2 is current, Kit.Pages must list
        // pages 1 to 3. At the title, it lists only Page0 and Page1.
        Kit.Run("tap 1486 50", "wait 5");
        Assert.Equal(2, book.currentPageIndex);
        Assert.Equal("page_2_music", book.music.clip.name);
        Assert.True(Kit.Printed("[audio] play page_2_music"));
        Assert.Equal(new[] { "Page1", "Page2", "Page3" }, Kit.Pages());
        Kit.Run("tap 50 1880", "wait 5");
        Assert.Equal(1, book.currentPageIndex);
        Assert.Equal("page_1_music", book.music.clip.name);
        Kit.Run("key escape", "wait 5");
        Assert.Equal(0, book.currentPageIndex);
        Assert.Equal(new[] { "Page0", "Page1" }, Kit.Pages());
        Kit.NoErrors();
    }

    [Fact]
    public void ReadToMeNarratesWithWordsHighlightedInTime()
    {
        BookController book = Kit.Book();
        // This marks the log length, so CountFrom only sees lines printed after the tap.
        int mark = Host.Lines.Count;
        Kit.Run("tap 768 724");
        double turned = -1, spoke = -1;
        float ducked = 1;
        // There is one slot per word, and 0 means "not highlighted yet". The first frame on which
        // a word shows its highlight colour records the time in that slot.
        var lit = new double[10];
        var words = Kit.Words(book.nextPageController);
        // The loop makes 720 single-frame steps and records the turn time, the narration start
        // time and the lowest music volume.
        for (int f = 0; f < 60 * 12; f++)
        {
            Player.Frames(1);
            if (turned < 0 && book.currentPageIndex == 1) turned = Player.Seconds;
            if (spoke < 0 && Kit.CountFrom(mark, "[audio] play voClip") > 0) spoke = Player.Seconds;
            // Only the first second after the narration starts counts towards the ducked volume.
            if (spoke > 0 && Player.Seconds - spoke < 1) ducked = Mathf.Min(ducked, book.music.volume);
            for (int i = 0; i < words.Count; i++)
                if (lit[i] == 0 && Kit.Colour(words[i]) == words[i].highlightColor) lit[i] = Player.Seconds;
        }
        BookPage page = book.englishPages[1];
        // Narration must start 0.1 to 0.3 s after the turn plus the page's voDelay. With the
        // configured voDelay of 0.5, that is 0.6 to 0.8 s after the turn.
        Assert.InRange(spoke - turned - page.voDelay, 0.1, 0.3);
        Assert.True(ducked < 0.3f);
        // Each word must light within 0.01 s before and 0.04 s after its voTiming offset. With
        // word 1 at 0.5, it must light between 0.49 and 0.54 s after narration starts.
        for (int i = 0; i < words.Count; i++) Assert.InRange(lit[i] - spoke - page.voTiming[i], -0.01, 0.04);
        // By the end, the last word has lost its highlight and the music has recovered above 0.9.
        Assert.NotEqual(words[9].highlightColor, Kit.Colour(words[9]));
        Assert.True(book.music.volume > 0.9f);

        // Back at the title, "Read by myself": page 1 stays silent.
        Kit.Run("key escape", "wait 5", "tap 768 524");
        mark = Host.Lines.Count;
        Kit.Run("wait 8");
        Assert.Equal(1, book.currentPageIndex);
        Assert.Equal(0, Kit.CountFrom(mark, "[audio] play voClip"));
    }

    [Fact]
    public void TappingAWordPlaysItsClipAndAMissingWordShowsTheMissingColour()
    {
        BookController book = Kit.Read();
        var words = Kit.Words(book.currentPageController);
        // Tapping the first word plays its clip and highlights it. After waiting the clip's
        // length, the word's normal colour is back.
        Kit.Run("tap 150 1970");
        Assert.True(Kit.Printed("[audio] play Tam"));
        Assert.Equal(words[0].highlightColor, Kit.Colour(words[0]));
        Player.Wait(words[0].clip.length);
        Assert.Equal(words[0].normalColor, Kit.Colour(words[0]));

        int mark = Host.Lines.Count;
        // Word 9 has no clip, so tapping it prints no audio line at all. Instead, it shows one of
        // the two alternating missing colours.
        Kit.Run("tap 700 1915", "wait 1");
        Assert.Equal(0, Kit.CountFrom(mark, "[audio]"));
        Assert.True(words[9].missing);
        Assert.Contains(Kit.Colour(words[9]), new[] { new Color(1f, 0f, 0f), new Color(1f, 0.5f, 0f) });
    }

    [Fact]
    public void TableOfContentsTurnsToTheNextPageSkipsToAFarOneAndClosesOnATapOutside()
    {
        BookController book = Kit.Read();
        TableOfContents toc = book.tableOfContents;
        // The button at the left opens the contents. It has one item per page (20), and only the
        // current page 1 is selected.
        Kit.Run("tap 50 1730", "wait 1");
        Assert.True(toc.isOpen);
        var items = toc.contentHolder.GetComponentsInChildren<TableOfContentsItem>();
        Assert.Equal(20, items.Length);
        Assert.Equal(new[] { 1 }, items.Where(i => i.selected).Select(i => i.index));

        // Tapping the item for the next page closes the contents. The ordinary turn then has four
        // more seconds to reach page 2.
        Kit.Run("tap 155 1420", "wait 1");
        Assert.False(toc.isOpen);
        Kit.Run("wait 4");
        Assert.Equal(2, book.currentPageIndex);

        // A jump to the far page 5 shows that item's loading indicator and lowers the music while
        // it loads. After six seconds, the indicator is gone and page 5's music plays.
        Kit.Run("tap 50 1730", "wait 1", "tap 155 610", "wait 0.3");
        Assert.True(items[5].loadingIndicator.gameObject.activeInHierarchy);
        Assert.True(book.music.volume < 0.9f);
        Kit.Run("wait 6");
        Assert.Equal(5, book.currentPageIndex);
        Assert.False(items[5].loadingIndicator.gameObject.activeInHierarchy);
        Assert.Equal("page_5_music", book.music.clip.name);

        // A tap outside the contents closes them and leaves the current page unchanged.
        Kit.Run("tap 50 1730", "wait 1", "tap 1000 1000", "wait 1");
        Assert.False(toc.isOpen);
        Assert.Equal(5, book.currentPageIndex);
        Kit.NoErrors();
    }

    [Fact]
    public void TipButtonShowsThePageTipAndHidesItOnTapOrTurn()
    {
        BookController book = Kit.Read();
        tk2dTextMesh text = book.tipster.tipText;
        // The same button opens and closes the tip. The text shows the page tip while open and "?"
        // while closed.
        Kit.Run("tap 50 50", "wait 1");
        Assert.Equal(1, Kit.Count("[audio] play openClip"));
        Assert.Equal("Spin the hill with your finger.", text.text);
        Kit.Run("tap 50 50", "wait 1");
        Assert.Equal(1, Kit.Count("[audio] play closeClip"));
        Assert.Equal("?", text.text);
        // Kit.Count counts over the whole run, so 2 means a turn while the tip is open closes it a
        // second time.
        Kit.Run("tap 50 50", "wait 1", "tap 1486 50", "wait 1");
        Assert.Equal(2, Kit.Count("[audio] play closeClip"));
        Assert.Equal("?", text.text);
    }

    [Fact]
    public void LeavingAPageReportsItsInteractionCounts()
    {
        Kit.Book();
        // Two taps on the first credit and one on the second give the title page counts of 2 and
        // 1. The page 1 event only appears once page 1 is left.
        Kit.Run("tap 368 174", "wait 3", "tap 368 174", "wait 3", "tap 1168 174", "wait 3", "tap 768 524", "wait 5");
        Assert.True(Kit.Printed("[analytics] event Page 0 / Number of Written By Touches / 2 / 0"));
        Assert.True(Kit.Printed("[analytics] event Page 0 / Number of Music By Touches / 1 / 0"));
        Assert.False(Kit.Printed("[analytics] event Page 1 /"));
        Kit.Run("tap 1486 50", "wait 5");
        // Nothing was touched on page 1, so it reports Interacted as False.
        Assert.True(Kit.Printed("[analytics] event Page 1 / Interacted / False / 0"));
    }

    // ---- rules ----

    [Fact]
    public void ConfigIsParsedPerLanguageWithSpacesDroppedForJapaneseAndChinese()
    {
        Kit.Start("Main");
        BookController book = Player.Book;
        var doc = new XmlDocument();
        doc.Load(Path.Combine(Player.Root, "assets", "Config.xml"));
        // The second page element of Config.xml is compared against page index 1 in each language.
        XmlNode page = doc.GetElementsByTagName("page")[1];
        Func<string, string> text = path => page.SelectSingleNode(path).InnerText;

        BookPage en = book.englishPages[1], ja = book.japanesePages[1], zh = book.chinesePages[1];
        // English keeps the text as written, spaces included.
        Assert.Equal(text("pageCopy/normal/line[1]"), en.pageCopy[0]);
        Assert.Contains(" ", en.pageCopy[0]);
        Assert.Equal(text("pageCopy/tall/line[4]"), en.pageLargeCopy[3]);
        Assert.Equal(text("tipCopy"), en.tipCopy);
        Assert.Equal(new[] { 0.1f, 0.5f, 0.9f, 1.3f, 1.7f, 2.1f, 2.8f, 3.2f, 3.6f, 4f }, en.voTiming);
        Assert.Equal(0.5f, en.voDelay);
        Assert.Equal(1.1f, en.tallScaleFactor);

        Assert.Contains(" ", text("pageCopyJap/normal/line[1]"));
        // Japanese and Chinese copy and tips equal the XML text with every space removed. The
        // assertion above shows that the source does contain spaces.
        Assert.Equal(text("pageCopyJap/normal/line[1]").Replace(" ", ""), ja.pageCopy[0]);
        Assert.Equal(text("tipCopyJap").Replace(" ", ""), ja.tipCopy);
        Assert.Equal(new[] { 0.1f, 2f }, ja.voTiming);
        Assert.Equal(text("pageCopyChi/tall/line[2]").Replace(" ", ""), zh.pageLargeCopy[1]);
        Assert.Equal(text("tipCopyChi").Replace(" ", ""), zh.tipCopy);

        // The title page has no narration timings, while the last Japanese page carries the
        // credits.
        Assert.Null(book.englishPages[0].voTiming);
        Assert.NotNull(book.japanesePages[19].creditsXML);
    }

    // On a device whose locale writes decimals with a comma the book and the characters read as written.
    [Fact]
    public void ConfigAndCharactersReadTheSameUnderACommaDecimalLocale()
    {
        var culture = CultureInfo.CurrentCulture;
        // The numbers must parse the same while de-DE is the current culture. The finally block
        // restores the previous culture even when an assertion throws, so other tests keep theirs.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var page = Reader.Open(8);
            BookPage en = Player.Book.englishPages[1];
            Assert.Equal((0.5f, 0.5f, 1.1f), (en.voDelay, en.voTiming[1], en.tallScaleFactor));
            Assert.Equal(1.8f, page.spiffyAnimation.sequences["Default"].duration, 3);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>
    /// Asking for 25 clamps to the last page, 19, and asking for -3 clamps to the title, 0. In both
    /// cases, that page must be among the loaded pages.
    /// </summary>
    [Theory]
    [InlineData(25, 19)]
    [InlineData(-3, 0)]
    public void GotoPageClampsToTheBook(int asked, int shown)
    {
        Kit.Start("Main");
        Kit.Run("wait 1");
        Player.Book.GotoPage(asked);
        Kit.Run("wait 1");
        Assert.Equal(shown, Player.Book.currentPageIndex);
        Assert.Contains("Page" + shown, Kit.Pages());
    }

    [Fact]
    public void TurningOnFromTheLastPageWrapsToTheTitle()
    {
        Kit.Start("Main");
        Kit.Run("wait 1");
        Player.Book.GotoPage(19);
        Kit.Run("wait 3");
        // On the last page, the title is loaded as the next neighbour, so the forward turn can
        // wrap to page 0.
        Assert.Equal(new[] { "Page0", "Page18", "Page19" }, Kit.Pages());
        Kit.Run("tap 1486 50", "wait 5");
        Assert.Equal(0, Player.Book.currentPageIndex);
    }

    /// <summary>
    /// Both the title (0) and the credits (19) play page 1's music. Page 12 has no clip, so nothing
    /// plays.
    /// </summary>
    [Theory]
    [InlineData(0, "page_1_music")]
    [InlineData(19, "page_1_music")]
    [InlineData(7, "page_7_music")]
    [InlineData(12, null)]
    public void EachPagePlaysItsMusicTitleAndCreditsBorrowPageOnes(int index, string clip)
    {
        Kit.Start("Main");
        Kit.Run("wait 1");
        Player.Book.GotoPage(index);
        Kit.Run("wait 1");
        AudioSource music = Player.Book.music;
        Assert.Equal(clip, music.clip ? music.clip.name : null);
        Assert.Equal(clip != null, music.isPlaying);
    }

    /// <summary>
    /// The forward drags move 166 and 196 pixels left; only the second turns. The backward drags
    /// move 165 and 195 pixels right; only the second turns back. Either way, the drag must have
    /// ended.
    /// </summary>
    [Theory]
    [InlineData("drag 1486 50 1320 300", 1)]
    [InlineData("drag 1486 50 1290 300", 2)]
    [InlineData("drag 50 1880 215 1000", 1)]
    [InlineData("drag 50 1880 245 1000", 0)]
    public void ADragTurnsOnlyPastThePointOfNoReturn(string drag, int page)
    {
        BookController book = Kit.Read();
        Kit.Run(drag, "wait 5");
        Assert.Equal(page, book.currentPageIndex);
        Assert.False(book.pageTurn.dragging);
    }

    [Fact]
    public void WordsAreTrimmedOfPunctuationToFindTheirClips()
    {
        BookController book = Kit.Read();
        var words = Kit.Words(book.currentPageController);
        // Trimming drops the punctuation but keeps the case, so "hill." becomes "hill" and "Round"
        // stays capitalised. Word 8's clip is found as "round".
        Assert.Equal(new[] { "Tam", "spins", "the", "round", "green", "hill", "Round", "and", "round", "wheee" },
            words.Select(w => w.trimmedWord));
        Assert.Equal("hill.", words[5].GetComponent<tk2dTextMesh>().text);
        Assert.Equal("hill", words[5].clip.name);
        Assert.Equal("round", words[8].clip.name);
    }

    [Fact]
    public void MissingWordColoursAlternate()
    {
        // GetMissingColor alternates between two colours, so a third call repeats the first. Other
        // tests can leave either colour next, so the order is normalised by green before
        // comparing.
        Color a = WordButton.GetMissingColor(), b = WordButton.GetMissingColor();
        Assert.NotEqual(a, b);
        Assert.Equal(a, WordButton.GetMissingColor());
        Assert.Equal(new[] { new Color(1f, 0f, 0f), new Color(1f, 0.5f, 0f) }, new[] { a, b }.OrderBy(c => c.g));
    }
}
