// Stand-in for the SuperSplines package's BranchingSpline: the splines that make up one branching path, in order.
using System.Collections.Generic;
using UnityEngine;

public class BranchingSpline : MonoBehaviour
{
    public List<Spline> splines = new List<Spline>();
}
