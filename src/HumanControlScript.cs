using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// HumanControlScript controls the behaviour of most human NPC gameobjects.
/// There are variables to control the speed and pathing behavior, Human prefabs have particle systems
/// to indicate when a human is wearing a hat and when it's being carried, and each human is provided a
/// list of hats to wear to achieve some variation in game.
/// 
/// This class contains most of the movement and pathfinding focus of the game.
/// </summary>
public class HumanControlScript : MonoBehaviour
{
    // Variables that may be changed between editor runs if necessary:
    #region public
    /// <summary>
    /// The collection of possible options for the Human's hat that may be seleced from at runtime on startup
    /// </summary>
    private string[] PossibleHats = new string[] { "1", "2", "3", "4", "5", "6" };
    /// <summary>
    /// How far a Human can see Howard, if Howard is suspicious and tries to carry this human then he is discovered
    /// </summary>
    public float viewDist = 10.0f;
    /// <summary>
    /// The percent at which the destination is considered near in the path finding
    /// </summary>
    public float pathThreshold = 0.1f;
    /// <summary>
    /// How long a Human will travel on their path before doing another calculation
    /// </summary>
    public float repathDelay = 20.0f;
    /// <summary>
    /// A GameObject which represents a specific Human's Hat, recieving its own animations
    /// </summary>
    public GameObject Hat;
    /// <summary>
    /// The duration the link to the human remains active
    /// </summary>
    public float paralysisTime = 0;
    #endregion

    #region private
    /// <summary>
    /// The currently selected Hat
    /// </summary>
    private string currentHat;
    /// <summary>
    /// A component to get the main sprite animations from
    /// </summary>
    private SpriteAnimator animator;
    /// <summary>
    /// A component to get the hat sprite animations from
    /// </summary>
    private SpriteAnimator hatAnimator;
    /// <summary>
    /// A ParticleSystem attached to each human that controls the visuals when they have a hat on.
    /// </summary>
    public ParticleSystem controlParticles;
    /// <summary>
    /// A component to interact with the physics system
    /// </summary>
    private Rigidbody2D physicsComponent;
    /// <summary>
    /// The current path this human has calculated
    /// </summary>
    private Vector2[] currentPath;
    /// <summary>
    /// An index into the currently calculated path
    /// </summary>
    private int currentPathIndex;
    /// <summary>
    /// A timer for how long they've been repathing
    /// </summary>
    public float repathTimer;
    private HowardControlScript howardControlScript;
    private float seenTime;
    private bool pathRequested;
    /// <summary>
    /// The path the search thread found, waiting for Update to take it up
    /// </summary>
    private Vector2[] requestedPath;
    private volatile bool pathReady;
    #endregion

    #region Custom Properties
    /// <summary>
    /// The Movement speed of the human
    /// </summary>
    public float moveSpeed = 2.0f;
    #endregion
    // Use this for initialization
    void Start()
    {
        // The hat animator is synced to the body so the hat frames line up with the walk cycle.
        physicsComponent = gameObject.GetComponent<Rigidbody2D>();
        animator = gameObject.GetComponent<SpriteAnimator>();
        hatAnimator = Hat.GetComponent<SpriteAnimator>();
        animator.SynchronizeWith(hatAnimator);

        // Random.Range with int arguments excludes the maximum, so this picks one of the six hats.
        currentHat = PossibleHats[Random.Range(0, PossibleHats.Length)];

        GameObject howard = GameObject.FindGameObjectWithTag("Alien");
        howardControlScript = howard.GetComponent<HowardControlScript>();
    }

    // Update is called once per frame
    void Update()
    {
        // Humans outside tile coordinates 1 to 99 are destroyed, because the pathfinding grid only
        // covers 0 to 99 and indexing it from further out would fail.
        if (transform.position.x > 99 || transform.position.x < 1 || transform.position.y < 1 || transform.position.y > 99)
        {
            Debug.Log("A Human was smited for leaving the map");
            // Update keeps running for the rest of this frame after Destroy.
            Destroy(gameObject);
        }

        bool canSeeHoward = false;
        Vector2 howPos = WorldController.GetTilePosition(howardControlScript.transform.position);

        // The ray starts at the human's exact position, the point its direction is aimed from.
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(transform.position.x, transform.position.y), 
            (new Vector2(howardControlScript.transform.position.x, howardControlScript.transform.position.y) -
             new Vector2(transform.position.x, transform.position.y)).normalized, viewDist);
        canSeeHoward = hit.transform != null && hit.transform.gameObject.tag == "Alien";
        // An alarm needs Howard to be carrying someone, a clear line of sight, this human not
        // being the one carried, and the town not already hunting. Each sighting resets the timer
        // and records Howard's last tile.
        if (howardControlScript.isSuspicious && canSeeHoward &&
            howardControlScript.carriedHuman != this &&
            WorldController.Instance.playerSearchState != WorldController.SearchState.Hunted)
        {
            WorldController.Instance.playerSearchState = WorldController.SearchState.Spotted;
            WorldController.Instance.lastSighting = howPos;
            WorldController.Instance.timeSinceSighting = 0;
        }
        else if (seenTime > 0)
        {
            seenTime -= Time.deltaTime;
        }

        Vector2 moveDir = Vector2.zero;
        if (paralysisTime <= 0)
        {
            // Pathing only runs while the human is not paralysed. A path the search thread has
            // finished is taken up here and walked from its first point. A null path means nothing
            // has been computed yet or the old path is used up.
            if (pathReady)
            {
                currentPath = requestedPath;
                currentPathIndex = 0;
                pathRequested = pathReady = false;
            }
            if (currentPath != null)
            {
                repathTimer += Time.deltaTime;
                // With the default 20 s delay, a new path is requested, and the old one is walked
                // until it arrives. The early return skips movement and animation for this frame.
                if (repathTimer > repathDelay)
                {
                    repathTimer = 0;
                    GetNewPath();
                    return;
                }

                Vector2 vectorToTarget = new Vector2(0, 0);
                Vector2 currentPoint = currentPath[currentPathIndex];
                vectorToTarget = currentPoint - new Vector2(transform.position.x, transform.position.y);
                // Waypoints closer than pathThreshold are skipped in the same frame, so bunched or
                // repeated points don't cause jitter.
                while (vectorToTarget.magnitude < pathThreshold)
                {
                    currentPathIndex++;
                    if (currentPathIndex >= currentPath.Length) break;

                    currentPoint = currentPath[currentPathIndex];
                    vectorToTarget = currentPoint - new Vector2(transform.position.x, transform.position.y);
                }

                // Once the last waypoint is reached the path is cleared, and the next frame asks
                // for a new one.
                if (currentPathIndex >= currentPath.Length) currentPath = null;

                // This clamps the step so the human does not overshoot the waypoint, although the
                // velocity line later normalises moveDir anyway.
                if (moveSpeed * Time.deltaTime > vectorToTarget.magnitude)
                {
                    moveDir = vectorToTarget;
                }
                else
                {
                    moveDir = vectorToTarget.normalized * moveSpeed;
                }
            }
            else
            {
                GetNewPath();
            }
        }
        else
        {
            // A carried human follows Howard and only moves once farther than 0.5 units away, so
            // it trails him instead of pushing into him.
            if (howardControlScript.carriedHuman == this)
            {
                if ((new Vector2(howardControlScript.transform.position.x, howardControlScript.transform.position.y) -
             new Vector2(transform.position.x, transform.position.y)).magnitude > 0.5f)
                {
                    moveDir = new Vector2(howardControlScript.transform.position.x, howardControlScript.transform.position.y) - 
                        new Vector2(transform.position.x, transform.position.y);
                }
                // While carried, paralysis is refilled every frame so the control never runs out.
                // It only starts counting down once the link is removed.
                paralysisTime = howardControlScript.paralysisDuration;
                // Coming within 1.5 units of the ship scores one point and removes the human.
                if ((howardControlScript.howardShip.position - transform.position).magnitude < 1.5f)
                {
                    WorldController.Instance.score++;
                    Destroy(gameObject);
                }
            }
            else
            {
                paralysisTime -= Time.deltaTime;
            }
        }

        // A paralysed or carried human moves at Howard's speed so it can keep up with him.
        physicsComponent.velocity = moveDir.normalized * moveSpeed;
        if (paralysisTime > 0)
        {
            physicsComponent.velocity = moveDir.normalized * howardControlScript.moveSpeed;
        }

        if(controlParticles.isPlaying && paralysisTime <= 0) controlParticles.Stop();
        else if(controlParticles.isStopped && paralysisTime > 0) controlParticles.Play();

        // Determining animation stuff
        string animToPlay = "Idle";
        // The sideways animation follows the actual velocity, but the vertical check uses moveDir.
        // For pathing both point the same way.
        if (physicsComponent.velocity.x < 0) animToPlay = "Left";
        else if (physicsComponent.velocity.x > 0) animToPlay = "Right";
        if(Mathf.Abs(moveDir.y) > Mathf.Abs(moveDir.x))
        {
            if(moveDir.y > 0) animToPlay = "Back";
            else animToPlay = "Forward";
        }

        if(animToPlay == "Idle")
        {
            if (animator.GetCurrentAnimation() == "Left" || animator.GetCurrentAnimation() == "LeftIdle")
                animToPlay = "LeftIdle";
        }

        if (animToPlay == "Idle")
        {
            if (animator.GetCurrentAnimation() == "Back" || animator.GetCurrentAnimation() == "BackIdle")
                animToPlay = "BackIdle";
        }

        if (animToPlay == "Idle")
        {
            if (animator.GetCurrentAnimation() == "Forward" || animator.GetCurrentAnimation() == "ForwardIdle")
                animToPlay = "ForwardIdle";
        }

        if (animToPlay != animator.GetCurrentAnimation())
        {
            animator.StartAnimation(animToPlay, true);
            hatAnimator.StartAnimation(currentHat + animToPlay, true);
        }
    }

    #region pathingStuff

    /// <summary>
    /// Only one search can be in flight per human, and each request runs on a new background thread
    /// so the flood fill does not stall the frame.
    /// </summary>
    private void RequestPath(Vector2 dest, Vector2 start, bool ignorePreference = false, int maxLoops = 200)
    {
        if (pathRequested) return;

        System.Threading.ThreadStart threadStart = delegate
        {
            StartPathThread(dest, start, ignorePreference, maxLoops);
        };
        System.Threading.Thread thread = new System.Threading.Thread(threadStart);
        pathRequested = true;
        thread.Start();
    }

    /// <summary>
    /// This runs off the main thread, and the result waits in requestedPath until Update takes it
    /// up.
    /// </summary>
    private void StartPathThread(Vector2 dest, Vector2 start, bool ignorePreference, int maxLoops)
    {
        // The arguments stay in GetPathTo's order, destination first, so the returned steps run
        // from this human's tile toward the target.
        requestedPath = Pathfinding.GetPathTo(dest, start, ignorePreference, maxLoops);
        pathReady = true;
    }

    /// <summary>
    /// A new path is chosen from the search state and time of day. Because the search is
    /// asynchronous, currentPath is usually still null or the old path when it is checked right
    /// after RequestPath.
    /// </summary>
    void GetNewPath()
    {
        if (pathRequested) return;
        if (WorldController.Instance.playerSearchState == WorldController.SearchState.Hunted)
        {
            // While hunted, humans go to a random home with no minimum distance.
            Transform homes = GameObject.Find("Homes").transform;
            Transform target = homes.GetChild(Random.Range(0, homes.childCount));

            RequestPath(
                WorldController.GetTilePosition(target.position),
                WorldController.GetTilePosition(transform.position), false, 200);

            if (currentPath == null)
            {
                Debug.Log("Null Path");
                Debug.Log(target.position);
                Debug.Log(transform.position);
            }
        }
        else if (WorldController.Instance.playerSearchState == WorldController.SearchState.Spotted)
        {
            // Spotted humans don't request a new path
        }
        else if (WorldController.Instance.timeOfDay < 0.5f)
        {// It's daytime, head to a location
            Transform locations = GameObject.Find("Locations").transform;
            Transform target = locations.GetChild(Random.Range(0, locations.childCount));
            // Targets closer than viewDist or farther than 100 units are rerolled, and this loops
            // forever if every location falls in that range.
            while ((target.position - transform.position).magnitude < viewDist ||// Keeps Humans out of Howard's peripheral vision
                (target.position - transform.position).magnitude > 100) // This shouldn't happen
            {
                target = locations.GetChild(Random.Range(0, locations.childCount));
                Debug.Log("looking for path among " + locations.childCount + "Locations");
            }
            RequestPath(
                WorldController.GetTilePosition(target.position),
                WorldController.GetTilePosition(transform.position), false, 200);

            Debug.LogFormat("Start: ({0}, {1}) Dest: ({2}, {3})",
                WorldController.GetTilePosition(transform.position).x, 
                WorldController.GetTilePosition(transform.position).y,
                WorldController.GetTilePosition(target.position).x,
                WorldController.GetTilePosition(target.position).y);
            if (currentPath == null)
            {
                Debug.Log("Null Path");
                Debug.Log(target.position);
                Debug.Log(transform.position);
            }
        }
        else // It's night, head 'home' to one of the houses, for safety
        {
            Transform homes = GameObject.Find("Homes").transform;
            Transform target = homes.GetChild(Random.Range(0, homes.childCount));
            while ((target.position - transform.position).magnitude < viewDist ||// Keeps Humans out of Howard's peripheral vision
                (target.position - transform.position).magnitude > 100) // This shouldn't happen
            {
                target = homes.GetChild(Random.Range(0, homes.childCount));
                Debug.Log("looking for path among " + homes.childCount + "Homes");
            }
            RequestPath(
                WorldController.GetTilePosition(target.position),
                WorldController.GetTilePosition(transform.position), false, 200);

            if (currentPath == null)
            {
                Debug.Log("Null Path");
                Debug.Log(target.position);
                Debug.Log(transform.position);
            }
        }

        // Leading duplicate waypoints are collapsed so the first target is a real step, leaving at
        // least one entry.
        if (currentPath != null && currentPath.Length > 1 && currentPath[0] == currentPath[1]) // Hopefully fixes the human freaking out
        {
            OutputPath(currentPath);
            List<Vector2> pathList = new List<Vector2>(currentPath);
            while(pathList.Count > 1 && pathList[0] == pathList[1])
            {
                pathList.RemoveAt(0);
            }
            currentPath = pathList.ToArray();
        }
    }

    /// <summary>
    /// This expects at least one element, because path[0] is read directly.
    /// </summary>
    private void OutputPath(Vector2[] path)
    {
        string ret = "{";
        ret += string.Format(" ({0},{1})", path[0].x, path[0].y);
        for (int i = 1; i < path.Length; i++)
        {
            ret += string.Format(", ({0}, {1})", path[i].x, path[i].y);
        }
        ret += " }";
        Debug.Log(ret);
    }

    #endregion
}
