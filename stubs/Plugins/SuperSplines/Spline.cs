// Stand-in for the SuperSplines package's Spline: a Catmull-Rom curve through its nodes' positions (end nodes repeated), with the parameter in [0, 1] spread by arc length; oriented along the tangent.
using System.Collections.Generic;
using UnityEngine;

public class Spline : MonoBehaviour
{
    const int SamplesPerSegment = 32;

    public List<SplineNode> splineNodesArray = new List<SplineNode>();

    Vector3[] points = new Vector3[0];
    Vector3[] ups = new Vector3[0];
    float[] cumulative = new float[0];
    float length;

    public float Length
    {
        get
        {
            Refresh();
            return length;
        }
    }

    public GameObject AddSplineNode()
    {
        GameObject go = new GameObject("SplineNode");
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        if (splineNodesArray == null)
        {
            splineNodesArray = new List<SplineNode>();
        }
        splineNodesArray.Add(go.AddComponent<SplineNode>());
        return go;
    }

    public void UpdateSpline()
    {
        List<Vector3> p = new List<Vector3>();
        List<Vector3> u = new List<Vector3>();
        if (splineNodesArray != null)
        {
            foreach (SplineNode node in splineNodesArray)
            {
                if (node != null)
                {
                    p.Add(node.transform.position);
                    u.Add(node.transform.rotation * Vector3.up);
                }
            }
        }
        points = p.ToArray();
        ups = u.ToArray();
        int segments = Mathf.Max(points.Length - 1, 0);
        cumulative = new float[segments * SamplesPerSegment + 1];
        Vector3 previous = segments > 0 ? points[0] : Vector3.zero;
        for (int i = 1; i < cumulative.Length; i++)
        {
            Vector3 current = Evaluate((float)i / SamplesPerSegment);
            cumulative[i] = cumulative[i - 1] + (current - previous).magnitude;
            previous = current;
        }
        length = cumulative.Length > 0 ? cumulative[cumulative.Length - 1] : 0f;
    }

    public Vector3 GetPositionOnSpline(float param)
    {
        Refresh();
        if (points.Length == 0)
        {
            return transform.position;
        }
        return Evaluate(ToCurveParam(param));
    }

    public Quaternion GetOrientationOnSpline(float param)
    {
        Refresh();
        if (points.Length < 2)
        {
            return points.Length == 1 ? splineNodesArray.Find(n => n != null).transform.rotation : transform.rotation;
        }
        float s = ToCurveParam(param);
        Vector3 tangent = Tangent(s);
        if (tangent.sqrMagnitude < 1e-12f)
        {
            tangent = points[points.Length - 1] - points[0];
        }
        if (tangent.sqrMagnitude < 1e-12f)
        {
            return transform.rotation;
        }
        int i = Mathf.Clamp((int)s, 0, points.Length - 2);
        Vector3 up = Vector3.Lerp(ups[i], ups[i + 1], s - i);
        return Quaternion.LookRotation(tangent, up.sqrMagnitude > 1e-12f ? up : Vector3.up);
    }

    // Rebuilds the tables when nodes were added, removed or moved since the last build.
    void Refresh()
    {
        int count = 0;
        bool changed = false;
        if (splineNodesArray != null)
        {
            foreach (SplineNode node in splineNodesArray)
            {
                if (node == null)
                {
                    continue;
                }
                if (count >= points.Length || points[count] != node.transform.position || ups[count] != node.transform.rotation * Vector3.up)
                {
                    changed = true;
                }
                count++;
            }
        }
        if (changed || count != points.Length)
        {
            UpdateSpline();
        }
    }

    // Maps a [0, 1] parameter by arc length to the curve parameter s in [0, segments].
    float ToCurveParam(float param)
    {
        int segments = points.Length - 1;
        if (segments <= 0)
        {
            return 0f;
        }
        param = Mathf.Clamp01(param);
        if (length <= 0f)
        {
            return param * segments;
        }
        float target = param * length;
        int lo = 0, hi = cumulative.Length - 1;
        while (hi - lo > 1)
        {
            int mid = (lo + hi) / 2;
            if (cumulative[mid] < target)
            {
                lo = mid;
            }
            else
            {
                hi = mid;
            }
        }
        float span = cumulative[hi] - cumulative[lo];
        float f = span > 0f ? (target - cumulative[lo]) / span : 0f;
        return (lo + f) / SamplesPerSegment;
    }

    Vector3 Evaluate(float s)
    {
        int segment;
        float t;
        Vector3 p0, p1, p2, p3;
        Segment(s, out segment, out t, out p0, out p1, out p2, out p3);
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }

    Vector3 Tangent(float s)
    {
        int segment;
        float t;
        Vector3 p0, p1, p2, p3;
        Segment(s, out segment, out t, out p0, out p1, out p2, out p3);
        float t2 = t * t;
        return 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * t + 3f * (3f * p1 - p0 - 3f * p2 + p3) * t2);
    }

    void Segment(float s, out int segment, out float t, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
    {
        int last = points.Length - 1;
        if (last <= 0)
        {
            segment = 0;
            t = 0f;
            p0 = p1 = p2 = p3 = last == 0 ? points[0] : Vector3.zero;
            return;
        }
        segment = Mathf.Clamp((int)s, 0, last - 1);
        t = Mathf.Clamp01(s - segment);
        p1 = points[segment];
        p2 = points[segment + 1];
        p0 = segment > 0 ? points[segment - 1] : p1;
        p3 = segment + 2 <= last ? points[segment + 2] : p2;
    }
}
