/*
 * A named pose with sprite appearances keyed by string.
 */
using System.Collections.Generic;

public class SpiffyPose {

	public string name;
	public Dictionary<string, SpiffySpriteAppearance> spriteAppearances;

}
