/*
 * Places a pointing hand at a target with an offset and fades it when HandVisible is set. It also
 * bobs the hand quad along handQuadVector in a sine wave. LateUpdate turns it toward the main
 * camera, rolled by the scene's orientation angle, and scales it with camera distance.
 */
using UnityEngine;

public class SpaceComparisonHandIndicator : MonoBehaviour
{
    public SpaceComparisonScene scene;

    public GameObject target;
    public Vector3 offset;

    public Material handMaterial;
    float handAlpha;
    float targetHandAlpha;

    bool handVisible;
    public bool HandVisible
    {
        set
        {
            handVisible = value;
            targetHandAlpha = handVisible ? 1 : 0;
        }

        get
        {
            return handVisible;
        }
    }

    public GameObject handQuad;
    Vector3 handQuadOffset;

    public Vector3 handQuadVector;
    public float pointSpeed = 0.5f;

    // Use this for initialization
    void Start ()
    {
        handAlpha = 0;
        targetHandAlpha = 0;
        handMaterial.color = new Color( 1, 1, 1, handAlpha );


        handQuadOffset = handQuad.transform.localPosition;
    }
    
    // Update is called once per frame
    void Update ()
    {
        transform.position = target.transform.position + offset;

        handAlpha = Mathf.MoveTowards( handAlpha, targetHandAlpha, Time.deltaTime * 3.0f );

        if (handMaterial != null)
        {
            handMaterial.color = new Color( 1, 1, 1, handAlpha );
        }

        // The hand swings between handQuadOffset minus and plus handQuadVector; at pointSpeed 0.5
        // one cycle takes about 12.6 seconds.
        handQuad.transform.localPosition = handQuadOffset + handQuadVector * Mathf.Sin( Time.realtimeSinceStartup * pointSpeed );
    }

    private void LateUpdate()
    {
        transform.LookAt( Camera.main.transform, Quaternion.AngleAxis( scene.CurrentOrientationAngle, Camera.main.transform.forward ) * Camera.main.transform.up );

        float distance = (Camera.main.transform.position - transform.position).magnitude;

        // Dividing by the parent's world scale cancels it, leaving a world scale of 0.05 times the
        // distance clamped to 3 to 6; at 10 units away that is 0.3.
        Vector3 localScale = transform.parent.lossyScale;
        localScale = new Vector3(1.0f / localScale.x, 1.0f / localScale.y, 1.0f / localScale.z);
        transform.localScale = localScale * 0.05f * Mathf.Clamp( distance, 3, 6 );
    }
}
