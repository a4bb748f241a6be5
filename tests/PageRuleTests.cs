/*
 * Checks the character animation and two sprite and physics rules outside the book. It uses a
 * character scene built from an inline XML description, a skew sprite subclass that records the
 * vertices its mesh is given, and a bare olive body stepped by hand. Expected values are worked
 * from the XML's pose numbers and a 100 by 200 sprite.
 */
using UnityEngine;
using Xunit;

// Captures the vertex layout tk2dSkewSprite builds (its mesh is private to the sprite).
public class SkewProbe : tk2dSkewSprite
{
    /// <summary>
    /// Vertices from the latest rebuild, copied so the test reads them as they were at that call.
    /// </summary>
    public Vector3[] last;

    protected override void SetPositions(Vector3[] positions, Vector3[] normals, Vector4[] tangents)
    {
        base.SetPositions(positions, normals, tangents);
        last = (Vector3[])positions.Clone();
    }
}

public class PageRuleTests
{
    /// <summary>
    /// Item a tweens skewX and skewY; item b does not. Poses omit attributes to be filled from
    /// Default.
    /// </summary>
    const string Xml = "<character><library>" +
        "<item name=\"a\" properties=\"x,y,rotation,skewX,skewY\"/><item name=\"b\" properties=\"x,y,rotation\"/></library><poses>" +
        "<pose name=\"Default\"><sprite name=\"a\" item=\"a\" x=\"100\" y=\"50\" rotation=\"10\" scaleX=\"2\" alpha=\"0.5\"/><sprite name=\"b\" item=\"b\" x=\"0\"/></pose>" +
        "<pose name=\"Moved\"><sprite name=\"a\" item=\"a\" y=\"80\"/><sprite name=\"b\" item=\"b\" x=\"300\" skewX=\"10\" skewY=\"20\" rotation=\"5\"/></pose>" +
        "<pose name=\"Skewed\"><sprite name=\"a\" item=\"a\" skewX=\"10\" skewY=\"20\" rotation=\"5\"/><sprite name=\"b\" item=\"b\" x=\"500\"/></pose>" +
        "<pose name=\"Turned\"><sprite name=\"a\" item=\"a\" skewX=\"45\" skewY=\"45\" rotation=\"45\"/><sprite name=\"b\" item=\"b\"/></pose>" +
        "</poses><sequences>" +
        "<sequence name=\"Idle\" loop=\"true\"><pose name=\"Default\" time=\"1\"/></sequence>" +
        "<sequence name=\"Walk\" loop=\"true\" startPose=\"Moved\"><pose name=\"Moved\" time=\"0.5\"/><pose name=\"Skewed\" time=\"0.5\"/></sequence>" +
        "<sequence name=\"Once\" nextSequence=\"Idle\"><pose name=\"Moved\" time=\"0.25\" easeType=\"EaseInQuad\" onComplete=\"Done\"/><pose name=\"Default\" time=\"0.5\"/></sequence>" +
        "<sequence name=\"Back\" startPose=\"Turned\"><pose name=\"Turned\" time=\"1\"/></sequence>" +
        "</sequences></character>";

    /// <summary>
    /// Resets the host, then registers a scene that builds the character from Xml on a two-sprite
    /// 100 by 200 collection. Loads it and returns the component the closure captured.
    /// </summary>
    static SpiffyAnimation Character()
    {
        Host.Reset();
        SpiffyAnimation sa = null;
        Host.RegisterScene("Character", () =>
        {
            sa = new GameObject("character").AddComponent<SpiffyAnimation>();
            sa.characterXML = new TextAsset(Xml);
            sa.spriteCollectionData = tk2dSpriteCollectionData.Create("c", new[] { "a", "b" }, 100, 200);
            sa.spriteCollectionDataObjects = new tk2dSpriteCollectionData[0];
        });
        Host.LoadScene("Character");
        return sa;
    }

    [Fact]
    public void ConfigFillsPosesFromTheDefaultPoseAndFlipsYAndRotation()
    {
        var poses = Character().poses;
        var a = poses["Moved"].spriteAppearances["a"];
        // Moved gives a only y 80, so x 100, rotation 10, scaleX 2 and alpha 0.5 come from Default
        // and scaleY defaults to 1. Y and rotation come out negated.
        Assert.Equal((100f, -80f, -10f, 2f, 1f, 0.5f), (a.x, a.y, a.rotation, a.scaleX, a.scaleY, a.alpha));
        var b = poses["Default"].spriteAppearances["b"];
        Assert.Equal((0f, 0f, 1f, 1f, 1), (b.y, b.rotation, b.scaleY, b.alpha, b.visible));
    }

    [Fact]
    public void ConfigTurnsTweenedTwoAxisSkewIntoRotation()
    {
        var poses = Character().poses;
        var skewed = poses["Skewed"].spriteAppearances["a"];
        // From rotation 5, skewX 10 and skewY 20, item a ends at rotation -25, which is -(5 + 20),
        // with skewX -10 and skewY 0.
        Assert.Equal((-25f, -10f, 0f), (skewed.rotation, skewed.skewX, skewed.skewY));
        // 45/45 skew encoding a quarter turn: the skews are dropped and the rotation kept.
        var turned = poses["Turned"].spriteAppearances["a"];
        Assert.Equal((-45f, 0f, 0f), (turned.rotation, turned.skewX, turned.skewY));
        // An item that does not tween skew keeps both skews.
        var kept = poses["Moved"].spriteAppearances["b"];
        // For b, rotation 5 and skewY 20 come out negated, while skewX 10 is kept as given.
        Assert.Equal((-5f, 10f, -20f), (kept.rotation, kept.skewX, kept.skewY));
    }

    [Fact]
    public void ConfigSequencesSumTimesAndLoopingOnesStartAtTheirLastPose()
    {
        var seq = Character().sequences;
        // Walk names Moved as its start but, looping, starts at its last pose Skewed; its duration
        // is 0.5 + 0.5. Once has no startPose, starts at its last pose Default and lasts 0.25 +
        // 0.5. Back keeps its given start.
        Assert.Equal(("Skewed", 1f, true), (seq["Walk"].startPose, seq["Walk"].duration, seq["Walk"].loop));
        Assert.Equal(("Default", 0.75f, "Idle", false), (seq["Once"].startPose, seq["Once"].duration, seq["Once"].nextSequence, seq["Once"].loop));
        Assert.Equal(("EaseInQuad", "Done", (string)null), (seq["Once"].sequencePoses[0].easeType, seq["Once"].sequencePoses[0].onComplete, seq["Once"].sequencePoses[1].easeType));
        Assert.Equal("Turned", seq["Back"].startPose);
    }

    [Fact]
    public void SnapToSequenceTimeWrapsIntoTheSequenceAndEasesTowardTheNextPose()
    {
        var sa = Character();
        var b = sa.spiffySprites["b"].appearance;
        // Walk holds Moved (b.x 300) for 0.5 s, then Skewed (500). At 0.75 s it is halfway from
        // 300 to 500, giving 400; 1.75 wraps to the same time.
        sa.SnapToSequenceTime("Walk", 0.75f);
        Assert.Equal(400f, b.x, 3);
        sa.SnapToSequenceTime("Walk", 1.75f);
        Assert.Equal(400f, b.x, 3);
        // -0.75 wraps to 0.25, halfway into Moved from Default's x 0, so 150.
        sa.SnapToSequenceTime("Walk", -0.75f);
        Assert.Equal(150f, b.x, 3);
        sa.SnapToSequenceTime("Walk", 1f);
        // At exactly 1 the sequence has reached Skewed's 500.
        Assert.Equal(500f, b.x, 3);
        Assert.Equal("Walk", sa.currentSequence.name);
        // The first pose eases in from Default: half its time is a quarter of the way.
        sa.SnapToSequenceTime("Once", 0.125f);
        Assert.Equal(75f, b.x, 3);
    }

    [Fact]
    public void SkewSpriteSlantsOneAxisAboutItsOffsetAndBlendsTheLayouts()
    {
        Host.Reset();
        var coll = tk2dSpriteCollectionData.Create("c", new[] { "s" }, 100, 200);
        var s = tk2dBaseSprite.AddComponent<SkewProbe>(new GameObject("skew"), coll, 0);
        // Vertices: 0 (-50,-100), 1 (50,-100), 2 (-50,100), 3 (50,100).
        s.offsetY = 100;
        s.offsetX = -50;
        s.SetCurrentSkewPositions(new SpiffySpriteAppearance { skewX = 30 });
        s.SetTargetSkewPositions(new SpiffySpriteAppearance { skewY = 30 });
        s.skewProgress = 0;
        s.RebuildMesh();
        // At progress 0 only the current skewX 30 counts: the bottom row stays and the top row
        // swings 30° about it, keeping the 200 height. Vertex 3 gets x 50 + 200·sin30 = 150 and y
        // -100 + 200·cos30 ≈ 73.205.
        AssertNear(new Vector3(50, -100, 0), s.last[1]);
        AssertNear(new Vector3(150, 73.205f, 0), s.last[3]);
        s.skewProgress = 1;
        s.RebuildMesh();
        // At progress 1 only skewY 30 counts: the left column stays and vertex 3 swings about it,
        // keeping the 100 width. It moves to x -50 + 100·cos30 ≈ 36.603 and y 100 + 100·sin30 =
        // 150.
        AssertNear(new Vector3(-50, 100, 0), s.last[2]);
        AssertNear(new Vector3(36.603f, 150, 0), s.last[3]);
        // Skewed on both axes the layout is only scaled; halfway blends the two layouts.
        s.SetTargetSkewPositions(new SpiffySpriteAppearance { skewX = 30, skewY = 30, scaleX = 2 });
        s.skewProgress = 0.5f;
        s.RebuildMesh();
        // The target layout only doubles x, putting vertex 3 at (100, 100); halfway from (150,
        // 73.205) that gives (125, 86.603).
        AssertNear(new Vector3(125, 86.603f, 0), s.last[3]);
    }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
    }

    [Fact]
    public void OliveWrapsOnlyWhenMovingOutPastAnEdgeAndCapsItsSpeed()
    {
        Host.Reset();
        var go = new GameObject("olive");
        var body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        go.AddComponent<Olive>();
        // Each x is set directly and one zero-length step is run. 1650 comes back as -50 and -150
        // as 1550, each shifted by 1700, while 1599, -90 and 1550 are kept.
        float[] moves = { 1599, 1650, -90, -150, 1550 };
        float[] after = { 1599, -50, -90, 1550, 1550 };
        for (int i = 0; i < moves.Length; i++)
        {
            go.transform.localPosition = new Vector3(moves[i], 0, 0);
            Host.Step(0);
            Assert.Equal(after[i], go.transform.localPosition.x, 3);
        }
        // A speed of 5000, from (3000, 4000), must be cut to 2500.
        body.velocity = new Vector3(3000, 4000, 0);
        Host.Step(0);
        Assert.Equal(2500f, body.velocity.magnitude, 1);
    }
}
