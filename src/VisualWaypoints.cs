using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a section's "WaypointSystem"; its children are the path's nodes in order, the last one
/// the section's exit "EndPoint(Clone)". The path is built from them when first read, so each laid
/// copy has its own path through its own nodes.
/// </summary>
public class VisualWaypoints : MonoBehaviour
{
    public float TrackWidth = 16f;

    [NonSerialized]
    private SplineTween _splinePath;

    public SplineTween SplinePath
    {
        get
        {
            if (_splinePath == null)
            {
                List<Spline> splines = new List<Spline>();
                for (int i = 1; i < transform.childCount; i++)
                {
                    splines.Add(new Spline(transform.GetChild(i - 1), transform.GetChild(i), TrackWidth));
                }
                _splinePath = new SplineTween();
                _splinePath.AddSplines(splines);
            }
            return _splinePath;
        }
    }
}
