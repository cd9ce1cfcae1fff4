/*
 * Fades a space backdrop in after the rocket launches, with opacity set by distance from the main
 * camera and eased at 2 units per second. The colour is written to the shared material, so every
 * object using it changes.
 */
using UnityEngine;

public class SpaceComparisonBackground : MonoBehaviour
{
    public SpaceComparisonScene scene;

    Material mat;

    float currentA;
    float targetA;

    public float distanceSpaceIsFullyOn = 0.5f;
    public float distanceSpaceIsFullyOff = 2.0f;

    // Use this for initialization
    void Start ()
    {
        mat = GetComponent<Renderer>().sharedMaterial;

        currentA = 0.0f;
        targetA = 0.0f;
    }
    
    // Update is called once per frame
    void Update ()
    {
        if ( scene.rocket.Launched )
        {
            Vector3 delta = transform.position - Camera.main.transform.position;
            float distance = delta.magnitude;

            // NOTE: WHEN CLOSER, SPACE ALPHA SHOULD BE ONE
            targetA = 1.0f - Mathf.Clamp01( Mathf.InverseLerp( distanceSpaceIsFullyOn, distanceSpaceIsFullyOff, distance ) );
        }
        else
        {
            targetA = 0.0f;
        }

        currentA = Mathf.MoveTowards( currentA, targetA, Time.deltaTime * 2f );

        if (mat != null)
        {
            mat.color = new Color(1, 1, 1, currentA);
        }
    }
}
