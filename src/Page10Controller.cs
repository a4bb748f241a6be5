/*
 * Runs a rain scene in which an alligator sprite can be tipped by dragging and otherwise rocks
 * back and forth on a looping tween. Init builds a holder/offsetHolder pair so that turning holder
 * rotates the alligator sprites about the alligator's starting position. Init also fills a fixed
 * pool of ripples that PlayRipples reuses in turn while raining is true. A press pauses the
 * rocking, ContinueInput steers holder, and release tweens it back before StartBobbing resumes the
 * loop. Update turns holder's angle into the alligator clip's frame rate and into a reach volume
 * that SetVolume applies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class Page10Controller : PageController
{
    public AudioClip reachClip;
    private AudioSource reachSource;
    private bool canPlayReach = false;

    public RainDrop rainDropPrefab;
    public RainRipple rainRipplePrefab;

    /// <summary>
    /// Fixed pool filled in Init and reused round robin by PlayRipples; at one ripple per
    /// rippleRate (0.05 s), each of the 40 instances is replayed every 2 s.
    /// </summary>
    private RainRipple[] ripplePool = new RainRipple[40];
    /// <summary>
    /// Area in the page's local space where ripples are placed at random; AdjustForAspect moves its
    /// y in place.
    /// </summary>
    private Rect rippleRect = new Rect(350, 540, 800, 100);
    private float rippleRate = 0.05f;
    private SpiffySprite cloud;
    private RainCloud rainCloud;
    private int rippleIndex = 0;
    private bool raining = false;

    private GameObject holder;
    private GameObject offsetHolder;
    private bool dragging = false;

    private float startAngle;

    private SpiffySprite alligator;
    private SpiffySprite alligatorAnimation;

    private float gravityFactor = 1000;

    /// <summary>
    /// Pivot for pointer angles; Init replaces this starting value with the alligator's world
    /// position.
    /// </summary>
    private Vector3 rotationPoint = new Vector3(727, 1077, 0);
    /// <summary>
    /// Limits in degrees that RotateAlligator clamps holder's drag rotation to.
    /// </summary>
    private float maxAngle = 33;
    private float minAngle = -15;

    private Sequence bobSequence;

    /// <summary>
    /// Last rotation worked out from a drag above the pivot; drags below the pivot keep easing
    /// toward it.
    /// </summary>
    private Quaternion targetRotation = Quaternion.identity;

    private AudioSource rainSource;
    public AudioClip rainClip;

    private float targetAngle;
    /// <summary>
    /// Holder's angle, folded to -180..180, when the drag began; RotateAlligator adds the eased
    /// drag offset to it.
    /// </summary>
    private float startHolderAngle;

    /// <summary>
    /// Set on each Update from holder's angle, but it reaches reachSource only when SetVolume runs.
    /// </summary>
    private float reachVolume;
    private int numDrags;

    TweenVar dragTween;

    public override void Init(BookPage bookPage, BookController controller)
    {
        if(!initialized)
        {
            base.Init(bookPage, controller);
            dragTween = new TweenVar(0.0f, 1.0f, 1.0f, EaseType.EaseOutQuad);

            cloud = spiffyAnimation.spiffySprites["cloud"];
            rainCloud = cloud.gameObject.AddComponent<RainCloud>();
            rainCloud.Init(rainDropPrefab, 100, 0.1f, false, false, pageCamera.GetComponent<Camera>());

            int numRipples = ripplePool.Length;

            for(int i = 0; i < numRipples; i++)
            {
                RainRipple ripple = (RainRipple) Object.Instantiate(rainRipplePrefab);
                ripple.gameObject.layer = gameObject.layer;
                ripple.transform.parent = transform;
                // Ripples wait at (-500, -500) until PlayRipples first moves them into rippleRect.
                ripple.transform.position = new Vector3(-500, -500, 0);
                ripplePool[i] = ripple;
            }

            alligator = spiffyAnimation.spiffySprites["alligator"];
            alligatorAnimation = spiffyAnimation.spiffySprites["alligatoranimation"];

            holder = new GameObject();
            holder.name = "holder";
            holder.transform.parent = spiffyAnimation.transform;
            holder.transform.position = alligator.transform.position;
            // The 5 degree tilt is the starting lean that StartBobbing first swings away from.
            holder.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 5));

            offsetHolder = new GameObject();
            offsetHolder.name = "offsetHolder";
            offsetHolder.transform.parent = spiffyAnimation.transform;
            offsetHolder.transform.localPosition = Vector3.zero;

            // Assigning transform.parent keeps each object's world pose, so the sprites stay put
            // now, while later rotations of holder turn them about holder's position.
            offsetHolder.transform.parent = holder.transform;
            alligator.transform.parent = offsetHolder.transform;
            alligatorAnimation.transform.parent = offsetHolder.transform;

            rotationPoint = alligator.transform.position;

            rainSource = gameObject.AddComponent<AudioSource>();

            reachSource = gameObject.AddComponent<AudioSource>();
            reachSource.clip = reachClip;
            reachSource.loop = true;
            // The reach loop starts silent; its level comes from reachVolume through SetVolume.
            reachSource.volume = 0;


        }
        else
        {
            base.Init(bookPage, controller);
        }
    }

    protected override void AdjustForAspect()
    {
        base.AdjustForAspect();
        if(spiffyAnimation != null)
        {
            // Offsets the ripple area by the animation's vertical position less the native height.
            rippleRect.y += spiffyAnimation.transform.localPosition.y;
            rippleRect.y -= pageCamera.nativeResolutionHeight;
        }
    }


    protected override void ParseInteractions()
    {
        base.ParseInteractions();
        interactionsDictionary.Add("Number of Drags", numDrags.ToString());
    }

    public override void Reset()
    {
        base.Reset();
        numDrags = 0;
        // The string form matches StartCoroutine("PlayRipples") in StartRain; Unity's string
        // StopCoroutine only stops coroutines that were started by name.
        StopCoroutine("PlayRipples");
        rainCloud.StopRaining();
        rainCloud.ResetDrops();
        rainSource.Stop();
        raining = false;

        // A frame rate of 0 stills the alligator clip until Update sets a new rate.
        alligatorAnimation.animatedSprite.CurrentClip.fps = 0;
    
        reachSource.Pause();

        if(bobSequence != null)
        {
            bobSequence.Pause();
        }
    }

    public override void Freeze()
    {
        bobSequence.Pause();
        base.Freeze();
    }


    public override void PlayIntro()
    {
        base.PlayIntro();
        spiffyAnimation.StartSequence("Default");
        // Each call builds a fresh bob sequence, and StartBobbing does so as well.
        StartBobbing();
        StartRain();
        reachSource.Play();
    }

    /// <summary>
    /// Makes a forever-looping yoyo sequence that swings holder from its current angle to 5 degrees
    /// on the other side and back, one second each way. The locals startAngle and targetAngle hide
    /// the fields of the same name, which stay untouched.
    /// </summary>
    void StartBobbing()
    {
        float startAngle = holder.transform.localRotation.eulerAngles.z;

        // Euler z comes back in 0..360; folding it to -180..180 lets the sign show which way
        // holder leans, e.g. 355 becomes -5, so the target is +5.
        while(startAngle > 180)
            startAngle -= 360;
        while(startAngle < -180)
            startAngle += 360;

        float targetAngle = (startAngle < 0) ? 5 : -5;

        SequenceParms seqParms = new SequenceParms().Loops(-1, LoopType.Yoyo);

        TweenParms tweenParms = new TweenParms();
        tweenParms.Ease(EaseType.EaseInOutQuad);
        tweenParms.Prop("localRotation", new Vector3(0, 0, targetAngle));

        bobSequence = new Holoville.HOTween.Sequence(seqParms);
        bobSequence.Append(HOTween.To(holder.transform, 1.0f , tweenParms));

        bobSequence.Play();
    }

    public override void ParseInput()
    {
        base.ParseInput();
        if(activated && rainCloud != null)
        {
            rainCloud.ParseInput();
        }
    }

    public override void Update()
    {
        base.Update();
        if(activated && spiffyAnimation != null)
        {
            float angle = holder.transform.localRotation.eulerAngles.z;

            while(angle > 180)
                angle -= 360;
            while(angle < -180)
                angle += 360;

            // Leaning negative speeds the clip up: angle 0 gives rate 1 (30 fps), -6.6 gives 2 (60
            // fps), and -13.2 gives 3. Positive angles clamp to 1, and the -15 drag limit gives
            // about 3.27.
            float rate = Mathf.Clamp(1-(angle/maxAngle)*5, 1, 6);

            alligatorAnimation.animatedSprite.CurrentClip.fps = rate * 30;

            // reachVolume is 0 at rate 2 or less and 1 from rate 3, so the reach loop fades in as
            // holder moves from about -6.6 to -13.2 degrees.
            reachVolume = Mathf.Clamp01(rate - 2);


        }
    }

    public override void SetVolume(float percent)
    {

        if(GetComponent<AudioSource>())
        {
            GetComponent<AudioSource>().volume = percent;
        }

       
        // GetComponentsInChildren also returns this object's own sources, so reachSource is set
        // here too and has to be overwritten after the loop.
        AudioSource[] sources = gameObject.GetComponentsInChildren<AudioSource>();

        foreach(AudioSource source in sources)
        {
            source.volume = percent;
        }
        

        reachSource.volume = reachVolume * percent;

        if(voSource)
        {
            voSource.volume = percent * (1.0f / duckFactor);
        }     
       
    }
    public override void StartInput(Vector3 position)
    {
        base.StartInput(position);

        // Only a press whose world point falls inside the first interaction bound starts a drag.
        if(interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position)))
        {
            // Stops the bob loop and any release tween still running on holder, so the drag alone
            // moves it.
            bobSequence.Pause();
            HOTween.Kill(holder.transform);

            dragging = true;
            targetAngle = holder.transform.localRotation.eulerAngles.z;

            while(targetAngle > 180)
                targetAngle -= 360;
            while(targetAngle < -180)
                targetAngle += 360;

            startHolderAngle = targetAngle;
            Vector3 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position) - rotationPoint;
            // Pointer angle around the pivot at press time; ContinueInput measures the pointer's
            // turn from here.
            startAngle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg;

            numDrags++;
            interacted = true;
        }
    }
    public override void ContinueInput(Vector3 position)
    {
        base.ContinueInput(position);
        if(dragging)
        {
            Vector3 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
            // Only pointer positions above the pivot let RotateAlligator compute a new target.
            bool abovePivot = (pos.y > rotationPoint.y);

            pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position) - rotationPoint;
            float angle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg;
            float angleDelta = angle - startAngle;

         
            // Folding keeps a pass across Atan2's ±180 line from reading as a near-full turn, e.g.
            // from 170 to -170 gives -340, which becomes 20.
            while(angleDelta > 180)
                angleDelta -= 360;
            while(angleDelta < -180)
                angleDelta += 360;

            RotateAlligator(angleDelta, abovePivot);
        }
    }
    public override void StopInput(Vector3 position)
    {
        base.StopInput(position);
        if(dragging)
        {
            dragging = false;

            float angleDelta = holder.transform.localRotation.eulerAngles.z;

            while(angleDelta > 180)
                angleDelta -= 360;
            while(angleDelta < -180)
                angleDelta += 360;

            // The release target is 5 degrees on the other side of level; StartBobbing then
            // carries on from there.
            float targetAngle = (angleDelta < 0) ? 5 : -5;

            TweenParms tweenParms = new TweenParms();
            tweenParms.Ease(EaseType.EaseOutQuad);
            tweenParms.Prop("localRotation", new Vector3(0, 0, targetAngle));
            tweenParms.OnComplete(StartBobbing);

            // The tween takes 1 s per 25 degrees of travel, e.g. a release at 30 aims at -5 and
            // takes 35 / 25 = 1.4 s.
            float delta = Mathf.Abs(angleDelta - targetAngle);
            delta /= 25.0f;

            HOTween.To(holder.transform, 1.0f * delta, tweenParms);
        }
    }

    /// <summary>
    /// Called on each ContinueInput. When calc is true, it turns the pointer's angle change into a
    /// new target rotation. In either case it moves holder part of the way there with Slerp, so
    /// holder only eases toward the target while input keeps arriving.
    /// </summary>
    void RotateAlligator(float angle, bool calc)
    {
        if(holder)
        {
            if(calc)
            {
                float tweenDist = 0;

                float angularDist;

                if(angle > 0)
                {
                    // Fraction of the room left toward maxAngle (or minAngle for negative turns)
                    // that the turn covers, clamped to 0..1, e.g. from 5 degrees a 14 degree turn
                    // gives 14 / (33 - 5) = 0.5.
                    angularDist = Mathf.Clamp01(angle/(maxAngle - startHolderAngle));
                }
                else
                {
                    angularDist = Mathf.Clamp01(angle/(minAngle - startHolderAngle));
                }

                if(angularDist != 0)
                {
                    // The turn is scaled by the ratio of dragTween's value to this linear
                    // fraction; the zero check keeps an unmoved pointer from dividing by zero.
                    float tweenValue = dragTween.Update(angularDist);

                    tweenDist = angle * (tweenValue / angularDist);
                }

                float currentAngle = startHolderAngle + tweenDist;

                currentAngle = Mathf.Clamp(currentAngle, minAngle, maxAngle);
                targetRotation = Quaternion.Euler(new Vector3(0, 0, currentAngle));
            }

            // The Slerp step is twice the frame time, about 0.033 at 60 fps, so each call closes
            // only a small share of the gap.
            holder.transform.localRotation = Quaternion.Slerp(holder.transform.localRotation, targetRotation, Time.deltaTime * 2);
        }
    }

    public void StartRain()
    {
        // The raining guard keeps repeated calls from starting a second ripple coroutine or
        // restarting the sound.
        if(raining == false)
        {
            raining = true;
            // Physics.gravity is a global setting, so this changes gravity for the whole scene.
            Physics.gravity = new Vector3(0, -gravityFactor, 0);
            rainCloud.StartRaining();
            StartCoroutine("PlayRipples");
            rainSource.clip = rainClip;
            rainSource.loop = true;
            rainSource.Play();
        }
    }

    /// <summary>
    /// Unlike FreezeRain, this clears the drops and stops the rain sound.
    /// </summary>
    public void StopRain()
    {
        raining = false;
        rainCloud.StopRaining();
        rainCloud.ResetDrops();       
        rainSource.Stop();
        StopCoroutine("PlayRipples");
    }

    /// <summary>
    /// Halts new drops and ripples and freezes each pooled ripple, but it leaves existing drops and
    /// rainSource as they are.
    /// </summary>
    protected override void FreezeRain()
    {
        raining = false;
        rainCloud.StopRaining();
        StopCoroutine("PlayRipples");
        foreach(RainRipple ripple in ripplePool)
        {
            ripple.Freeze();
        }
    }

    public IEnumerator PlayRipples()
    {
        while(raining)
        {
            yield return new WaitForSeconds(rippleRate);
            RainRipple ripple = ripplePool[rippleIndex];
            // Random.value is in 0..1, so each ripple lands somewhere inside rippleRect.
            ripple.transform.localPosition = new Vector3(rippleRect.x + rippleRect.width * Random.value, rippleRect.y + rippleRect.height * Random.value, 0);
            ripple.PlayRipple();
            // Wraps to 0 after the last pool entry, so the oldest ripple is always the one reused.
            rippleIndex++;
            if(rippleIndex >= ripplePool.Length)
                rippleIndex = 0;
        }
    }
}
