using UnityEngine;
using Vuforia;

public partial class PixelData
{
  public bool Valid { get; private set; }
  public int Width { get; private set; }
  public int Height { get; private set; }
  public Color32[] pixels;

  public float AspectRatio
  {
    get
    {
      float height = (float)Height;
      if (!Valid || height == 0.0f)
        return 1.0f;

      return Width/height;
    }
  }

  public PixelData()
  {
    Reset();
  }

  private void Reset()
  {
    Width = 0;
    Height = 0;

    pixels = null;

    Valid = false;
  }

  public void Allocate(int width, int height)
  {
    Width = width;
    Height = height;

    pixels = new Color32[Width*Height];
  }

  /// <summary>
  /// Copies a camera frame into pixels with row 0 at the bottom. Formats other than those handled
  /// leave the old buffer in place but still report it as valid.
  /// </summary>
  public bool CopyImage(Image image)
  {
    if (image == null)
    {
      Reset();
      return false;
    }

    switch (image.PixelFormat)
    {
      case Image.PIXEL_FORMAT.RGB888:
        {
          // iOS implementation

          // USE THE INPUT STREAM THAT IS NOT CROPPED AND NOT REDUCED, 
          // WHICH IS CURRENTLY THE START STREAM. THIS MEANS IT HAS TO BE SET 
          // TO THE INPUT STREAM OF THE CLOUD RECOGNITION ON THE IPHONE
          Allocate(image.Height, image.Width);

          // convert the image to RGB24, which it "was"
          for (int y = 0; y < Height; y++)
          {
            int yOffset = (Height - 1 - y) * Width;

            // setting the actual pixels
            for (int x = 0; x < Width; x++)
            {
              // Source column y and row x are read, so output x walks down the source rows and
              // output y walks across the columns.
              int xOffset = image.Stride*x + y*3;

              // X is mirrored, which together with the transpose completes the rotation.
              pixels[yOffset + (Width - 1 - x)] = new Color32(image.Pixels[xOffset], image.Pixels[xOffset + 1], image.Pixels[xOffset + 2], 255);
            }
          }
          break;
        }

      case Image.PIXEL_FORMAT.GRAYSCALE:
        {
          // Android implementation

          Allocate(image.Width, image.Height);

          // convert the image to RGB24, which it "was"
          for (int y = 0; y < Height; y++)
          {
            int yOffset = (Height - 1 - y) * Width;

            // setting the actual pixels
            for (int x = 0; x < Width; x++)
            {
              int xOffset = image.Stride*y + x;

              // The one grey byte is copied into all three channels, with alpha opaque.
              pixels[yOffset + x] = new Color32(image.Pixels[xOffset], image.Pixels[xOffset], image.Pixels[xOffset], 255);
            }
          }
          break;
        }
    }

    Valid = true;
    return true;
  }

  public bool Contains(int x, int y)
  {
    return Valid && x >= 0 && y >= 0 && x < Width && y < Height;
  }

  /// <summary>
  /// There is no bounds check here; call Contains first.
  /// </summary>
  public bool GetPixelAt(int x, int y, ref Color32 color)
  {
    color = pixels[y * Width + x];
    return true;
  }

  public bool AverageColorNorm(float nx, float ny, int windowSize, ref Color32 color)
  {
    // Normalised coordinates are truncated, so 1.0 maps to Width, which is out of range.
    int x = (int)(nx * Width);
    int y = (int)(ny * Height);

    return AverageColor(x, y, windowSize, ref color);
  }

  public static bool ColorsMatch(Color32 c1, Color32 c2)
  {
    return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
  }
  public static bool ColorsMatchNoAlpha(Color32 c1, Color32 c2)
  {
    return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b;
  }

}
