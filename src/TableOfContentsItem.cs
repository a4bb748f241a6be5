/*
 * Draws the thumbnail for one page in the contents list; setting selected, loading or
 * loadingPercent redraws it at once through Adjust.
 */
using UnityEngine;

public class TableOfContentsItem : MonoBehaviour {
	public tk2dSprite thumb;
	public tk2dSlicedSprite border;
	public tk2dSlicedSprite loadingIndicator;

	private int _index;
	private bool _selected;
	private bool _loading;
	private float _loadingPercent;

	public int index {
		get { return _index; }
	}

	public bool selected {
		get { return _selected; }
		set { _selected = value; Adjust(); }
	}

	public bool loading {
		get { return _loading; }
		set { _loading = value; Adjust(); }
	}

	public float loadingPercent {
		get { return _loadingPercent; }
		set { _loadingPercent = value; Adjust(); }
	}

	void Start() {
		selected = false;
	}

	void Adjust() {
		border.gameObject.SetActive(_selected);
		// Shows only the loading label child that matches the current language; all three children
		// must exist, or Find returns null and this line throws.
		loadingIndicator.transform.Find("English").gameObject.SetActive(LanguageMenu.selectedLanguage == SystemLanguage.English);
		loadingIndicator.transform.Find("Japanese").gameObject.SetActive(LanguageMenu.selectedLanguage == SystemLanguage.Japanese);
		loadingIndicator.transform.Find("Chinese").gameObject.SetActive(LanguageMenu.selectedLanguage == SystemLanguage.Chinese);
		loadingIndicator.gameObject.SetActive(_loading);
		// The bar grows in height with progress: 69 at 0, 189 at 0.5 and 309 at 1.
		loadingIndicator.dimensions = new Vector2(233, 69 + (240 * _loadingPercent));
	}

	public void Setup(int pageIndex) {
		_index   = pageIndex;
		// The sprite name follows the page index, so page 3 uses toc_thumb_3.
		string thumbName = "toc_thumb_" + _index;
		gameObject.name = thumbName;
		thumb.SetSprite(thumbName);
	}
}
