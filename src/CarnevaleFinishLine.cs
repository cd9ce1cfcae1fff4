/*
 * Fades the finish line with the main camera's distance: it is opaque white beyond ten units, and
 * its alpha equals the distance over ten inside that range.
 */
using UnityEngine;

public class CarnevaleFinishLine : MonoBehaviour
{

    public Material finishLineMaterial;

    float fadeDistance = 10f;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 delta = (Camera.main.transform.position - transform.position);
        float mag = delta.magnitude;
        if (mag < fadeDistance)
        {
            // Example: a camera 4 units away gives alpha 0.4, so the line grows more transparent
            // as the camera approaches.
            finishLineMaterial.color = new Color(1, 1, 1, mag / fadeDistance);
        }
        else
        {
            finishLineMaterial.color = Color.white;
        }
    }
}
