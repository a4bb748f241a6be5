/*
 * A named group whose sprite list starts empty rather than null.
 */
using System.Collections.Generic;

public class SpiffySpriteGroup {

	public string name;
	public List<SpiffySprite> sprites = new List<SpiffySprite>();

}
