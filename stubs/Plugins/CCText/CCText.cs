// Stand-in for the CCText text-mesh asset's CCText component: only named in the memory profiler's type list; draws nothing.
using UnityEngine;

public class CCText : MonoBehaviour
{
}
