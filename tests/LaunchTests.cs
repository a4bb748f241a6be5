/*
 * Launches from each splash scene and on a tall screen. Checks the splash timing, the load into
 * Main, the book's starting state, and the tall layout's text lines and curl area.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// J1 launch, J2 alternate splash, J31 tall screens.
public class LaunchTests
{
    [Fact]
    public void LaunchPlaysTheLogoThenOpensTheBookAtTheTitlePage()
    {
        Kit.Start();
        Kit.Run("wait 0.5");
        var logo = Kit.Find<SplashAnimation>();
        // Half a second in, the logo's centre piece is still scaling and Main has not loaded.
        Assert.InRange(logo.CuriousCenter.localScale.y, 0.2f, 0.99f);
        Assert.False(Kit.Printed("[scene] load Main"));

        Kit.Run("wait 8.5");
        BookController book = Player.Book;
        Assert.True(Kit.Printed("[scene] load Main"));
        Assert.Equal(new[] { 20, 20, 20 }, new[] { book.englishPages.Count, book.japanesePages.Count, book.chinesePages.Count });
        Assert.Equal(0, book.currentPageIndex);
        Assert.IsType<Page0Controller>(book.currentPageController);
        // Uses == so Unity's destroyed-object equality counts the destroyed splash as null.
        Assert.True(book.splash == null);
        Assert.Equal("English", PlayerPrefs.GetString("language", ""));
        Assert.Equal(1, Kit.Count("[analytics] session start"));
        Kit.NoErrors();
    }

    [Fact]
    public void AlternateSplashFadesAfterItsDelayThenLoadsMain()
    {
        Kit.Start("SplashScreen");
        var sprite = Kit.Find<SplashScreen>().GetComponent<tk2dSprite>();
        Kit.Run("wait 1.9");
        // Opaque until its delay ends; by 2.5 s it is part-faded, Main loads by 3.5 s, and the
        // book is at the title page by 5.5 s.
        Assert.Equal(1f, sprite.color.a);
        Kit.Run("wait 0.6");
        Assert.InRange(sprite.color.a, 0.01f, 0.99f);
        Assert.Null(Player.Book);
        Kit.Run("wait 1");
        Assert.True(Kit.Printed("[scene] load Main"));
        Kit.Run("wait 2");
        Assert.Equal(0, Player.Book.currentPageIndex);
    }

    [Fact]
    public void TallScreenUsesTheTallLayout()
    {
        BookController book = Kit.Book(1536, 2732);
        Assert.True(book.isTallAspect);
        Assert.Equal(0.92f, book.pageTurn.curlPercent);
        Assert.Equal(Vector3.one, book.tipster.transform.localScale);
        // On the tall layout, the title-page button that opens page 1 sits at y 866 instead of
        // 524.
        Kit.Run("tap 768 866", "wait 5");
        Assert.Equal(1, book.currentPageIndex);
        // Counts distinct word heights, one per laid-out line.
        var lines = Kit.Words(book.currentPageController).Select(w => w.transform.localPosition.y).Distinct().Count();
        Assert.Equal(book.englishPages[1].pageLargeCopy.Length, lines);
        Assert.Equal(4, lines);
        // Inside the grown curl area only.
        Kit.Run("tap 1400 120", "wait 5");
        Assert.Equal(2, book.currentPageIndex);
    }
}
