/*
 * Shows the stages of transforming a set of source vertices through a camera. For each vertex it
 * spawns three prefab markers, one per stage: view, view plus projection, and view plus projection
 * plus viewport. Each marker carries a VertexTransform whose delegate is one of the three stage
 * methods here. Every frame, Update applies the inspector's scale and visibility settings to the
 * markers, LateUpdate records the screen size, and OnDrawGizmos draws the clip volume and the
 * screen rectangle in the scene view. The marker arrays run parallel to vertices and are filled in
 * Awake, so vertices must be set by then, and Update expects every slot to be filled.
 */
using UnityEngine;

public class TransformManager : MonoBehaviour
{
    public GameObject transformPrefab;

    public Camera transformCamera;

    public float scale = 15f;

    public bool viewTransform;

    public bool plusProjectionTransform;

    public bool plusViewportTransform = true;

    /// <summary>
    /// Holds the objects whose world positions are transformed; the inspector's array replaces this
    /// default of four slots.
    /// </summary>
    public GameObject[] vertices = new GameObject[4];

    /// <summary>
    /// Holds the markers for each stage, indexed like vertices, and stays null until Awake.
    /// </summary>
    protected GameObject[] viewVertexTransforms = null;
    protected GameObject[] projectionVertexTransforms = null;
    protected GameObject[] viewportVertexTransforms = null;

    /// <summary>
    /// Holds the screen size from the last LateUpdate for the gizmo rectangle; it is zero until the
    /// first LateUpdate.
    /// </summary>
    protected Vector2 lastScreenSize = new Vector2();

    void Awake()
    {
        // Create pooled game objects for each transform
        viewVertexTransforms = new GameObject[vertices.Length];
        projectionVertexTransforms = new GameObject[vertices.Length];
        viewportVertexTransforms = new GameObject[vertices.Length];

        for (int vertexIndex = 0; vertexIndex < vertices.Length; vertexIndex++)
        {
            GameObject gameObject = vertices[vertexIndex];

            viewVertexTransforms[vertexIndex] = this.instantiateVertexTransform(gameObject, viewVertex);
            projectionVertexTransforms[vertexIndex] = this.instantiateVertexTransform(gameObject, projectionVertex);
            viewportVertexTransforms[vertexIndex] = this.instantiateVertexTransform(gameObject, viewportVertex);
        }
    }

    /// <summary>
    /// Spawns one marker and points it at the source vertex and at a stage delegate, which the
    /// marker then calls every LateUpdate to place itself.
    /// </summary>
    private GameObject instantiateVertexTransform(GameObject vertex, VertexTransform.TransformDelegate del)
    {
        GameObject go = Instantiate<GameObject>(transformPrefab);
        if (go)
        {
            var vertexTransform = go.GetComponent<VertexTransform>();
            vertexTransform.sourceVertex = vertex.transform;
            vertexTransform.transformDel = del;

        }
        return go;
    }


    public void Update()
    {
        for (int vertexIndex = 0; vertexIndex < vertices.Length; vertexIndex++)
        {
            Vector3 scaleVec = new Vector3(scale, scale, scale);
            viewVertexTransforms[vertexIndex].transform.localScale = scaleVec;

            projectionVertexTransforms[vertexIndex].transform.localScale = scaleVec;

            viewportVertexTransforms[vertexIndex].transform.localScale = scaleVec;

            // Each marker's LateUpdate runs after this and may switch a clipped marker's renderer
            // off to blink it, so these values are only the per-frame starting state.
            viewVertexTransforms[vertexIndex].GetComponent<Renderer>().enabled = viewTransform;

            projectionVertexTransforms[vertexIndex].GetComponent<Renderer>().enabled = plusProjectionTransform;

            viewportVertexTransforms[vertexIndex].GetComponent<Renderer>().enabled = plusViewportTransform;
        }
    }

    // Always get the screen size after update
    public void LateUpdate()
    {
        lastScreenSize.x = Screen.width;
        lastScreenSize.y = Screen.height;
    }

    /**
     * Draw projection and viewport boundries
     */
    public void OnDrawGizmos()
    {
        if (plusProjectionTransform)
        {
            Gizmos.color = Color.yellow;
            // A cube of size 2 at the origin spans -1 to 1 on each axis, the volume that projected
            // coordinates land in after division by w.
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(2f, 2f, 2f));
        }

        if (plusViewportTransform)
        {
            Gizmos.color = Color.yellow;
            // The rectangle runs from (0,0) to (width,height) at z 0; for example, a 1920x1080
            // screen gives centre (960,540) and size (1920,1080,0).
            Gizmos.DrawWireCube(new Vector3(lastScreenSize.x/2, lastScreenSize.y/2, 0f), new Vector3(lastScreenSize.x, lastScreenSize.y, 0f));
        }
    }


    private Vector4 viewVertex(Vector4 vertex, out bool clipped)
    {
        // The view stage does no clip test, so clipped is always false here.
        clipped = false;
        Vector4 mc_vertex = Transformer.performViewTransform(vertex, this.transformCamera);

        return mc_vertex;
    }

    private Vector4 projectionVertex(Vector4 vertex, out bool clipped)
    {
        // Returns the projected coordinate without dividing by w, because VertexTransform performs
        // that division when it places the marker.
        Vector4 mc_vertex = Transformer.performViewTransform(vertex, this.transformCamera);

        mc_vertex = Transformer.performProjectionTransform(mc_vertex, this.transformCamera);

        clipped = Transformer.clip(mc_vertex);

        return mc_vertex;
    }

    private Vector4 viewportVertex(Vector4 vertex, out bool clipped)
    {
        Vector4 mc_vertex = Transformer.performViewTransform(vertex, this.transformCamera);

        mc_vertex = Transformer.performProjectionTransform(mc_vertex, this.transformCamera);

        clipped = Transformer.clip(mc_vertex);

        Vector2 vp_vertex = Transformer.performViewportTransform(mc_vertex);

        // Rewraps the 2D screen position with z 0 and w 1, so dividing by w leaves it unchanged
        // and the marker lands in screen units, matching the gizmo rectangle.
        mc_vertex = new Vector4(vp_vertex.x, vp_vertex.y, 0, 1);

        return mc_vertex;
    }
}
