/*
 * Drives a layered 2D character from one XML text asset. Awake parses library items, poses and
 * sequences, builds one child sprite object per entry of the default pose, then collects named
 * sprite groups; these steps must run in that order because each reads the dictionaries the step
 * before it filled. During playback, Update walks the current sequence's pose list and blends
 * every sprite not under override control toward the current pose. When that pose's time runs out,
 * Update snaps to it and advances to the next pose, the next sequence or a pause. Public methods
 * let callers start, pause, resume or scrub a sequence, snap to a pose, and show or hide groups;
 * SnapToPose and SnapToSequenceTime re-render at once, while StartSequence leaves the motion to
 * the next Update.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using Holoville.HOTween;

public class SpiffyAnimation : UnityEngine.MonoBehaviour {

	public UnityEngine.TextAsset characterXML;
	public tk2dSpriteCollectionData spriteCollectionData;
	public tk2dSpriteCollectionData[] spriteCollectionDataObjects;
	
	/// <summary>
	/// When true, Awake starts defaultSequence; otherwise the character is left paused on
	/// defaultPoseName.
	/// </summary>
	public bool playAutomatically = true;
	/// <summary>
	/// Consulted when a sequence that neither loops nor names a nextSequence finishes: true starts
	/// defaultSequence, false stops Update's pose progression.
	/// </summary>
	public bool defaultFallback = true;
	/// <summary>
	/// Must name a pose present in the XML; it decides which sprites get created, supplies unset
	/// values for poses parsed after it and is the starting point of SnapToSequenceTime.
	/// </summary>
	public string defaultPoseName = "Default";
	public string defaultSequence = "Idle";
	public float timeScale = 1.0f;
	
	// Z-axis separation between each sprite
	private float layerSpacing = 0.01f;
	
	// API-accessible variables
	private Dictionary<string, SpiffySprite> _spiffySprites;
	/// <summary>
	/// These accessors hand out the internal dictionaries themselves, so changes made through them
	/// affect playback directly.
	/// </summary>
	public SpiffySequenceDef currentSequence { get { return _currentSequence; }}
	public Dictionary<string, SpiffySequenceDef> sequences { get { return _sequences; }}
	public Dictionary<string, SpiffyPose> poses { get { return _poses; }}
	public Dictionary<string, SpiffySpriteGroup> groups { get { return _groups; }}
	public Dictionary<string, SpiffySprite> spiffySprites { get { return _spiffySprites; }}
	
	// Config data from XML file
	private Dictionary<string, SpiffyLibraryItem> libraryItems;
	/// <summary>
	/// Filled by ParseConfig and keyed by each pose's name attribute; every pose maps sprite names
	/// to that sprite's appearance in the pose.
	/// </summary>
	private Dictionary<string, SpiffyPose> _poses;
	/// <summary>
	/// Keyed by sequence name; a sequence's duration is the sum of its pose times.
	/// </summary>
	private Dictionary<string, SpiffySequenceDef> _sequences;
	/// <summary>
	/// Built by CreateGroups after the sprites exist, because each group holds SpiffySprite
	/// components rather than names.
	/// </summary>
	private Dictionary<string, SpiffySpriteGroup> _groups;

	// Current state
	private SpiffySequenceDef _currentSequence;
	/// <summary>
	/// The entry of the current sequence being played; its time and easeType drive Update's
	/// blending.
	/// </summary>
	private SpiffySequencePose _currentSequencePose;
	private SpiffyPose _currentPose;
	/// <summary>
	/// Index of _currentSequencePose within _currentSequence.sequencePoses; OnPoseComplete advances
	/// it by one.
	/// </summary>
	private int _currentPoseNumber;
	/// <summary>
	/// Seconds left before the current pose completes; StartSequencePose sets it and Update counts
	/// it down by deltaTime.
	/// </summary>
	private float _poseRemainingTime;
	private string _currentPoseName;
	private string _currentSequenceName;
	/// <summary>
	/// When true Update neither advances nor renders; frame animations are paused separately by
	/// PauseSequence.
	/// </summary>
	private bool _paused;
	
	// Unity Methods
	// -------------
	void Awake(){
		// Must come first, since CreateSprites, CreateGroups and SnapToPose all read the
		// dictionaries it fills.
		ParseConfig();
		
		// Default to single sprite collection data if list not filled
		if(spriteCollectionDataObjects.Length == 0){
			spriteCollectionDataObjects = new tk2dSpriteCollectionData[1];
			spriteCollectionDataObjects[0] = spriteCollectionData;
		}
		
		// Sprites are created before groups because CreateGroups looks each member up in
		// _spiffySprites.
		CreateSprites();
		CreateGroups();
		_poseRemainingTime = 0.0f;
		
		// Snap to default pose
		SnapToPose(defaultPoseName);
		
		// If playing automatically, start the first sequence
		if(playAutomatically) StartSequence(defaultSequence);
		else PauseSequence();
		
		// Render automatic values
		RenderSprites();
	}
	
	/// <summary>
	/// While unpaused, moves sprites toward the current pose; once the pose's remaining time fits
	/// within this frame, it snaps exactly onto the pose and moves on, so the blend never leaves a
	/// pose short of its target.
	/// </summary>
	public void Update(){
		
		// If sequence not paused
		if(_paused == false){
		
			// If there is sequence or pose loaded,
			//  progress through current pose time, transition to next pose if needed
			if(_currentPoseName != null && _currentSequenceName != null){
				// A pose whose time is zero or shorter than one frame takes this branch
				// immediately and is never blended.
				if(_poseRemainingTime <= UnityEngine.Time.deltaTime){
					SnapToPose(_currentPoseName);
					OnPoseComplete();
				} else {
	
					// Calculate pose weight and apply appearances from current pose
					EaseType easeType = EaseType.Linear;
					if(_currentSequencePose.easeType != null){
						// Enum.Parse throws for a name that is not an EaseType member, and the
						// string is parsed again on every frame.
						easeType = (EaseType)System.Enum.Parse(typeof(EaseType), _currentSequencePose.easeType);
					}
					TweenVar travelVar = new TweenVar(_currentSequencePose.time, 0.0f, 1.0f, easeType);
					// The argument is the fraction of the pose already elapsed: a 1 s pose with
					// 0.25 s remaining passes 0.75.
					float currentEasedTime = travelVar.Update(1.0f - _poseRemainingTime / _currentSequencePose.time);
					
					// Frame time divided by eased progress gives this frame's blend weight: if the
					// eased value is 0.5 and deltaTime is 0.016, the weight is 0.032. An eased
					// value of 0 gives positive infinity, which Clamp01 turns into 1.
					float skewWeight = UnityEngine.Time.deltaTime / currentEasedTime;
					skewWeight = UnityEngine.Mathf.Clamp01(skewWeight);
					
					List<string> spriteKeys = new List<string>(_spiffySprites.Keys);
					foreach(string key in spriteKeys){
						SpiffySprite spiffySprite = _spiffySprites[key];
						// Sprites with overrideControl set are left to outside code and skipped.
						if(spiffySprite.overrideControl == false){
							// Throws if the current pose has no entry for a sprite that was
							// created from the default pose.
							SpiffySpriteAppearance targetAppearance = _currentPose.spriteAppearances[key];
							spiffySprite.appearance.BlendAppearance(targetAppearance, skewWeight);
						}
					}
					
					_poseRemainingTime -= UnityEngine.Time.deltaTime;
				}
			}
			
			// Update transforms for any sprites affected in this update
			RenderSprites();
		}
	}
		
	// Sprite methods
	// --------------
	public void RenderSprites(){
		RenderSprites(false);
	}
	/// <summary>
	/// The flag is passed through to each sprite's RenderAppearance; the parameterless overload
	/// passes false.
	/// </summary>
	public void RenderSprites(bool onlyTweenedProperties){
		List<string> spriteKeys = new List<string>(_spiffySprites.Keys);
		foreach(string key in spriteKeys){
			SpiffySprite spiffySprite = _spiffySprites[key];
			spiffySprite.RenderAppearance(onlyTweenedProperties);
		}
	}
	
	
	// Animation control methods
	// -------------------------
	
	public void SnapToSequenceTime(string sequenceName, float targetTime){
		SnapToSequenceTime(sequenceName, targetTime, true);
	}
	
	// Set animation to a time within a particular sequence
	public void SnapToSequenceTime(string sequenceName, float targetTime, bool controlAnimations){
		
		// Set the current sequence
		_currentSequenceName = sequenceName;
		// An unknown sequence name throws KeyNotFoundException from the dictionary lookup.
		_currentSequence = _sequences[_currentSequenceName];
		// Pausing first keeps Update from moving sprites off the scrubbed position; it also pauses
		// frame animations and renders once.
		PauseSequence();
		
		// Ensure targetTime lies within duration of sequence
		while(targetTime < 0){
			// Wraps targetTime into 0 to duration: with a 2 s sequence, 5 becomes 1 and -0.5
			// becomes 1.5, while a target equal to the duration is kept. The loops need a positive
			// duration whenever the target lies outside that range.
			targetTime += _currentSequence.duration;
		}
		while(targetTime > _currentSequence.duration){
			targetTime -= _currentSequence.duration;
		}
		
		// Get poses at the current time
		SpiffyPose fromPose = poses[defaultPoseName];
		SpiffyPose toPose = poses[_currentSequence.sequencePoses[0].poseName];
		float currentTime = 0;
		float runOffTime = targetTime;
		float rawSkewWeight = 0;
		
		SpiffySequencePose fromSequencePose = _currentSequence.sequencePoses[0];
		SpiffySequencePose toSequencePose = fromSequencePose;
		
		int numSequencePoses = _currentSequence.sequencePoses.Count;
		// Adds up pose times until it reaches the pose containing targetTime. During pose i the
		// sprites travel from pose i-1 to pose i, so each pose passed shifts from and to forward
		// and takes its time off runOffTime. Example: A (1 s), B (2 s), target 2: after A, from is
		// A, to is B, runOffTime is 1; at B the total 3 reaches 2, giving weight 1/2 = 0.5.
		for(int i = 0; i < numSequencePoses; i++)
		{
			fromSequencePose = _currentSequence.sequencePoses[i];
			currentTime += fromSequencePose.time;
			if(currentTime < targetTime){
				
				toSequencePose = (i < numSequencePoses - 1) ? _currentSequence.sequencePoses[i+1] : fromSequencePose;
				fromPose = poses[fromSequencePose.poseName];
				toPose = poses[toSequencePose.poseName];
				runOffTime -= fromSequencePose.time;
			}
			else
			{
				// The equality case yields 1 instead of 0/0 for a zero-length pose with nothing
				// left over; a target of 0 breaks on the first pose with weight 0, leaving the
				// default pose.
				rawSkewWeight = ((runOffTime == fromSequencePose.time) ? 1.0f : runOffTime / fromSequencePose.time);
				break;
			}
		}
		
		float skewWeight = rawSkewWeight;		
		// toSequencePose is the pose being entered, so its easing reshapes the linear fraction
		// before interpolation.
		if(toSequencePose.easeType != null)
		{
			EaseType easeType = (EaseType)System.Enum.Parse(typeof(EaseType), toSequencePose.easeType);
			TweenVar skewVar = new TweenVar(0, 1.0f, 1.0f, easeType);
			skewWeight = skewVar.Update(rawSkewWeight);
		}
		
		
		
		List<string> spriteKeys = new List<string>(_spiffySprites.Keys);
		foreach(string key in spriteKeys){
			SpiffySprite spiffySprite = _spiffySprites[key];
			if(spiffySprite.overrideControl == false){
				SpiffySpriteAppearance fromAppearance = fromPose.spriteAppearances[key];
				SpiffySpriteAppearance toAppearance = toPose.spriteAppearances[key];
				
				// Set up pose transition data
				spiffySprite.SetCurrentSkewPositions(fromAppearance);
				spiffySprite.SetTargetSkewPositions(toAppearance);
				spiffySprite.appearance.InterpolateAppearance(fromAppearance, toAppearance, skewWeight);
				
				// Set up sprite animations
				if(controlAnimations){
					spiffySprite.GotoAnimationTime(targetTime);
				} else {
					spiffySprite.PlayAnimation();
				}
			}
		}
		
		// Snap to new sequence times
		RenderSprites();
	}
	
	public void StartSequence(string sequenceName){
		// A negative transition time tells StartSequencePose to use the first pose's own time.
		StartSequence(sequenceName, -1.0f);
	}
	
	public void StartSequence(string sequenceName, float transitionTime){
		_currentSequenceName = sequenceName;
		_currentSequence = _sequences[_currentSequenceName];
		_paused = false;
		
		// Sprites only receive new targets here; they start moving on the next Update, and nothing
		// is rendered immediately.
		StartSequencePose(0, transitionTime);
	}
	
	public void PauseSequence(){
		PauseSequence(true);
	}
	
	public void PauseSequence(bool pauseAnimations){
		// The flag stops Update from blending and rendering; the RenderSprites call below still
		// draws the state reached so far.
		_paused = true;
		
		// Pause frame animations in sprites
		if(pauseAnimations){
			List<string> spriteKeys = new List<string>(_spiffySprites.Keys);
			foreach(string key in spriteKeys){
				SpiffySprite spiffySprite = _spiffySprites[key];
				// Only sprites under this component's control are paused, and the condition is
				// false for a sprite with no animatedSprite.
				if(spiffySprite.overrideControl == false && spiffySprite.animatedSprite){
					spiffySprite.animatedSprite.Pause();
				}
			}
		}
		
		RenderSprites();
	}
	
	public void ResumeSequence(){
		ResumeSequence(true);
	}
	
	public void ResumeSequence(bool resumeAnimations){
		// Unlike PauseSequence this does not render; the next Update does.
		_paused = false;
		
		// Resume frame animations in sprites
		if(resumeAnimations){
			List<string> spriteKeys = new List<string>(_spiffySprites.Keys);
			foreach(string key in spriteKeys){
				SpiffySprite spiffySprite = _spiffySprites[key];
				if(spiffySprite.overrideControl == false && spiffySprite.animatedSprite){
					spiffySprite.animatedSprite.Resume();
				}
			}
		}
	}
	
	private void StartSequencePose(int poseNumber){
		StartSequencePose(poseNumber, -1.0f);
	}
	
	private void StartSequencePose(int poseNumber, float transitionTime){
		_currentPoseNumber = poseNumber;
		_currentSequencePose = _currentSequence.sequencePoses[_currentPoseNumber];
		_currentPoseName = _currentSequencePose.poseName;
		_currentPose = _poses[_currentPoseName];
		// A negative transitionTime means the pose's own time; otherwise the pose completes after
		// transitionTime seconds.
		if(transitionTime < 0){
			_poseRemainingTime = _currentSequencePose.time;
		} else {
			_poseRemainingTime = transitionTime;
		}
		
		// Send each animation to its next pose
		List<string> spriteKeys = new List<string>(_spiffySprites.Keys);
		foreach(string key in spriteKeys){
			SpiffySprite spiffySprite = _spiffySprites[key];
			if(spiffySprite.overrideControl == false){
				SpiffySpriteAppearance targetAppearance = _currentPose.spriteAppearances[key];
				// skewProgress restarts at 0 and only the target skew positions are replaced; the
				// current ones keep whatever was last set.
				spiffySprite.skewProgress = 0;
				spiffySprite.SetTargetSkewPositions(targetAppearance);
			}
		}
	}
	
	private void OnSequenceComplete(){
		
		// Figure out what to do next
		if(_currentSequence.loop){
			StartSequence(_currentSequenceName);
		}
		else if(_currentSequence.nextSequence != null){
			StartSequence(_currentSequence.nextSequence);
		}
		else if(defaultFallback){
			// If not, go to the default sequence
			StartSequence(defaultSequence);
		}
		else {
			// If no fallback, just pause
			_paused = true;
		}
	}
	
	private void OnPoseComplete(){
		// Send a message if requested
		if(_currentSequencePose.onComplete != null){
			// SendMessageUpwards calls the named method on this GameObject and its ancestors; with
			// the default options a missing receiver logs an error.
			gameObject.SendMessageUpwards(_currentSequencePose.onComplete);
		}
		
		// Go to next pose in sequence, or declare the sequence complete
		if(_currentPoseNumber + 1 < _currentSequence.sequencePoses.Count){
			StartSequencePose(_currentPoseNumber + 1);
		}
		else{
			OnSequenceComplete();
		}
	}
	
	public void SnapToPose(string poseName){
		// Jumps straight to a pose without touching sequence state; every sprite named in the pose
		// must exist in spiffySprites.
		SpiffyPose targetPose = _poses[poseName];
		foreach(SpiffySpriteAppearance appearance in targetPose.spriteAppearances.Values){
			SpiffySprite spiffyAnimatedSprite = _spiffySprites[appearance.spriteName];
			if(spiffyAnimatedSprite.overrideControl == false){
				spiffyAnimatedSprite.appearance.MatchAppearance(appearance);
				// Current and target skew positions are both set to the matched appearance, so no
				// transition remains pending.
				spiffyAnimatedSprite.SetCurrentSkewPositions(spiffyAnimatedSprite.appearance);
				spiffyAnimatedSprite.SetTargetSkewPositions(spiffyAnimatedSprite.appearance);
				spiffyAnimatedSprite.PlayAnimation();
			}
		}
		RenderSprites();
	}
	
	public void ResetAnimations(){
		
		// Reset and stop frame animations in sprites
		List<string> spriteKeys = new List<string>(_spiffySprites.Keys);
		// Unlike the pause and resume methods, this also reaches sprites under override control.
		foreach(string key in spriteKeys){
			SpiffySprite spiffySprite = _spiffySprites[key];
			if(spiffySprite.animatedSprite){
				spiffySprite.animatedSprite.SetFrame(0);
				spiffySprite.animatedSprite.Stop();
			}
		}
		
	}
	
	#region Sprite Group Management
	
	// Sprite groups
	public void ShowGroup(string groupName){
		// Unknown group names are ignored here and in HideGroup.
		if(_groups.ContainsKey(groupName))
		{
			SpiffySpriteGroup group = _groups[groupName];
			foreach(SpiffySprite sprite in group.sprites)
			{
				sprite.gameObject.SetActive(true);
			}
		}
	}
	
	public void HideGroup(string groupName){
		if(_groups.ContainsKey(groupName))
		{
			SpiffySpriteGroup group = _groups[groupName];
			foreach(SpiffySprite sprite in group.sprites)
			{
				sprite.gameObject.SetActive(false);
			}
		}
	}
	
	public SpiffySpriteGroup GetGroup(string groupName){
		if(_groups.ContainsKey(groupName)) {
			return _groups[groupName];
		}
		// An unknown name yields a new SpiffySpriteGroup that is not added to groups, so callers
		// get an object rather than null.
		return new SpiffySpriteGroup();
	}
	
	#endregion
	
	#region Character Building
	
	private void CreateSprites(){
		_spiffySprites = new Dictionary<string, SpiffySprite>();
		// Only sprites listed in the default pose are created, so that pose defines the full set
		// any other pose may refer to.
		SpiffyPose defaultPose = _poses[defaultPoseName];
		int z = 0;
		foreach(SpiffySpriteAppearance appearance in defaultPose.spriteAppearances.Values){
			
			SpiffyLibraryItem libraryItem = libraryItems[appearance.itemName];
			
			// Set up new sprite and add to list
			var spriteObject = new UnityEngine.GameObject();			
			spriteObject.name = appearance.spriteName;
			// Parenting under this transform makes the sprites follow the character's position and
			// scale.
			spriteObject.transform.parent = transform;
			
			var spiffySprite = spriteObject.AddComponent<SpiffySprite>();
			// Draw order follows enumeration of the default pose: with spacing 0.01 the fifth
			// sprite gets z 0.04, replacing the z set during parsing.
			appearance.z = z * layerSpacing;
			spiffySprite.Init(libraryItem, spriteCollectionData, appearance);
			// A repeated spriteName makes Add throw.
			_spiffySprites.Add(appearance.spriteName, spiffySprite);
			z++;
		}
	}
	
	private void CreateGroups(){
		var doc = new XmlDocument();
		// The XML is parsed a second time here, independently of ParseConfig.
		doc.LoadXml(characterXML.text);
		
		_groups = new Dictionary<string, SpiffySpriteGroup>();
		
		// The groups element is optional and only the first is read; each child must carry a name
		// attribute, and each grandchild must name an existing sprite or the lookup throws.
		if(doc.GetElementsByTagName("groups").Count > 0){
			XmlNodeList groupNodes = doc.GetElementsByTagName("groups")[0].ChildNodes;
			foreach(XmlNode groupNode in groupNodes){
			
				// Build group
				var group = new SpiffySpriteGroup();
				group.name = groupNode.Attributes["name"].Value;
				group.sprites = new List<SpiffySprite>();
				
				XmlNodeList spriteGroupNodes = groupNode.ChildNodes;
				foreach(XmlNode spriteGroupNode in spriteGroupNodes){
					string spriteName = spriteGroupNode.Attributes["name"].Value;
					SpiffySprite spiffySprite = _spiffySprites[spriteName];
					group.sprites.Add(spiffySprite);
				}
				
				// Duplicate group names make Add throw.
				_groups.Add(group.name, group);
			}
		}
	}
	
	#endregion
	
	#region XML Parsing
	
	private void ParseConfig(){
		int count;
		
		var doc = new XmlDocument();
		doc.LoadXml(characterXML.text);
		
		// Parse library items
		libraryItems = new Dictionary<string, SpiffyLibraryItem>();
		// A missing library element makes this line throw; the same holds for poses and sequences
		// below.
		XmlNodeList libItemNodes = doc.GetElementsByTagName("library")[0].ChildNodes;
				
		count = libItemNodes.Count;
		for(int counter = 0; counter < count; counter++){
			XmlNode libItemNode = libItemNodes[counter];
			var libraryItem = new SpiffyLibraryItem();
			libraryItem.name = libItemNode.Attributes["name"].Value;
			
			if(libItemNode.Attributes["xOffset"] != null){
				// InvariantCulture makes "0.5" parse the same way regardless of the device's
				// locale.
				libraryItem.xOffset = System.Single.Parse(libItemNode.Attributes["xOffset"].Value, CultureInfo.InvariantCulture);
			}
			
			if(libItemNode.Attributes["yOffset"] != null){
				// yOffset is stored negated: an attribute of 12 becomes -12.
				libraryItem.yOffset = -System.Single.Parse(libItemNode.Attributes["yOffset"].Value, CultureInfo.InvariantCulture);
			}
			
			// properties is mandatory; the comma-separated names are kept verbatim, so "x, y"
			// yields "x" and " y" with its space.
			var properties = libItemNode.Attributes["properties"].Value;
			var propertiesSplit = properties.Split(',');
			libraryItem.tweenedProperties = new List<string>();
			foreach(var propertySplit in propertiesSplit){
				libraryItem.tweenedProperties.Add(propertySplit);
			}
			
			libraryItem.initialAppearance = new SpiffySpriteAppearance();
			libraryItem.initialAppearance.Init(libItemNode, libraryItem.tweenedProperties, null);
			// Library z follows document order: the third item gets 0.02.
			libraryItem.initialAppearance.z = counter * layerSpacing;

			XmlNodeList frameNodes = libItemNode.ChildNodes;
			int framesLength = frameNodes.Count;
			// Child nodes list frame names; with no children, frames is left unassigned.
			if(framesLength > 0){
				libraryItem.frames = new List<string>();
				for(int j = 0; j < frameNodes.Count; j++){
					XmlNode frameNode = frameNodes[j];
					libraryItem.frames.Add(frameNode.Attributes["name"].Value);
				}
			}
			
			libraryItems.Add(libraryItem.name, libraryItem);
		}
		
		// Parse poses
		_poses = new Dictionary<string, SpiffyPose>();
		XmlNodeList poseNodes = doc.GetElementsByTagName("poses")[0].ChildNodes;
		foreach(XmlNode poseNode in poseNodes){
			
			var pose = new SpiffyPose();
			pose.name = poseNode.Attributes["name"].Value;
			pose.spriteAppearances = new Dictionary<string, SpiffySpriteAppearance>();
			XmlNodeList spriteNodes = poseNode.ChildNodes;
			count = spriteNodes.Count;
			for(int counter = 0; counter < count; counter++){
				XmlNode spriteNode = spriteNodes[counter];
				
				// Set default values for this sprite pose, using default pose as template for unset values
				SpiffySpriteAppearance baseAp = null;
				// Once the default pose has been parsed, later poses inherit unset values from it.
				// The default pose must therefore come first in the XML to act as a template, and
				// every sprite in a later pose must also be in the default pose.
				if(_poses.ContainsKey(defaultPoseName)){
					SpiffyPose defaultP = _poses[defaultPoseName];
					baseAp = defaultP.spriteAppearances[spriteNode.Attributes["name"].Value];
				}
				
				var appearance = new SpiffySpriteAppearance();
				// Each sprite's tweened properties come from the library item named by its item
				// attribute.
				SpiffyLibraryItem li = libraryItems[spriteNode.Attributes["item"].Value];
				appearance.Init(spriteNode, li.tweenedProperties, baseAp);
				appearance.z = counter * layerSpacing;
				// Keyed by the spriteName that Init reads; Update and SnapToPose match this key
				// against spiffySprites.
				pose.spriteAppearances.Add(appearance.spriteName, appearance);
			}
			// Duplicate pose names make Add throw; the same holds for sequence names below.
			_poses.Add(pose.name, pose);
		}
		
		// Parse sequences
		_sequences = new Dictionary<string, SpiffySequenceDef>();
		XmlNodeList sequenceNodes = doc.GetElementsByTagName("sequences")[0].ChildNodes;
		foreach(XmlNode sequenceNode in sequenceNodes){
			
			var sequence = new SpiffySequenceDef();
			sequence.name = sequenceNode.Attributes["name"].Value;
			sequence.duration = 0;
			sequence.startPose = defaultPoseName;
			
			if(sequenceNode.Attributes["loop"] != null){
				// Only the exact text "true" enables looping; "True" or "1" do not.
				sequence.loop = (sequenceNode.Attributes["loop"].Value == "true");
			}
			
			if(sequenceNode.Attributes["nextSequence"] != null){
				sequence.nextSequence = sequenceNode.Attributes["nextSequence"].Value;
			}
			
			if(sequenceNode.Attributes["startPose"] != null){
				sequence.startPose = sequenceNode.Attributes["startPose"].Value;
			}
			
			sequence.sequencePoses = new List<SpiffySequencePose>();
			XmlNodeList sequencePoseNodes = sequenceNode.ChildNodes;
			count = sequencePoseNodes.Count;
			for(int counter = 0; counter < count; counter++){
				XmlNode poseNode = sequencePoseNodes[counter];			
				var poseDef = new SpiffySequencePose();
				poseDef.poseName = poseNode.Attributes["name"].Value;
				// time is required on every pose entry; with times 0.5 and 1.5 the sequence
				// duration becomes 2.0.
				poseDef.time = System.Single.Parse(poseNode.Attributes["time"].Value, CultureInfo.InvariantCulture);
				
				if(poseNode.Attributes["onComplete"] != null){
					poseDef.onComplete = poseNode.Attributes["onComplete"].Value;
				}
				
				if(poseNode.Attributes["easeType"] != null){
					// Ease names are kept as strings and converted to EaseType only when used.
					poseDef.easeType = poseNode.Attributes["easeType"].Value;
				}
				
				sequence.sequencePoses.Add(poseDef);
				sequence.duration += poseDef.time;
			}
			
			// If the sequence loops, set the start pose to the last pose
			if(sequence.loop){
				// This overrides any startPose attribute; a looping sequence with no poses fails
				// here on index -1.
				sequence.startPose = sequence.sequencePoses[sequence.sequencePoses.Count-1].poseName;
			}
			
			_sequences.Add(sequence.name, sequence);
		}
		
	}
	
	#endregion
	
}
