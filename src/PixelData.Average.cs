using UnityEngine;

public partial class PixelData
{
  /// <summary>
  /// Averages the pixels within windowSize of (x, y), the window clamped to the image (0 is the
  /// single pixel); false when no pixel of the window is in the image.
  /// </summary>
  public bool AverageColor(int x, int y, int windowSize, ref Color32 color)
  {
    int x0 = Mathf.Max(x - windowSize, 0);
    int x1 = Mathf.Min(x + windowSize, Width - 1);
    int y0 = Mathf.Max(y - windowSize, 0);
    int y1 = Mathf.Min(y + windowSize, Height - 1);

    if (!Valid || pixels == null || x0 > x1 || y0 > y1)
      return false;

    int r = 0, g = 0, b = 0, a = 0;
    for (int j = y0; j <= y1; j++)
    {
      for (int i = x0; i <= x1; i++)
      {
        Color32 c = pixels[j * Width + i];
        r += c.r;
        g += c.g;
        b += c.b;
        a += c.a;
      }
    }

    int n = (x1 - x0 + 1) * (y1 - y0 + 1);
    color = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
    return true;
  }
}
