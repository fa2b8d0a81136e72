/*
 * Serializable data for one named animation: its frames, frame delay and horizontal flip.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpriteAnimation {
	public string Name;
	public bool isFlipped = false;
	public float frameDelay = 0f;
	public List<Sprite> Frames;
}
