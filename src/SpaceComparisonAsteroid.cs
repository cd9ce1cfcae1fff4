/*
 * Drifts an object along +x while tumbling it about a random axis and easing its scale toward
 * targetScale. Past local x 1 it shrinks toward 0.01 and is destroyed once its x scale falls below
 * 0.015.
 */
using UnityEngine;

public class SpaceComparisonAsteroid : MonoBehaviour
{
    Vector3 axis;
    float speed;
    public Vector3 targetScale;

    bool alive = true;

    // Use this for initialization
    void Start ()
    {
        axis = UnityEngine.Random.onUnitSphere;
        speed = UnityEngine.Random.Range( 1.2f, 1.6f );
    }
    
    // Update is called once per frame
    void Update ()
    {
        if ( alive )
        {
            if (transform.localPosition.x > 1)
            {
                alive = false;
                targetScale = Vector3.one * 0.01f;
            }
        }
        else
        {
            // Tests against 0.015 rather than 0.01, so destruction does not wait for the exact
            // target.
            if (transform.localScale.x < 0.01f + 0.005f)
            {
                Destroy(gameObject);
            }
        }

        transform.localScale = Vector3.MoveTowards( transform.localScale, targetScale, Time.deltaTime * 5f );
        transform.localPosition += new Vector3( 1, 0, 0 ) * Time.deltaTime * speed;
        transform.Rotate( axis, Time.deltaTime * 50.0f );
    }
}
