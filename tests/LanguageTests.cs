/*
 * Drives the title page's language menu and the splash through the player, then checks the static
 * LanguageMenu selection, the saved "language" preference and which page set the book reads. One
 * test reuses a single prefs path across two launches to show a choice survives a restart. The
 * SetLanguage theory calls the method directly and resets the selection afterwards.
 */
using UnityEngine;
using Xunit;

// J3 and the language rules: restoring, the clamp to three languages, the Chinese pages.
public class LanguageTests
{
    [Fact]
    public void ChosenLanguageSwitchesTheTitleAndIsRestoredOnTheNextLaunch()
    {
        // One prefs file is shared by both launches below, so the second launch sees what the
        // first saved.
        string prefs = Kit.NewPrefs();
        BookController book = Kit.Book(prefs: prefs);
        var title = (Page0Controller)book.currentPageController;
        Kit.Run("tap 1368 1584", "wait 1");
        Assert.True(title.languageMenu.chineseButton.gameObject.activeInHierarchy);
        // The previous tap opened the menu; this one picks Japanese. The girl-robot art is still
        // shrunk below 0.9 at 0.3 s, and the read-to sprite shows its Japanese name only a second
        // later.
        Kit.Run("tap 1368 1714", "wait 0.3");
        Assert.Equal(SystemLanguage.Japanese, LanguageMenu.selectedLanguage);
        Assert.True(title.langGirlRobot.transform.localScale.x < 0.9f);
        Kit.Run("wait 1");
        Assert.Equal("read_to_me_japanese", Kit.SpriteName(title.langReadTo));
        Assert.Equal(Vector3.one, title.langReadTo.transform.localScale);
        Assert.False(title.languageMenu.englishButton.gameObject.activeInHierarchy);
        Assert.Equal("Japanese", PlayerPrefs.GetString("language", ""));

        // Kit.Book sets the selection to English before relaunching, so Japanese here can only
        // come from the saved value.
        Kit.Book(prefs: prefs);
        Assert.Equal(SystemLanguage.Japanese, LanguageMenu.selectedLanguage);
        Kit.Run("tap 768 524", "wait 5");
        Assert.Equal(Player.Book.japanesePages[1].pageCopy[0], Kit.Words(Player.Book.currentPageController)[0].GetComponent<tk2dTextMesh>().text);
    }

    [Fact]
    public void ChoosingChineseReadsTheChinesePages()
    {
        BookController book = Kit.Book();
        Kit.Run("tap 1368 1584", "wait 1", "tap 1368 1844", "wait 2", "tap 768 524", "wait 5");
        Assert.Same(book.chinesePages, book.currentLanguagePages);
        Kit.Run("tap 150 1970", "tap 50 50", "wait 1");
        Assert.True(Kit.Printed("[audio] play 阿湯轉動綠色的小山"));
        Assert.Equal(book.chinesePages[1].tipCopy, book.tipster.tipText.text);
    }

    // Launch with a saved name (or none) on a device language: what the splash restores and saves (the clamp: below).
    [Theory]
    [InlineData("Japanese", SystemLanguage.English, SystemLanguage.Japanese)]
    [InlineData(null, SystemLanguage.Chinese, SystemLanguage.Chinese)]
    public void LaunchRestoresTheSavedLanguageElseTheDevices(string saved, SystemLanguage device, SystemLanguage chosen)
    {
        Kit.Start();
        Host.SystemLanguage = device;
        // Written after Start but before the first wait, so the splash finds it when it runs. With
        // null, the fresh prefs file has no key and the device language decides.
        if (saved != null) PlayerPrefs.SetString("language", saved);
        Kit.Run("wait 5");
        Assert.Equal(chosen, LanguageMenu.selectedLanguage);
        Assert.Equal(chosen.ToString(), PlayerPrefs.GetString("language", ""));
    }

    [Theory]
    [InlineData(SystemLanguage.English, SystemLanguage.Chinese, true, SystemLanguage.Chinese)]
    [InlineData(SystemLanguage.Japanese, SystemLanguage.Japanese, false, SystemLanguage.Japanese)]
    [InlineData(SystemLanguage.English, SystemLanguage.French, true, SystemLanguage.English)]
    public void SetLanguageClampsAndTellsWhetherTheRequestDiffered(SystemLanguage from, SystemLanguage asked, bool changed, SystemLanguage selected)
    {
        LanguageMenu.selectedLanguage = from;
        // French is not one of the three languages, so the selection stays English, yet the call
        // returns true because the request differed from the current selection.
        Assert.Equal(changed, LanguageMenu.SetLanguage(asked));
        Assert.Equal(selected, LanguageMenu.selectedLanguage);
        // The selection is static, so it is put back for the tests that follow.
        LanguageMenu.selectedLanguage = SystemLanguage.English;
    }
}
