/*
 * Manages an info panel's touch blocker and more-apps button, hiding the more-apps button on the
 * Windows player and starting with the info button hidden and the blocker off. Opening more apps
 * turns the blocker on and subscribes HandleClose. HandleClose turns the blocker off and
 * unsubscribes, so repeated opens do not stack handlers.
 */
using UnityEngine;

public class InfoMenu : MonoBehaviour 
{
	public Collider blocker;
	
	public GameObject moreAppsButton;
	
	public Transform infoButton;
	public NativeTextView privacyTextView;
	
	private Vector3 privacyButtonPosition;
	private Vector3 restoreButtonPosition;
	
	private bool isOpen = false;
	
	void Start()
	{
		if(Application.platform == RuntimePlatform.WindowsPlayer)
		{
			moreAppsButton.SetActive(false);
		}
		
		isOpen = false;
		infoButton.gameObject.SetActive(false);
		blocker.enabled = false;
	}
	
	public void HandleMoreAppsButton()
	{
		blocker.enabled = true;
        CuriousMoreApps_Init.OnCloseCallback += HandleClose;
        CuriousMoreApps_Init.instance.Open();
	}

    private void HandleClose()
    {
        blocker.enabled = false;
        CuriousMoreApps_Init.OnCloseCallback -= HandleClose;
    }

	public void HandleInfoButton()
	{
		
	}
	
	public void HandlePrivacyButton()
	{
		
	}
	
	public void HandleRestoreButton()
	{
		
	}
	
	void Open()
	{
		infoButton.GetComponentInChildren<tk2dTextMesh>().text = "x";
		isOpen = true;
	}
	
	void Close()
	{
		infoButton.GetComponentInChildren<tk2dTextMesh>().text = "i";
		isOpen = false;
	}
}
