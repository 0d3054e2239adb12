// Stand-in for Unity's Transform (UnityEngine): parent/children, local and world position/rotation/scale, TransformPoint/Direction, Find, LookAt.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        Transform parentTr;
        internal readonly List<Transform> Children = new List<Transform>();

        public bool hasChanged { get; set; } = true;

        // ---- hierarchy ----
        public Transform parent
        {
            get { return parentTr; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>
        /// Unity refuses to make a transform the parent of itself or of one of its own ancestors;
        /// this stub has no such check, so such a call leaves a cycle in which root and position
        /// never return.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTr))
            {
                return;
            }
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTr != null)
            {
                parentTr.Children.Remove(this);
            }
            parentTr = p;
            if (p != null)
            {
                p.Children.Add(this);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            hasChanged = true;
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                EngineLoop.HierarchyActivationChanged(gameObject, nowActive);
            }
        }

        internal void AttachRaw(Transform p)
        {
            parentTr = p;
            p.Children.Add(this);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTr != null)
                {
                    t = t.parentTr;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return Children.Count; }
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException in this stub, where
        /// Unity throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index)
        {
            return Children[index];
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTr)
            {
                if (ReferenceEquals(t, p))
                {
                    return true;
                }
            }
            return false;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part == "..")
                {
                    t = t.parentTr;
                }
                else if (part.Length > 0)
                {
                    t = t.Children.Find(c => c.name == part);
                }
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public IEnumerator GetEnumerator()
        {
            return Children.ToArray().GetEnumerator();
        }

        // ---- local ----
        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = Quaternion.Normalize(value); hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // ---- world ----
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentTr != null ? parentTr.localToWorldMatrix * m : m;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 position
        {
            get { return parentTr != null ? parentTr.TransformPoint(localPos) : localPos; }
            set { localPosition = parentTr != null ? parentTr.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentTr != null ? parentTr.rotation * localRot : localRot; }
            set { localRotation = parentTr != null ? Quaternion.Inverse(parentTr.rotation) * value : value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentTr != null ? Vector3.Scale(parentTr.lossyScale, localScl) : localScl; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 world = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTr != null ? parentTr.TransformPoint(world) : world;
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentTr != null ? parentTr.InverseTransformPoint(p) : p;
            Vector3 v = Quaternion.Inverse(localRot) * (local - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Vector3 InverseTransformDirection(Vector3 d)
        {
            return Quaternion.Inverse(rotation) * d;
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRot * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }
    }

    /// <summary>
    /// This stub adds nothing to Transform. Unity's RectTransform has anchors, pivot and size
    /// (anchoredPosition, sizeDelta, rect), none of which exist here.
    /// </summary>
    public sealed class RectTransform : Transform
    {
    }
}
