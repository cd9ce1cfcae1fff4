/*
 * Composes a 1024 pixel square image with immediate-mode GL in a temporary render texture: a
 * centre-cropped background, then a full-frame foreground over it, then a centred caption. The
 * result is then copied into a new Texture2D. The one material passed in is reused for every pass,
 * with its main texture swapped before each SetPass.
 */
using UnityEngine;

/// <summary>
/// Used to create the shareable image version of the AppPaint texture with a logo and caption
/// </summary>
public class ShareableImageCreator
{
  private Material shareableImageMat;
  private Texture2D fontBitmap;
  private TextAsset fontMap;

  public ShareableImageCreator(Material ShareableImageMat, Texture2D FontBitmap, TextAsset FontMap)
  {
    shareableImageMat = ShareableImageMat;
    fontBitmap = FontBitmap;
    fontMap = FontMap;
  }
  public Texture2D GetShareableImageScreenshot(Texture2D Background, Texture2D Foreground, string text)
  {
    RenderTexture rt = RenderTexture.GetTemporary(1024, 1024, 24, RenderTextureFormat.ARGB32);
    RenderTexture.active = rt;
    GL.Clear(true, false, Color.black);
    GL.PushMatrix();
    GL.LoadPixelMatrix(0, 1023, 0, 1023);

    Rect uv = new Rect();
    // Crops the longer side to make a centred square: a 1600 by 1200 background gives ratio 0.75,
    // so u runs from 0.125 to 0.875.
    if (Background.width > Background.height)
    {
      // crop left+right
      float ratio = Background.height/(float)Background.width;
      uv.yMin=0;
      uv.yMax=1;
      uv.xMin=0.5f-ratio/2;
      uv.xMax=0.5f+ratio/2;
    }
    else
    {
      // crop top+bottom
      float ratio = Background.width/(float)Background.height;
      uv.xMin=0;
      uv.xMax=1;
      uv.yMin=0.5f-ratio/2;
      uv.yMax=0.5f+ratio/2;
    }

    // Draw background
    shareableImageMat.mainTexture = Background;
    shareableImageMat.SetPass(0);
    GL.Begin(GL.QUADS);
    GL.Color(Color.white);
    GL.TexCoord2(uv.xMin, uv.yMin);
    GL.Vertex3(0, 0, 0);
    GL.TexCoord2(uv.xMin, uv.yMax);
    GL.Vertex3(0, 1024, 0);
    GL.TexCoord2(uv.xMax, uv.yMax);
    GL.Vertex3(1024, 1024, 0);
    GL.TexCoord2(uv.xMax, uv.yMin);
    GL.Vertex3(1024, 0, 0);
    GL.End();
    GL.PopMatrix();

    GL.PushMatrix();
    GL.LoadPixelMatrix(0, 1023, 0, 1023);
    // Draw foreground
    shareableImageMat.mainTexture = Foreground;
    shareableImageMat.SetPass(0);
    GL.Begin(GL.QUADS);
    GL.Color(Color.white);
    GL.TexCoord2(0, 0);
    GL.Vertex3(0, 0, 0);
    GL.TexCoord2(0, 1);
    GL.Vertex3(0, 1024, 0);
    GL.TexCoord2(1, 1);
    GL.Vertex3(1024, 1024, 0);
    GL.TexCoord2(1, 0);
    GL.Vertex3(1024, 0, 0);
    GL.End();
    GL.PopMatrix();

    // The caption is centred horizontally in this box by subtracting half its measured width, and
    // is drawn 10 pixels below the box's top edge.
    Rect textbox = new Rect(318, 939, 384, 62);
    FontRenderer fr = new FontRenderer(fontBitmap, fontMap);

    float tw = fr.GetStringWidth(text);

    fr.RenderText(text, new Vector2(textbox.x + (textbox.width/2) - (tw/2), textbox.y + 10), shareableImageMat);
    fr = null;

    // ReadPixels copies from the active render texture, so this must happen before the temporary
    // texture is released.
    Texture2D tex = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
    tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
    tex.Apply();

    RenderTexture.ReleaseTemporary(rt);

    return tex;
  }

}
