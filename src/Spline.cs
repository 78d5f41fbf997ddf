using System;
using UnityEngine;

/// <summary>
/// One curved piece of track between two waypoint nodes: a cubic curve that leaves the start node
/// along its forward and reaches the end node along its forward. It reads the nodes' positions when
/// asked, so a section that is moved carries its path along.
/// </summary>
[Serializable]
public class Spline
{
    public Transform Start;
    public Transform End;
    public float Width;

    private const int _lengthSamples = 8;

    public Spline(Transform start, Transform end, float width)
    {
        Start = start;
        End = end;
        Width = width;
    }

    public Vector3 GetPoint(float t)
    {
        Vector3 p0, p1, p2, p3;
        GetControlPoints(out p0, out p1, out p2, out p3);
        float u = 1f - t;
        return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
    }

    /// <summary>
    /// The unit tangent at t; flat drops its height first, so a racer stays upright on a slope.
    /// </summary>
    public Vector3 GetDirection(float t, bool flat = false)
    {
        Vector3 p0, p1, p2, p3;
        GetControlPoints(out p0, out p1, out p2, out p3);
        float u = 1f - t;
        Vector3 tangent = 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        if (flat)
        {
            tangent.y = 0f;
        }
        return tangent.normalized;
    }

    public Vector3 GetStraight()
    {
        return End.position - Start.position;
    }

    public float GetLength()
    {
        float length = 0f;
        Vector3 last = Start.position;
        for (int i = 1; i <= _lengthSamples; i++)
        {
            Vector3 next = GetPoint(i / (float)_lengthSamples);
            length += Vector3.Distance(last, next);
            last = next;
        }
        return length;
    }

    private void GetControlPoints(out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
    {
        p0 = Start.position;
        p3 = End.position;
        // Handles a third of the chord long give a gentle curve that is a straight line when both
        // nodes face along the chord.
        float handle = Vector3.Distance(p0, p3) / 3f;
        p1 = p0 + Start.forward * handle;
        p2 = p3 - End.forward * handle;
    }
}
