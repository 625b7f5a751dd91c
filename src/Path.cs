/*
 * A polyline of points for a Vectrosity line. UpdateLine creates the line over the point list on
 * first use and redraws it, and GetPoint finds the point a given distance along the polyline.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class Path
{
    public List<Vector3> linePoints = new List<Vector3>();
    public VectorLine line;

    public void Append(Vector3 point)
    {
        linePoints.Add(point);
    }

    public void UpdateLine()
    {
        if (line == null)
            line = new VectorLine("Path", linePoints, 2.0f);
        line.Draw3D();
    }

    public void HideLine()
    {
        line.active = false;
    }

    public void DestroyLine()
    {
        VectorLine.Destroy(ref line);
    }

    /// <summary>
    /// Walks the segments, subtracting each one's length. For points (0,0,0), (3,0,0), (3,4,0) and
    /// distance 5, 2 is left on the second segment, giving (3,2,0). A distance past the end gives
    /// the last point, and an empty list throws.
    /// </summary>
    public Vector3 GetPoint(float distance)
    {
        for (int i = 1; i < linePoints.Count; i++)
        {
            float length = Vector3.Distance(linePoints[i - 1], linePoints[i]);
            if (distance < length)
                return Vector3.Lerp(linePoints[i - 1], linePoints[i], distance / length);
            distance -= length;
        }
        return linePoints[linePoints.Count - 1];
    }
}
