using UnityEngine;

/// <summary>
/// HowardControlScript is used to control Howard's movement, disguise, and carrying the humans.
/// It also allows the Alien to shoot projectiles to link with the humans.
/// </summary>
public class HowardControlScript : MonoBehaviour
{
    // Variables that may be changed between editor runs if necessary:
    #region public
    /// <summary>
    /// The collection of possible options for Howard's disguise that may be cycled through at runtime
    /// </summary>
    private string[] PossibleDisguises = new string[] { "Shades", "Ross", "Convincing" };
    /// <summary>
    /// The Prefab to be used for Howard's alien beam
    /// </summary>
    public GameObject paralyzerBeamPrefab;
    /// <summary>
    /// The duration the link to the human remains active
    /// </summary>
    public float paralysisDuration = 3.0f;
    /// <summary>
    /// A GameObject that is the flying saucer that also points Howard towards his home
    /// </summary>
    public Transform howardShip;
    /// <summary>
    /// How fast Howard moves
    /// </summary>
    public float moveSpeed = 2.0f;
    /// <summary>
    /// A GameObject which represents Howard's Hat, recieving its own animations
    /// </summary>
    public GameObject Hat;
    #endregion

    #region private
    /// <summary>
    /// A variable to control Howard's disguise and to know when to trigger his abilities
    /// </summary>
    private int currDisguiseIndex = -1;
    /// <summary>
    /// A string to remember what Howard's hat is, to animate it
    /// </summary>
    private string currentDisguise;
    /// <summary>
    /// A component to get animations from
    /// </summary>
    private SpriteAnimator animator;
    /// <summary>
    /// A component to get animations from controlling the hat
    /// </summary>
    private SpriteAnimator hatAnimator;
    /// <summary>
    /// A ParticleSystem attached to howard that controls the visuals when he has a human.
    /// </summary>
    public ParticleSystem controlParticles;
    /// <summary>
    /// A component to interact with the physics system
    /// </summary>
    private Rigidbody2D physicsComponent;

    #endregion
    // Fields that are used for public communication between scripts:
    #region hiddenPublic

    /// <summary>
    /// A field to determine if Howard knows if someone has spotted him
    /// </summary>
    public bool isSuspicious;
    /// <summary>
    /// A field that contains the human Howard is controlling
    /// </summary>
    public HumanControlScript carriedHuman;
    #endregion

    // Use this for initialization
    /// <summary>
    /// Gathers required components from the GameObject attached
    /// Changes disgise to have one on startup
    /// </summary>
    void Start()
    {
        // Sets the physics component
        physicsComponent = gameObject.GetComponent<Rigidbody2D>();
        // Sets the sprite animator on the main sprite
        animator = gameObject.GetComponent<SpriteAnimator>();
        // Sets the sprite animator on the hat sprite
        hatAnimator = Hat.GetComponent<SpriteAnimator>();
        // Changes the disguise to a starting value
        ChangeDisguise();

        // If not set, gives a reminder to the howard ship reference
        if (howardShip == null)
        {
            Debug.Log("Howard doesn't remember where he parked");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Keyboard axes go up to 1 on each axis, so a diagonal press gives a length of about 1.41
        // before it is clamped.
        Vector2 moveVelocity = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        if (moveVelocity.sqrMagnitude > 1.0f) moveVelocity.Normalize(); // this helps when there is diagonal movement, make sure A and D to A and W or D and S don't result in faster movement
        moveVelocity *= moveSpeed; // Set the moving speed to the current move velocity

        physicsComponent.velocity = moveVelocity; // set the velocity

        // Determining animation stuff
        string animToPlay = "Idle";
        if (moveVelocity.x < 0) animToPlay = "Left";
        else if (moveVelocity.x > 0) animToPlay = "Right";
        // When vertical input is stronger than horizontal, the up and down animations take
        // priority, so Left and Right only show for mostly sideways movement.
        if (Mathf.Abs(moveVelocity.y) > Mathf.Abs(moveVelocity.x))
        {
            if (moveVelocity.y > 0) animToPlay = "Back";
            else animToPlay = "Forward";
        }

        // Stopping keeps the facing of the last walk or idle animation, and anything else falls
        // back to plain Idle, which covers Right because there is no RightIdle check.
        if (animToPlay == "Idle")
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

        // Restarting only on a change lets the loop keep playing, and the hat is switched in the
        // same step so its clip name always matches the body.
        if (animToPlay != animator.GetCurrentAnimation())
        {
            animator.StartAnimation(animToPlay, true);
            hatAnimator.StartAnimation(currentDisguise + animToPlay, true);
        }

        // Connect the Isucpicious field and the animations to having a carried human instance
        isSuspicious = (carriedHuman != null);
        // The particles are only toggled when their state differs from having a human, so Play is
        // not called again every frame.
        if (controlParticles.isPlaying && carriedHuman == null) controlParticles.Stop();
        else if (controlParticles.isStopped && carriedHuman != null) controlParticles.Play();

        // Debug command to remove the carried human
        if (Input.GetKeyDown(KeyCode.F))
        {
            carriedHuman = null;
        }

        // Launch a paralysing beam towards the mouse direction, can only hit one target
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 lookPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // The aim is worked out in the XY plane only, so the camera's Z depth from
            // ScreenToWorldPoint does not tilt the direction.
            Vector2 dir = new Vector2(lookPos.x, lookPos.y) - new Vector2(transform.position.x, transform.position.y);
            dir.Normalize();

            // A new beam is spawned on every click with no cooldown; each orb removes itself after
            // its lifetime or on a hit.
            GameObject beam = Instantiate(paralyzerBeamPrefab, transform.position, Quaternion.identity);
            Rigidbody2D beamRB = beam.GetComponent<Rigidbody2D>();
            beamRB.velocity = dir.normalized * 5.0f;
        }

        // Change disguise if Howard is close enough to his home
        if (Input.GetKeyDown(KeyCode.E))
        {
            // Within 3 units of the ship, compared as squared distance 9, E cycles the disguise.
            // This throws if howardShip was never assigned.
            if ((howardShip.position - transform.position).sqrMagnitude < 3 * 3)
            {
                ChangeDisguise();
            }
        }
    }

    /// <summary>
    /// Changes Howard's disguise to the next in the PossibleDisguises list,
    /// then if Howard was being hunted it puts everyone into a spotted state
    /// </summary>
    void ChangeDisguise()
    {
        // Change the index and bounds-check it
        currDisguiseIndex++;
        // The index starts at -1, so the first call from Start selects index 0, "Shades", and
        // later calls wrap back to 0 after the last entry.
        if (currDisguiseIndex >= PossibleDisguises.Length) currDisguiseIndex = 0;
        // Set the current disguise
        currentDisguise = PossibleDisguises[currDisguiseIndex];

        // Hat isn't switched during update, so manually do the animation Switch
        hatAnimator.StartAnimation(currentDisguise + animator.GetCurrentAnimation(), true);

        // A new disguise drops the state from Hunted to Spotted, but it never clears a state all
        // the way down.
        if (WorldController.Instance.playerSearchState == WorldController.SearchState.Hunted)
        {
            WorldController.Instance.playerSearchState = WorldController.SearchState.Spotted;
        }
    }
}
