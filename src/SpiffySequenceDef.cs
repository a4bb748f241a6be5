/*
 * Holds a sequence definition's data only, with no behaviour: names, a loop flag, poses and a
 * duration.
 */
using System.Collections.Generic;

using UnityEngine;

public class SpiffySequenceDef {

	public string name;
	public bool loop;
	public string nextSequence;
	public string startPose;
	public List<SpiffySequencePose> sequencePoses;
	public float duration;

}
