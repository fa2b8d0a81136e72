using UnityEngine;

/// <summary>
/// The ControlOrb is the ball Howard shoots towards humans to take control of them
/// </summary>
public class ControlOrb : MonoBehaviour
{
    /// <summary>
    /// The orb despawns after half a second even if it hits nothing, which together with the 5
    /// units/s launch speed limits its reach to about 2.5 units.
    /// </summary>
    private float life = 0.5f;
    private HowardControlScript howardControlScript;

    private void Start()
    {
        GameObject howard = GameObject.FindGameObjectWithTag("Alien");
        howardControlScript = howard.GetComponent<HowardControlScript>();
    }

    // Update is called once per frame
    private void Update()
    {
        GameObject[] possibleCarryTargets = GameObject.FindGameObjectsWithTag("Human");
        for (int i = 0; i < possibleCarryTargets.Length; i++)
        {
            // A squared distance of 0.3 is a touch radius of about 0.55 units, and comparing
            // squares avoids a square root for every human on every frame.
            if ((possibleCarryTargets[i].transform.position - transform.position).sqrMagnitude < 0.3f) // It touched a human
            {
                HumanControlScript human = possibleCarryTargets[i].GetComponent<HumanControlScript>();
                howardControlScript.carriedHuman = human;
                human.paralysisTime = howardControlScript.paralysisDuration;
                // The loop keeps running after Destroy, so if two humans are in reach in the same
                // frame the last one checked becomes the carried human.
                Destroy(gameObject);
            }
        }

        life -= Time.deltaTime;
        if (life < 0) Destroy(gameObject);
    }

    /// <summary>
    /// Obstacles stop the orb on contact, so a human behind a wall cannot be captured through it.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
        if(col.gameObject.tag == "Obstacle")
        Destroy(gameObject);
    }
}
