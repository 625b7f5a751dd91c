// Replacement for Vectrosity's VectorLine: keeps its points and their length; drawing is a renderer, a no-op here.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        public List<Vector3> points3;
        public bool active = true;

        public VectorLine(string name, List<Vector3> points, float width)
        {
            points3 = points;
        }

        public float GetLength()
        {
            float length = 0;
            for (int i = 1; i < points3.Count; i++)
            {
                length += Vector3.Distance(points3[i - 1], points3[i]);
            }
            return length;
        }

        public void Draw3D()
        {
        }

        public static void Destroy(ref VectorLine line)
        {
            line = null;
        }
    }
}
