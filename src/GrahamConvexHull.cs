/*
 * Computes the convex hull of 2D points with a Graham scan. FindHull wraps each point in
 * PointToProcess and picks an anchor point. It sorts the other points by their slope and distance
 * from the anchor, then keeps or pops points by the sign of a cross product.
 */
using System.Collections.Generic;
using UnityEngine;

public class GrahamConvexHull {

    private class PointToProcess : System.IComparable
    {
        public float x;
        public float y;
        public float K;
        public float Distance;

        public PointToProcess( Vector2 point)
        {
            x = point.x;
            y = point.y;
            K = 0;
            Distance = 0;
        }

        // Comparable interface
        public int CompareTo(object obj)
        {
            PointToProcess other = (PointToProcess) obj;
            // Sorts by ascending slope K. Among equal slopes the farther point comes first, so the
            // scan meets the outermost of a set of collinear points before the nearer ones.
            return K < other.K ? -1 : ((K > other.K) ? 1 : ((Distance > other.Distance) ? -1 : ((Distance<other.Distance) ? 1 : 0)));
        }

        /// <summary>
        /// Convert back to a point.
        /// </summary>
        public Vector2 ToPoint()
        {
            return new Vector2(x, y);
        }
    }


    public static List <Vector2> FindHull( List <Vector2> points)
    {
        List<PointToProcess> points2 = new List<PointToProcess>();
        foreach( Vector2 p in points)
        {
            points2.Add(new PointToProcess(p));
        }

        //find lowest point 
        int lowestIndex = 0;
        PointToProcess lowestPoint = points2[0];
        for (int i = 1, cnt = points2.Count; i < cnt; i++)
        {
            // The anchor is the leftmost point, lowest on ties. Every other point therefore has Dx
            // >= 0, and slopes run from negative to positive infinity in angular order. At least
            // two points are needed, because points2[0] is read here and again after the anchor is
            // removed.
            if (points2[i].x < lowestPoint.x || (points2[i].x == lowestPoint.x && points2[i].y < lowestPoint.y))
            {
                lowestPoint = points2[i];
                lowestIndex = i;
            }
        }
        points2.RemoveAt(lowestIndex);

        //sort points according to the angle they make with the 'lowestPoint'
        for (int i = 0, cnt = points2.Count; i < cnt; i++)
        {
            float Dx = points2[i].x - lowestPoint.x;
            float Dy = points2[i].y - lowestPoint.y;
            points2[i].Distance = Dx * Dx + Dy * Dy;
            // A point directly above the anchor, or a duplicate of it, gets positive infinity and
            // sorts last.
            points2[i].K = (Dx == 0) ? System.Single.PositiveInfinity : Dy / Dx;
        }
        points2.Sort();

        List<PointToProcess> hull = new List<PointToProcess>();
        hull.Add(lowestPoint);
        hull.Add(points2[0]);
        points2.RemoveAt(0);
        PointToProcess currP = hull[1];
        PointToProcess prevP = hull[0];

        while (points2.Count != 0)
        {
            PointToProcess P = points2[0];
            // Skips points with the same slope as currP, which are nearer collinear points, and
            // duplicates of the anchor.
            if (P.K == currP.K || P.Distance == 0)
            {
                points2.RemoveAt(0);
            }
            else if ((P.x - prevP.x) * (currP.y - P.y) - (currP.x - P.x) * (P.y - prevP.y) < 0)
            {
                // A negative cross product of (P − prevP) and (currP − P) keeps the turn and
                // pushes P. Otherwise currP is popped and P is tested again against the shorter
                // hull.
                hull.Add(P);
                points2.RemoveAt(0);
                prevP = currP;
                currP = P;
            }
            else
            {
                hull.RemoveAt(hull.Count - 1);
                currP = prevP;
                prevP = hull[hull.Count - 2];
            }
        }

        // Example: for (0,0), (2,0), (1,1), (2,2), (0,2) the anchor is (0,0). (1,1) is skipped
        // because it shares slope 1 with the farther (2,2), and the result is (0,0), (2,0), (2,2),
        // (0,2), without repeating the first point.
        List<Vector2> ret = new List<Vector2>();
        foreach( PointToProcess p in hull)
        {
            ret.Add(p.ToPoint());
        }

        return ret;
    }
}
