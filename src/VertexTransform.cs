/*
 * Each LateUpdate, places its object at the result of transformDel applied to sourceVertex's world
 * position (taken as a point with w 1), divided by the returned w. When the delegate reports
 * clipping, the renderer blinks, flipping every clipDuration seconds. Once the vertex is
 * unclipped, the renderer is shown again.
 */
using UnityEngine;

public class VertexTransform : MonoBehaviour
{
    public Vector4 homogeneousCoordinate;
    public TransformDelegate transformDel;
    public delegate Vector4 TransformDelegate(Vector4 vertex, out bool clipped);

    public Transform sourceVertex;

    protected float recordedTime;

    private const float clipDuration = 0.25f;
    private bool clipRenderEnabledState = true;

    void Awake()
    {
        recordedTime = Time.time;
    }

    private void LateUpdate()
    {
        // Without a delegate, the object stays where it is.
        if (transformDel != null)
        {
            Vector3 vertexPos = sourceVertex.position;

            bool clipped;
            homogeneousCoordinate = transformDel(new Vector4(vertexPos.x, vertexPos.y, vertexPos.z, 1), out clipped);

            Vector3 cartesianCoordinate = new Vector3(homogeneousCoordinate.x/homogeneousCoordinate.w,
                homogeneousCoordinate.y/homogeneousCoordinate.w, homogeneousCoordinate.z/homogeneousCoordinate.w);

            // apply transform to scaled transform
            this.transform.position = cartesianCoordinate;

            // blink the transform if clipped
            if (clipped && (GetComponent<Renderer>().enabled || !clipRenderEnabledState))
            {
                // Blinking only proceeds while the renderer is on or already in its off phase; a
                // renderer switched off elsewhere while the state is on is left alone.
                if (Time.time - recordedTime > clipDuration)
                {
                    recordedTime = Time.time;
                    clipRenderEnabledState = !clipRenderEnabledState;
                }
                GetComponent<Renderer>().enabled = clipRenderEnabledState;
            }
            else if (!clipped && !clipRenderEnabledState)
            {
                clipRenderEnabledState = true;
                GetComponent<Renderer>().enabled = true;
            }

        }
    }
}
