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

    public static void Run(params string[] lines)
    {
        foreach (string line in lines) Player.Run(line);
    }

    public static bool Printed(string text) { return Host.Lines.Any(l => l.Contains(text)); }

    public static int Count(string text) { return Host.Lines.Count(l => l.Contains(text)); }
}
