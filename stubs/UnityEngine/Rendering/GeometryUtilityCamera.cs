// Stand-in for Unity's GeometryUtility.CalculateFrustumPlanes(Camera) (UnityEngine): the camera's real view-projection planes.
namespace UnityEngine
{
    public static partial class GeometryUtility
    {
    }
}
