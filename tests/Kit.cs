using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the player as a user does: a fresh engine, a prefs file of its own, input lines.
static class Kit
{
    public static string NewPrefs()
    {
        string path = Path.Combine(Path.GetTempPath(), "book-prefs-" + Path.GetRandomFileName());
        return path;
    }

    public static void Start(string scene = "Splash", int width = 1536, int height = 2048, string prefs = null)
    {
        LanguageMenu.selectedLanguage = SystemLanguage.English;
        Player.Start(scene, width, height, prefs ?? NewPrefs());
    }

    // From the splash to the title page, with the white splash gone.
    public static BookController Book(int width = 1536, int height = 2048, string prefs = null)
    {
        Start("Splash", width, height, prefs);
        Run("wait 9");
        Assert.Equal(0, Player.Book.currentPageIndex);
        return Player.Book;
    }

    // From the title page to page 1 by "Read to me" or "Read by myself".
    public static BookController Read(bool readTo = false)
    {
        BookController book = Book();
        Run(readTo ? "tap 768 724" : "tap 768 524", "wait 5");
        Assert.Equal(1, book.currentPageIndex);
        return book;
    }

    public static void Run(params string[] lines)
    {
        foreach (string line in lines) Player.Run(line);
    }

    public static bool Printed(string text) { return Host.Lines.Any(l => l.Contains(text)); }

    public static int Count(string text) { return Host.Lines.Count(l => l.Contains(text)); }

    // Lines containing text printed from index `from` of Host.Lines on.
    public static int CountFrom(int from, string text) { return Host.Lines.Skip(from).Count(l => l.Contains(text)); }

    public static T Find<T>() where T : Object { return (T)Object.FindObjectsOfType(typeof(T)).FirstOrDefault(); }

    // Names of the live page scenes, sorted.
    public static string[] Pages()
    {
        return Object.FindObjectsOfType(typeof(PageController)).Select(p => p.name).OrderBy(n => n).ToArray();
    }

    // The words a page laid out, in reading order.
    public static List<WordButton> Words(PageController page)
    {
        Transform text = page.pageElements.Find("pageText");
        var words = new List<WordButton>();
        for (int i = 0; text.Find("word" + i) != null; i++) words.Add(text.Find("word" + i).GetComponent<WordButton>());
        return words;
    }

    public static Color Colour(WordButton word) { return word.GetComponent<tk2dTextMesh>().color; }

    public static string SpriteName(tk2dBaseSprite s) { return s.Collection.spriteDefinitions[s.spriteId].name; }

    public static void NoErrors() { Assert.Empty(Host.Errors); }
}
