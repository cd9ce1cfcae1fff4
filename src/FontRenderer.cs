/*
 * Draws text from a glyph atlas laid out as a 10 by 10 grid, with each glyph's advance width read
 * from a tab-separated text table. The constructor walks the table once to fill the UV and kern
 * lookups. GetStringWidth sums advances for layout, and RenderText issues one textured GL quad per
 * character into a 1024 pixel square target.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// FontRenderer pulled from ColAR Classic. Used for rendeirng the shareable image
/// </summary>
public class FontRenderer
{

  public Dictionary<char, Vector2> UV;
  public Dictionary<char, float> kern;

  private int cols = 10;
  private int rows = 10;

  float cWidth;
  float cHeight;

  private Texture2D _bitmap;


  private int offX = 4;
  private int offY = 30;

  public FontRenderer(Texture2D bitmap, TextAsset map)
  {
    UV = new Dictionary<char, Vector2>();
    kern = new Dictionary<char, float>();

    _bitmap = bitmap;

    // Rows are split on carriage return only; a line counts only if it has exactly two
    // tab-separated fields, and only such lines advance the grid cell.
    string[] table = map.text.Split('\r');

    cWidth = bitmap.width/(float)cols;
    cHeight = bitmap.height/(float)rows;

    int col = 0;
    int row = 0;

    foreach(string line in table)
    {
      var ll = line.Split('\t');
      if (ll.Length == 2)
      {
        // Cells fill left to right from the top of the bitmap: with a 512 pixel atlas each cell is
        // 51.2 pixels, so row 0 starts at y 460.8.
        Vector2 charTL = new Vector2(col * cWidth, bitmap.height - (row + 1) * cHeight);
        var c = ll[0].ToCharArray()[0];
        if (!UV.ContainsKey(c))
        {
          UV.Add(c, new Vector2(charTL.x/bitmap.width, charTL.y/bitmap.height));
        }
        if (!kern.ContainsKey(c))
        {
          kern.Add(c, float.Parse(ll[1], System.Globalization.CultureInfo.InvariantCulture));
        }
        col++;
        if (col >= cols)
        {
          col = 0;
          row++;
        }
      }
    }
  }

  /// <summary>
  /// Throws if the string holds a character that is not in the table.
  /// </summary>
  public float GetStringWidth(string s)
  {
    float width = 0;
    var ch = s.ToCharArray();
    foreach(char c in ch)
    {
      width += kern[c];
    }
    return width;
  }

  public void RenderText(string s, Vector2 topLeft, Material drawTexMat)
  {
    GL.PushMatrix();

    GL.LoadPixelMatrix(0, 1023, 0, 1023);

    drawTexMat.mainTexture = _bitmap;
    drawTexMat.SetPass(0);
    GL.Begin(GL.QUADS);
    GL.Color(Color.white);

    float x = topLeft.x;
    float y = topLeft.y;

    var ch = s.ToCharArray();

    float cw = cWidth/_bitmap.width;
    float ch2 = cHeight/_bitmap.height;
    foreach(char c in ch)
    {
      Rect uv = new Rect(UV[c].x, UV[c].y, cw, ch2);
      // The y value is measured from the top, so it is flipped into the bottom-up pixel matrix;
      // the pen then moves by the character's advance, not by the cell width.
      Rect pos = new Rect(x, 1024 - (y + cHeight), cWidth, cHeight);

      GL.TexCoord2(uv.xMin, uv.yMin);
      GL.Vertex3(pos.xMin, pos.yMin, 0);
      GL.TexCoord2(uv.xMin, uv.yMax);
      GL.Vertex3(pos.xMin, pos.yMax, 0);
      GL.TexCoord2(uv.xMax, uv.yMax);
      GL.Vertex3(pos.xMax, pos.yMax, 0);
      GL.TexCoord2(uv.xMax, uv.yMin);
      GL.Vertex3(pos.xMax, pos.yMin, 0);

      float w = kern[c];
      x += w;
    }
    GL.End();
    GL.PopMatrix();
  }
}
