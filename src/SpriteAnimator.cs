/*
 * Cycles a SpriteRenderer through named frame lists. Start indexes the animations by name and
 * picks DefaultAnimation, or the first entry if that name is missing. Update counts down the frame
 * timer and advances frames, and StartAnimation switches the list without resetting the frame
 * index. SynchronizeWith makes another animator stop its own Update and follow this one's frame
 * index through ForceFrame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SpriteAnimator : MonoBehaviour {

	[SerializeField]
	public List<SpriteAnimation> animations;

	public string DefaultAnimation = "Idle";

	private Dictionary<string, SpriteAnimation> spriteAnimations;

	private float frameRemainingTime;
	private int currentFrame;
	private SpriteAnimation currentAnimation;
	private SpriteRenderer sr;

	private SpriteAnimator synchronize;
	/// <summary>
	/// Cleared by SynchronizeWith on the follower, which then changes frame only when its leader
	/// calls ForceFrame.
	/// </summary>
	private bool selfUpdate = true;

	// Use this for initialization
	void Start () {
		sr = gameObject.GetComponent<SpriteRenderer> ();
		if (sr == null) {
			Debug.Log ("No sprite renderer is attached to this object! {" + gameObject.name + "}");
			enabled = false;
			return;
		}
		if (animations == null || animations.Count == 0) {
			Debug.Log ("No animations are assigned to this object! {" + gameObject.name + "}");
			enabled = false;
			return;
		}
		spriteAnimations = new Dictionary<string, SpriteAnimation> ();
		foreach (var a in animations) {
			// When names are duplicated, the first animation is kept.
			if (spriteAnimations.ContainsKey (a.Name)) {
				Debug.LogWarningFormat ("The animations for {0} already contains an animation named {1}!", gameObject.name, a.Name);
				continue;
			}
			spriteAnimations.Add (a.Name, a);
		}
		if (spriteAnimations.Count == 0) {
			Debug.Log ("No animations are assigned to this object! {" + gameObject.name + "}");
			enabled = false;
			return;
		}
		if (!spriteAnimations.ContainsKey (DefaultAnimation)) {
			Debug.LogWarningFormat ("{0} does not contain an animation called {1}!", gameObject.name, DefaultAnimation);
			currentAnimation = spriteAnimations.First ().Value;
		} else {
			currentAnimation = spriteAnimations [DefaultAnimation];
		}
		frameRemainingTime = currentAnimation.frameDelay;
		currentFrame = 0;
	}
	
	// Update is called once per frame
	void Update () {
		if (!selfUpdate) {
			return;
		}
		frameRemainingTime -= Time.deltaTime;
		// Catches up after a long frame: with frameDelay 0.1 and a 0.25 s frame, the timer goes
		// 0.1, -0.15, -0.05, 0.05, advancing two frames. A frameDelay of 0 never advances, which
		// leaves a still image.
		while (frameRemainingTime < 0 && currentAnimation.frameDelay > 0) {
			currentFrame += 1;
			if (currentFrame >= currentAnimation.Frames.Count) {
				currentFrame = 0;
			}
			frameRemainingTime += currentAnimation.frameDelay;
			if (synchronize != null) {
				synchronize.ForceFrame(currentFrame);
			}
		}
		// Needed after StartAnimation switches to a shorter list, because the frame index is kept
		// across switches.
		if (currentFrame >= currentAnimation.Frames.Count) {
			currentFrame = 0;
		}
		sr.sprite = currentAnimation.Frames [currentFrame];
		sr.flipX = currentAnimation.isFlipped;
	}

	/// <summary>
	/// The follower keeps its own current animation and takes only the index, which wraps to 0 if
	/// its list has fewer frames.
	/// </summary>
	public void SynchronizeWith(SpriteAnimator synch) {
		synchronize = synch;
		synch.NoSelfUpdate ();
	}

	void NoSelfUpdate() {
		selfUpdate = false;
	}

	void ForceFrame(int frameNum) {
		currentFrame = frameNum;
		if (currentFrame >= currentAnimation.Frames.Count) {
			currentFrame = 0;
		}
		frameRemainingTime = currentAnimation.frameDelay;
		sr.sprite = currentAnimation.Frames [currentFrame];
		sr.flipX = currentAnimation.isFlipped;
	}

	void ForceNextFrame() {
		currentFrame += 1;
		if (currentFrame >= currentAnimation.Frames.Count) {
			currentFrame = 0;
		}
		frameRemainingTime = currentAnimation.frameDelay;
		sr.sprite = currentAnimation.Frames [currentFrame];
		sr.flipX = currentAnimation.isFlipped;
		Debug.LogFormat(currentAnimation.Frames[currentFrame].name);
	}

	public void StartAnimation(string animationName, bool resetFrame = true) {
		if (!spriteAnimations.ContainsKey (animationName)) {
			Debug.LogErrorFormat ("{0} does not contain an animation called {1}!", gameObject.name, animationName);
			return;
		}
		currentAnimation = spriteAnimations[animationName];
		if (resetFrame) {
			// resetFrame only restarts the timer; currentFrame stays, so the new animation
			// continues from the same index.
			frameRemainingTime = currentAnimation.frameDelay;
		}
	}

	public string GetCurrentAnimation() {
		return currentAnimation.Name;
	}
}
