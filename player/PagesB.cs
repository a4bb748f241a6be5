// Page scenes 10..19: each page root with the fields, prefabs and hot spots its scene would hold.
using UnityEngine;

public static partial class PageKit
{
    // Page 10: the alligator rocking on the rain cloud's puddle.
    static void Page10()
    {
        var c = Page<Page10Controller>(10);
        c.rainDropPrefab = RainDropPrefab();
        c.rainRipplePrefab = RainRipplePrefab();
        c.interactionBounds = new[] { Over(10, "alligator", 100) };
        Finish(c);
    }

    // Page 11: the face that blows on a leftward swipe.
    static void Page11()
    {
        var c = Page<Page11Controller>(11);
        c.rainDropPrefab = RainDropPrefab();
        c.rainRipplePrefab = RainRipplePrefab();
        c.interactionBounds = new[] { Over(11, "face", 50) };
        Finish(c);
    }

    // Page 12: the lid, dragged down while open (0), tapped while closed (1).
    static void Page12()
    {
        var c = Page<Page12Controller>(12);
        c.interactionBounds = new[] { R(468, 900, 600, 300), Over(12, "lid", 60) };
        Finish(c);
    }

    // Page 13: the tongue, reaching left from its root at (560, 1048).
    static void Page13()
    {
        var c = Page<Page13Controller>(13);
        c.rainDropPrefab = RainDropPrefab();
        c.interactionBounds = new[] { R(300, 968, 280, 160) };
        Finish(c);
    }

    // Page 14: the water (0) and the duck (1), with the left and right splashes.
    static void Page14()
    {
        var c = Page<Page14Controller>(14);
        c.rainDropPrefab = RainDropPrefab();
        c.leftSplashPrefab = Prefab(Animated("leftSplash", null, 0, 0, 6, 1, 200, 200));
        c.rightSplashPrefab = Prefab(Animated("rightSplash", null, 0, 0, 6, 1, 200, 200));
        c.interactionBounds = new[] { Over(14, "water"), Over(14, "duck", 40) };
        Finish(c);
    }

    // Page 15: the megaphone, scrubbed along its length; sound waves leave its mouth.
    static void Page15()
    {
        var c = Page<Page15Controller>(15);
        c.rainDropPrefab = RainDropPrefab();
        c.soundWavePrefab = Prefab(Sprite("soundWave", null, 0, 0, 120, 160).gameObject);
        c.interactionBounds = new[] { Over(15, "megaphonefg", 20) };
        Finish(c);
    }

    // Page 16: the duck (0) and teeth 1..4 (1..4), one clip a tooth.
    static void Page16()
    {
        var c = Page<Page16Controller>(16);
        c.rainDropPrefab = RainDropPrefab();
        var b = new Rect[5];
        b[0] = Over(16, "duck", 40);
        for (int i = 1; i < b.Length; i++) b[i] = Over(16, "tooth" + i, 20);
        c.interactionBounds = b;
        Finish(c, b.Length - 1);
    }

    // Page 17: the rocket where FlyIn brings it (the character's (-250, 700) moved by (950, -600)).
    static void Page17()
    {
        var c = Page<Page17Controller>(17);
        c.interactionBounds = new[] { R(500, 598, 400, 300) };
        Finish(c);
    }

    // Page 18: three bows (collider two levels under the root) and "The End".
    static void Page18()
    {
        var c = Page<Page18Controller>(18);
        c.bowPrefabs = new GameObject[3];
        for (int i = 0; i < c.bowPrefabs.Length; i++)
        {
            var bow = Go("bow" + (i + 1), null);
            var s = Sprite("bowSprite" + (i + 1), Go("strings", bow.transform).transform, 0, 0, 200, 200);
            Box(s.gameObject, 200, 200);
            c.bowPrefabs[i] = Prefab(bow);
        }
        var end = Go("theEnd", c.pageElements, 768, 250, -1);
        Text("English", end.transform, 0, 0, "The End");
        Text("Japanese", end.transform, 0, 0, "おしまい");
        Text("Chinese", end.transform, 0, 0, "完");
        c.theEnd = end.transform;
        Finish(c, c.bowPrefabs.Length);
    }

    // Page 19: the credits; Page19Controller fills the text meshes from the config.
    static readonly string[] CreditNames = { "credits", "inspirationHeader", "inspirationName1", "inspirationName2",
        "writtenHeader", "writtenName", "musicHeader", "musicName", "animationHeader", "animationName1",
        "animationName2", "animationName3", "developmentHeader", "developmentName", "narrationHeader",
        "narrationName", "managementHeader", "managementName1", "managementName2" };

    static void Page19()
    {
        var c = Page<Page19Controller>(19);
        var holder = Go("holder", c.transform);
        Sprite("credits", holder.transform, 768, 900, 1200, 1200);
        var header = Go("header", holder.transform, 0, 1650);
        Text("title", header.transform, 768, 250);
        Sprite("willis", header.transform, 768, 0, 400, 300).transform.localScale = new Vector3(0.8f, 0.8f, 1);
        var list = Go("creditsList", holder.transform, 300, 1400);
        for (int i = 0; i < CreditNames.Length; i++) Text(CreditNames[i], list.transform, 0, -60 * i);
        Finish(c);
    }
}
