/*
 * Runs a rain scene in which a leftward swipe makes a character blow, with a one-shot sound and
 * three sprite animations timed by a coroutine. A cloud component drops rain while a coroutine
 * places pooled ripples at random in rippleRect for as long as raining is true. Swipes are tracked
 * in screen space: StartInput starts one, ContinueInput adds up the motion and fires the blow once
 * the motion is mostly horizontal and far enough left within maxSwipeTime, and StopInput clears
 * the swipe state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Page11Controller : PageController
{
    public AudioClip blowClip;

    public RainDrop rainDropPrefab;
    public RainRipple rainRipplePrefab;

    /// <summary>
    /// Fixed pool filled in Init and reused round robin by PlayRipples, one ripple every rippleRate
    /// seconds.
    /// </summary>
    private RainRipple[] ripplePool = new RainRipple[40];
    private Rect rippleRect = new Rect(350, 500, 800, 150);
    private float rippleRate = 0.05f;
    private SpiffySprite cloud;
    private RainCloud rainCloud;
    private int rippleIndex = 0;
    private bool raining = false;

    private SpiffySprite bangs;
    private SpiffySprite mouthblow;
    private SpiffySprite splash;

    private Vector2 swipeVector = Vector2.zero;

    private bool blowing = false;

    private float gravityFactor = 1000;

    /// <summary>
    /// A swipe is dropped once ContinueInput has added up more than 0.5 s of frame time.
    /// </summary>
    private float maxSwipeTime = 0.5f;
    private bool swiping = false;
    private Vector3 previousSwipePosition;
    /// <summary>
    /// Negative threshold in screen units: the swipe's total x motion must go more than 200 to the
    /// left.
    /// </summary>
    private float swipeDistance = -200;
    private float swipeTime = 0;

    private AudioSource rainSource;
    public AudioClip rainClip;

    private int numSwipes;

    private AudioSource blowSource;

    public override void Init(BookPage bookPage, BookController controller)
    {
        if(!initialized)
        {
            base.Init(bookPage, controller);

            bangs = spiffyAnimation.spiffySprites["bangs"];
            mouthblow = spiffyAnimation.spiffySprites["mouthblow"];
            splash = spiffyAnimation.spiffySprites["splash"];

            // All three sprites hold a single frame until PlayBlow animates them.
            bangs.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
            mouthblow.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
            splash.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);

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

            blowSource = gameObject.AddComponent<AudioSource>();
            rainSource = gameObject.AddComponent<AudioSource>();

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
            rippleRect.y += spiffyAnimation.transform.localPosition.y;
            rippleRect.y -= pageCamera.nativeResolutionHeight;
        }
    }

    protected override void ParseInteractions()
    {
        base.ParseInteractions();
        interactionsDictionary.Add("Number of Swipes", numSwipes.ToString());
    }

    public override void Reset()
    {
        base.Reset();
        numSwipes = 0;
        // Clearing raining here lets PlayIntro's StartRain pass its guard again.
        StopRain();
    }

    public override void ParseInput()
    {
        base.ParseInput();
        if(activated)
        {
            rainCloud.ParseInput();
        }
    }

    public override void PlayIntro()
    {
        base.PlayIntro();
        spiffyAnimation.StartSequence("Default");
        StartRain();

        StartCoroutine(PlayBlow());
    }

    /// <summary>
    /// Clears allowInteraction for about 1.6 s. The sound plays at once, bangs and mouthblow
    /// animate after 0.1 s, and splash follows 0.75 s later. After another 0.75 s all three go back
    /// to a single frame and allowInteraction is set again.
    /// </summary>
    public IEnumerator PlayBlow()
    {
        allowInteraction = false;
        blowSource.PlayOneShot(blowClip);
        yield return new WaitForSeconds(0.1f);
        bangs.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.PlayOnce);
        bangs.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.Continue);

        mouthblow.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.PlayOnce);
        mouthblow.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.Continue);

        yield return new WaitForSeconds(0.75f);
        splash.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.PlayOnce);
        splash.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.Continue);

        yield return new WaitForSeconds(0.75f);

        bangs.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
        mouthblow.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
        splash.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);

        allowInteraction = true;
    }

    public void StartRain()
    {
        if(raining == false)
        {
            raining = true;
            Physics.gravity = new Vector3(0, -gravityFactor, 0);
            rainCloud.StartRaining();
            // Started by name so the string StopCoroutine calls in StopRain and FreezeRain can
            // stop it.
            StartCoroutine("PlayRipples");
            rainSource.clip = rainClip;
            rainSource.loop = true;
            rainSource.Play();
        }
    }

    public void StopRain()
    {
        raining = false;
        rainCloud.StopRaining();
        rainCloud.ResetDrops();       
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

    public void StartInteraction()
    {
        allowInteraction = true;
    }

    public IEnumerator PlayRipples()
    {
        while(raining)
        {
            yield return new WaitForSeconds(rippleRate);
            RainRipple ripple = ripplePool[rippleIndex];
            ripple.transform.localPosition = new Vector3(rippleRect.x + rippleRect.width * Random.value, rippleRect.y + rippleRect.height * Random.value, 0);
            ripple.PlayRipple();
            rippleIndex++;
            // Wraps to 0 after the last pool entry, so ripples are reused oldest first.
            if(rippleIndex >= ripplePool.Length)
                rippleIndex = 0;
        }
    }

    public override void StartInput(Vector3 position)
    {
        base.StartInput(position);
        // The swiping check keeps calls coming from ContinueInput from restarting a swipe already
        // under way; previousSwipePosition stays in screen coordinates.
        if(swiping == false && interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position)))
        {
            swiping = true;
            swipeTime = 0;
            swipeVector = Vector2.zero;
            previousSwipePosition = position;
        }
    }
    public override void ContinueInput(Vector3 position)
    {
        base.ContinueInput(position);
        if(swiping == true)
        {
            // Adds Time.deltaTime on each call, so swipeTime counts the time since the swipe
            // started.
            swipeTime += Time.deltaTime;
            if(swipeTime > maxSwipeTime)
            {
                // A swipe that is too slow is cleared; the next ContinueInput then calls
                // StartInput, so a held drag starts over from its current point.
                StopInput(position);
            }
            else
            {
                // E.g. moves of (-120, 10) then (-100, -5) total (-220, 5): x dominates and is
                // below -200, so the blow fires.
                swipeVector += (Vector2) position-(Vector2) previousSwipePosition;
                previousSwipePosition = position;

           
                if(Mathf.Abs(swipeVector.x) > Mathf.Abs(swipeVector.y) && swipeVector.x < swipeDistance)
                {
                    interacted = true;

                    numSwipes++;
                    // Ending the swipe makes one gesture fire at most once; further motion may
                    // begin a new swipe through StartInput.
                    swiping = false;

                    StartCoroutine(PlayBlow());
                }

            }
        }
        else
        {
            // A drag that began outside the bounds, or goes on after a finished swipe, starts a
            // swipe once the pointer is inside interactionBounds[0].
            StartInput(position);

        }
    }
    public override void StopInput(Vector3 position)
    {
        base.StopInput(position);
        swiping = false;
        swipeTime = 0;
        swipeVector = Vector2.zero;
    }
}
