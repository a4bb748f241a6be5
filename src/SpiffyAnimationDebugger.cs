/*
 * Draws an on-screen debugging panel for the SpiffyAnimation on the same GameObject using Unity's
 * immediate-mode GUI, rebuilt on every OnGUI call. Columns list poses, sequences and groups, each
 * collapsible through a bool field that persists between calls, plus a column of playback and
 * scale controls. The pose, sequence, group and pause/resume buttons call the character's public
 * methods directly.
 */
using System.Collections.Generic;
using Holoville.HOTween;

public class SpiffyAnimationDebugger : UnityEngine.MonoBehaviour {
	
	public UnityEngine.Vector2 offset = new UnityEngine.Vector2(20, 20);
	
	private SpiffyAnimation character;
	private float scaleValue;
	private bool showPoses;
	private bool showSequences;
	private bool showGroups;
	
	void Start(){

		// Looked up once; if the GameObject has no SpiffyAnimation, OnGUI draws nothing.
		character = gameObject.GetComponent<SpiffyAnimation>();
	    
	}

	void OnGUI(){
		if (character != null){
			int windowHeight;
			
			// Layout is authored for a 768-pixel-wide screen and scaled uniformly: on a 1536-pixel
			// screen every rect is drawn twice as large.
			float scaleFactor = UnityEngine.Screen.width / 768.0f;
			UnityEngine.Matrix4x4 m = UnityEngine.Matrix4x4.Scale(new UnityEngine.Vector3(scaleFactor, scaleFactor, scaleFactor));
			UnityEngine.GUI.matrix = m;
	
			// List of poses
			if(character.poses != null){
				// The expanded height gives 35 pixels to the title, the hide button and each
				// entry, plus 5: three poses give (3 + 2) * 35 + 5 = 180; collapsed, the height is
				// 75.
				windowHeight = (showPoses) ? (character.poses.Count + 2) * 35 + 5 : 75;
				UnityEngine.GUI.BeginGroup (new UnityEngine.Rect (offset.x, offset.y, 140, windowHeight));
					UnityEngine.GUI.Box(new UnityEngine.Rect(0, 0, 140, windowHeight), "Poses");
					
					if(showPoses){
					
						if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35, 120, 30), "Hide Menu")) {
							showPoses = false;
						}
						
						int count = 0;
						foreach(SpiffyPose pose in character.poses.Values){
							// Entries start at row 2 (y = 70), below the title and the hide
							// button.
							if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35 * (count + 2), 120, 30), pose.name)) {
								character.SnapToPose(pose.name);
								// Pausing after the snap stops Update from blending the sprites
								// away from the chosen pose.
								character.PauseSequence();
							}
							count++;
						}
						
					} else {
						if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35, 120, 30), "Show Menu")) {
							showPoses = true;
						}
					}
					
				UnityEngine.GUI.EndGroup();
			}
			

			// List of sequences
			if(character.sequences != null){
				windowHeight = (showSequences) ? (character.sequences.Count + 2) * 35 + 5 : 75;
				// Columns sit 150 pixels apart, 10 more than their 140-pixel width.
				UnityEngine.GUI.BeginGroup (new UnityEngine.Rect (offset.x + 150, offset.y, 140, windowHeight));
					UnityEngine.GUI.Box(new UnityEngine.Rect(0, 0, 140, windowHeight), character.currentSequence.name);
					
					if(showSequences){
					
						if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35, 120, 30), "Hide Menu")) {
							showSequences = false;
						}
						
						int count = 0;
						foreach(SpiffySequenceDef sequence in character.sequences.Values){
							if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35 * (count + 2), 120, 30), sequence.name)) {
								character.StartSequence(sequence.name);
							}
							count++;
						}
						
					} else {
						if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35, 120, 30), "Show Menu")) {
							showSequences = true;
						}
					}
					
				UnityEngine.GUI.EndGroup();
			}
			
						
			// List of groups
			if(character.groups != null){
				windowHeight = (showGroups) ? (character.groups.Count + 2) * 35 + 5 : 75;
				UnityEngine.GUI.BeginGroup (new UnityEngine.Rect (offset.x + 300, offset.y, 140, windowHeight));
					UnityEngine.GUI.Box(new UnityEngine.Rect(0, 0, 140, windowHeight), "Groups");
					
					if(showGroups){
						
						if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35, 120, 30), "Hide Menu")) {
							showGroups = false;
						}
						
						int count = 0;
						foreach(SpiffySpriteGroup group in character.groups.Values){
							// Each group row has ON and OFF buttons followed by the group's name
							// as a label.
							if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35 * (count + 2), 35, 30), "ON")) {
								character.ShowGroup(group.name);
							}
							if(UnityEngine.GUI.Button(new UnityEngine.Rect(45, 35 * (count + 2), 35, 30), "OFF")) {
								character.HideGroup(group.name);
							}
							UnityEngine.GUI.Label(new UnityEngine.Rect(85, 35 * (count + 2) + 5 , 100, 30), group.name);
							count++;
						}
						
					} else {
						if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35, 120, 30), "Show Menu")) {
							showGroups = true;
						}
					}
					
				UnityEngine.GUI.EndGroup();
			}
			
			
					
			// Playback controls
			windowHeight = 150;
			UnityEngine.GUI.BeginGroup (new UnityEngine.Rect (offset.x + 450, offset.y, 140, windowHeight));
				UnityEngine.GUI.Box(new UnityEngine.Rect(0, 0, 140, windowHeight), "Controls");
				
				if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 35, 120, 30), "PauseSequence")) {
					character.PauseSequence();
				}

				if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 70, 120, 30), "ResumeSequence")) {
					character.ResumeSequence();
				}
				
				if(UnityEngine.GUI.Button(new UnityEngine.Rect(10, 105, 57, 30), "-")) {
					// Halving and doubling act on the character's transform, which also scales the
					// child sprite objects.
					character.transform.localScale = character.transform.localScale * 0.5f;
				}
				
				if(UnityEngine.GUI.Button(new UnityEngine.Rect (73, 105, 57, 30), "+")) {
					character.transform.localScale = character.transform.localScale * 2.0f;
				}

			UnityEngine.GUI.EndGroup();
			
			
		}
	


	}
}
