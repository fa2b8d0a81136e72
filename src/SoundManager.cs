/*
 * Plays named one-shot sounds through a pool of AudioSource components kept on a single persistent
 * object. Start builds a name lookup from soundEntries and adds five idle sources. PlaySound moves
 * a source from the unused list to the used list, or adds a new one when none is free, and Update
 * returns sources that have stopped playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour {

  public static float MasterVolume = 1f;
  private static SoundManager _instance = null;

  public List<SongEntry> soundEntries = new List<SongEntry>();
  private static Dictionary<string, SongEntry> sounds;

  /// <summary>
  /// Static, so the pool outlives scene loads along with the object kept by DontDestroyOnLoad.
  /// </summary>
  private static List<AudioSource> usedSources = new List<AudioSource>();
  private static List<AudioSource> unusedSources = new List<AudioSource>();

  // Use this for initialization
  void Start () {
    if (_instance != null) {
      Debug.Log ("There can be only one! SoundManager that is...");
      // Only this component is destroyed, not its GameObject.
      Destroy (this);
      return;
    }
    DontDestroyOnLoad (gameObject);
    _instance = this;

    sounds = new Dictionary<string, SongEntry> ();
    foreach (SongEntry song in soundEntries) {
			// When names are duplicated, the first entry wins.
			if (sounds.ContainsKey (song.Name)) {
        Debug.LogFormat ("The song list already contains a song called {0}", song.Name);
        continue;
      }
      sounds.Add (song.Name, song);
    }
		for (int i = 0; i < 5; i++) {
			unusedSources.Add (gameObject.AddComponent<AudioSource> ());
		}
  }

  public void SetVolume(Slider volume) {
    MasterVolume = volume.value;
  }

  // Update is called once per frame
  void Update () {
    // Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
    for (int i = usedSources.Count - 1; i >= 0; i -= 1) {
      if (!usedSources [i].isPlaying) {
        unusedSources.Add (usedSources [i]);
        usedSources.RemoveAt (i);
      }
    }
  }

  public static void PlaySound (string name) {
    if (!sounds.ContainsKey (name)) {
      Debug.LogFormat ("{0} was requested buyt does not exist.", name);
      return;
    }
    var song = sounds [name];
    AudioSource source;
    if (unusedSources.Count > 0) {
      source = unusedSources [0];
      unusedSources.RemoveAt (0);
    } else {
      source = _instance.gameObject.AddComponent<AudioSource> ();
    }
    source.loop = false;
    // Volume is fixed when the sound starts; a later SetVolume does not change sounds already
    // playing.
    source.volume = song.Volume * MasterVolume;
    usedSources.Add (source);
    source.clip = song.Song;
    source.Play ();
  }

}
