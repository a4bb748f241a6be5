/*
 * Holds one sprite's visual state and the ways to set it. Init fills the fields from XML
 * attributes, first from a default appearance's node and then from its own node. On the way it
 * flips the sign of rotation, y and skewY and folds some skews into rotation. GetCopy and
 * MatchAppearance copy whole states. BlendAppearance eases this state toward another, and
 * InterpolateAppearance sets it between two others by a factor. SpiffySprite reads these fields
 * when rendering and when choosing how to animate.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;


public class SpiffySpriteAppearance {
	
	public string itemName = "itemName";
	public string spriteName = "spiffySprite";

	public float rotation = 0;
	public float x = 0;
	public float y = 0;
	public float z = 0;
	public float scaleX = 1;
	public float scaleY = 1;
	public float alpha = 1;
	public float skewX = 0;
	public float skewY = 0;
	public float skewProgress = 0;
	/// <summary>
	/// Stored as 1 or 0; PlayAnimation requires exactly 1, while RenderAppearance treats any
	/// non-zero value as shown.
	/// </summary>
	public int visible = 1;
	/// <summary>
	/// Has no field initializer, so it starts as Loop, the enum's first member, until XML or a copy
	/// sets it.
	/// </summary>
	public AnimationMode animationMode;

	/// <summary>
	/// Init keeps its config node here, which is what a later Init reads when this appearance is
	/// passed as its default.
	/// </summary>
	public XmlNode xmlNode;

	/// <summary>
	/// Missing attributes keep their previous values, so each field ends with this node's value,
	/// else the default node's value, else the field initializer. Numbers are parsed with the
	/// invariant culture, so "0.5" reads the same on any locale; a malformed number makes
	/// float.Parse throw.
	/// </summary>
	public void Init(XmlNode config, List<string> tweenedProperties, SpiffySpriteAppearance defaultAppearance) {
		this.xmlNode = config;

		// If a default appearance was supplied
		// Initialize the appearance with default values
		if (defaultAppearance != null && defaultAppearance.xmlNode != null) {
			// This default block is skipped when there is no default or its node is null, as with
			// appearances made by GetCopy.
			if (defaultAppearance.xmlNode.Attributes ["item"] != null) { itemName = defaultAppearance.xmlNode.Attributes ["item"].Value; }
			if (defaultAppearance.xmlNode.Attributes ["name"] != null) { spriteName = defaultAppearance.xmlNode.Attributes ["name"].Value; }

			// Rotation, y and skewY are negated on read; for example, y="10" becomes -10.
			if (defaultAppearance.xmlNode.Attributes ["rotation"] != null) { rotation = -float.Parse(defaultAppearance.xmlNode.Attributes ["rotation"].Value, CultureInfo.InvariantCulture); }
			if (defaultAppearance.xmlNode.Attributes ["x"] != null) { x = float.Parse(defaultAppearance.xmlNode.Attributes["x"].Value, CultureInfo.InvariantCulture); }
			if (defaultAppearance.xmlNode.Attributes ["y"] != null) { y = -float.Parse(defaultAppearance.xmlNode.Attributes["y"].Value, CultureInfo.InvariantCulture); }
			if (defaultAppearance.xmlNode.Attributes ["z"] != null) { z = float.Parse(defaultAppearance.xmlNode.Attributes["z"].Value, CultureInfo.InvariantCulture); }

			if (defaultAppearance.xmlNode.Attributes ["scaleX"] != null) { scaleX = float.Parse(defaultAppearance.xmlNode.Attributes ["scaleX"].Value, CultureInfo.InvariantCulture); }
			if (defaultAppearance.xmlNode.Attributes ["scaleY"] != null) { scaleY = float.Parse(defaultAppearance.xmlNode.Attributes ["scaleY"].Value, CultureInfo.InvariantCulture); }
			if (defaultAppearance.xmlNode.Attributes ["alpha"] != null) { alpha = float.Parse(defaultAppearance.xmlNode.Attributes ["alpha"].Value, CultureInfo.InvariantCulture); }

			if (defaultAppearance.xmlNode.Attributes ["skewX"] != null) {
				skewX = float.Parse(defaultAppearance.xmlNode.Attributes ["skewX"].Value, CultureInfo.InvariantCulture);
			}
			if (defaultAppearance.xmlNode.Attributes ["skewY"] != null) {
				skewY = -float.Parse(defaultAppearance.xmlNode.Attributes ["skewY"].Value, CultureInfo.InvariantCulture);
			}
			if (defaultAppearance.xmlNode.Attributes ["visible"] != null) { visible = defaultAppearance.xmlNode.Attributes ["visible"].Value == "true" ? 1 : 0; }

			if (defaultAppearance.xmlNode.Attributes ["animationMode"] != null) {
				// Unrecognised values leave animationMode unchanged; no text maps to Continue or
				// None.
				if (defaultAppearance.xmlNode.Attributes ["animationMode"].Value == "loop") { animationMode = AnimationMode.Loop; }
				if (defaultAppearance.xmlNode.Attributes ["animationMode"].Value == "playOnce") { animationMode = AnimationMode.PlayOnce; }
				if (defaultAppearance.xmlNode.Attributes ["animationMode"].Value == "singleFrame") { animationMode = AnimationMode.SingleFrame; }
			}
		}

		// Override the default values with those from the timeline item
		if (xmlNode.Attributes ["item"] != null) { itemName = xmlNode.Attributes ["item"].Value; }
		if (xmlNode.Attributes ["name"] != null) { spriteName = xmlNode.Attributes ["name"].Value; }

		if (xmlNode.Attributes ["rotation"] != null) { rotation = -float.Parse(xmlNode.Attributes ["rotation"].Value, CultureInfo.InvariantCulture); }
		if (xmlNode.Attributes ["x"] != null) { x = float.Parse(xmlNode.Attributes["x"].Value, CultureInfo.InvariantCulture); }
		if (xmlNode.Attributes ["y"] != null) { y = -float.Parse(xmlNode.Attributes["y"].Value, CultureInfo.InvariantCulture); }
		if (xmlNode.Attributes ["z"] != null) { z = float.Parse(xmlNode.Attributes["z"].Value, CultureInfo.InvariantCulture); }

		if (xmlNode.Attributes ["scaleX"] != null) { scaleX = float.Parse(xmlNode.Attributes ["scaleX"].Value, CultureInfo.InvariantCulture); }
		if (xmlNode.Attributes ["scaleY"] != null) { scaleY = float.Parse(xmlNode.Attributes ["scaleY"].Value, CultureInfo.InvariantCulture); }
		if (xmlNode.Attributes ["alpha"] != null) { alpha = float.Parse(xmlNode.Attributes ["alpha"].Value, CultureInfo.InvariantCulture); }

		if (xmlNode.Attributes ["skewX"] != null) {
			skewX = float.Parse(xmlNode.Attributes ["skewX"].Value, CultureInfo.InvariantCulture);
		}
		if (xmlNode.Attributes ["skewY"] != null) {
			skewY = -float.Parse(xmlNode.Attributes ["skewY"].Value, CultureInfo.InvariantCulture);
		}
		// Only the exact text "true" gives 1; any other value, such as "True" or "1", gives 0.
		if (xmlNode.Attributes ["visible"] != null) { visible = xmlNode.Attributes ["visible"].Value == "true" ? 1 : 0; }

		if (xmlNode.Attributes ["animationMode"] != null) {
			if (xmlNode.Attributes ["animationMode"].Value == "loop") { animationMode = AnimationMode.Loop; }
			if (xmlNode.Attributes ["animationMode"].Value == "playOnce") { animationMode = AnimationMode.PlayOnce; }
			if (xmlNode.Attributes ["animationMode"].Value == "singleFrame") { animationMode = AnimationMode.SingleFrame; }
		}

		// Sometimes -45, 45 skews are actually encoded as 45, 45
		// In this case we need to rotate it to be a 90 rotation with no skew
		if (skewX == -skewY && skewX == -rotation) {
			// The test runs on the sign-flipped values. XML skewX 45, skewY 45 and rotation 45
			// become 45, -45 and -45, so both tests hold and only the rotation remains.
			skewX = 0;
			skewY = 0;
		}
			
		// Hardware skewing does not suppport a perspective projection along the z axis
		// We instead need to replace skewing with a rotation
		// Skewing along the X axis can be replaced by rotating the object by a positive rotation and less skewing along X
		// Skewing along the Y axis can be replaced by roating the object by a negative rotation and less skewing along Y
		if (skewX != 0 && skewY != 0) {
			// Only apply this if its tweened to that position 
			if (tweenedProperties.Contains ("skewX") || tweenedProperties.Contains ("skewY")) {
				// Reached only when both skews are non-zero and a skew is tweened, so
				// tweenedProperties must then be non-null. skewY is folded into rotation and
				// skewX: rotation 10, skewX 20, skewY 5 becomes rotation 15, skewX 25, skewY 0.
				rotation = rotation + skewY;
				skewX = skewX + skewY;
				skewY = 0;
			}
		}
	}

	/// <summary>
	/// Returns a new object with the same values; xmlNode is not copied, so the copy cannot serve
	/// as a default for Init.
	/// </summary>
	public SpiffySpriteAppearance GetCopy() {
		return new SpiffySpriteAppearance () {
			itemName = this.itemName,
			spriteName = this.spriteName,
			rotation = this.rotation,
			x = this.x,
			y = this.y,
			z = this.z,
			scaleX = this.scaleX,
			scaleY = this.scaleY,
			alpha = this.alpha,
			skewX = this.skewX,
			skewY = this.skewY,
			skewProgress = this.skewProgress,
			visible = this.visible,
			animationMode = this.animationMode
		};
	}

	/// <summary>
	/// Overwrites this object in place rather than replacing it, so any holder of this reference,
	/// such as a SpiffySprite whose appearance it is, sees the new values.
	/// </summary>
	public void MatchAppearance(SpiffySpriteAppearance appearance) {
		this.itemName = appearance.itemName;
		this.spriteName = appearance.spriteName;
		this.rotation = appearance.rotation;
		this.x = appearance.x;
		this.y = appearance.y;
		this.scaleX = appearance.scaleX;
		this.scaleY = appearance.scaleY;
		this.alpha = appearance.alpha;
		this.skewX = appearance.skewX;
		this.skewY = appearance.skewY;
		this.skewProgress = appearance.skewProgress;
		this.visible = appearance.visible;
		this.animationMode = appearance.animationMode;
	}

	/// <summary>
	/// Moves each number a fraction of the way toward the target: x 0 toward 10 with factor 0.25
	/// gives 2.5, then 4.375 on a second call. skewProgress eases toward 1 the same way. Names and
	/// animation mode switch at once, but visible changes only when factor is exactly 1.
	/// </summary>
	public void BlendAppearance(SpiffySpriteAppearance appearance, float factor) {
		this.itemName = appearance.itemName;
		this.spriteName = appearance.spriteName;
		this.rotation += (appearance.rotation - this.rotation) * factor;
		this.x += (appearance.x - this.x) * factor;
		this.y += (appearance.y - this.y) * factor;
		this.scaleX += (appearance.scaleX - this.scaleX) * factor;
		this.scaleY += (appearance.scaleY - this.scaleY) * factor;
		this.alpha += (appearance.alpha - this.alpha) * factor;
		this.skewX += (appearance.skewX - this.skewX) * factor;
		this.skewY += (appearance.skewY - this.skewY) * factor;
		this.skewProgress += (1f - this.skewProgress) * factor;
		this.visible = factor == 1f ? appearance.visible : this.visible;
		this.animationMode = appearance.animationMode;
	}

	/// <summary>
	/// Sets this to a point between A and B: factor 0.5 with A.x 0 and B.x 10 gives x 5, and
	/// factors outside 0 to 1 extrapolate. skewProgress becomes the factor itself. Visible and
	/// animation mode come from A until factor reaches 1.
	/// </summary>
	public void InterpolateAppearance(SpiffySpriteAppearance appearanceA, SpiffySpriteAppearance appearanceB, float factor) {
		this.rotation = appearanceA.rotation + (appearanceB.rotation - appearanceA.rotation) * factor;
		this.x = appearanceA.x + (appearanceB.x - appearanceA.x) * factor;
		this.y = appearanceA.y + (appearanceB.y - appearanceA.y) * factor;
		this.scaleX = appearanceA.scaleX + (appearanceB.scaleX - appearanceA.scaleX) * factor;
		this.scaleY = appearanceA.scaleY + (appearanceB.scaleY - appearanceA.scaleY) * factor;
		this.alpha = appearanceA.alpha + (appearanceB.alpha - appearanceA.alpha) * factor;
		this.skewX = appearanceA.skewX + (appearanceB.skewX - appearanceA.skewX) * factor;
		this.skewY = appearanceA.skewY + (appearanceB.skewY - appearanceA.skewY) * factor;
		this.skewProgress = factor;
		this.visible = factor < 1f ? appearanceA.visible : appearanceB.visible;
		this.animationMode = factor < 1f ? appearanceA.animationMode : appearanceB.animationMode;
	}

	/// <summary>
	/// Continue and None are never produced by Init; SpiffySprite uses None to mean no override and
	/// gives neither a case when playing.
	/// </summary>
	public enum AnimationMode {
		Loop,
		PlayOnce,
		SingleFrame,
		Continue,
		None
	}

}
