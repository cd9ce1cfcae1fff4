using UnityEngine;

/// <summary>
/// The capture of the shader extraction modes: draws the camera frame (the material's _MainTex)
/// through the page's homography into a square render texture, then calls back. The "homography"
/// matrix takes a texel's 0..1 position (u, v, 1) to the UV of _MainTex whose colour it shows,
/// clamped to the edge. This renderer runs no shaders, so Capture works out on the CPU what the
/// homography shader draws and puts it into the render texture with a plain Blit.
/// </summary>
public class ShaderExtractor : MonoBehaviour
{
    public delegate void CaptureCallback();

    // Called after every Capture; handlers that want one capture remove themselves.
    public CaptureCallback callback;

    [SerializeField]
    private Material material;
    private Texture2D staging;

    public Material Material
    {
        get
        {
            if (material == null)
            {
                material = new Material(Shader.Find("Hidden/HomographyExtraction"));
            }
            return material;
        }
    }

    public RenderTexture Texture { get; private set; }

    /// <summary>
    /// A render texture of the same size is kept; any other is replaced.
    /// </summary>
    public void CreateRenderTexture(int size)
    {
        if (Texture != null && Texture.width == size && Texture.height == size)
        {
            return;
        }

        DestroyRenderTexture();
        Texture = new RenderTexture(size, size, 0, RenderTextureFormat.ARGB32);
        Texture.filterMode = FilterMode.Bilinear;
        Texture.wrapMode = TextureWrapMode.Clamp;
        Texture.Create();
        Logger.Log(this, "Created extraction render texture " + size + "x" + size);
    }

    /// <summary>
    /// Pages still showing the render texture are told first, so they can keep a copy.
    /// </summary>
    public void DestroyRenderTexture()
    {
        if (Texture == null)
        {
            return;
        }

        if (ColARManager.Instance != null)
        {
            ColARManager.Instance.PreChangeRenderTexture();
        }
        Texture.Release();
        Destroy(Texture);
        Texture = null;
    }

    public void Capture()
    {
        if (Texture == null)
        {
            CreateRenderTexture(Utility.GetRTTShaderSize());
        }

        Texture2D source = Material.mainTexture as Texture2D;
        if (source != null)
        {
            int w = Texture.width;
            int h = Texture.height;
            if (staging == null || staging.width != w || staging.height != h)
            {
                if (staging != null)
                {
                    Destroy(staging);
                }
                staging = new Texture2D(w, h, TextureFormat.RGBA32, false);
            }

            Matrix4x4 m = Material.GetMatrix("homography");
            float[] homography = { m.m00, m.m10, m.m20, m.m01, m.m11, m.m21, m.m02, m.m12, m.m22 };
            Color32[] pixels = new Color32[w * h];
            ViewportBasedHomographyBasedTextureExtraction.Warp(homography, source.GetPixels32(), source.width, source.height, source.width, source.height, pixels, w, h);
            staging.SetPixels32(pixels);
            staging.Apply();
            Graphics.Blit(staging, Texture);
        }
        else
        {
            Logger.LogWarning(this, "No camera frame to capture");
        }

        if (callback != null)
        {
            callback();
        }
    }

    void OnDestroy()
    {
        if (staging != null)
        {
            Destroy(staging);
        }
    }
}
