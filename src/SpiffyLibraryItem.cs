/*
 * A serializable library item: name, offsets, tweened property names, a starting appearance and
 * frame names.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SpiffyLibraryItem {

	public string name;
	public float xOffset;
	public float yOffset;
	public List<string> tweenedProperties;
	public SpiffySpriteAppearance initialAppearance;
	public List<string> frames;

}
