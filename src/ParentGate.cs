using UnityEngine;

public class ParentGate : MonoBehaviour
{
	/// <summary>
	/// The knobs.
	/// </summary>
	public Knob[] knobs;
	
	/// <summary>
	/// Buy GameObject
	/// </summary>
	public GameObject callToAction;
	
	/// <summary>
	/// Price label that depends on region
	/// </summary>
	public tk2dTextMesh priceText;
	
	/// <summary>
	/// The ask.
	/// </summary>
	public tk2dSprite ask;
	
	/// <summary>
	/// The instruct.
	/// </summary>
	public tk2dSprite instruct;
	
	/// <summary>
	/// The buy.
	/// </summary>
	public tk2dSprite buy;

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Disable buy
		callToAction.SetActive(false);
		
		// Set text
		ask.SetSprite("parent_ask_" + LanguageMenu.selectedLanguage.ToString().ToLower());
		instruct.SetSprite("parent_instruct_" + LanguageMenu.selectedLanguage.ToString().ToLower());
		buy.SetSprite("parent_buy_" + LanguageMenu.selectedLanguage.ToString().ToLower());
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// Finds current year
		string result = string.Empty;
		for (int i = 0; i < knobs.Length; i++)
		{
			Knob knob = this.knobs[i];
			result += knob.num.ToString();
		}
		
		// Computes age
		int birthYear = int.Parse(result);
		int age = System.DateTime.Now.Year - birthYear;
		
		// Check if Age is above 18
		callToAction.SetActive(age >= 18 && age < 100);
	}
}
