/*
 * Drives one police character. Each frame it checks a raycast line of sight to the object tagged
 * Alien, and it raises the shared WorldController search state when the alien is both suspicious
 * and seen. It then steers either along a waypoint path or straight at the alien. Pathfinding runs
 * on a worker thread started by RequestPath: StartPathThread stores the result and sets pathReady,
 * and Update picks it up on the main thread. GetNewPath chooses the destination from the search
 * state, and the resulting velocity selects the walking or idle animation on SpriteAnimator.
 */
using UnityEngine;

public class PoliceControlScript : MonoBehaviour {

  private SpriteAnimator animator;
  private Rigidbody2D physicsComponent;
  public float moveSpeed = 2.5f;
  public float repathDelay = 10f;
  public float repathPatrolDelay = 10f;
  /// <summary>
  /// Waypoints in tile coordinates; while it is null or empty, Update requests a new path every
  /// frame until one arrives.
  /// </summary>
  public Vector2[] currentPath;
  private int currentPathIndex;
  private float timeSinceLastPath;
  public float viewDist = 10f;
  private HowardControlScript howardControlScript;
  public float pathThreshold = .1f;
  /// <summary>
  /// Set before the worker starts and cleared only when Update takes up the result, so GetNewPath
  /// and RequestPath return early while a search is running.
  /// </summary>
  private bool pathRequested = false;
  // The path the search thread found, waiting for Update to take it up.
  private Vector2[] requestedPath;
  /// <summary>
  /// Written by the worker after requestedPath, so when Update sees it true the path is already
  /// stored.
  /// </summary>
  private volatile bool pathReady = false;

  private void Start () {
    physicsComponent = gameObject.GetComponent<Rigidbody2D> ();
    animator = gameObject.GetComponent<SpriteAnimator> ();
    GameObject howard = GameObject.FindGameObjectWithTag ("Alien");
    howardControlScript = howard.GetComponent<HowardControlScript> ();
	}

	private void Update () {
    // A cop outside the 1 to 99 range on either axis is destroyed; for example, x = 99.5 triggers
    // it.
    if (transform.position.x > 99 || transform.position.x < 1 || transform.position.y < 1 || transform.position.y > 99) {
      Debug.Log ("A Cop was smited for leaving the map");
      Destroy (gameObject);
    }
    bool canSeeHoward = false;
    // Rounded to whole tiles, so an alien at (12.6, 4.4) gives (13, 4); this is the value recorded
    // as lastSighting.
    Vector2 target = WorldController.GetTilePosition (howardControlScript.transform.position);
    // The ray starts at the cop's exact position and aims along the exact cop-to-alien offset.
    RaycastHit2D hit = Physics2D.Raycast (new Vector2 (transform.position.x, transform.position.y), (new Vector2(howardControlScript.transform.position.x, howardControlScript.transform.position.y) - new Vector2(transform.position.x, transform.position.y)).normalized, viewDist);
    // Only the first collider along the ray counts, so anything in between blocks sight, and
    // nothing beyond viewDist is seen.
    if (hit.transform != null && hit.transform.gameObject.tag == "Alien") {
      canSeeHoward = true;
    }
    // Sight alone changes nothing; the alien must also be flagged suspicious before the search
    // moves to Hunted.
    if (howardControlScript.isSuspicious && canSeeHoward) {
      WorldController.Instance.playerSearchState = WorldController.SearchState.Hunted;
      WorldController.Instance.lastSighting = target;
      WorldController.Instance.timeSinceSighting = 0;
    }
    Vector2 moveDelta = Vector2.zero;
    timeSinceLastPath += Time.deltaTime;
    // With repathDelay 10, a fresh path is requested every 10 seconds even if the current one is
    // still being walked.
    if (timeSinceLastPath > repathDelay) {
      timeSinceLastPath = 0;
      GetNewPath ();
    }
    // A path the search thread has finished is taken up here and walked from its first point.
    if (pathReady) {
      currentPath = requestedPath;
      currentPathIndex = 0;
      pathRequested = pathReady = false;
    }
    if (currentPath != null && currentPath.Length > 0) {
      Vector2 pathError = new Vector2 (0, 0);
      // While the alien is visible and any search is active, the path is ignored and the cop heads
      // straight at the alien.
      if (canSeeHoward && WorldController.Instance.playerSearchState != WorldController.SearchState.None) {
        pathError = new Vector2 (howardControlScript.transform.position.x, howardControlScript.transform.position.y) - new Vector2 (transform.position.x, transform.position.y);
        // Closing within pathThreshold, 0.1 units by default, freezes the alien and shows the game
        // over screen.
        if (pathError.magnitude < pathThreshold) {
          howardControlScript.moveSpeed = 0f;
          WorldController.TriggerGameOverScreen ();
        }
        WorldController.Instance.lastSighting = target;
        WorldController.Instance.timeSinceSighting = 0;
        // Leaves about 0.1 s before the timer passes repathDelay, so a path toward the alien is
        // requested soon after sight is lost.
        timeSinceLastPath = repathDelay - 0.1f;
      } else {
        var pathPosition = currentPath [currentPathIndex];
        pathError = pathPosition - new Vector2 (transform.position.x, transform.position.y);
        // Several waypoints already within pathThreshold can be skipped in one frame, and the
        // index may end one past the last point.
        while (pathError.magnitude < pathThreshold) {
          currentPathIndex++;
          if (currentPathIndex >= currentPath.Length) {
            break;
          }
          pathPosition = currentPath [currentPathIndex];
          pathError = pathPosition - new Vector2 (transform.position.x, transform.position.y);
        }
        // Dropping a finished path sends the next frame into the request branch below.
        if (currentPathIndex >= currentPath.Length) {
          currentPath = null;
        }
      }

      // Both branches point along pathError, and the velocity line normalizes the result, so the
      // cop moves at full moveSpeed whenever moveDelta is nonzero.
      if (moveSpeed * Time.deltaTime > pathError.magnitude) {
        moveDelta = pathError;
      } else {
        moveDelta = pathError.normalized * moveSpeed;
      }
    } else {
      GetNewPath ();
    }

    physicsComponent.velocity = moveDelta.normalized * moveSpeed;

    // Horizontal velocity picks Left or Right, and a larger vertical component overrides it: (3,
    // -4) gives Forward, while (3, 1) gives Right.
    string newAnimation = "Idle";
    if (physicsComponent.velocity.x < 0) {
      newAnimation = "Left";
    } else if (physicsComponent.velocity.x > 0) {
      newAnimation = "Right";
    }
    if (Mathf.Abs (moveDelta.y) > Mathf.Abs (moveDelta.x)) {
      if (moveDelta.y > 0) {
        newAnimation = "Back";
      } else {
        newAnimation = "Forward";
      }
    }
    // An idle cop keeps the facing of its last walk through the matching idle animation; Right has
    // no idle variant here, so it falls back to Idle.
    if (newAnimation == "Idle") {
      if (animator.GetCurrentAnimation () == "Left" || animator.GetCurrentAnimation () == "LeftIdle") {
        newAnimation = "LeftIdle";
      }
    }
    if (newAnimation == "Idle") {
      if (animator.GetCurrentAnimation () == "Back" || animator.GetCurrentAnimation () == "BackIdle") {
        newAnimation = "BackIdle";
      }
    }
    if (newAnimation == "Idle") {
      if (animator.GetCurrentAnimation () == "Forward" || animator.GetCurrentAnimation () == "ForwardIdle") {
        newAnimation = "ForwardIdle";
      }
    }
    // Only a change is applied, because StartAnimation restarts the frame timer by default.
    if (newAnimation != animator.GetCurrentAnimation ()) {
      animator.StartAnimation (newAnimation);
    }
	}

  /// <summary>
  /// Pathfinding runs on a background thread. Only one request per cop is in flight, and the result
  /// waits in requestedPath until Update takes it up.
  /// </summary>
  private void RequestPath(Vector2 dest, Vector2 start, bool ignorePreference = false, int maxLoops = 200) {
    if (pathRequested) {
      return;
    }
    System.Threading.ThreadStart threadStart = delegate {
      StartPathThread (dest, start, ignorePreference, maxLoops);
    };
    System.Threading.Thread thread = new System.Threading.Thread (threadStart);
    pathRequested = true;
    thread.Start ();
  }

  void StartPathThread(Vector2 dest, Vector2 start, bool ignorePreference, int maxLoops) {
    // Written from the worker thread; Update takes it up once pathReady is set.
    requestedPath = Pathfinding.GetPathTo (dest, start, ignorePreference, maxLoops);
    pathReady = true;
  }

  /// <summary>
  /// The destination depends on the search state: the alien's current tile when Hunted,
  /// lastSighting when Spotted, and otherwise a random child of the Locations object.
  /// </summary>
  void GetNewPath() {
    if (pathRequested) {
      return;
    }
    if (WorldController.Instance.playerSearchState == WorldController.SearchState.Hunted) {
      var alienTransform = howardControlScript.transform;
      // Hunted and Spotted searches pass ignorePreference as true; patrols use the default of
      // false.
      RequestPath (WorldController.GetTilePosition (alienTransform.position), WorldController.GetTilePosition(transform.position), true);
      if (currentPath == null) {
        Debug.Log ("Null Path");
        Debug.Log (alienTransform.position);
        Debug.Log (transform.position);
      }
    } else if (WorldController.Instance.playerSearchState == WorldController.SearchState.Spotted) {
      RequestPath (WorldController.Instance.lastSighting, WorldController.GetTilePosition (transform.position), true);
      if (currentPath == null) {
        Debug.Log ("Null Path");
        Debug.Log (WorldController.Instance.lastSighting);
        Debug.Log (transform.position);
      }
    } else {
      var LocationList = GameObject.Find ("Locations").transform;
      var randomLocation = LocationList.GetChild (Random.Range (0, LocationList.childCount));
      // Redraws until the location is at least viewDist and at most 100 units from the cop; with
      // viewDist 10, a point 6 units away is rejected.
      while ((randomLocation.position - transform.position).magnitude < viewDist || (randomLocation.position - transform.position).magnitude > 100) {
        randomLocation = LocationList.GetChild (Random.Range (0, LocationList.childCount));
        Debug.Log ("looking for path among " + LocationList.childCount + "Locations");
      }
      RequestPath (WorldController.GetTilePosition (randomLocation.position), WorldController.GetTilePosition (transform.position));
      if (currentPath == null) {
        Debug.Log ("Null Path");
        Debug.Log (randomLocation.position);
        Debug.Log (transform.position);
      }
    }
    // A path whose first two points coincide is discarded, which leaves the cop to request again.
    if (currentPath != null && currentPath.Length > 1 && currentPath [0] == currentPath [1]) {
      currentPath = null;
      return;
    }
  }
}
