/*
 * Colors a word's text mesh as normal, highlighted, or missing when no audio clip was found for
 * it, and loads that clip for the selected language.
 */
using UnityEngine;
using System.Collections;

public class WordButton : MonoBehaviour {
	public Color normalColor;
	public Color highlightColor;
	public Color missingColor;
	public string trimmedWord;
	public AudioClip clip;
	public bool missing = false;

	private tk2dTextMesh textMesh;

	private static Color[] missingColors = new Color[] {
		new Color(1f, 0f, 0f),
		new Color(1f, 0.5f, 0f)
	};

	private static int missingColorIndex = 0;
	/// <summary>
	/// Cycles through the two missing colors, advancing before reading, so the first call returns
	/// orange and the next returns red.
	/// </summary>
	public static Color GetMissingColor () {
		missingColorIndex++;
		if(missingColorIndex >= missingColors.Length) {
			missingColorIndex = 0;
		}
		return missingColors[missingColorIndex];
	}

	public void Awake () {
		textMesh = gameObject.GetComponent<tk2dTextMesh>();
		textMesh.color = missing ? missingColor : normalColor;
		textMesh.Commit();
	}

	public void UnHighlight () {
		textMesh.color = missing ? missingColor : normalColor;
		textMesh.Commit();
		// Cancels a pending timed unhighlight so it cannot fire later and undo a new highlight.
		StopCoroutine("DelayUnHighlight");
	}

	public void Highlight () {
		textMesh.color = highlightColor;
		textMesh.Commit();
	}

	public void HighlightForTime (float time) {
		textMesh.color = highlightColor;
		textMesh.Commit();
		// Started by name so UnHighlight can stop it by name.
		StartCoroutine("DelayUnHighlight", time);
	}

	private IEnumerator DelayUnHighlight (float time) {
		yield return new WaitForSeconds(time);
		UnHighlight();
	}

	public void LoadClip () {
		SystemLanguage l = LanguageMenu.selectedLanguage;
		// Unicode FormD splits accented letters into a base letter plus a combining mark before
		// the resource path is built.
		string filename = trimmedWord.Normalize(System.Text.NormalizationForm.FormD);
		clip = Resources.Load("Audio/Words/" + l.ToString() + "/" + filename) as AudioClip;
		// A failed load yields null, which Unity's object truth test treats as false, so the word
		// is marked missing.
		missing = clip ? false : true;
		missingColor = GetMissingColor();
		textMesh.color = missing ? missingColor : normalColor;
		textMesh.Commit();
	}
}
