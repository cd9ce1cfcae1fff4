using UnityEngine;

/// <summary>
/// The stages that take a world point to the screen with a camera's matrices: view (camera space),
/// projection (clip space), the clip test and the viewport transform to screen pixels.
/// </summary>
public static class Transformer
{
    public static Vector4 performViewTransform(Vector4 vertex, Camera camera)
    {
        return camera.worldToCameraMatrix * vertex;
    }

    public static Vector4 performProjectionTransform(Vector4 vertex, Camera camera)
    {
        return camera.projectionMatrix * vertex;
    }

    /// <summary>
    /// True when the clip-space point lies outside the view volume (-w..w on each axis) or behind
    /// the camera.
    /// </summary>
    public static bool clip(Vector4 v)
    {
        return v.w <= 0 || Mathf.Abs(v.x) > v.w || Mathf.Abs(v.y) > v.w || Mathf.Abs(v.z) > v.w;
    }

    /// <summary>
    /// Divides by w and maps -1..1 to the screen: (0, 0) bottom-left, (Screen.width, Screen.height)
    /// top-right.
    /// </summary>
    public static Vector2 performViewportTransform(Vector4 v)
    {
        float w = Mathf.Approximately(v.w, 0f) ? 1e-6f : v.w;
        return new Vector2((v.x / w * 0.5f + 0.5f) * Screen.width, (v.y / w * 0.5f + 0.5f) * Screen.height);
    }
}
