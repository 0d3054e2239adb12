// Stand-in for Unity's Mesh and CombineInstance (UnityEngine): real vertex data (copied in and out as in Unity), bounds, normals and CombineMeshes; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mesh keeps every vertex channel as a private array and copies it in and out, so callers
    /// never share its storage. Setting vertices resizes any channel that already holds data, and
    /// setting triangles replaces all submeshes with one and then recalculates the bounds.
    /// RecalculateBounds, RecalculateNormals and CombineMeshes work on those same arrays and
    /// submesh index lists; CombineMeshes also reads the arrays of the source meshes directly.
    /// CombineInstance only carries a source mesh, the submesh to take and the matrix to apply.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // Arrays are never changed in place, so a shallow Instantiate copy can share them safely.
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Vector2[] uv1 = new Vector2[0];
        Vector2[] uv2Data = new Vector2[0];
        Color[] cols = new Color[0];
        int[][] subMeshes = { new int[0] };
        Bounds meshBounds;
        // The MeshFilter that made this mesh as its own copy (meshFilter.mesh), so it is not copied again.
        internal MeshFilter instanceOf;

        public Mesh()
        {
            name = "";
        }

        internal override void AfterShallowClone()
        {
            instanceOf = null;
        }

        public int vertexCount
        {
            get { return verts.Length; }
        }

        public Bounds bounds
        {
            get { return meshBounds; }
            set { meshBounds = value; }
        }

        // A new vertex count resizes the other channels that have data, as Unity does.
        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set
            {
                Vector3[] v = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                if (v.Length < MaxIndex() + 1)
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                if (v.Length != verts.Length)
                {
                    norms = Resized(norms, v.Length);
                    tans = Resized(tans, v.Length);
                    uv1 = Resized(uv1, v.Length);
                    uv2Data = Resized(uv2Data, v.Length);
                    cols = Resized(cols, v.Length);
                }
                verts = v;
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])norms.Clone(); }
            set { norms = Channel(value, "normals") ?? norms; }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])tans.Clone(); }
            set { tans = Channel(value, "tangents") ?? tans; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uv1.Clone(); }
            set { uv1 = Channel(value, "uv") ?? uv1; }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])uv2Data.Clone(); }
            set { uv2Data = Channel(value, "uv2") ?? uv2Data; }
        }

        public Color[] colors
        {
            get { return (Color[])cols.Clone(); }
            set { cols = Channel(value, "colors") ?? cols; }
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] c = new Color32[cols.Length];
                for (int i = 0; i < c.Length; i++)
                {
                    c[i] = cols[i];
                }
                return c;
            }
            set
            {
                if (value == null)
                {
                    cols = new Color[0];
                    return;
                }
                Color[] c = new Color[value.Length];
                for (int i = 0; i < c.Length; i++)
                {
                    c[i] = value[i];
                }
                cols = Channel(c, "colors32") ?? cols;
            }
        }

        // All submeshes one after the other; setting makes a single submesh and recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in subMeshes)
                {
                    all.AddRange(s);
                }
                return all.ToArray();
            }
            set
            {
                int[] t = value != null ? (int[])value.Clone() : new int[0];
                if (!CheckTriangles(t))
                {
                    return;
                }
                subMeshes = new[] { t };
                RecalculateBounds();
            }
        }

        bool CheckTriangles(int[] t)
        {
            if (t.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in t)
            {
                if (i < 0 || i >= verts.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }

        int MaxIndex()
        {
            int max = -1;
            foreach (int[] s in subMeshes)
            {
                foreach (int i in s)
                {
                    max = Math.Max(max, i);
                }
            }
            return max;
        }

        T[] Channel<T>(T[] value, string channel)
        {
            if (value == null || value.Length == 0)
            {
                return new T[0];
            }
            if (value.Length != verts.Length)
            {
                Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return null;
            }
            return (T[])value.Clone();
        }

        static T[] Resized<T>(T[] a, int n)
        {
            if (a.Length == 0)
            {
                return a;
            }
            T[] r = new T[n];
            Array.Copy(a, r, Math.Min(n, a.Length));
            return r;
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored here, so every channel is dropped either way, whereas Unity
        /// keeps the vertex attribute layout when it is true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            tans = new Vector4[0];
            uv1 = new Vector2[0];
            uv2Data = new Vector2[0];
            cols = new Color[0];
            subMeshes = new[] { new int[0] };
            meshBounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                meshBounds = new Bounds();
                return;
            }
            Vector3 min = verts[0], max = verts[0];
            for (int i = 1; i < verts.Length; i++)
            {
                min = Vector3.Min(min, verts[i]);
                max = Vector3.Max(max, verts[i]);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            meshBounds = b;
        }

        // Each vertex gets the sum of its triangles' face normals weighted by their area (clockwise winding is front, as in Unity).
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            foreach (int[] s in subMeshes)
            {
                for (int t = 0; t + 2 < s.Length; t += 3)
                {
                    int a = s[t], b = s[t + 1], c = s[t + 2];
                    Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += face;
                    n[b] += face;
                    n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            norms = n;
        }

        /// <summary>
        /// Does nothing here, whereas Unity marks the mesh for frequent updates so that its buffers
        /// suit dynamic use.
        /// </summary>
        public void MarkDynamic()
        {
        }

        /// <summary>
        /// Does nothing here, whereas Unity reorders the mesh's vertex and index data to render
        /// faster.
        /// </summary>
        public void Optimize()
        {
        }

        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }

        // Appends every instance's vertices (moved by its matrix when useMatrices) and its submesh's triangles, offset by the vertices before it.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            if (combine == null)
            {
                throw new ArgumentNullException("combine");
            }
            List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            List<Vector4> tg = new List<Vector4>();
            List<Vector2> u1 = new List<Vector2>(), u2 = new List<Vector2>();
            List<Color> c = new List<Color>();
            bool hasN = false, hasT = false, hasU1 = false, hasU2 = false, hasC = false;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh != null)
                {
                    hasN |= ci.mesh.norms.Length > 0;
                    hasT |= ci.mesh.tans.Length > 0;
                    hasU1 |= ci.mesh.uv1.Length > 0;
                    hasU2 |= ci.mesh.uv2Data.Length > 0;
                    hasC |= ci.mesh.cols.Length > 0;
                }
            }
            List<int[]> subs = new List<int[]>();
            List<int> merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                {
                    Debug.LogError("Combine mesh instance is null.");
                    continue;
                }
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 normalMat = useMatrices ? mat.inverse.transpose : Matrix4x4.identity;
                int baseIndex = v.Count;
                for (int i = 0; i < m.verts.Length; i++)
                {
                    v.Add(mat.MultiplyPoint(m.verts[i]));
                    if (hasN)
                    {
                        n.Add(m.norms.Length > 0 ? normalMat.MultiplyVector(m.norms[i]).normalized : Vector3.zero);
                    }
                    if (hasT)
                    {
                        if (m.tans.Length > 0)
                        {
                            Vector3 d = mat.MultiplyVector(new Vector3(m.tans[i].x, m.tans[i].y, m.tans[i].z)).normalized;
                            tg.Add(new Vector4(d.x, d.y, d.z, m.tans[i].w));
                        }
                        else
                        {
                            tg.Add(Vector4.zero);
                        }
                    }
                    if (hasU1)
                    {
                        u1.Add(m.uv1.Length > 0 ? m.uv1[i] : Vector2.zero);
                    }
                    if (hasU2)
                    {
                        u2.Add(m.uv2Data.Length > 0 ? m.uv2Data[i] : Vector2.zero);
                    }
                    if (hasC)
                    {
                        c.Add(m.cols.Length > 0 ? m.cols[i] : Color.white);
                    }
                }
                int sub = ci.subMeshIndex;
                int[] tris = sub >= 0 && sub < m.subMeshes.Length ? m.subMeshes[sub] : new int[0];
                int[] shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; i++)
                {
                    shifted[i] = tris[i] + baseIndex;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(shifted);
                }
                else
                {
                    subs.Add(shifted);
                }
            }
            verts = v.ToArray();
            norms = n.ToArray();
            tans = tg.ToArray();
            uv1 = u1.ToArray();
            uv2Data = u2.ToArray();
            cols = c.ToArray();
            subMeshes = mergeSubMeshes ? new[] { merged.ToArray() } : subs.Count > 0 ? subs.ToArray() : new[] { new int[0] };
            RecalculateBounds();
        }

        internal int ApproximateMemorySize()
        {
            int perVertex = 12 + (norms.Length > 0 ? 12 : 0) + (tans.Length > 0 ? 16 : 0) + (uv1.Length > 0 ? 8 : 0) + (uv2Data.Length > 0 ? 8 : 0) + (cols.Length > 0 ? 4 : 0);
            int indices = 0;
            foreach (int[] s in subMeshes)
            {
                indices += s.Length;
            }
            return verts.Length * perVertex + indices * 2;
        }
    }
}
