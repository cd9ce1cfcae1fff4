/*
 * Tints a UITexture with a four-corner gradient: the AddVertexColours override gets each vertex's
 * grid indices x and y and appends the vertex colour multiplied by the matching corner colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class GradientTexture : UITexture
{
	[HideInInspector][SerializeField] protected Color mGradientLeftTop = Color.white;
	[HideInInspector][SerializeField] protected Color mGradientRightTop = Color.white;
	[HideInInspector][SerializeField] protected Color mGradientLeftBottom = new Color(0.7F, 0.7F, 0.7F);
	[HideInInspector][SerializeField] protected Color mGradientRightBottom = new Color(0.7F, 0.7F, 0.7F);

	protected override void AddVertexColours(List<Color> cols, ref Color color, int x, int y)
	{
		// Simple quads use only indices 1 and 2, with y 1 at the bottom and x 1 at the left. Any
		// other pair adds no colour.
		if (mType == Type.Simple)
		{
			if (y == 1 && x == 1)
			{
				cols.Add(color * mGradientLeftBottom);
			}
			else if (y == 2 && x == 1)
			{
				cols.Add(color * mGradientLeftTop);
			}
			else if (y == 2 && x == 2)
			{
				cols.Add(color * mGradientRightTop);
			}
			else if (y == 1 && x == 2)
			{
				cols.Add(color * mGradientRightBottom);
			}
		}
		else if (mType == Type.Sliced)
		{
			// Indices up to 1 take the left or bottom colour and 2 or more the right or top one,
			// so x 0 and x 1 both read as left.
			if (y <= 1 && x <= 1)
			{
				cols.Add(color * mGradientLeftBottom);
			}
			else if (y >= 2 && x <= 1)
			{
				cols.Add(color * mGradientLeftTop);
			}
			else if (y <= 1 && x >= 2)
			{
				cols.Add(color * mGradientRightBottom);
			}
			else if (y >= 2 && x >= 2)
			{
				cols.Add(color * mGradientRightTop);
			}
			else
			{
				cols.Add(color * Color.cyan);
			}
		}
		else
		{
			if (y == 0 || y == 1)
			{
				cols.Add(color * mGradientRightBottom);
			}
			else if (y == 2 || y == 3)
			{
				cols.Add(color * mGradientLeftBottom);
			}
		}
	}
}
