/*
 * Geometry helpers for intersecting 3D lines and 2D segments, lengthening a vector and testing
 * whether a point is inside a polygon.
 */
using UnityEngine;

public class MathFunctions
{
    
    /// <summary>
    /// Returns true only when the lines are coplanar within 0.00001 and the crossing lies on
    /// lineVec1 from linePoint1, with parameter s from 0 to 1. Parallel lines make the cross
    /// product zero, so s is NaN and the range test fails.
    /// </summary>
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
    {
        intersection = Vector3.zero;

        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        // lines are not coplanar
        if (planarFactor >= 0.00001f || planarFactor <= -0.00001f)
        {
            return false;
        }

        float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
        if( s >= 0 && s <= 1)
        {
            intersection = linePoint1 + (lineVec1 * s);
            return true;
        }
        // false intersection, behind the test point or after the rect;
        return false;

    }

    /// <summary>
    /// Scales the vector by (length + size) / length. For example, (3,4,0) with size 5 gives a
    /// ratio of 10/5 = 2 and returns (6,8,0). A zero vector yields NaN components.
    /// </summary>
    public static Vector3 AddVectorLength(Vector3 vector, float size)
    {
        //make vector longer by finding the ratio between the current vector and the new 
        //longer vector and multiplying x,y,z by that amount
        float vectorAdditionAmount = Vector3.Magnitude(vector);
        float newLength = vectorAdditionAmount + size;
        float vectorRatio = newLength / vectorAdditionAmount;
        return vector * vectorRatio;
    }


    /// <summary>
    /// Even-odd ray casting: inside flips for each edge that straddles point.y and crosses to the
    /// left of the point. One side of the straddle test is strict, so a vertex exactly at point.y
    /// counts once, and the divisor is never zero.
    /// </summary>
    public static bool PointInPolygon(Vector2 point, Vector2[] polygon)
    {
        int j = polygon.Length - 1;
        bool inside = false;
        for (int i = 0; i < polygon.Length; i++)
        {
            if ((polygon[i].y < point.y && polygon[j].y >= point.y) || (polygon[j].y < point.y && polygon[i].y >= point.y))
            {
                if (polygon[i].x + (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) * (polygon[j].x - polygon[i].x) < point.x)
                {
                    inside = !inside;
                }
            }
            j = i;
        }
        return inside;
    }

    /// <summary>
    /// b is the parameter along the first segment and a along the second; both must lie in [0,1].
    /// For example, (0,0)-(2,2) against (0,2)-(2,0) gives a = b = 0.5 and the point (1,1). Parallel
    /// segments divide by zero and fail the range test.
    /// </summary>
    public static bool Intersects2D(Vector2 p1a, Vector2 p1b, Vector2 p2a, Vector2 p2b, out Vector2 intersectionPoint)
    {
        float ua = p1b.x - p1a.x;
        float ub = p1b.y - p1a.y;
        float uc = p2b.x - p2a.x;
        float ud = p2b.y - p2a.y;

        float a = (-ub * (p1a.x - p2a.x) + ua * (p1a.y - p2a.y)) / (-uc * ub + ua * ud);
        float b = (uc * (p1a.y - p2a.y) - ud * (p1a.x - p2a.x)) / (-uc * ub + ua * ud);

        if( a >= 0.0f && a <=1.0f && b >= 0.0f & b <= 1.0f)
        {
            float px = p1a.x + (b * ua);
            float py = p1a.y + (b * ub);

            intersectionPoint = new Vector3(px, py, 0);
            return true;
        }

        intersectionPoint = Vector2.zero;
        return false;
    }
}
