using UnityEngine;
using Vuforia;

/// <summary>
/// Flattens a page seen in the camera image into a square texture. The page corners are projected
/// to the viewport, which the video background fills, so a viewport point is the same fraction of
/// the camera image; the homography from the unit square to those corners then picks the camera
/// pixel for every texel.
/// Corners are always ordered bottom-left, bottom-right, top-right, top-left of the page, matching
/// texture corners (0,0), (1,0), (1,1), (0,1). Points in a background rect are pixels from its
/// bottom-left; mirrored flips them left to right, as a mirrored video background shows them.
/// </summary>
public static class ViewportBasedHomographyBasedTextureExtraction
{
    static readonly Vector2[] UnitSquare = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };

    public static void ExtractTexture(Image image, int size, ref Color32[] pixels, ImageTargetBehaviour target, Camera cam, bool mirrored)
    {
        ExtractTexture(image, size, ref pixels, GetViewportCorners(target, cam), cam, mirrored);
    }

    /// <summary>
    /// Fills pixels (size by size, rows bottom-up) with the page whose corners are at the given
    /// viewport positions.
    /// </summary>
    public static void ExtractTexture(Image image, int size, ref Color32[] pixels, Vector3[] viewportCorners, Camera cam, bool mirrored)
    {
        if (pixels == null || pixels.Length != size * size)
        {
            pixels = new Color32[size * size];
        }
        if (image == null)
        {
            return;
        }

        Vector2[] corners = getPageCornersInBackgroundTexture(new Rect(0, 0, image.Width, image.Height), viewportCorners, cam, mirrored);
        Warp(CalcHomography(UnitSquare, corners), ImagePixels(image), image.Width, image.Height, 1f, 1f, pixels, size, size);
    }

    public static Vector2[] getPageCornersInBackgroundTexture(Rect background, ImageTargetBehaviour target, Camera cam, bool mirrored)
    {
        return getPageCornersInBackgroundTexture(background, GetViewportCorners(target, cam), cam, mirrored);
    }

    public static Vector2[] getPageCornersInBackgroundTexture(Rect background, Vector3[] viewportCorners, Camera cam, bool mirrored)
    {
        Vector2[] corners = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            float x = mirrored ? 1f - viewportCorners[i].x : viewportCorners[i].x;
            corners[i] = new Vector2(background.x + x * background.width, background.y + viewportCorners[i].y * background.height);
        }
        return corners;
    }

    /// <summary>
    /// The homography taking each of the four from points to the matching to point, as 9 values in
    /// column order (h[column * 3 + row], h[8] = 1): to = (h0 x + h3 y + h6, h1 x + h4 y + h7) /
    /// (h2 x + h5 y + h8). Four points of which three are in a line give the identity.
    /// </summary>
    public static float[] CalcHomography(Vector2[] from, Vector2[] to)
    {
        // Unknowns a b c d e f g h of X = (a x + b y + c) / (g x + h y + 1), Y = (d x + e y + f) / (g x + h y + 1).
        double[,] m = new double[8, 9];
        for (int i = 0; i < 4; i++)
        {
            double x = from[i].x, y = from[i].y, X = to[i].x, Y = to[i].y;
            double[] rowX = { x, y, 1, 0, 0, 0, -x * X, -y * X, X };
            double[] rowY = { 0, 0, 0, x, y, 1, -x * Y, -y * Y, Y };
            for (int k = 0; k < 9; k++)
            {
                m[2 * i, k] = rowX[k];
                m[2 * i + 1, k] = rowY[k];
            }
        }

        // Gauss-Jordan elimination with partial pivoting.
        for (int col = 0; col < 8; col++)
        {
            int pivot = col;
            for (int r = col + 1; r < 8; r++)
            {
                if (System.Math.Abs(m[r, col]) > System.Math.Abs(m[pivot, col]))
                {
                    pivot = r;
                }
            }
            if (System.Math.Abs(m[pivot, col]) < 1e-12)
            {
                Logger.LogWarning(nameof(ViewportBasedHomographyBasedTextureExtraction), "Degenerate page corners, no homography");
                return new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            }
            for (int k = 0; k < 9; k++)
            {
                double t = m[col, k];
                m[col, k] = m[pivot, k];
                m[pivot, k] = t;
            }
            for (int r = 0; r < 8; r++)
            {
                if (r != col && m[r, col] != 0)
                {
                    double f = m[r, col] / m[col, col];
                    for (int k = col; k < 9; k++)
                    {
                        m[r, k] -= f * m[col, k];
                    }
                }
            }
        }

        double[] h = new double[8];
        for (int i = 0; i < 8; i++)
        {
            h[i] = m[i, 8] / m[i, i];
        }
        return new float[] { (float)h[0], (float)h[3], (float)h[6], (float)h[1], (float)h[4], (float)h[7], (float)h[2], (float)h[5], 1f };
    }

    /// <summary>
    /// Fills dst (dw by dh, rows bottom-up) by sampling src (sw by sh, rows bottom-up) at the
    /// homography h (column order) of each texel centre's 0..1 position, times scaleX and scaleY to
    /// give src pixels. Samples are bilinear and clamped to the edge.
    /// </summary>
    public static void Warp(float[] h, Color32[] src, int sw, int sh, float scaleX, float scaleY, Color32[] dst, int dw, int dh)
    {
        for (int y = 0; y < dh; y++)
        {
            float v = (y + 0.5f) / dh;
            for (int x = 0; x < dw; x++)
            {
                float u = (x + 0.5f) / dw;
                float w = h[2] * u + h[5] * v + h[8];
                if (System.Math.Abs(w) < 1e-12f)
                {
                    w = 1e-12f;
                }
                float px = (h[0] * u + h[3] * v + h[6]) / w * scaleX;
                float py = (h[1] * u + h[4] * v + h[7]) / w * scaleY;
                dst[y * dw + x] = SampleBilinear(src, sw, sh, px - 0.5f, py - 0.5f);
            }
        }
    }

    static Color32 SampleBilinear(Color32[] src, int w, int h, float x, float y)
    {
        x = Mathf.Clamp(x, 0, w - 1);
        y = Mathf.Clamp(y, 0, h - 1);
        int x0 = (int)x, y0 = (int)y;
        int x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
        float fx = x - x0, fy = y - y0;
        Color32 a = src[y0 * w + x0], b = src[y0 * w + x1], c = src[y1 * w + x0], d = src[y1 * w + x1];
        return new Color32(
            Mix(a.r, b.r, c.r, d.r, fx, fy), Mix(a.g, b.g, c.g, d.g, fx, fy),
            Mix(a.b, b.b, c.b, d.b, fx, fy), Mix(a.a, b.a, c.a, d.a, fx, fy));
    }

    static byte Mix(byte a, byte b, byte c, byte d, float fx, float fy)
    {
        float bottom = a + (b - a) * fx;
        float top = c + (d - c) * fx;
        return (byte)(bottom + (top - bottom) * fy + 0.5f);
    }

    // The camera image (rows top first, 1, 3 or 4 bytes a pixel) as colours with rows bottom-up.
    static Color32[] ImagePixels(Image image)
    {
        int bpp = image.PixelFormat == Image.PIXEL_FORMAT.GRAYSCALE ? 1 : image.PixelFormat == Image.PIXEL_FORMAT.RGBA8888 ? 4 : 3;
        int w = image.Width, hgt = image.Height;
        byte[] bytes = image.Pixels;
        Color32[] pixels = new Color32[w * hgt];
        for (int y = 0; y < hgt; y++)
        {
            int row = (hgt - 1 - y) * image.Stride;
            for (int x = 0; x < w; x++)
            {
                int o = row + x * bpp;
                pixels[y * w + x] = bpp == 1
                    ? new Color32(bytes[o], bytes[o], bytes[o], 255)
                    : new Color32(bytes[o], bytes[o + 1], bytes[o + 2], bpp == 4 ? bytes[o + 3] : (byte)255);
            }
        }
        return pixels;
    }

    static Vector3[] GetViewportCorners(ImageTargetBehaviour target, Camera cam)
    {
        Vector2 size = target.GetSize();
        Vector3[] local = {
            new Vector3(-size.x / 2, 0, -size.y / 2), new Vector3(size.x / 2, 0, -size.y / 2),
            new Vector3(size.x / 2, 0, size.y / 2), new Vector3(-size.x / 2, 0, size.y / 2)
        };
        Vector3[] corners = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            corners[i] = cam.WorldToViewportPoint(target.transform.TransformPoint(local[i]));
        }
        return corners;
    }
}
