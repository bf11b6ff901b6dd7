using UnityEngine;

public class BezierPath : MonoBehaviour {
    // One Bezier curve through all the control points, in world space.
    public Vector3[] ControlPoints;
    // Levels cut [start_index_path, end_index_path) out of these points, 0..100 by default.
    public int PointNumber = 100;

    public Vector3[] GetPathArray() {
        Vector3[] points = new Vector3[this.PointNumber];
        for (int i = 0; i < this.PointNumber; i++) {
            points[i] = this.GetPositionByT(i / (float)(this.PointNumber - 1));
        }
        return points;
    }

    public Vector3 GetPositionByT(float t) {
        // t outside 0..1 waits at an end, so a negative t holds the start.
        t = Mathf.Clamp01(t);
        Vector3[] p = (Vector3[])this.ControlPoints.Clone();
        for (int n = p.Length - 1; n > 0; n--) {
            for (int i = 0; i < n; i++) {
                p[i] = Vector3.Lerp(p[i], p[i + 1], t);
            }
        }
        return p[0];
    }

    public Vector3 GetPositionByDistance(float distance) {
        Vector3[] points = this.GetPathArray();
        if (distance <= 0) {
            return points[0];
        }
        for (int i = 1; i < points.Length; i++) {
            float length = Vector3.Distance(points[i - 1], points[i]);
            if (distance <= length) {
                return Vector3.Lerp(points[i - 1], points[i], distance / length);
            }
            distance -= length;
        }
        return points[points.Length - 1];
    }
}
