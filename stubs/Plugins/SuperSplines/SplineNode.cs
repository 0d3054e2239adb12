// Stand-in for the SuperSplines package's SplineNode: a control point of a Spline, placed by its transform.
using UnityEngine;

public class SplineNode : MonoBehaviour
{
}
