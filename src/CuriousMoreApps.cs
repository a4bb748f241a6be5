/*
 * Shows a swipeable row of cards for other titles on a coloured backdrop, with buttons that open
 * store and social links. Start blocks input with full-screen colliders, fades in every UI Image,
 * shows a loader and starts Download. Download fetches the link manifest, then the title manifest,
 * then each title's image in turn, skipping the current game. SetupCards then builds one card per
 * remaining title in CardContent. Update eases each card toward its home position minus the
 * selected card's offset and blends the colours toward that card's colours. Input is read only
 * after setup finishes, and a sideways drag moves the selection by one card.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using DG.Tweening;

public class CuriousMoreApps : MonoBehaviour {
	
	/// <summary>
	/// Chooses the collider sizes and the touch band height, and decides whether the portrait
	/// layout rules apply.
	/// </summary>
	public bool isLandscape;
	
	public bool doesCenterScale = true;
	/// <summary>
	/// Scale of the selected card; Update shrinks the other cards from this value toward 1 as they
	/// move away from the centre.
	/// </summary>
	public float cardCenterScale = 1.12f;
	/// <summary>
	/// Extra gap added for each card on top of the 1024-unit step; in portrait, SetupCards
	/// overwrites it.
	/// </summary>
	public float cardSpacing = 125f;

	public Image BG;
	public Image FG;
	public Image Loader;
	public RectTransform Content;
	public GameObject CardPrefab;
	public List<Button> Buttons;
	/// <summary>
	/// Two alternative portrait layouts: index 0 is shown on regular screens and index 1 on slim
	/// ones, so the array needs two entries when not in landscape.
	/// </summary>
	public GameObject[] HotSwap;

	/// <summary>
	/// currentCard is an index into the list that SetNewCard and HandleCardClick build from these
	/// keys.
	/// </summary>
	private Dictionary<GameObject, CuriousCardData> CardContent;
	private int currentCard;
	private Color currentBGColor = Color.white;
	private Color currentFGColor = Color.white;
	private Color currentFadeColor = Color.white;
	private float moveSpeed = 10;
	private float colorSpeed = 5;
	/// <summary>
	/// The selected card's home x; every card is drawn at its home minus this value, which puts the
	/// selected card at x = 0.
	/// </summary>
	private float offset;
	private float cardScale = 1;

	private bool isDown;
	private bool didScroll;
	private Vector2 startPos;
	/// <summary>
	/// Fraction of screen width a drag must cover to count as a swipe, e.g. 0.03 × 1080 = 32.4
	/// pixels.
	/// </summary>
	private float moveThreshold = 0.03f;

	/// <summary>
	/// isEnabled turns on the per-frame animation once the cards exist; inputsEnabled follows half
	/// a second later.
	/// </summary>
	private bool isEnabled;
	private bool inputsEnabled;
	private GameObject collider3d;
	private GameObject collider2d;

	private string manifestURL = "https://moreapps.example/Manifest.json";
	private string linkmanifestURL = "https://moreapps.example/LinkManifest.json";
	/// <summary>
	/// These links are filled in by Download from the link manifest.
	/// </summary>
	private string facebookURL = string.Empty;
	private string twitterURL = string.Empty;
	private string instagramURL = string.Empty;
	private string websiteURL = "http://www.studio.example";
	private string allappsURL = string.Empty;
	private string subscribeURL = string.Empty;

	private JSONNode manifest;
	private Dictionary<string, Texture2D> ImageDownloads;

	void OnEnable () {
		foreach (var button in Buttons) {
			string btnName = button.name;
			// Copies the name so each listener keeps its own button's name, which HandleClick
			// switches on.
			button.onClick.AddListener (() => { HandleClick (btnName); });
		}
	}
	void OnDisable () {
		// Removes every runtime listener, so enabling the panel again does not stack duplicate
		// handlers.
		foreach (var button in Buttons) {
			button.onClick.RemoveAllListeners ();
		}
	}
	void HandleClick (string btnName) {
		switch (btnName) {
		case "CloseButton":
			// Stops the download coroutine, then removes both input blockers, which are separate
			// root objects and would otherwise outlive this one.
			StopAllCoroutines ();
			Destroy (collider2d);
			Destroy (collider3d);
			Destroy (this.gameObject);
			Resources.UnloadUnusedAssets ();
			CuriousMoreApps_Init.instance.Close ();
			break;
		case "FacebookButton":
			Application.OpenURL (facebookURL);
			break;
		case "TwitterButton":
			Application.OpenURL (twitterURL);
			break;
		case "InstagramButton":
			Application.OpenURL (instagramURL);
			break;
		case "WebsiteButton":
			Application.OpenURL (websiteURL);
			break;
		case "AllAppsButton":
			Application.OpenURL (allappsURL);
			break;
		case "SubscribeButton":
			Application.OpenURL (subscribeURL);
			break;
		default:
			break;
		}
	}
	void EnableMoreApps () {
		Content.gameObject.SetActive (true);
	}
	void DisableMoreApps () {
		Content.gameObject.SetActive (false);
	}
	void ShowLoader () {
		// Killing the loader's tweens first keeps a running show and hide from competing over its
		// scale.
		DOTween.Kill (Loader.transform, false);
		Loader.transform.localScale = Vector3.zero;
		Loader.transform.DOScale (Vector3.one, 0.25f).SetEase (Ease.OutBack);
	}
	void HideLoader () {
		DOTween.Kill (Loader.transform, false);
		Loader.transform.DOScale (Vector3.zero, 0.25f).SetEase (Ease.InBack);
	}

	void CreateColliders () {
		
		collider3d = new GameObject ("BlockInput3D");
		// Both blockers are placed at the depth CuriousMoreApps_Init supplies, and their width and
		// height swap between orientations.
		collider3d.transform.position = new Vector3 (0, 0, CuriousMoreApps_Init.instance.ColliderDepth);
		collider3d.transform.localScale = Vector3.one;
		var bc = collider3d.AddComponent<BoxCollider> ();
		if (isLandscape) {
			bc.size = new Vector3 (2852, 1536, 1);
		} else {
			bc.size = new Vector3 (1536, 2852, 1);
		}
		
		collider2d = new GameObject ("BlockInput2D");
		collider2d.transform.position = new Vector3 (0, 0, CuriousMoreApps_Init.instance.ColliderDepth);
		collider2d.transform.localScale = Vector3.one;
		var bc2D = collider2d.AddComponent<BoxCollider2D> ();
		if (isLandscape) {
			bc2D.size = new Vector2 (2852, 1536);
		} else {
			bc2D.size = new Vector2 (1536, 2852);
		}
	}
	void Start () {
		CreateColliders ();

		DisableMoreApps ();

		HotSwapPortrait ();

		currentBGColor = new Color (30 / 255f, 174 / 255f, 251 / 255f);
		currentFGColor = new Color (5 / 255f, 155 / 255f, 236 / 255f);
		currentFadeColor = new Color (1 / 255f, 84 / 255f, 162 / 255f);

		SetColors ();

		// Every Image in the scene, not only this panel's, is made transparent and faded back to
		// its own colour over a quarter second.
		foreach (var image in FindObjectsOfType<Image> ()) {
			Color finalColor = image.color;
			Color tempColor = image.color;
			tempColor.a = 0;
			image.color = tempColor;
			image.DOColor (finalColor, 0.25f).SetEase (Ease.OutCubic);
		}

		ShowLoader ();

		StartCoroutine (Download ());
	}

	IEnumerator Download () {
		
		ImageDownloads = new Dictionary<string, Texture2D> ();

		// Each WWW is yielded, so the coroutine resumes only after that download finishes, and the
		// requests run one after another.
		var linkmanifestDownload = new WWW (linkmanifestURL);
		yield return linkmanifestDownload;
		if (!string.IsNullOrEmpty (linkmanifestDownload.error)) {
			HideLoader ();
			yield break;
		}
		
		var linkmanifest = SimpleJSON.JSON.Parse (linkmanifestDownload.text);
		facebookURL = linkmanifest ["facebookURL"].Value;
		twitterURL = linkmanifest ["twitterURL"].Value;
		instagramURL = linkmanifest ["instagramURL"].Value;
		websiteURL = linkmanifest ["websiteURL"].Value;
		allappsURL = linkmanifest ["allappsURL"].Value;
		subscribeURL = linkmanifest ["subscribeURL"].Value;

		var manifestDownload = new WWW (manifestURL);
		yield return manifestDownload;
		if (!string.IsNullOrEmpty (manifestDownload.error)) {
			HideLoader ();
			yield break;
		}

		manifest = SimpleJSON.JSON.Parse (manifestDownload.text);
		// Dictionary.Add throws if two titles share a name, which ends the coroutine before any
		// card is built.
		foreach (var node in manifest.Childs) {
			if (node ["name"].Value == CuriousMoreApps_Init.instance.CurrentGameName)
				continue;
			
			var imageDownload = new WWW (node ["image"].Value);
			yield return imageDownload;
			
			ImageDownloads.Add (node ["name"].Value, imageDownload.texture);
		}

		// Cards are built only after every image is loaded, because SetupCards looks up each
		// texture by title name.
		SetupCards ();

		HideLoader ();

		EnableMoreApps ();

		isEnabled = true;

		// Input stays off for half a second after the cards appear, the same length as the move
		// tween each card gets in SetupCards.
		yield return new WaitForSeconds (0.5f);

		inputsEnabled = true;
	}

	/// <summary>
	/// Reads comma-separated 0–255 components, e.g. "30,174,251" gives roughly (0.118, 0.682,
	/// 0.984); fewer than three parts throws.
	/// </summary>
	Color StringToColor (string colorString) {
		var part = colorString.Split (',');
		return new Color (float.Parse (part [0]) / 255f, float.Parse (part [1]) / 255f, float.Parse (part [2]) / 255f);
	}

	void SetupCards () {
		CardContent = new Dictionary<GameObject, CuriousCardData> ();

		// In portrait, isSlim sets the scale, the row's vertical placement and the spacing;
		// landscape keeps the Inspector values.
		if (!isLandscape) {
			if (isSlim ()) {
				cardScale = 1.24f;
				Content.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0f, -925f);
				cardSpacing = 300f;
			} else {
				cardScale = 1f;
				Content.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0f, -825f);
				cardSpacing = 50f;
			}
		}
		float addSpacing = 0f;
		int i = 0;
		// Uses the same manifest and skip rule as Download, so every ImageDownloads lookup finds
		// its texture.
		foreach (var node in manifest.Childs) {
			if (node ["name"].Value == CuriousMoreApps_Init.instance.CurrentGameName)
				continue;
			
			//create
			var card = Instantiate (CardPrefab);
			card.name = "Card";
			card.transform.SetParent (Content.transform);
			// Each new card becomes Content's first child, so sibling order is the reverse of
			// CardContent order.
			card.transform.SetAsFirstSibling ();
			// The tween below targets this same x, so the card stays here for half a second; while
			// it runs, Update skips this card's position and scale.
			card.GetComponent<RectTransform> ().localPosition = new Vector2 (-Screen.width - 1024, 0);
			// Spacing is added before use, so card i gets homePos.x = i × 1024 + (i + 1) ×
			// cardSpacing; with spacing 50, cards sit at 50, 1124 and 2198.
			addSpacing += cardSpacing;

			//link listener
			var btn = card.GetComponent<Button> ();
			btn.onClick.AddListener (() => { HandleCardClick (card); });

			var cardImage = card.GetComponent<Image> ();

			Texture2D tex = ImageDownloads [node ["name"].Value];
			cardImage.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f));
			// Each card gets its own copy of the material, so the _EffectAmount that Update sets
			// affects only that card.
			cardImage.material = Instantiate (cardImage.material);

			CuriousCardData data;
			data = new CuriousCardData ();
			data.homePos = new Vector2 (i * 1024 + addSpacing, 0);
			data.iosLink = node ["ioslink"].Value;
			data.androidLink = node ["androidlink"].Value;
			data.bgColor = StringToColor (node ["bgcolor"].Value);
			data.fgColor = StringToColor (node ["fgcolor"].Value);
			data.fadeColor = StringToColor (node ["fadecolor"].Value);
			CardContent.Add (card, data);

			float scale = cardScale;
			// Only the first card starts at the centre scale, because currentCard begins at 0.
			if (doesCenterScale && i == 0) {
				scale = cardCenterScale;
			}
			card.transform.localScale = Vector3.one * scale;

			card.transform.DOLocalMoveX (card.transform.localPosition.x, 0.5f, false).SetEase (Ease.OutCubic);

			i++;
		}
		// Selects currentCard, initially 0; if no cards were made, this index lookup throws.
		SetNewCard ();
	}

	void HandleCardClick (GameObject obj) {
		// Ignores the click that ends a swipe, and any click before input is enabled.
		if (didScroll)
			return;
		if (!inputsEnabled)
			return;

		var keys = CardContent.Keys.ToList ();
		int clickedIndex = keys.IndexOf (obj);
		// Tapping the selected card opens its store link (iOS on an iPhone, else Android); tapping
		// any other card selects it instead.
		if (currentCard == clickedIndex) {
			var newCardObj = keys [currentCard];
			Application.OpenURL (Application.platform == RuntimePlatform.IPhonePlayer ? CardContent [newCardObj].iosLink : CardContent [newCardObj].androidLink);
		} else {
			currentCard = clickedIndex;
			SetNewCard ();
		}
	}

	void GoLeft () {
		currentCard -= 1;
		// The index is clamped at both ends, so swiping past the first or last card keeps the
		// selection there.
		if (currentCard < 0)
			currentCard = 0;
		SetNewCard ();
	}

	void GoRight () {
		currentCard += 1;
		if (currentCard >= CardContent.Count)
			currentCard = CardContent.Count - 1;
		SetNewCard ();
	}

	void SetNewCard () {
		var keys = CardContent.Keys.ToList ();
		var newCardObj = keys [currentCard];
		// Only the targets change here; Update moves the cards and blends the colours over the
		// following frames.
		offset = CardContent [newCardObj].homePos.x;
		currentBGColor = CardContent [newCardObj].bgColor;
		currentFGColor = CardContent [newCardObj].fgColor;
		currentFadeColor = CardContent [newCardObj].fadeColor;
	}

	void OnDown () {
		float cutoff = 0.18f;
		if (isLandscape) {
			cutoff = 0.28f;
		}
		// Presses too far from the row's y are ignored: more than 18% of screen height in portrait
		// or 28% in landscape, e.g. over 345.6 px on a 1920-high screen.
		if (Mathf.Abs (Content.position.y - Input.mousePosition.y) > (Screen.height * cutoff))
			return;

		startPos = Input.mousePosition;
		isDown = true;
		didScroll = false;
	}

	void OnHold () {
		float swipeDir = startPos.x - Input.mousePosition.x;
		float screenThreshold = Screen.width * moveThreshold;
		// One drag moves at most one card, because clearing isDown stops OnHold until the next
		// press.
		if (Mathf.Abs (swipeDir) > screenThreshold) {
			if (swipeDir > 0) {
				isDown = false;
				didScroll = true;
				GoRight ();
			} else {
				isDown = false;
				didScroll = true;
				GoLeft ();
			}
		}
	}
	void OnUp () {
		didScroll = false;
		isDown = false;
	}

	void SetColors () {
		BG.color = new Color (currentBGColor.r, currentBGColor.g, currentBGColor.b, 1);
		FG.color = new Color (currentFGColor.r, currentFGColor.g, currentFGColor.b, 1);
		foreach (Transform card in Content.transform) {
			Image overlay = card.Find ("Overlay").GetComponent<Image> ();
			RectTransform contentTrans = card.GetComponent<RectTransform> ();
			// Overlay alpha grows by 0.001 per unit of distance from the centre and is capped at
			// 0.75, e.g. 500 units gives 0.5.
			float distanceVal = Mathf.Abs (contentTrans.localPosition.x) * 0.001f;
			float distanceClamp = Mathf.Clamp (distanceVal, 0f, 0.75f);
			overlay.color = new Color (currentFadeColor.r, currentFadeColor.g, currentFadeColor.b, distanceClamp);
		}
	}

	bool isSlim () {
		//16:9 1.7777777777777777
		//16:10 1.6
		//4:3 1.3333333333333333
		//3:2 1.5
		//5:3 1.6666666666666667
		//5:4 1.25
		//9:16 0.5625
		//2:3 0.6666666666666666
		//3:5 0.6
		//3:4 0.75
		//2:5 0.4
		float s4_3 = 0.625f;
		// Ratios are compared after rounding to two decimals, so 0.5625 matches any
		// width-to-height ratio that rounds to 0.56.
		float s9_16 = 0.5625f;
		
		float localRatio = (float)Screen.width / Screen.height;
		if (localRatio.ToString ("0.00") == s9_16.ToString ("0.00") ||
		    localRatio.ToString ("0.00") == s4_3.ToString ("0.00")) {
			return true;
		}
		return false;
	}
	void HotSwapPortrait () {
		// Called every frame from Update, so a change of screen shape swaps the layout.
		if (!isLandscape && HotSwap != null && HotSwap.Length > 0) {
			if (isSlim ()) {
				HotSwap [0].SetActive (false);
				HotSwap [1].SetActive (true);
				Loader.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0f, -100f);
			} else {
				HotSwap [0].SetActive (true);
				HotSwap [1].SetActive (false);
				Loader.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0f, 0f);
			}
		}
	}

	void Update () {
		HotSwapPortrait ();

		if (inputsEnabled) {
			if (Input.GetMouseButtonDown (0)) {
				OnDown ();
			}
			if (isDown) {
				OnHold ();
			}
			if (Input.GetMouseButtonUp (0)) {
				OnUp ();
			}
		}
			
		// Input is polled before this check, but inputsEnabled becomes true only after isEnabled
		// does.
		if (!isEnabled)
			return;

		// Lerping by deltaTime × speed closes a share of the gap each frame; at 60 fps, colours
		// cover about 8% and positions about 17% of the remaining gap.
		BG.color = Color.Lerp (BG.color, new Color (currentBGColor.r, currentBGColor.g, currentBGColor.b, 1), Time.deltaTime * colorSpeed);
		FG.color = Color.Lerp (FG.color, new Color (currentFGColor.r, currentFGColor.g, currentFGColor.b, 1), Time.deltaTime * colorSpeed);

		foreach (Transform card in Content.transform) {

			var rawImage = card.GetComponent<Image> ();
			Image overlay = card.Find ("Overlay").GetComponent<Image> ();
			var mat = rawImage.material;
			RectTransform contentTrans = card.GetComponent<RectTransform> ();

			if (!DOTween.IsTweening (card)) {
				// The target x is homePos.x − offset; e.g. with spacing 50 and the second card
				// selected, the first card heads to 50 − 1124 = −1074.
				contentTrans.localPosition = Vector3.Lerp (contentTrans.localPosition, CardContent [card.gameObject].homePos + (Vector2.left * offset), Time.deltaTime * moveSpeed);
			}

			float distanceVal = Mathf.Abs (contentTrans.localPosition.x) * 0.001f;
			float distanceClamp = Mathf.Clamp (distanceVal, 0f, 0.75f);
			overlay.color = Color.Lerp (overlay.color, new Color (currentFadeColor.r, currentFadeColor.g, currentFadeColor.b, distanceClamp), Time.deltaTime * colorSpeed);

			// The shader effect rises by 0.001 per unit from the centre and reaches 1 at 1000
			// units.
			float alphaVal = Mathf.Abs (contentTrans.localPosition.x) * 0.001f;
			float alphaClamp = Mathf.Clamp (alphaVal, 0f, 1f);
			mat.SetFloat ("_EffectAmount", alphaClamp);
			card.GetComponent<Image> ().material = mat;

			float scaleDiv = Mathf.Abs (contentTrans.localPosition.x) * 0.0001f;
			// Scale drops by 0.0001 per unit from cardCenterScale and never goes below 1, e.g.
			// 1.12 at the centre and 1.0 from 1200 units out.
			float scaleClamp = Mathf.Clamp (cardCenterScale - scaleDiv, 1f, cardCenterScale);
			if (doesCenterScale && !DOTween.IsTweening (card)) {
				contentTrans.localScale = Vector3.one * scaleClamp;
			}
		}
	}
}
