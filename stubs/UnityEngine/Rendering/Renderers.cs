// Stand-in for Unity's renderers, MeshFilter, LOD groups and the small scene components (UnityEngine): nothing is drawn; materials, meshes, bounds and settings are kept as Unity keeps them, and a renderer entering or leaving the cameras' view gets OnBecameVisible/OnBecameInvisible.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A renderer keeps its enabled flag, its shadow and lightmap settings and its shared material
    /// array, and hands out a private copy of the first material on demand. Its world bounds come
    /// from its mesh bounds moved by the transform. Every renderer adds itself to a static list at
    /// construction. Once a frame, SendVisibility tests each one against every enabled camera's
    /// frustum and culling mask, keeps a set of those already seen, and sends a message only when
    /// that state changes. The other classes mostly hold plain settings; MeshFilter supplies the
    /// mesh used for bounds, and a SkinnedMeshRenderer uses its own shared mesh instead.
    /// </summary>
    public class Renderer : Component
    {
        static readonly List<Renderer> all = new List<Renderer>();
        static readonly HashSet<Renderer> seen = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);
        bool rendererEnabled = true;
        Material[] sharedMats = new Material[0];

        public Renderer()
        {
            all.Add(this);
        }

        // Once a frame, where Unity culls: an enabled renderer on an active object whose bounds are in an enabled
        // camera's view (frustum and culling mask) gets OnBecameVisible when it comes into view, and OnBecameInvisible
        // when no camera sees it any more or it is disabled.
        internal static void SendVisibility()
        {
            List<Camera> cameras = Camera.Enabled();
            List<Plane[]> views = cameras.ConvertAll(c => GeometryUtility.CalculateFrustumPlanes(c.projectionMatrix * c.worldToCameraMatrix));
            for (int n = 0; n < all.Count; n++)
            {
                Renderer r = all[n];
                if (r == null)
                {
                    seen.Remove(r);
                    all.RemoveAt(n--);
                    continue;
                }
                GameObject go = r.gameObject;
                bool visible = false;
                if (go != null && r.enabled && go.activeInHierarchy)
                {
                    Bounds box = r.bounds;
                    for (int i = 0; i < cameras.Count && !visible; i++)
                    {
                        visible = (cameras[i].cullingMask & (1 << go.layer)) != 0 && GeometryUtility.TestPlanesAABB(views[i], box);
                    }
                }
                if (visible ? seen.Add(r) : seen.Remove(r))
                {
                    go.SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public bool enabled
        {
            get { return rendererEnabled; }
            set { rendererEnabled = value; }
        }

        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        // 255: no lightmap (Unity 4).
        public int lightmapIndex { get; set; } = 255;
        public Vector4 lightmapTilingOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        public bool useLightProbes { get; set; }

        public Material sharedMaterial
        {
            get { return sharedMats.Length > 0 ? sharedMats[0] : null; }
            set
            {
                Material[] next = sharedMats.Length > 0 ? (Material[])sharedMats.Clone() : new Material[1];
                next[0] = value;
                sharedMats = next;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])sharedMats.Clone(); }
            set { sharedMats = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // As in Unity, the first access copies the shared material into an instance that only this renderer uses.
        public Material material
        {
            get
            {
                if (sharedMats.Length == 0 || sharedMats[0] == null)
                {
                    return null;
                }
                Material[] next = (Material[])sharedMats.Clone();
                next[0] = OwnInstance(next[0]);
                sharedMats = next;
                return sharedMats[0];
            }
            set { sharedMaterial = value; }
        }

        Material OwnInstance(Material m)
        {
            if (ReferenceEquals(m.instanceOf, this))
            {
                return m;
            }
            Material inst = new Material(m);
            inst.name = m.name + " (Instance)";
            inst.instanceOf = this;
            return inst;
        }

        internal virtual Mesh BoundsMesh()
        {
            MeshFilter mf = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            return mf != null ? mf.sharedMesh : null;
        }

        // World-space box around the mesh bounds moved by the transform; a unit box at the position when there is no mesh.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Mesh m = BoundsMesh();
                if (t == null)
                {
                    return new Bounds(Vector3.zero, Vector3.one);
                }
                if (m == null)
                {
                    return new Bounds(t.position, Vector3.one);
                }
                return TransformBounds(m.bounds, t.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 c = local.center, e = local.extents;
            Bounds result = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z));
                result.Encapsulate(m.MultiplyPoint3x4(corner));
            }
            return result;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh BoundsMesh()
        {
            return sharedMesh;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public void SetVertexCount(int count)
        {
            Vector3[] next = new Vector3[Math.Max(0, count)];
            Array.Copy(positions, next, Math.Min(next.Length, positions.Length));
            positions = next;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }
    }

    public class MeshFilter : Component
    {
        Mesh meshValue;

        public Mesh sharedMesh
        {
            get { return meshValue; }
            set { meshValue = value; }
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        float groupSize = 1f;

        public float size
        {
            get { return groupSize; }
            set { groupSize = value; }
        }

        public int lodCount
        {
            get { return lods.Length; }
        }
    }

    public class LightProbeGroup : Component
    {
        Vector3[] positions = new Vector3[0];

        public Vector3[] probePositions
        {
            get { return (Vector3[])positions.Clone(); }
            set { positions = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }
    }

    public class OcclusionPortal : Component
    {
        public bool open { get; set; } = true;
    }

    public enum TextAlignment
    {
        Left = 0, Center = 1, Right = 2
    }

    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class Projector : Behaviour
    {
    }

    public class LensFlare : Behaviour
    {
    }

    // Static batching only saves draw calls, so combining changes nothing here.
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }
}
