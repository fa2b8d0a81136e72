using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// A Music Manager entry defined by a name, song, and the amount of volume the song should have
/// </summary>
[Serializable]
public class SongEntry
{
    public string Name;
    public AudioClip Song;
    public float Volume;
}

/// <summary>
/// MusicManager.cs
/// This class manages the music for my game, it is also capable of looping and single songs.
/// </summary>
public class MusicManager : MonoBehaviour
{
    // Adds the song list to the editor so I can configure names, base volume, and song
    private static MusicManager _instance = null;
    public string StartSong;
    public List<SongEntry> songEntries = new List<SongEntry>();

    // Creates a dictionary of songs that may be used for streamlined access using a name
    private static Dictionary<string, SongEntry> songs;

    //Keeps the Sources public throughout the class though private so it has a specific location for each
    private static AudioSource[] sources = new AudioSource[2];

    //These are used by the transitions, probably need to take it all over but works pretty good for now. 
    private static SongEntry currentEntry;
    private static SongEntry transitioningEntry;

    private static bool inTransition = false;
    private static int currentSource = 0;
    private static float currentVolLossPerSecond;
    private static float transVolGainPerSecond;
    private static float transitionTimeRemaining = 0;

    /// <summary>
    /// The master volume setting to be multiplied with each song's individual base volume
    /// </summary>
    public static float MasterVolume = 1;

    [SerializeField]
    public float Volume
    {
        get { return MasterVolume; }
        set { MasterVolume = value; }
    }

    /// <summary>
    /// The first instance survives scene loads. Later ones destroy only this component and leave
    /// their GameObject in place.
    /// </summary>
    void Start()
    {
        // Only one music manager is necessary, destroying extras
        if (_instance != null)
        {
            Debug.Log("There can be only one! MusicManager that is...");
            Destroy(this);
            return;
        }
        
        DontDestroyOnLoad(gameObject);
        _instance = this;

        // Setting up the song dictionary
        songs = new Dictionary<string, SongEntry>();
        // Duplicate names are logged and skipped, so the first entry with a name wins.
        foreach (SongEntry entry in songEntries)
        {
            if(songs.ContainsKey(entry.Name))
            {
                Debug.LogFormat("The song list already contains a song called {0}", entry.Name);
                continue;
            }
            songs.Add(entry.Name, entry);
        }

        // Adding audio sources to our GameObject to play music.
        for (int i = 0; i < sources.Length; i++)
        {
            // Two looping sources let one song fade out while the other fades in.
            sources[i] = gameObject.AddComponent<AudioSource>();
            sources[i].name = "AudioSource" + (i + 1).ToString();
            sources[i].loop = true;
            sources[i].Stop();                  //Just incase!
        }
        // The game starts with a song that is set on the inspector
        if (StartSong != null && songs.ContainsKey(StartSong))
        {
            currentEntry = songs[StartSong];
            sources[currentSource].clip = songs[StartSong].Song;
            sources[currentSource].volume = songs[StartSong].Volume * MasterVolume;
            sources[currentSource].Play();
        }
        else
        {
            Debug.LogFormat("{0} was requested to play but is not in the song list.", StartSong);
        }
    }

    /// <summary>
    /// Used with a volume slider to modulate volume of the game
    /// </summary>
    /// <param name="volume">The slider that is on the GUI</param>
    public void SetVolume(UnityEngine.UI.Slider volume)
    {
        float v = volume.value;
        // During a crossfade the volumes are driven by Update, so only the stored master value
        // changes here and it is applied when the fade ends.
        if (!inTransition && currentEntry != null) sources[currentSource].volume = currentEntry.Volume * v;
        MasterVolume = v;
    }

    private void Update()
    {
        if (!inTransition) return;
        transitionTimeRemaining -= Time.deltaTime;

        // This is a linear crossfade. After it finishes, the volumes snap to their exact final
        // values to absorb any drift from frame steps, and the two sources swap roles.
        if (transitionTimeRemaining > 0)
        {
            sources[currentSource].volume -= (currentVolLossPerSecond * Time.deltaTime);
            sources[1 - currentSource].volume += (transVolGainPerSecond * Time.deltaTime);
        }
        else
        {
            sources[currentSource].volume = 0;
            sources[1 - currentSource].volume = transitioningEntry.Volume * MasterVolume;
            inTransition = false;
            currentSource = 1 - currentSource;
            currentEntry = transitioningEntry;
            transitioningEntry = null;
        }
    }

    /// <summary>
    /// Gets the current song name.
    /// </summary>
    /// <returns>The name of the currently playing song.</returns>
    public static string CurrentSong()
    {
        // This throws if no start song was found, because currentEntry is then null.
        return currentEntry.Name;
    }
    #region Music Control
    /// <summary>
    /// Plays a song.
    /// </summary>
    /// <param name="name">The name of the song stored in the song list when it was added.</param>
    /// <param name="transitionTime">The duration the song with transition over. If zero then there is no transition.</param>
    public static void PlaySong(string name, float transitionTime)
    {
        // Requests made before a manager's Start has built the dictionary would hit a null songs
        // field.
        if (!songs.ContainsKey(name))
        {
            Debug.LogFormat("{0} was requested to play but si not in the song list.", name);
            return;
        }

        if (transitionTime <= 0) PlayImmediate(name);
        else TransitionSong(name, transitionTime);
    }

    // Fades a song in over a specified period of time
    private static void TransitionSong(string name, float transitionTime)
    {
        //Setting these fields so we can apply modifications in Update
        transitioningEntry = songs[name];
        // For example, a volume of 0.8 with master 1 over 2 s gains 0.4 per second. The fading
        // track loses its current volume over the same span.
        transVolGainPerSecond = (transitioningEntry.Volume * MasterVolume) / transitionTime;
        currentVolLossPerSecond = sources[currentSource].volume / transitionTime;
        transitionTimeRemaining = transitionTime;

        //Initialize transitioning AudioSource
        sources[1 - currentSource].volume = 0;
        sources[1 - currentSource].clip = transitioningEntry.Song;
        sources[1 - currentSource].Play();

        //Finally, let the update method know we are doing a transition!
        inTransition = true;
    }

    /// <summary>
    /// The old clip is replaced on the current source without a fade, and any transition in
    /// progress is cancelled.
    /// </summary>
    private static void PlayImmediate(string name)
    {
        inTransition = false;
        sources[0].Stop();
        sources[1].Stop();
        currentEntry = songs[name];
        sources[currentSource].clip = songs[name].Song;
        sources[currentSource].volume = songs[name].Volume * MasterVolume;
        sources[currentSource].Play();
    }
    #endregion
}
