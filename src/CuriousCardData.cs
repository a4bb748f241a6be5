/*
 * Plain data for one card: home position, two store links and three colors.
 */
using UnityEngine;

public class CuriousCardData {

	public Vector2 homePos;
	public string iosLink;
	public string androidLink;
	public Color bgColor;
	public Color fgColor;
	public Color fadeColor;

}
