/*
 * Stores the four corners of a 2D quadrilateral in order and provides its edges, a
 * point-containment test and its crossings with another quadrilateral.
 */
using UnityEngine;
using System.Collections.Generic;

public class Quadrilateral
{
	#pragma warning disable 0219

	public Vector2[] points = new Vector2[4];

    /// <summary>
    /// p3 is a Vector3 and is converted to Vector2, which drops its z value.
    /// </summary>
    public Quadrilateral( Vector2 p0, Vector2 p1, Vector2 p2, Vector3 p3)
    {
        points[0] = p0;
        points[1] = p1;
        points[2] = p2;
        points[3] = p3;
    }



    public struct PointPair
    {
        public Vector2 a;
        public Vector2 b;
    }


    /// <summary>
    /// Edge e joins corner e to the next corner, wrapping so that edge 3 ends at corner 0; e must
    /// be from 0 to 3.
    /// </summary>
    public PointPair GetEdge(int e)
    {
        PointPair pointPair = new PointPair()
            {
            a = points[e],
            b = points[ (e+1) % 4]
            };

        return pointPair;
    }

	/// <summary>
	/// Uses the same even-odd ray cast as MathFunctions.PointInPolygon, fixed to four corners.
	/// </summary>
	public  bool ContainsPoint(Vector2 pnt)
	{
		int j = 3;
		bool inside = false;
		for (int i = 0; i < 4; i++)
		{
			if ((points[i].y < pnt.y && points[j].y >= pnt.y) || (points[j].y < pnt.y && points[i].y >= pnt.y))
			{
				if (points[i].x + (pnt.y - points[i].y) / (points[j].y - points[i].y) * (points[j].x - points[i].x) < pnt.x)
				{
					inside = !inside;
				}
			}
			j = i;
		}
		return inside;
		}

	/// <summary>
	/// Tests all 16 edge pairs with MathFunctions.Intersects2D. A crossing at a corner lies on both
	/// adjacent edges, so the same point can appear more than once.
	/// </summary>
	public List<Vector2> GetIntersectionPoints( Quadrilateral other)
    {
        List<Vector2> intersections = new List<Vector2>();
        for(int i = 0; i < 4; i++)
        {
            PointPair lineMesh = GetEdge(i);
            for(int j= 0; j < 4; j++)
            {
                PointPair lineShape = other.GetEdge(j);

                Vector2 point = new Vector2();
                if (MathFunctions.Intersects2D(lineMesh.a, lineMesh.b, lineShape.a, lineShape.b, out point))
                {
                    intersections.Add(point);
                }
            }
        }
        return intersections;
    }
}
