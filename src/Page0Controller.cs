/*
 * Runs the book's title page: localized title and button sprites, a read-alone or read-to-me
 * choice that turns the page, and credit buttons that play voice clips. Init runs once; it strips
 * the page elements except the camera, adds a sound source, positions the layout, applies the
 * language sprites and sets up the language menu. When the menu reports a new language, the
 * localized sprites shrink in a stagger, switch to the new language and grow back. Then the
 * language is saved and the next page is prepared. allowInteraction gates every tap, and credit
 * taps are counted for the interaction report.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class Page0Controller : PageController 
{
	public tk2dSprite langGirlRobot;
	public tk2dSprite langJubitron;
	public tk2dSprite langLittlePicnic;
	public tk2dSprite langReadTo;
	public tk2dSprite langRead;
	public tk2dSprite langWrittenBy;
	public tk2dSprite langMusicBy;
	
	
	public tk2dButton langReadToButton;
	public tk2dButton langReadButton;
	public tk2dButton langWrittenByButton;
	public tk2dButton langMusicByButton;
	
	public AudioClip buttonClip;
	public AudioClip randyClip;
	public AudioClip daddyClip;
	
	public LanguageMenu languageMenu;
	
	private AudioSource soundSource;
	
	private bool showMenu = false;
	private bool disableGUI = false;
	
	private int numWrittenTouches = 0;
    private int numMusicTouches = 0;
    
	
	private Transform layout;

	public override void Init (BookPage bookPage, BookController controller)
	{
		if (!initialized)
		{
			// for some reason, this wasn't added like the others
			voSource = gameObject.AddComponent<AudioSource>();
			voSource.clip = voClip;
			
			bookController = controller;
			pageConfig = bookPage;
			
			// destroy contents that we don't need for this element
			foreach (Transform child in pageElements)
			{
				// Destroy is deferred to the end of the frame, so destroying children while
				// iterating over them does not skip any.
				if(child.gameObject != pageCamera.gameObject)
				{
					Destroy(child.gameObject);
				}
			}
			
			soundSource = gameObject.AddComponent<AudioSource>();

			// Found by child name and moved by AdjustForAspect, so it must be assigned before that
			// call.
			layout = transform.Find("layout");
			
			AdjustForAspect();
			
			AdjustForLanguage();
		
			// Runs after AdjustForLanguage; both read the same static selectedLanguage.
			languageMenu.Setup();
			
			initialized = true;
		}
	}
	
	private void OnEnable()
	{
		// Paired with OnDisable so that re-enabling the page never adds a second handler.
		languageMenu.OnChange += HandleLanguageMenu;
	}
	
	private void OnDisable()
	{
		languageMenu.OnChange -= HandleLanguageMenu;
	}

    private void HandleLanguageMenu()
    {
        HideLanguageElements();
    }

    private void HideLanguageElements()
    {
		// Delays step by 0.05 s, so the last tween ends at 0.55 s and carries the completion
		// callback.
		HOTween.To(langGirlRobot.transform, 0.25f, new TweenParms().Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).Delay(0.0f));
		HOTween.To(langJubitron.transform, 0.25f, new TweenParms().Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).Delay(0.05f));
		HOTween.To(langLittlePicnic.transform, 0.25f, new TweenParms().Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).Delay(0.1f));
		HOTween.To(langReadTo.transform, 0.25f, new TweenParms().Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).Delay(0.15f));
		HOTween.To(langRead.transform, 0.25f, new TweenParms().Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).Delay(0.2f));
		HOTween.To(langWrittenBy.transform, 0.25f, new TweenParms().Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).Delay(0.25f));
		HOTween.To(langMusicBy.transform, 0.25f, new TweenParms().Ease(EaseType.EaseInBack).Prop("localScale", Vector3.zero).Delay(0.3f).OnComplete(HideLanguageElementsComplete));
    }
	
	
	private void HideLanguageElementsComplete()
	{
		AdjustForLanguage();
		ShowLanguageElements();
	}
    
	
	private void ShowLanguageElements()
    {
		HOTween.To(langGirlRobot.transform, 0.25f, new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one).Delay(0.0f));
		HOTween.To(langJubitron.transform, 0.25f, new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one).Delay(0.05f));
		HOTween.To(langLittlePicnic.transform, 0.25f, new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one).Delay(0.1f));
		HOTween.To(langReadTo.transform, 0.25f, new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one).Delay(0.15f));
		HOTween.To(langRead.transform, 0.25f, new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one).Delay(0.2f));
		HOTween.To(langWrittenBy.transform, 0.25f, new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one).Delay(0.25f));
		HOTween.To(langMusicBy.transform, 0.25f, new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one).Delay(0.3f).OnComplete(ShowLanguageElementsComplete));
	}
	
	
	private void ShowLanguageElementsComplete()
	{
		// Saved only after the new sprites are back at full scale.
		LanguageMenu.SaveLanguage();
		bookController.InitNextPage();
	}
	
	private void AdjustForLanguage()
	{
		// Sprite names come from the lowercase enum name; for example, Japanese gives
		// "read_to_me_japanese".
		string lang = LanguageMenu.selectedLanguage.ToString().ToLower();
		
		// sprites
		langGirlRobot.SetSprite("the_girl_robot_" + lang);
		langJubitron.SetSprite("jubitron_" + lang);
		langLittlePicnic.SetSprite("lovely_picnic_" + lang);
		langReadTo.SetSprite("read_to_me_" + lang);
		langRead.SetSprite("read_" + lang);
		langWrittenBy.SetSprite("written_by_" + lang);
		langMusicBy.SetSprite("music_by_" + lang);
		
		//buttons
		langReadToButton.buttonDownSprite = "read_to_me_" + lang;
		langReadToButton.buttonPressedSprite = "read_to_me_" + lang;
		langReadToButton.buttonUpSprite = "read_to_me_" + lang;
		langReadToButton.UpdateSpriteIds();
		
		langReadButton.buttonDownSprite = "read_" + lang;
		langReadButton.buttonPressedSprite = "read_" + lang;
		langReadButton.buttonUpSprite = "read_" + lang;
		langReadButton.UpdateSpriteIds();
		
		langWrittenByButton.buttonDownSprite = "written_by_" + lang;
		langWrittenByButton.buttonPressedSprite = "written_by_" + lang;
		langWrittenByButton.buttonUpSprite = "written_by_" + lang;
		langWrittenByButton.UpdateSpriteIds();
		
		langMusicByButton.buttonDownSprite = "music_by_" + lang;
		langMusicByButton.buttonPressedSprite = "music_by_" + lang;
		langMusicByButton.buttonUpSprite = "music_by_" + lang;
		langMusicByButton.UpdateSpriteIds();
	}
	
	
	protected override void AdjustForAspect()
	{
		base.AdjustForAspect();
		
		Vector3 layoutPos = layout.localPosition;
		// Puts the layout at half the camera's screen extent height, for example 384 for an extent
		// of 768.
		layoutPos.y = pageCamera.ScreenExtents.height * 0.5f;
		layout.localPosition = layoutPos;
	}

	
	protected override void ParseInteractions()
	{
		base.ParseInteractions();
		
		// Reports the tap counts since the last Reset, as strings.
		interactionsDictionary.Add("Number of Written By Touches", numWrittenTouches.ToString());
		interactionsDictionary.Add("Number of Music By Touches", numMusicTouches.ToString());
	}
	
	
	public override void Reset()
	{
		base.Reset();
		
		numWrittenTouches = 0;
        numMusicTouches = 0;
		
		// hide buttons
		tk2dButton []buttons = gameObject.GetComponentsInChildren<tk2dButton>();
		
		// Buttons are disabled on Reset and re-enabled in PlayIntro, so the title page takes no
		// taps until its intro starts.
		foreach(tk2dButton b in buttons)
		{
			b.enabled = false;
		}
	}
	
	
	public override void PlayIntro()
	{
		// Read-to-me is the default mode whenever the intro plays; StartReading later switches it
		// off.
		bookController.readTo = true;
		base.PlayIntro();
		
		// re-enable buttons
		tk2dButton []buttons = gameObject.GetComponentsInChildren<tk2dButton>();
		
		foreach(tk2dButton b in buttons)
		{
			b.enabled = true;
		}
	}
	
	public void StartReading()
	{
		if(allowInteraction)
		{
			AnalyticsManager.LogEvent("Title", "Start Reading");
			
			ButtonPress();
			bookController.readTo = false;
			bookController.TurnPage();
		}
	}
	
	public void StartReadingTo()
	{
		if(allowInteraction)
		{
			AnalyticsManager.LogEvent("Title", "Start Reading To");
			
			ButtonPress();
			bookController.readTo = true;
			bookController.TurnPage();
		}
	}
	
	private void ButtonPress()
	{
		if(allowInteraction)
		{
			voSource.Stop();
			
			// stop any pending credits
			StopCoroutine("PlayVO");
			StopCoroutine("PlayCredit");
			
			UnDuck();
    	
			soundSource.clip = buttonClip;
			soundSource.Play();
			
			// Cleared so that further taps, including a second page turn, are ignored until
			// allowInteraction is set again.
			allowInteraction = false;
		}
	}
	
    public void HandleRandyButton()
    {
        if(allowInteraction)
        {
            // Counted on every allowed tap, even while a credit is already playing.
            numWrittenTouches++;
			StopCoroutine("PlayVO");
			StopCoroutine("PlayCredit");
            StartCoroutine("PlayCredit", randyClip);
        }
    }

    public void HandleDaddyButton()
    {
        if(allowInteraction)
        {
            numMusicTouches++;
			StopCoroutine("PlayVO");
			StopCoroutine("PlayCredit");
            StartCoroutine("PlayCredit", daddyClip);
        }
    }
	
	IEnumerator PlayCredit(AudioClip creditClip)
	{
		// The clip is swapped and stopped before ducking. Playback starts after 0.25 s, and UnDuck
		// follows after the clip's length: 3.25 s after the tap for a 3 s clip.
		voSource.clip = creditClip;
		voSource.Stop();
		Duck();
		
		yield return new WaitForSeconds(0.25f);
		voSource.Play();
		
		yield return new WaitForSeconds(voSource.clip.length);
		UnDuck();
	}
}
