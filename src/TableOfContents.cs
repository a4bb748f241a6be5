/*
 * Builds a vertical, scrollable list of page thumbnails, slides it in and out of view, and passes
 * a tap on a thumbnail to the book controller. Setup must run first, because SelectPage,
 * LoadingPage and AdjustScroll all read the items array it fills. A tap counts only if the
 * thumbnail moved less than 5 units between press and release, so dragging the list does not jump
 * pages. Adjacent pages reuse the controller's normal back and turn actions. Any other page is
 * skipped to with a loading bar, and goingToPage blocks further taps until the jump ends.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class TableOfContents : MonoBehaviour {
	/// <summary>
	/// Vertical spacing between thumbnails, and also the unit of the scroll content length, so 10
	/// pages give 3700.
	/// </summary>
	private const int itemHeight = 370;
	/// <summary>
	/// Local x of the panel when open; hideX is its x when closed.
	/// </summary>
	private const int showX = 310;
	private const int hideX = 0;
	public BookController bookController;
	public tk2dUIScrollableArea scrollArea;
	public Transform contentHolder;
	public TableOfContentsItem itemPrefab;
	public tk2dUIItem blockerButton;

	[HideInInspector]
	public bool isOpen = false;

	private TableOfContentsItem[] items;
	private Vector3 itemPosition;
	private int selectedPageIndex = 0;
	private bool goingToPage = false;

	public void Setup(int numPages) {
		items = new TableOfContentsItem[numPages];
		for(int p = 0; p < numPages; p++) {
			TableOfContentsItem item = Instantiate(itemPrefab);
			item.Setup(p);
			item.transform.parent = contentHolder;
			// Stacks items downward, so page 2 sits at y = -740.
			item.transform.localPosition = new Vector3(0, -(p * itemHeight), 0);
			items[p] = item;

			tk2dUIItem uiItem = item.gameObject.GetComponent<tk2dUIItem>();
			// The press handler records the item's position so the click handler can tell a tap
			// from a drag.
			uiItem.OnDownUIItem += HandleItemDown;
			uiItem.OnClickUIItem += HandleItem;
		}

		scrollArea.ContentLength = numPages * itemHeight;
	}

	void HandleItemDown(tk2dUIItem clickedItem) {
		itemPosition = clickedItem.transform.position;
	}

	void HandleItem(tk2dUIItem clickedItem) {
		if(goingToPage) {
			return;
		}
		if(Mathf.Abs(Vector3.Distance(itemPosition, clickedItem.transform.position)) < 5) {
			TableOfContentsItem itemClicked = clickedItem.gameObject.GetComponent<TableOfContentsItem>();
			// Tapping the page already shown does nothing.
			if(itemClicked.index != bookController.currentPageIndex) {
				StartCoroutine(GotoPage(itemClicked.index));
			}
		}
	}

	void AdjustScroll() {
		// Maps the selected page to a scroll fraction over items.Length - 2; with 6 items, page 2
		// gives 2 / 4 = 0.5.
		float percent = (float)selectedPageIndex / (items.Length - 2);
		print("AdjustScroll: " + percent);
		scrollArea.SetScrollPercentWithoutEvent(percent);
	}

	public void SelectPage(int pageIndex) {
		selectedPageIndex = pageIndex;
		int len = items.Length;
		for(int i = 0; i < len; i++) {
			items[i].selected = (i == selectedPageIndex);
		}
	}

	public void LoadingPage(int pageIndex) {
		int len = items.Length;
		for(int i = 0; i < len; i++) {
			items[i].loading = (i == pageIndex);
		}
	}

	private IEnumerator GotoPage(int pageIndex) {
		goingToPage = true;
		SelectPage(pageIndex);
		// The page just before the current one is reached through the back-button path once the
		// panel has started hiding.
		if(pageIndex == bookController.currentPageIndex - 1) {
			bookController.HideTOC(true);
			yield return new WaitForSeconds(0.5f);
			bookController.HandleDeviceBackButton();
		} else if(pageIndex == bookController.currentPageIndex + 1) {
			bookController.HideTOC(true);
			yield return new WaitForSeconds(0.5f);
			bookController.TurnPage();
		} else {
			// For a distant page, show a loading bar on the chosen item, fill it over 0.55 s, hide
			// the book's overlay buttons, and wait for SkipToPage before closing and turning.
			LoadingPage(pageIndex);
			items[pageIndex].loadingPercent = 0;
			HOTween.To(items[pageIndex], 0.55f, new TweenParms().Prop("loadingPercent", 1f));
			bookController.skipping = true;
			bookController.backButton.Hide(true);
			bookController.tocButton.Hide(true);
			bookController.tipster.Hide(true);
			bookController.tipster.HideTip(true);
			yield return StartCoroutine(bookController.SkipToPage(pageIndex));
			LoadingPage(-1);
			bookController.HideTOC(true);
			yield return new WaitForSeconds(0.5f);
			bookController.TurnToPage(pageIndex, false);
		}
		goingToPage = false;
	}

	public void AdjustForAspect(float screenHeight) {
		scrollArea.VisibleAreaLength = screenHeight;
		scrollArea.scrollBar.scrollBarLength = screenHeight - 48;
	}

	public void Hide(bool animate) {
		// Unhooked before moving so the blocker cannot start another hide while the panel slides
		// out; ShowComplete hooks it back only after the slide-in ends.
		blockerButton.OnDown -= HandleBlockerButton;
		Vector3 hidePos = new Vector3(hideX, 0, 0);
		if(animate) {
			HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", hidePos).Ease(EaseType.EaseInOutExpo).OnComplete(HideComplete));
		} else {
			transform.localPosition = hidePos;
			HideComplete();
		}
	}

	void HideComplete() {
		blockerButton.gameObject.SetActive(false);
		isOpen = false;
	}

	public void Show(bool animate) {
		isOpen = true;
		blockerButton.gameObject.SetActive(true);
		// Scroll is set before the slide so the selected page is already in view.
		AdjustScroll();
		Vector3 showPos = new Vector3(showX, 0, 0);
		if(animate) {
			HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", showPos).Ease(EaseType.EaseInOutExpo).OnComplete(ShowComplete));
		} else {
			transform.localPosition = showPos;
			ShowComplete();
		}
	}

	void ShowComplete() {
		blockerButton.OnDown += HandleBlockerButton;
	}

	void HandleBlockerButton ()
	{
		bookController.HideTOC(true);
	}
}
