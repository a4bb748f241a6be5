/*
 * Opens each interactive page by the reader's own route and checks that a gesture plays the page's
 * sounds or changes its state. Then checks that turning away reports the interaction count to
 * analytics. Reader does the navigation and parses analytics lines; every test starts from a fresh
 * English launch because Reader.Open goes through Kit.Read. Clip counts are often taken just
 * before a gesture so only the clips that gesture caused are measured.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

// Reaches a page as a reader does: title page, "Read by myself", then the page curl or the table of contents.
static class Reader
{
    /// <summary>
    /// Page 1 comes straight from the title page and page 2 from the top-right curl. Later pages
    /// come from the table of contents, whose child at index page is that page's entry.
    /// </summary>
    public static PageController Open(int page)
    {
        BookController book = Kit.Read();
        if (page == 2) Kit.Run("tap 1486 50", "wait 5");
        else if (page > 2)
        {
            Kit.Run("tap 50 1730", "wait 1");
            Transform item = book.tableOfContents.contentHolder.GetChild(page);
            // While the entry lies below y 150 the list is dragged, at most five times, to bring
            // it within reach.
            for (int i = 0; i < 5 && item.position.y < 150; i++) Kit.Run("drag 155 300 155 1800 0.5");
            // The entry's position is rounded to whole pixels under the invariant culture before
            // it is tapped.
            Kit.Run(string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", item.position.x, item.position.y), "wait 8");
        }
        // Fails at once if navigation landed on any page but the requested one.
        Assert.Equal(page, book.currentPageIndex);
        return book.currentPageController;
    }

    // Turns the page and returns once the left page has reported its interactions.
    public static void Leave() { Kit.Run("tap 1486 50", "wait 3"); }

    // The count the left page reported for `key` ("[analytics] event Page N / key / count / 0").
    public static int Reported(int page, string key)
    {
        string head = "[analytics] event Page " + page + " / " + key + " / ";
        // The last matching line is used, so a repeated report yields its latest count; a missing
        // line fails the assert. For "...Page 7 / Number of Cheese Cuts / 1 / 0" the text after
        // the head is "1 / 0", and its first space-separated piece, 1, is parsed.
        string line = Host.Lines.FindLast(l => l.StartsWith(head));
        Assert.NotNull(line);
        return int.Parse(line.Substring(head.Length).Split(' ')[0]);
    }
}

public class PageTests
{
    [Fact]
    public void Page1CircularDragSpinsTheGroundBackwardsAndCountsAScratch()
    {
        Reader.Open(1);
        // A one-second drag across the page makes the scratch; negative music pitch shows the
        // ground spinning backwards.
        Kit.Run("drag 300 400 1236 400 1");
        Assert.True(Player.Book.music.pitch < 0);
        Reader.Leave();
        Assert.True(Kit.Printed("Page 1 / Number of Scratches / 1"));
    }

    [Fact]
    public void Page2TapAddsAnOliveAndTiltSetsGravity()
    {
        Reader.Open(2);
        Assert.True(Kit.Printed("[audio] play lidOpenClip"));
        // Waits out the lid and taps to add an olive. The tilt must then leave gravity with a
        // positive x.
        Kit.Run("wait 2", "tap 768 650", "tilt 0.5 -0.5");
        Assert.True(Kit.Printed("[audio] play addOliveClip"));
        Assert.True(Physics.gravity.x > 0);
        Reader.Leave();
        Assert.True(Kit.Printed("Page 2 / Number of Olives Added / 1"));
    }

    [Fact]
    public void Page3EachCakeLayerPlaysItsOwnHit()
    {
        Reader.Open(3);
        // Three taps at different heights, one second apart; each layer's clip must play exactly
        // once.
        Kit.Run("wait 2", "tap 768 948", "wait 1", "tap 768 748", "wait 1", "tap 768 548", "wait 1");
        Assert.Equal(1, Kit.Count("[audio] play topClip"));
        Assert.Equal(1, Kit.Count("[audio] play middleClip"));
        Assert.Equal(1, Kit.Count("[audio] play bottomClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 3 / Number of Top Hits / 1"));
        Assert.True(Kit.Printed("Page 3 / Number of Bottom Hits / 1"));
    }

    [Fact]
    public void Page4FifteenSwipesCutTheCheeseAndGrabMore()
    {
        Reader.Open(4);
        Kit.Run("wait 3");
        // Alternates rightward and leftward swipes along one line; all 15 must slice, and the
        // rustle, whip and drop clips must also play.
        for (int i = 0; i < 15; i++)
            Kit.Run(i % 2 == 0 ? "drag 1000 1298 1300 1298 0.3" : "drag 1200 1298 900 1298 0.3", "wait 0.3");
        Kit.Run("wait 4");
        Assert.Equal(15, Kit.Count("[audio] play sliceClip"));
        Assert.True(Kit.Printed("[audio] play rustleClip") && Kit.Printed("[audio] play whipClip") && Kit.Printed("[audio] play dropClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 4 / Number of Cheese Slices / 15"));
    }

    [Fact]
    public void Page5WingUpPastHalfAndBackStrumsAChord()
    {
        Reader.Open(5);
        // The wing is dragged from 1048 to 1248, then from 1048 down to 900; the chord must sound
        // once.
        Kit.Run("wait 3", "drag 600 1048 600 1248 0.5", "drag 600 1048 600 900 0.5");
        Assert.True(Kit.Printed("[audio] play chord0"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 5 / Number of Chords Played / 1"));
    }

    [Fact]
    public void Page6DraggingThePlantScrubsTheDance()
    {
        Reader.Open(6);
        Kit.Run("wait 3", "drag 768 900 768 1200 0.5");
        Reader.Leave();
        Assert.True(Kit.Printed("Page 6 / Number of Dances / 1"));
    }

    [Fact]
    public void Page7ChainsawSawsThroughTheCheese()
    {
        Reader.Open(7);
        // A slow two-second drag of 300 pixels, after which the saw, hit and idle clips must all
        // have played.
        Kit.Run("wait 3", "drag 768 1148 768 848 2", "wait 1");
        Assert.True(Kit.Printed("[audio] play sawClip") && Kit.Printed("[audio] play hitClip") && Kit.Printed("[audio] play sawIdleClip"));
        Reader.Leave();
        Assert.Equal(1, Reader.Reported(7, "Number of Cheese Cuts"));
    }

    [Fact]
    public void Page8SqueezingACloudMakesItPour()
    {
        Reader.Open(8);
        Kit.Run("wait 4", "drag 700 1548 440 1548 1");
        Assert.True(Kit.Printed("[audio] play squeezeClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 8 / Number of Clouds Squeezed / 1"));
    }

    [Fact]
    public void Page9TappingAFallingDropPopsIt()
    {
        Reader.Open(9);
        // A drag that starts and ends on the same point is a one-second press in place; the check
        // only needs a positive pop count.
        Kit.Run("wait 3", "drag 768 1150 768 1150 1");
        Assert.True(Kit.Printed("[audio] play raiseClip") && Kit.Printed("[audio] play popClips"));
        Reader.Leave();
        Assert.True(Reader.Reported(9, "Number of Rain Drops Popped") > 0);
    }

    [Fact]
    public void Page10DragAroundThePivotRocksTheAlligatorWithinItsLimit()
    {
        var page = Reader.Open(10);
        Kit.Run("wait 2");
        var holder = page.spiffyAnimation.transform.Find("holder");
        // Two drags around the pivot; after each, the holder's z rotation must stay between 10 and
        // about 33 degrees, the second drag reaching further out.
        Kit.Run("drag 1000 1100 800 1350 1");
        float angle = holder.localRotation.eulerAngles.z;
        Assert.InRange(angle, 10f, 33.01f);
        Kit.Run("drag 1000 1100 700 1400 0.5");
        Assert.InRange(holder.localRotation.eulerAngles.z, 10f, 33.01f);
        Reader.Leave();
        Assert.True(Kit.Printed("Page 10 / Number of Drags / 2"));
    }

    [Theory]
    [InlineData(8)]
    [InlineData(9)]
    [InlineData(10)]
    public void LeavingARainPageStopsItsRainSound(int index)
    {
        var page = Reader.Open(index);
        // Searches every audio source on the page for a playing rainClip, so it does not matter
        // which child owns it.
        System.Func<bool> raining = () => System.Array.Exists(page.GetComponentsInChildren<AudioSource>(), s => s.clip && s.clip.name == "rainClip" && s.isPlaying);
        Assert.True(raining());
        Reader.Leave();
        Assert.False(raining());
    }

    [Fact]
    public void Page11QuickLeftSwipeOnTheFaceBlows()
    {
        Reader.Open(11);
        Kit.Run("wait 3");
        // Baseline taken after the intro, so only the swipe's blow is counted; the reverse swipe
        // that follows must not add one.
        int blows = Kit.Count("[audio] play blowClip");
        Kit.Run("drag 900 948 500 948 0.3", "wait 2");
        Assert.Equal(blows + 1, Kit.Count("[audio] play blowClip"));
        Kit.Run("drag 500 948 900 948 0.3", "wait 2");
        Assert.Equal(blows + 1, Kit.Count("[audio] play blowClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 11 / Number of Swipes / 1"));
    }

    [Fact]
    public void Page12LidDraggedDownClosesAndTapOpensIt()
    {
        Reader.Open(12);
        Kit.Run("wait 4", "drag 768 1100 768 400 0.5");
        Assert.Equal(1, Kit.Count("[audio] play closeClip"));
        // Baseline so that only the tap's boing is counted.
        int boings = Kit.Count("[audio] play boingClip");
        Kit.Run("tap 768 918", "wait 2");
        Assert.Equal(boings + 1, Kit.Count("[audio] play boingClip"));
        Kit.Run("drag 768 1100 768 400 0.5");
        Reader.Leave();
        Assert.True(Kit.Printed("Page 12 / Number of Times Opened / 1"));
        // Left with the lid closed and come back to: the lid opens again and drags closed.
        Kit.Run("tap 50 1880", "wait 9", "drag 768 1100 768 400 0.5");
        Assert.Equal(12, Player.Book.currentPageIndex);
        // Three closes: the first drag, the drag before leaving, and the drag after coming back.
        Assert.Equal(3, Kit.Count("[audio] play closeClip"));
    }

    [Fact]
    public void Page13PullingTheTongueStretchesAndFlapsBack()
    {
        Reader.Open(13);
        // Pulls the tongue 400 pixels left; the two-second wait leaves time for the flap back.
        Kit.Run("wait 3", "drag 440 1048 40 1048 0.5", "wait 2");
        Assert.True(Kit.Printed("[audio] play grabClip") && Kit.Printed("[audio] play stretchClip") && Kit.Printed("[audio] play flapClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 13 / Number of Times Stretched / 1"));
    }

    [Fact]
    public void Page14WaterDraggedUpSplashesAndTheDuckQuacks()
    {
        Reader.Open(14);
        Kit.Run("wait 3");
        // Baseline so that only the upward drag's splash is counted; the tap afterwards must quack
        // once.
        int splashes = Kit.Count("[audio] play splashClip");
        Kit.Run("drag 400 448 400 848 0.5", "wait 2", "tap 1000 700", "wait 1");
        Assert.Equal(splashes + 1, Kit.Count("[audio] play splashClip"));
        Assert.Equal(1, Kit.Count("[audio] play duckClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 14 / Number of Ducky Touches / 1"));
    }

    [Fact]
    public void Page15DraggingAlongTheMegaphoneScrubsTheTalking()
    {
        Reader.Open(15);
        Kit.Run("wait 3", "drag 400 948 800 948 1");
        Assert.True(Kit.Printed("[audio] play feedbackClip") && Kit.Printed("[audio] play talkingClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 15 / Number of Times Dragged / 1"));
    }

    [Fact]
    public void Page16PulledToothPlaysItsClipAndTheDuckWiggles()
    {
        Reader.Open(16);
        Kit.Run("wait 3", "drag 690 1148 690 1048 0.5", "tap 1250 498", "wait 1");
        Assert.True(Kit.Printed("[audio] play stretchClip") && Kit.Printed("[audio] play teethClips1") && Kit.Printed("[audio] play duckClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 16 / Number of Teeth Pulled / 1"));
    }

    [Fact]
    public void Page17RocketPulledBackFarEnoughLaunches()
    {
        Reader.Open(17);
        // A 100-pixel pull must not launch; the 400-pixel pull that follows must launch exactly
        // once.
        Kit.Run("wait 3", "drag 700 748 600 748 0.5", "wait 2");
        Assert.False(Kit.Printed("[audio] play launchClip"));
        Kit.Run("drag 700 748 300 748 0.5", "wait 2");
        Assert.Equal(1, Kit.Count("[audio] play launchClip"));
        Reader.Leave();
        Assert.True(Kit.Printed("Page 17 / Number of Rocket Launches / 1"));
    }

    [Fact]
    public void Page18TappingABowStrumsItAndTheEndShowsTheLanguage()
    {
        // Kit.Start selects English, so the end panel must show its English child and hide the
        // Japanese one.
        var page = (Page18Controller)Reader.Open(18);
        Kit.Run("wait 3", "tap 400 1100", "wait 1");
        Assert.True(Kit.Printed("[audio] play bowClips0"));
        Assert.True(Kit.Printed("[audio] play chewClip") && Kit.Printed("[audio] play biteClip"));
        Assert.True(page.theEnd.Find("English").gameObject.activeInHierarchy);
        Assert.False(page.theEnd.Find("Japanese").gameObject.activeInHierarchy);
        Reader.Leave();
        Assert.True(Kit.Printed("Page 18 / Number of Chords Played / 1"));
    }

    [Fact]
    public void Page19ShowsTheCreditsOfTheLanguage()
    {
        var page = Reader.Open(19);
        var title = page.transform.Find("holder").Find("header").Find("title").GetComponent<tk2dTextMesh>();
        // The header must match the title node of this language's credits XML; the next check
        // rules out both being empty.
        Assert.Equal(Player.Book.currentLanguagePages[19].creditsXML.SelectSingleNode("child::title").InnerText, title.text);
        Assert.NotEqual("", title.text);
    }
}
