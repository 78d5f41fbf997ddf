using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A follower's path: the spline it is on and a queue of the splines ahead. Until the first
/// NextSpline, points and directions are those of the first queued spline.
/// </summary>
[Serializable]
public class SplineTween
{
    private List<Spline> _splines = new List<Spline>();
    private Spline _current;

    public bool IsBeforeFirstSpline
    {
        get { return _current == null; }
    }

    private Spline Current
    {
        get { return _current ?? _splines[0]; }
    }

    public void AddSplines(List<Spline> splines)
    {
        _splines.AddRange(splines);
    }

    public List<Spline> GetSplines()
    {
        return _splines;
    }

    /// <summary>How many splines are queued after the current one.</summary>
    public int GetListSize()
    {
        return _splines.Count;
    }

    public void NextSpline()
    {
        if (_splines.Count == 0)
        {
            return;
        }
        _current = _splines[0];
        _splines.RemoveAt(0);
    }

    public Vector3 GetPoint(float t)
    {
        return Current.GetPoint(t);
    }

    public Vector3 GetDirection(float t)
    {
        return Current.GetDirection(t);
    }

    public Vector3 GetDirection(float t, bool flat)
    {
        return Current.GetDirection(t, flat);
    }

    /// <summary>The end of the current spline.</summary>
    public Vector3 GetNextPoint()
    {
        return Current.End.position;
    }

    /// <summary>The chord of the current spline (0) or of one that many further ahead.</summary>
    public Vector3 GetStraight(int index)
    {
        if (index == 0)
        {
            return Current.GetStraight();
        }
        return _splines[index - 1].GetStraight();
    }

    /// <summary>
    /// Moves time on by speed times deltaTime over the spline's length, carrying what is left past
    /// the end on to the next splines, and returns the point reached. With no spline left it stops
    /// at the end.
    /// </summary>
    public Vector3 Traverse(ref float time, float speed)
    {
        float length = Current.GetLength();
        time += speed * Time.deltaTime / length;
        while (time > 1f && _splines.Count > 0)
        {
            float left = (time - 1f) * length;
            NextSpline();
            length = Current.GetLength();
            time = left / length;
        }
        time = Mathf.Min(time, 1f);
        return GetPoint(time);
    }

    /// <summary>
    /// 1 while the racer is within half of the half-width from the centre line, falling to 0 at the
    /// track's edge; direction points from the centre line toward that edge.
    /// </summary>
    public float GetBorderForce(float t, Transform racer, out Vector3 direction)
    {
        Vector3 offset = racer.position - GetPoint(t);
        Vector3 along = GetDirection(t, true);
        offset.y = 0f;
        offset -= along * Vector3.Dot(offset, along);

        float distance = offset.magnitude;
        direction = distance > 0f ? offset / distance : Vector3.zero;
        float halfWidth = Current.Width / 2f;
        return Mathf.Clamp01((halfWidth - distance) / (halfWidth / 2f));
    }
}
