/*
 * Keeps the app-wide language in a static field, restores and saves it through PlayerPrefs, and
 * runs a three-button slide-out menu for changing it. Setup orders the buttons with the current
 * language first, parks them to the side, and slides only the first into view; when that finishes,
 * the others are deactivated and taps are accepted. A tap while the menu is closed slides all
 * three in. A tap while it is open sets the language, raises OnChange if it changed, slides the
 * buttons out, then reorders them and shows the selection. allowMenu rejects taps while tweens
 * run, and menuOpen decides which meaning a tap has.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class LanguageMenu : MonoBehaviour 
{
    public delegate void ChangeCallback();
    public ChangeCallback OnChange { get; set; }
	
	/// <summary>
	/// Button i sits at y = i * 130; x 0 is in view and x 110 is hidden, so the third button rests
	/// at (110, 260) when hidden.
	/// </summary>
	private const int verticalSpacing = 130;
	private const int hiddenX = 110;
    private const float menuDelay = 0.05f;
    private const float menuTime = 0.3f;
	
	public tk2dButton englishButton;
	public tk2dButton japaneseButton;
	public tk2dButton chineseButton;
	
	private tk2dButton[] menuButtons;
	
	private bool allowMenu = false;
	private bool menuOpen = false;
	
	public static SystemLanguage selectedLanguage = SystemLanguage.English;

	#region STATIC TRANSLATIONS
	private static Dictionary<string, int> bg;
	#endregion
	
	public static void InitLanguage()
	{
		// SaveLanguage writes the enum name, so only the three supported names match; anything
		// else, including the "none" fallback, uses the device language.
		string saveLanguage = PlayerPrefs.GetString("language", "none");
		
		switch(saveLanguage)
		{
			case "English":
				SetLanguage(SystemLanguage.English);
				break;
			case "Japanese":
				SetLanguage(SystemLanguage.Japanese);
				break;
			case "Chinese":
				SetLanguage(SystemLanguage.Chinese);
				break;
			case "none":
			default:
				SetLanguage(Application.systemLanguage);
				break;
		}
		
		// Saving right away means the next launch reads a stored name instead of the device
		// language.
		SaveLanguage();
	}
	
	
	public static bool SetLanguage(SystemLanguage language)
	{
		// Returns true when the request differs from the stored language, compared before the
		// clamp, so an unsupported request while English is selected still returns true.
		if(selectedLanguage != language)
		{
			selectedLanguage = language;
		
			// prevent other languages (for now)
			if(selectedLanguage != SystemLanguage.English && selectedLanguage != SystemLanguage.Japanese && selectedLanguage != SystemLanguage.Chinese)
			{
				selectedLanguage = SystemLanguage.English;
			}
			
			return true;
		}
		
		return false;
	}
	
	
	public static void SaveLanguage()
	{
		PlayerPrefs.SetString("language", selectedLanguage.ToString());
	}
	
	
	private void HandleEnglishButton()
	{
		HandleButtons(englishButton);
	}
	
	
	private void HandleJapaneseButton()
	{
		HandleButtons(japaneseButton);
	}
	
	
	private void HandleChineseButton()
	{
		HandleButtons(chineseButton);
	}
	
	
	private void HandleButtons(tk2dButton clickedItem)
	{
		if(allowMenu)
		{
            // When the menu is closed, the visible button opens it; once it is open, any button
            // picks its language.
            if(menuOpen)
            {
				bool isNew = false;

                if (clickedItem == englishButton)
                {
               		isNew = SetLanguage(SystemLanguage.English);
                }

                if (clickedItem == japaneseButton)
                {
                  	isNew = SetLanguage(SystemLanguage.Japanese);
                }

                if (clickedItem == chineseButton)
                {
                  	isNew = SetLanguage(SystemLanguage.Chinese);
                }

				if(isNew && OnChange != null)
                {
                    OnChange();
                }

                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        }
	}
	
	
	public void Setup()
	{
		AdjustMenu();
		ShowSelection();
	}
	
	
	private void AdjustMenu()
	{
		// Relies on selectedLanguage being one of these three, as SetLanguage ensures; any other
		// value leaves menuButtons unchanged.
		switch(selectedLanguage)
		{
			case SystemLanguage.English:
				menuButtons = new tk2dButton[] {englishButton, japaneseButton, chineseButton};
				break;
			case SystemLanguage.Japanese:
				menuButtons = new tk2dButton[] {japaneseButton, englishButton, chineseButton};
				break;
			case SystemLanguage.Chinese:
				menuButtons = new tk2dButton[] {chineseButton, englishButton, japaneseButton};
				break;
		}
		
		int len = menuButtons.Length;

        for (int i = 0; i < len; i++)
        {
            menuButtons[i].transform.localPosition = new Vector3(hiddenX, i * verticalSpacing, 0);
        }
	}
	
	
	private void ShowSelection()
	{
		int len = menuButtons.Length;
		
        for (int i = 0; i < len; i++)
        {
			Vector3 pos;
			
			if(i == 0)
			{
				pos = new Vector3(0, i * verticalSpacing, 0);
			}
			else
			{
				pos = new Vector3(hiddenX, i * verticalSpacing, 0);
			}
			
			// These tweens have no delay and share one duration, so they finish together and the
			// last one's callback marks the end.
			TweenParms parms = new TweenParms().Prop("localPosition", pos).Ease(EaseType.EaseOutBack, 1.25f);
			
			if(i == len - 1)
			{
				parms.OnComplete(ShowSelectionComplete);
			}

            HOTween.To(menuButtons[i].transform, menuTime, parms);
        }
		
		menuOpen = false;
	}
	
	
	private void ShowSelectionComplete()
	{
		// show the correct one at the top, hide others
		 int len = menuButtons.Length;
		
        for (int i = 0; i < len; i++)
        {
			menuButtons[i].gameObject.SetActive(i == 0);
		}
		
		allowMenu = true;
	}
	
	
	private void ShowMenu()
	{
		allowMenu = false;
		
		int len = menuButtons.Length;
		
        for (int i = 0; i < len; i++)
        {
			menuButtons[i].gameObject.SetActive(true);
			Vector3 pos = new Vector3(0, i * verticalSpacing, 0);
			// Delays grow by 0.05 s per index, so the last button starts at 0.1 s and finishes
			// last, which is why it carries the completion callback.
			TweenParms parms = new TweenParms().Prop("localPosition", pos).Ease(EaseType.EaseOutBack, 1.25f).Delay(menuDelay * i);
			
			if(i == len - 1)
			{
				parms.OnComplete(ShowMenuComplete);
			}
			
            HOTween.To(menuButtons[i].transform, menuTime, parms);
        }
	}
	
	
	private void ShowMenuComplete()
	{
		// enable
		int len = menuButtons.Length;
		
        for (int i = 0; i < len; i++)
        {
			menuButtons[i].enabled = true;
		}
		
		menuOpen = true;
		allowMenu = true;
	}
	
	
	private void HideMenu()
	{
		menuOpen = false;
		allowMenu = false;
		
		int len = menuButtons.Length;
		
        for (int i = 0; i < len; i++)
        {
			Vector3 pos = new Vector3(hiddenX, i * verticalSpacing, 0);
			TweenParms parms = new TweenParms().Prop("localPosition", pos).Ease(EaseType.EaseInBack, 1.25f).Delay(menuDelay * i);
			
			if(i == len - 1)
			{
				parms.OnComplete(HideMenuComplete);
			}
			
            HOTween.To(menuButtons[i].transform, menuTime, parms);
        }
	}
	
	
	private void HideMenuComplete()
	{
		// show selection
		AdjustMenu();
		ShowSelection();
	}
}
