// Stand-in for the FingerGestures package's FingerManager: the game only keeps a reference to it; no touch tracking.
using UnityEngine;

public class FingerManager : MonoBehaviour
{
}
