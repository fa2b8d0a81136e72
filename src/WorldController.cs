/*
 * Holds the shared game state behind a static Instance. Each frame it spawns humans and police
 * toward target counts, advances a day clock, fades a day/night overlay and updates the clock,
 * score and search-status text. A Spotted search state decays back to None after ten seconds. Cop
 * demand rises at night and while Hunted. GetTilePosition and TriggerGameOverScreen are static
 * helpers called from other scripts.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldController : MonoBehaviour {

	public static WorldController Instance;
	public float NightAlpha = 124;
	public float DayAlpha = 0f;
	public SpriteRenderer dayNightSR;
	public float TransitionTime = 5f;
	private bool transitioning = false;
	private float transitionElapsed = 0f, transitionStart, transitionEnd;

	public SearchState playerSearchState = SearchState.None;
	public Vector2 lastSighting;
	public float timeSinceSighting = 0f;

	public float timeOfDay = 0f;
	public float timeRate = 2 / 1000f;
	public float lastTimeOfDay = 0f;
	const float pi = 3.14159f;

	public int humanDemand = 5;
	public int copDayDemand = 3;
	public int copNightDemand = 5;
	public int copHuntDemand = 8;

	public Transform[] SpawnLocations;
	public GameObject humanPrefab;
	public GameObject policePrefab;

	public Text clockDisplay;

	public int score = 0;
	public Text scoreDisplay;
	public Text statusDisplay;

	public enum SearchState { None, Spotted, Hunted };

	public GameObject gameOverScreen;

	// Use this for initialization
	void Start () {
		// The first instance to start becomes the shared one; later instances do not replace it.
		if (Instance == null) {
			Instance = this;
		}
		Pathfinding.SetupTileGrid ();
	}
	
	// Update is called once per frame
	void Update () {
		GameObject[] humans = GameObject.FindGameObjectsWithTag ("Human");
		GameObject[] cops = GameObject.FindGameObjectsWithTag ("Police");
		if (humans.Length < humanDemand) {
			Instantiate (humanPrefab, SpawnLocations [Random.Range (0, SpawnLocations.Length)].position, Quaternion.identity);
		}
		int copDemand = copDayDemand;
		// A timeOfDay above 0.5 counts as night, and Hunted overrides both cases, for example 8
		// cops instead of 5.
		if (timeOfDay > .5f) {
			copDemand = copNightDemand;
		}
		if (playerSearchState == SearchState.Hunted) {
			copDemand = copHuntDemand;
		}
		// At most one spawn or removal happens per frame, and extra cops are removed only when no
		// search is active.
		if (cops.Length < copDemand) {
			Instantiate (policePrefab, SpawnLocations [Random.Range (0, SpawnLocations.Length)].position, Quaternion.identity);
		} else if (cops.Length > copDemand && playerSearchState == SearchState.None) {
			Destroy (cops [0]);
		}
		if (dayNightSR == null) {
			transitioning = false;
		}
		if (transitioning) {
			transitionElapsed += Time.deltaTime;
			var color = dayNightSR.color;
			// Alpha values are on a 0 to 255 scale; the default NightAlpha of 124 gives about 0.49
			// opacity.
			color.a = Mathf.Lerp (transitionStart, transitionEnd, transitionElapsed / TransitionTime) / 255;
			dayNightSR.color = color;
			if (transitionElapsed >= TransitionTime) {
				transitioning = false;
			}
		}
		// With timeRate 0.002, a full day takes 500 seconds, and the remainder wraps the value
		// back to 0.
		timeOfDay = (timeOfDay + timeRate * Time.deltaTime) % 1f;
		// Offset by six hours: timeOfDay 0 shows 6:00, 0.25 shows 12:00 and 0.5 shows 18:00.
		var timeString = (((int)(timeOfDay * 24) + 6) % 24).ToString () + ":00";
		clockDisplay.text = timeString;
		if (lastTimeOfDay < .5 && timeOfDay > .5) {
			TransitionToNight ();
		} else if (lastTimeOfDay > timeOfDay) {
			TransitionToDay ();
		}
		lastTimeOfDay = timeOfDay;
		scoreDisplay.text = score.ToString ();
		if (playerSearchState == SearchState.Hunted) {
			statusDisplay.text = "Hunted";
			statusDisplay.color = Color.red;
		} else if (playerSearchState == SearchState.Spotted) {
			statusDisplay.text = "Spotted";
			statusDisplay.color = new Color (.8f, .4f, 0);
		} else {
			statusDisplay.text = "Safe";
			statusDisplay.color = Color.green;
		}
		if (playerSearchState == SearchState.Spotted) {
			timeSinceSighting += Time.deltaTime;
			// Only Spotted times out here; this method never clears Hunted.
			if (timeSinceSighting > 10) {
				playerSearchState = SearchState.None;
			}
		}
	}

	void TransitionToDay() {
		// Day uses a fixed 5 second music fade, while night uses TransitionTime.
		MusicManager.PlaySong ("Day", 5f);
		transitionElapsed = 0;
		transitionStart = NightAlpha;
		transitionEnd = DayAlpha;
		transitioning = true;
	}
	void TransitionToNight() {
		MusicManager.PlaySong ("Night", TransitionTime);
		transitionElapsed = 0;
		transitionStart = DayAlpha;
		transitionEnd = NightAlpha;
		transitioning = true;
	}

	/// <summary>
	/// Rounds each axis to the nearest whole unit, so (3.6, -1.2) becomes (4, -1).
	/// </summary>
	public static Vector2 GetTilePosition(Vector3 v) {
		return new Vector2 (Mathf.Round (v.x), Mathf.Round(v.y));
	}

	public static void TriggerGameOverScreen() {
		Instance.gameOverScreen.SetActive (true);
	}

}
