/*
 * Fills the credits page from the page config's credits XML and lays it out for the screen's
 * aspect ratio. Init does its work once: it finds the holder, header, credits and creditsList
 * transforms, copies the text of each XML child into the tk2dTextMesh object of the same name, and
 * then calls AdjustForAspect. Init sets bookController, pageConfig and initialized itself instead
 * of calling base.Init. Reset disables every tk2dButton under the page and PlayIntro enables them
 * again, so the buttons respond only after the intro.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Page19Controller : PageController 
{
	private Transform holder;
	private Transform credits;
	private Transform header;
	private Transform creditsList;
	public override void Init(BookPage bookPage, BookController controller) 
	{
		if (!initialized)
		{
			bookController = controller;
			this.pageConfig = bookPage;
			
			this.holder = this.transform.Find ("holder");
			this.credits = this.holder.Find("credits");
			this.header = this.holder.Find("header");
			// Each text comes from the XML child element named like its mesh object; Commit
			// rebuilds the mesh so the new text shows.
			this.header.Find("title").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::title").InnerText;
			this.header.Find("title").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList = this.holder.Find("creditsList");
			this.creditsList.Find("credits").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::credits").InnerText;
			this.creditsList.Find("credits").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("inspirationHeader").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::inspirationHeader").InnerText;
			this.creditsList.Find("inspirationHeader").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("inspirationName1").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::inspirationName1").InnerText;
			this.creditsList.Find("inspirationName1").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("inspirationName2").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::inspirationName2").InnerText;
			this.creditsList.Find("inspirationName2").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("writtenHeader").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::writtenHeader").InnerText;
			this.creditsList.Find("writtenHeader").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("writtenName").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::writtenName").InnerText;
			this.creditsList.Find("writtenName").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("musicHeader").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::musicHeader").InnerText;
			this.creditsList.Find("musicHeader").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("musicName").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::musicName").InnerText;
			this.creditsList.Find("musicName").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("animationHeader").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::animationHeader").InnerText;
			this.creditsList.Find("animationHeader").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("animationName1").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::animationName1").InnerText;
			this.creditsList.Find("animationName1").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("animationName2").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::animationName2").InnerText;
			this.creditsList.Find("animationName2").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("animationName3").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::animationName3").InnerText;
			this.creditsList.Find("animationName3").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("developmentHeader").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::developmentHeader").InnerText;
			this.creditsList.Find("developmentHeader").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("developmentName").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::developmentName").InnerText;
			this.creditsList.Find("developmentName").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("narrationHeader").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::narrationHeader").InnerText;
			this.creditsList.Find("narrationHeader").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("narrationName").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::narrationName").InnerText;
			this.creditsList.Find("narrationName").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("managementHeader").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::managementHeader").InnerText;
			this.creditsList.Find("managementHeader").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("managementName1").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::managementName1").InnerText;
			this.creditsList.Find("managementName1").GetComponent<tk2dTextMesh>().Commit ();
			this.creditsList.Find("managementName2").GetComponent<tk2dTextMesh>().text = pageConfig.creditsXML.SelectSingleNode("child::managementName2").InnerText;
			this.creditsList.Find("managementName2").GetComponent<tk2dTextMesh>().Commit ();

			
			// get page background & border for adjustments
			pageBackground = pageElements.FindChild("pageBackground");
			pageBorder = pageElements.FindChild("pageBorder");
			AdjustForAspect();
			
			initialized = true;
		}
	}
	
	protected override void AdjustForAspect() 
	{
		base.AdjustForAspect();
		Vector3 pos;
		Transform willis = this.header.FindChild("willis");
		// Zero means not yet captured, so the first call records the layout and later calls offset
		// from it; a value that really is zero is captured again on every call.
		if(originalCreditsPosition == Vector3.zero) {
			originalCreditsPosition = this.credits.localPosition;
		}
		if(originalCreditsListPosition == Vector3.zero) {
		  originalCreditsListPosition = this.creditsList.localPosition;
		}
		if(originalHeaderPosition == Vector3.zero) {
		  originalHeaderPosition = this.header.localPosition;
		}
		if(originalWillisScale == Vector3.zero) {
		  originalWillisScale = willis.localScale;
		}
		
		pos = originalCreditsPosition;
		// Credits move up by a quarter of extraHeight, the list by an eighth, and the header by
		// half.
		pos.y += extraHeight * 0.5f * 0.5f;
		this.credits.localPosition = pos;
		
		pos = originalCreditsListPosition;
		pos.y += extraHeight * 0.25f * 0.5f;
		this.creditsList.localPosition = pos;
		
		pos = this.header.localPosition;
		pos.y += extraHeight * 1f * 0.5f;
		this.header.localPosition = pos;
		
		Vector3 scale = willis.localScale;
		// The logo scale moves toward 1 by (aspectRatio - 1.333) / 0.444. Example: at 1.5 the
		// factor is about 0.376, so a scale of 0.8 becomes about 0.875; at 1.777 it reaches 1, and
		// below 1.333 it shrinks instead.
		scale.x += (1f - scale.x)*((bookController.aspectRatio-1.333f)/0.444f);
		scale.y += (1f - scale.y)*((bookController.aspectRatio-1.333f)/0.444f);
		willis.transform.localScale = scale;
	}
	
	/// <summary>
	/// Layout starting points captured on the first AdjustForAspect call.
	/// </summary>
	private Vector3 originalCreditsPosition = Vector3.zero;
	private Vector3 originalCreditsListPosition = Vector3.zero;
	private Vector3 originalHeaderPosition = Vector3.zero;
	private Vector3 originalWillisScale = Vector3.zero;
	
	public override void Reset() 
	{
		base.Reset ();
		tk2dButton[] buttons = this.gameObject.GetComponentsInChildren<tk2dButton>();
		foreach(tk2dButton button in buttons) {
			button.enabled = false;
		}
	}
	
	public override void PlayIntro() 
	{
		base.PlayIntro();
		
		// activate page
		tk2dButton[] buttons = this.gameObject.GetComponentsInChildren<tk2dButton>();
		foreach(tk2dButton button in buttons) {
			button.enabled = true;
		}
		
	}
}
