/*
 * Turns a ground scene with the pointer or, when idle, at a steady speed, keeping the flowers'
 * animation, layered sprite rotations, a bouncing sprite group and the music pitch in step with
 * it. RotateGround is the only path for rotation: it adds to groundAngle and maps that total to a
 * time in the "Default" sequence, so every 180 degrees of turn plays that sequence once. Update
 * drives idle turning and music pitch from velocity, while the input methods replace that with the
 * pointer's turn around dragCenter.
 */
using UnityEngine;
using Holoville.HOTween;

public class Page1Controller : PageController
{
    private float velocity;
    /// <summary>
    /// Idle speed in sequences per second: 0.5 × 180 gives 90 degrees per second.
    /// </summary>
    private float targetVelocity = 0.5f;
    float degreesPerSequence = 180;
    private SpiffySpriteGroup groundGroup;
    private SpiffySpriteGroup flowersGroup1;
    private SpiffySpriteGroup flowersGroup2;
    private SpiffySpriteGroup jubitronGroup;

    /// <summary>
    /// Running total of ground turn in degrees; RotateGround derives every layer's pose from it.
    /// </summary>
    private float groundAngle = 1.0f;
    private float lastAngle;

    private Vector3 dragCenter = new Vector3(768, 0, 0);

    private bool dragging;

    private GameObject jubitronHolder;
    private Sequence bounceSequence;
    private int numScratches;

    public override void Init(BookPage bookPage, BookController controller)
    {
        if(!initialized)
        {
            base.Init(bookPage, controller);

            groundGroup = spiffyAnimation.GetGroup("Ground");
            flowersGroup1 = spiffyAnimation.GetGroup("Flowers FG");
            flowersGroup2 = spiffyAnimation.GetGroup("Flowers BG");
            jubitronGroup = spiffyAnimation.GetGroup("Jubitron");

            // The group's sprites are moved under one holder so the bounce tween moves them
            // together; the holder starts 50 units up.
            jubitronHolder = new GameObject();
            jubitronHolder.name = "jubitronHolder";
            jubitronHolder.transform.parent = spiffyAnimation.transform;
            jubitronHolder.transform.localPosition = Vector3.zero;

            foreach(SpiffySprite jubitronSprite in jubitronGroup.sprites)
            {
                jubitronSprite.transform.parent = jubitronHolder.transform;
            }

            jubitronHolder.transform.localPosition = new Vector3(0, 50, 0);

            SpiffySequenceDef sequenceDef = spiffyAnimation.sequences["Default"];
            // Each half of the bounce lasts an eighth of the sequence, so one down-and-up takes a
            // quarter and the group bounces four times per 180 degrees of ground turn.
            float bounceDuration = sequenceDef.duration / 8;

            SequenceParms seqParms = new SequenceParms().Loops(-1);
            bounceSequence = new Holoville.HOTween.Sequence(seqParms);

            TweenParms tweenParms = new TweenParms();
            tweenParms.Ease(EaseType.EaseInOutQuad);
            tweenParms.Prop("localPosition", Vector3.zero);

            bounceSequence.Append(HOTween.To(jubitronHolder.transform, bounceDuration, tweenParms));

            tweenParms.NewProp("localPosition", new Vector3(0, 50, 0));
            bounceSequence.Append(HOTween.To(jubitronHolder.transform, bounceDuration, tweenParms));

            velocity = targetVelocity;
        }
        else
        {
            base.Init(bookPage, controller);
        }
    
    }
    protected override void ParseInteractions()
    {
        base.ParseInteractions();
        interactionsDictionary.Add("Number of Scratches", numScratches.ToString());
    }
    public override void Reset()
    {
        base.Reset();
        numScratches = 0;
        velocity = targetVelocity;
        // Zeroing the total and rotating by 0 redraws everything at the start of the sequence.
        groundAngle = 0;
        RotateGround(0);
        dragging = false;
    }
    
    public override void Update()
    {
        base.Update();
        if(activated)
        {
            if(spiffyAnimation != null && !dragging)
            {
                RotateGround(velocity * Time.deltaTime * degreesPerSequence);
                // After a drag, velocity closes 5% of its gap to targetVelocity on each frame.
                velocity += (targetVelocity - velocity) * 0.05f;
            }

            if(bookController.currentPageIndex == 0 || bookController.currentPageIndex == 1)
            {
                if(bookController.music)
                {
                    // Pitch follows speed, e.g. velocity 1.0 gives pitch 2; turning backward makes
                    // velocity, and so pitch, negative, clamped to ±3.
                    float pitch = velocity / targetVelocity;
                    pitch = Mathf.Clamp(pitch, -3, 3);

                    bookController.music.pitch = pitch;
                }
            }
        }
    }
    
    public override void ParseInput()
    {
        base.ParseInput();
    }
    
    public override void StartInput(Vector3 position)
    {
        base.StartInput(position);

        if(interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position)))
        {
            Vector3 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position) - dragCenter;
            dragging = true;
            // Zero velocity on press holds the ground still until the pointer moves.
            velocity = 0;

            lastAngle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg;

            numScratches++;
            interacted = true;
        }
    }
    public override void ContinueInput(Vector3 position)
    {
        base.ContinueInput(position);

        if(dragging)
        {
            Vector3 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position) - dragCenter;
            float angle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg;
            float angleDelta = angle - lastAngle;
            // This local hides the field; velocity moves 25% toward delta / 3, e.g. a 6 degree
            // move from rest gives a target of 2, velocity 0.5 and pitch 1.
            float targetVelocity = angleDelta / 3.0f;
            velocity += (targetVelocity - velocity) * 0.25f;

            RotateGround(angleDelta);

            lastAngle = angle;
        }
    }
    public override void StopInput(Vector3 position)
    {
        base.StopInput(position);

        if(dragging)
        {
            dragging = false;
        }
    }

    void RotateGround(float angle)
    {
        groundAngle += angle;

        // At a total of 90 degrees the sequence snaps to half its duration; negative totals give
        // negative times.
        float flowersAnimationTime = spiffyAnimation.sequences["Default"].duration * (groundAngle / degreesPerSequence);
        spiffyAnimation.SnapToSequenceTime("Default", flowersAnimationTime);

        foreach(SpiffySprite sprite in groundGroup.sprites)
        {
            // The added rotations use the total angle, not this step: ground layers get half of
            // it, front flowers 0.45 and back flowers 0.4, so the layers turn at different rates.
            sprite.appearance.rotation += groundAngle * 0.5f;
        }

        foreach(SpiffySprite sprite in flowersGroup1.sprites)
        {
            sprite.appearance.rotation += groundAngle * 0.5f * 0.9f;
        }

        foreach(SpiffySprite sprite in flowersGroup2.sprites)
        {
            sprite.appearance.rotation += groundAngle * 0.5f * 0.8f;
        }

        spiffyAnimation.RenderSprites();

        float jubitronAnimationTime = flowersAnimationTime;
        // A backward turn gives a negative time; adding whole bounce cycles keeps the same bounce
        // phase at a non-negative time.
        while(jubitronAnimationTime < 0)
            jubitronAnimationTime += bounceSequence.duration;

        bounceSequence.GoTo(jubitronAnimationTime);
    }
}
