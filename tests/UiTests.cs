/*
 * Drives the app's UI through a test kit: Kit.Start or Kit.Book loads a scene, Kit.Run feeds
 * scripted taps, drags and waits in screen pixels, and the assertions then read component state,
 * printed host lines and Player.Status. The job tests play whole user flows through the parent
 * gate, More Apps panel, privacy text and animation debugger. The rule tests pin edges such as the
 * age range, knob angle wrapping, offline loading, platform links and slim screen layout. Host
 * settings are changed before the tap that opens a panel, so the panel is built under them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// J32 parent gate, J33 more apps, J34 privacy text, J35 animation debugger, and their rules.
public class UiTests
{
    // ---- jobs ----

    [Fact]
    public void ParentGateKnobsSpellABirthYearThatShowsTheBuyButtonForAdults()
    {
        Kit.Start("ParentGate");
        var gate = Kit.Find<ParentGate>();
        // Before any knob turns, the gate shows the English ask sprite and keeps the buy button
        // hidden.
        Assert.Equal("parent_ask_english", Kit.SpriteName(gate.ask));
        Assert.False(gate.callToAction.activeInHierarchy);
        // 1990: one, nine, nine, zero.
        Kit.Run("drag 478 1024 478 1257", "drag 678 1024 678 1329", "drag 878 1024 878 1329", "drag 1078 1024 1078 1309");
        Assert.Equal("1990", string.Concat(gate.knobs.Select(k => k.text.text)));
        Assert.True(gate.callToAction.activeInHierarchy);
        // The status line ends with a summary of the spelled year and whether buy was shown.
        Assert.EndsWith("year=1990 buy=shown", Player.Status());
    }

    [Fact]
    public void MoreAppsShowsTheOtherAppsBlocksInputAndOpensLinks()
    {
        BookController book = Kit.Book();
        var info = Kit.Find<InfoMenu>();
        // The tap at 120 100 opens More Apps. The two-second wait lets the panel finish building
        // its three cards.
        Kit.Run("tap 120 100", "wait 2");
        var panel = Kit.Find<CuriousMoreApps>();
        Assert.True(info.blocker.enabled);
        Assert.Equal(3, panel.Content.childCount);
        // A page tap while the panel is open must be swallowed by the blocker: the page stays at 0
        // and no Title analytics event prints.
        Kit.Run("tap 768 524");
        Assert.Equal(0, book.currentPageIndex);
        Assert.False(Kit.Printed("[analytics] event Title"));

        // This taps the first card, swipes to the next and taps it, then taps the two side links.
        // The four URLs must print in that order.
        Kit.Run("tap 768 1223", "drag 1000 1223 600 1223 0.3", "wait 1", "tap 768 1223", "tap 128 350", "tap 1152 350");
        // Only host lines with the six-character "[url] " prefix are kept, and Substring(6) strips
        // that prefix.
        Assert.Equal(new[] { "https://store.example/android/counting_garden", "https://store.example/android/sea_songs",
            "https://social.example/studio", "https://www.studio.example/apps" },
            Host.Lines.Where(l => l.StartsWith("[url] ")).Select(l => l.Substring(6)));

        Kit.Run("tap 1436 1948", "wait 1");
        // Unity's overloaded == makes a destroyed object equal null, so this checks that Close
        // destroyed the panel.
        Assert.True(panel == null);
        Assert.False(info.blocker.enabled);
        // Once the blocker is off, the same page tap turns the book to page 1.
        Kit.Run("tap 768 524", "wait 5");
        Assert.Equal(1, book.currentPageIndex);
        Kit.NoErrors();
    }

    [Fact]
    public void PrivacyButtonTogglesTheTextViewAndItsBlocker()
    {
        BookController book = Kit.Book();
        var view = Kit.Find<NativeTextView>();
        Kit.Run("tap 360 100");
        Assert.True(view.isShowing);
        Assert.True(view.blocker.enabled);
        Kit.Run("tap 768 524", "wait 1");
        Assert.Equal(0, book.currentPageIndex);
        // A second tap on the privacy button hides the view and drops its blocker again.
        Kit.Run("tap 360 100");
        Assert.False(view.isShowing);
        Assert.False(view.blocker.enabled);
    }

    [Fact]
    public void DebuggerMenusStartSequencesHideGroupsPauseAndScale()
    {
        Kit.Start("Debugger");
        Kit.Run("wait 0.5");
        var character = Kit.Find<SpiffyAnimationDebugger>().GetComponent<SpiffyAnimation>();
        var names = character.sequences.Keys.ToList();
        // This picks the last sequence that is not already playing, so selecting it must visibly
        // change currentSequence.
        int pick = names.FindLastIndex(n => n != character.currentSequence.name);
        // Menus: Poses, Sequences, Groups, Controls (GUI scaled 2x; rows 70 px apart from y 1838 down).
        Kit.Run("tap 480 1908", "tap 480 " + (1838 - 70 * pick));
        Assert.Equal(names[pick], character.currentSequence.name);

        // The snapshot joins every sprite's position, rotation and scale, so any movement changes
        // the string.
        Func<string> pose = () => string.Concat(character.spiffySprites.Values.Select(s => s.transform.localPosition + "" + s.transform.localRotation + s.transform.localScale));
        Kit.Run("tap 1080 1908", "wait 0.1");
        string held = pose();
        Kit.Run("wait 0.3");
        // After the Controls tap, the pose is unchanged over 0.3 s, showing that playback is held.
        // The 1838 row then lets it move again.
        Assert.Equal(held, pose());
        Kit.Run("tap 1080 1838", "wait 0.3");
        Assert.NotEqual(held, pose());

        Kit.Run("tap 1017 1768");
        Assert.Equal(0.5f, character.transform.localScale.x);
        // Each 1143 tap doubles the scale, so two taps take it from 0.5 to 1 to 2.
        Kit.Run("tap 1143 1768", "tap 1143 1768");
        Assert.Equal(2f, character.transform.localScale.x);

        var group = character.groups.Values.First();
        // Groups menu: the 765 row hides the first group's sprites, and the 675 row shows them
        // again.
        Kit.Run("tap 700 1908", "tap 765 1838");
        Assert.False(group.sprites[0].gameObject.activeInHierarchy);
        Kit.Run("tap 675 1838");
        Assert.True(group.sprites[0].gameObject.activeInHierarchy);

        // A pose button shows that pose and holds it.
        Kit.Run("tap 180 1908", "tap 180 1768", "wait 0.3");
        var sway = character.poses["Sway"].spriteAppearances;
        Assert.All(character.spiffySprites, s => Assert.Equal((sway[s.Key].x, sway[s.Key].rotation), (s.Value.appearance.x, s.Value.appearance.rotation)));
    }

    // ---- rules ----

    [Theory]
    [InlineData(17, false)]
    [InlineData(18, true)]
    [InlineData(99, true)]
    [InlineData(100, false)]
    public void BuyShowsOnlyFromEighteenToNinetyNine(int age, bool shown)
    {
        Kit.Start("ParentGate");
        var gate = Kit.Find<ParentGate>();
        // For the given age, the birth year is this year minus that age, padded to four digits.
        // Subtracting '0' from each character sets the knob digit directly, bypassing drags.
        string year = (DateTime.Now.Year - age).ToString("0000");
        for (int i = 0; i < 4; i++) gate.knobs[i].num = year[i] - '0';
        // One frame lets the gate re-evaluate the age from the knob numbers.
        Player.Frames(1);
        // 18 and 99 show buy while 17 and 100 do not, so both bounds are inclusive.
        Assert.Equal(shown, gate.callToAction.activeInHierarchy);
    }

    // Beyond the job's drags: a press left of the centre turns the dial against the drag; a turn below 0 degrees wraps.
    [Theory]
    [InlineData("drag 458 1024 458 1257", "8")]
    [InlineData("drag 478 1024 478 604", "2")]
    public void KnobAngleGivesTheDigit(string drag, string digit)
    {
        Kit.Start("ParentGate");
        // At x 458, left of the 478 centre, the downward drag that gives one elsewhere gives 8.
        // The upward drag to 604 goes below 0 degrees and wraps to 2.
        Kit.Run(drag);
        Assert.Equal(digit, Kit.Find<ParentGate>().knobs[0].text.text);
    }

    // Another game's name: this one's card is skipped in the middle of the list, colours come from the manifest.
    [Fact]
    public void MoreAppsSkipsTheNamedGameAndTakesEachCardsColours()
    {
        Kit.Book();
        // The name is set before the panel opens, so that game's card is left out of the list.
        CuriousMoreApps_Init.instance.CurrentGameName = "Counting Garden";
        Kit.Run("tap 120 100", "wait 3", "tap 768 1223");
        Assert.True(Kit.Printed("[url] https://store.example/android/picture_book"));
        var panel = Kit.Find<CuriousMoreApps>();
        Kit.Run("drag 1000 1223 600 1223 0.3", "wait 3", "tap 768 1223");
        Assert.Equal(new Color(40 / 255f, 120 / 255f, 220 / 255f), panel.BG.color, new ColorNear());
        Assert.Equal(new Color(20 / 255f, 90 / 255f, 190 / 255f), panel.FG.color, new ColorNear());
        Assert.True(Kit.Printed("[url] https://store.example/android/sea_songs"));
    }

    // Offline: the loader goes away, no card is made and Close still removes the panel.
    [Fact]
    public void MoreAppsOfflineHidesTheLoaderAndStillCloses()
    {
        Kit.Book();
        var info = Kit.Find<InfoMenu>();
        // A missing folder stands for being offline when the manifest loads.
        Host.MoreAppsRoot = System.IO.Path.Combine(Player.Root, "no-such-folder");
        Kit.Run("tap 120 100", "wait 2");
        var panel = Kit.Find<CuriousMoreApps>();
        // A zero scale is how the loader is hidden.
        Assert.Equal(Vector3.zero, panel.Loader.transform.localScale);
        Assert.Equal(0, panel.Content.childCount);
        Kit.NoErrors();
        Kit.Run("tap 1436 1948", "wait 1");
        Assert.True(panel == null);
        Assert.False(info.blocker.enabled);
    }

    [Fact]
    public void MoreAppsOnAnIPhoneOpensTheIosLink()
    {
        Kit.Book();
        // On this platform the card opens its iOS store link instead of the Android one.
        Host.Platform = RuntimePlatform.IPhonePlayer;
        Kit.Run("tap 120 100", "wait 2", "tap 768 1223");
        Assert.True(Kit.Printed("[url] https://store.example/ios/counting_garden"));
    }

    [Theory]
    [InlineData(1536, 2048, false)]
    [InlineData(1536, 2732, true)]
    [InlineData(1200, 1920, true)]
    public void SlimScreensGetTheSlimCardLayout(int w, int h, bool slim)
    {
        Kit.Book(w, h);
        Kit.Run("tap 120 100", "wait 2");
        var panel = Kit.Find<CuriousMoreApps>();
        // Height over width is 1.33 for 1536x2048, but 1.78 and 1.6 for the others. The taller
        // ratios switch on HotSwap[1] and move Content down to -925.
        Assert.Equal(slim, panel.HotSwap[1].activeInHierarchy);
        Assert.Equal(slim ? -925f : -825f, panel.Content.anchoredPosition.y);
    }

    class ColorNear : System.Collections.Generic.IEqualityComparer<Color>
    {
        /// <summary>
        /// Channels count as equal when their summed absolute differences stay under 0.02, which
        /// absorbs byte-to-float rounding.
        /// </summary>
        public bool Equals(Color a, Color b) { return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) + Mathf.Abs(a.a - b.a) < 0.02f; }
        /// <summary>
        /// A constant hash makes every pair reach Equals, which a tolerance comparison needs.
        /// </summary>
        public int GetHashCode(Color c) { return 0; }
    }
}
