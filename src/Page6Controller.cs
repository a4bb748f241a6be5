using UnityEngine;
using System;

/// <summary>
/// Page 6 controller.
/// 
/// Drag up and down to make the animal do a dance.
/// </summary>
public class Page6Controller : PageController {

	// Public

	/// <summary>
	/// The scrub clip
	/// </summary>
	public AudioClip scrubClip;
	
	// Private

	/// <summary>
	/// The velocity the dance returns to after each
	/// stroke.
	/// </summary>
	private float targetVelocity = 0.85f;

	/// <summary>
	/// The current dance velocity.
	/// </summary>
	private float velocity;

	/// <summary>
	/// The SpiffySpriteGroup for the ground (2 children)
	/// </summary>
	private SpiffySpriteGroup groundGroup;

	/// <summary>
	/// The SpiffySpriteGroup for the left flowers (2 children)
	/// </summary>
	private SpiffySpriteGroup flowersGroup1;

	/// <summary>
	/// The SpiffySpriteGroup for the right flowers (2 children)
	/// </summary>
	private SpiffySpriteGroup flowersGroup2;

	/// <summary>
	/// The last Y position of a drag event.
	/// </summary>
	private float lastY;

	/// <summary>
	/// Whether or not the plant is being dragged.
	/// </summary>
	private bool dragging;

	/// <summary>
	/// The sequence percent;
	/// </summary>
	private float sequencePercent;

	/// <summary>
	/// The number dances.
	/// </summary>
	private int numDances;
	
	/// <summary>
	/// Init the specified bookPage and controller.
	/// </summary>
	/// <param name="bookPage">Book page.</param>
	/// <param name="controller">Controller.</param>
	public override void Init (BookPage bookPage, BookController controller) {

		// Init vars
		if (!initialized) {

			// Super
			base.Init (bookPage, controller);
		} else {
			base.Init (bookPage, controller);
		}
	}

	/// <summary>
	/// Parse the interactions.
	/// </summary>
	protected override void ParseInteractions() {

		// Super
		base.ParseInteractions();

		// Parse
		interactionsDictionary.Add("Number of Dances", numDances.ToString());
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset() {

		// Super
		base.Reset();

		// Reset count
		numDances = 0;

		// Reset
		if (dragging) {
			dragging = false;

			// Reset direction
			if (Mathf.Sign(targetVelocity) != Mathf.Sign(velocity)) {
				targetVelocity *= -1;
			}
		}

		// Reset properties
		velocity = targetVelocity;
		sequencePercent = 0.25f;
		Advance(0);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update() {

		// Super
		base.Update();

		// Keep dancing unless the user is dragging
		if (activated && spiffyAnimation != null && !dragging) {
			Advance(velocity * Time.deltaTime);

			// Velocity slowly adjusts back to maximum
			velocity += (targetVelocity - velocity) * 0.05f;
		}
	}


	// INPUT

	/// <summary>
	/// Raises the input event.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void StartInput(Vector3 position) {

		// Super
		base.StartInput(position);

		// Call proper handler
		ContinueInput(position);
	}

	/// <summary>
	/// Raises the input event.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void ContinueInput(Vector3 position) {

		// Super
		base.ContinueInput(position);

		// While dragging
		if (dragging) {

			// Move along the sequence
			float posY = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).y;

			float deltaY = posY - lastY;

			// Update velocity for use with inertia, will be applied next frame update
			// Apply a divider since drag position most be longer than the movement range in pixels
			velocity = deltaY / 25f;

			// Apply advance while dragging
			Advance(deltaY / interactionBounds[0].height);

			// Update
			lastY = posY;
		} else {

			// Check if the user touched the plant
			if (interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position))) {

				// Count
				numDances ++;

				// Interacted
				interacted = true;

				dragging = true;
				velocity = 0;

				// Reset
				lastY = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).y;
			}
		}
	}

	/// <summary>
	/// Raises the input event.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void StopInput(Vector3 position) {
		base.StopInput(position);

		// Stop dragging
		if (dragging) {
			dragging = false;

			// Reset direction
			if (Mathf.Sign(targetVelocity) != Mathf.Sign(velocity)) {
				targetVelocity *= -1;
			}
		}
	}

	private void Advance (float percent) {

		// Adjust
		sequencePercent += percent;

		// Loop
		while (sequencePercent > 1f) {
			sequencePercent -= 1;
		}

		// Loop
		while (sequencePercent < 0) {
			sequencePercent += 1;
		}

		// Apply percent to current time in sequence
		float snapTime = spiffyAnimation.sequences["Default"].duration * sequencePercent; 
		spiffyAnimation.SnapToSequenceTime("Default", snapTime);

		// Animate sprites
		spiffyAnimation.RenderSprites();
	}
}
