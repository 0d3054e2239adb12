// Stand-in for Unity's Camera (UnityEngine): real projection and view matrices and point conversions; Render draws nothing (it only clears a target texture to the background color).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> allCams = new List<Camera>();
        static Camera currentCam;

        float fov = 60f;
        float near = 0.3f;
        float far = 1000f;
        float? aspectOverride;
        Matrix4x4? customProjection;
        Matrix4x4? customWorldToCamera;
        Rect viewRect = new Rect(0f, 0f, 1f, 1f);
        float[] cullDistances = new float[32];
        internal Shader replacementShader;
        internal string replacementTag;

        public Camera()
        {
            allCams.Add(this);
        }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                Camera found = null;
                for (int i = 0; i < allCams.Count; i++)
                {
                    Camera c = allCams[i];
                    if (c == null)
                    {
                        allCams.RemoveAt(i--);
                        continue;
                    }
                    if (found == null && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"))
                    {
                        found = c;
                    }
                }
                return found;
            }
        }

        // The enabled cameras on active objects (those that render each frame).
        internal static List<Camera> Enabled()
        {
            allCams.RemoveAll(c => c == null);
            return allCams.FindAll(c => c.isActiveAndEnabled);
        }

        // Set only while Render/RenderToCubemap runs.
        public static Camera current
        {
            get { return currentCam; }
        }

        public float fieldOfView
        {
            get { return fov; }
            set { fov = value; }
        }

        public float nearClipPlane
        {
            get { return near; }
            set { near = value; }
        }

        public float farClipPlane
        {
            get { return far; }
            set { far = value; }
        }

        public bool orthographic { get; set; }

        // Unity 4's older name of orthographic.
        public bool isOrthoGraphic
        {
            get { return orthographic; }
            set { orthographic = value; }
        }

        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        public float[] layerCullDistances
        {
            get { return (float[])cullDistances.Clone(); }
            set
            {
                if (value == null || value.Length != 32)
                {
                    Debug.LogError("Array needs to contain exactly 32 floats for layerCullDistances.");
                    return;
                }
                cullDistances = (float[])value.Clone();
            }
        }

        // ---- viewport ----
        public Rect rect
        {
            get { return viewRect; }
            set { viewRect = value; }
        }

        float TargetWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        float TargetHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public Rect pixelRect
        {
            get { return new Rect(viewRect.x * TargetWidth, viewRect.y * TargetHeight, viewRect.width * TargetWidth, viewRect.height * TargetHeight); }
            set
            {
                float w = TargetWidth, h = TargetHeight;
                viewRect = new Rect(w > 0f ? value.x / w : 0f, h > 0f ? value.y / h : 0f, w > 0f ? value.width / w : 0f, h > 0f ? value.height / h : 0f);
            }
        }

        // Width over height of the pixel rect unless a script set it.
        public float aspect
        {
            get
            {
                if (aspectOverride.HasValue)
                {
                    return aspectOverride.Value;
                }
                Rect pr = pixelRect;
                return pr.height > 0f ? pr.width / pr.height : 1f;
            }
            // Once set, the override stays for the camera's life here, since nothing in this stub
            // clears it; Unity's ResetAspect goes back to the pixel-rect ratio.
            set { aspectOverride = value; }
        }

        // ---- matrices (OpenGL convention, as Unity reports them) ----
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue)
                {
                    return customProjection.Value;
                }
                return orthographic ? Ortho(orthographicSize, aspect, near, far) : Perspective(fov, aspect, near, far);
            }
            // A custom projection is kept for good in this stub, while Unity's
            // ResetProjectionMatrix goes back to the matrix built from the field of view or
            // orthographic size.
            set { customProjection = value; }
        }

        internal static Matrix4x4 Perspective(float fovY, float aspect, float zNear, float zFar)
        {
            float f = 1f / (float)Math.Tan(fovY * Mathf.Deg2Rad * 0.5f);
            Matrix4x4 m = Matrix4x4.zero;
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = -(zFar + zNear) / (zFar - zNear);
            m.m23 = -2f * zFar * zNear / (zFar - zNear);
            m.m32 = -1f;
            return m;
        }

        internal static Matrix4x4 Ortho(float size, float aspect, float zNear, float zFar)
        {
            Matrix4x4 m = Matrix4x4.zero;
            m.m00 = 1f / (size * aspect);
            m.m11 = 1f / size;
            m.m22 = -2f / (zFar - zNear);
            m.m23 = -(zFar + zNear) / (zFar - zNear);
            m.m33 = 1f;
            return m;
        }

        // Camera space is right-handed with -z forward: the inverse camera pose (without scale) flipped in z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (customWorldToCamera.HasValue)
                {
                    return customWorldToCamera.Value;
                }
                Transform t = transform;
                Matrix4x4 pose = t != null ? Matrix4x4.TRS(t.position, t.rotation, Vector3.one) : Matrix4x4.identity;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * pose.inverse;
            }
            // As with the projection, a matrix set here is never cleared, while Unity's
            // ResetWorldToCameraMatrix returns to following the transform.
            set { customWorldToCamera = value; }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        // ---- conversions; viewport (0,0)-(1,1) is the camera rect, z is the distance in front of the camera ----
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w != 0f ? clip.w : 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.width != 0f ? (position.x - pr.x) / pr.width : 0f, pr.height != 0f ? (position.y - pr.y) / pr.height : 0f, position.z);
        }

        static Vector3 Unproject(Matrix4x4 inverseProjection, float x, float y, float z)
        {
            Vector4 p = inverseProjection * new Vector4(x, y, z, 1f);
            float w = p.w != 0f ? p.w : 1e-7f;
            return new Vector3(p.x / w, p.y / w, p.z / w);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            Vector3 a = Unproject(inv, nx, ny, -1f), b = Unproject(inv, nx, ny, 1f);
            float dz = b.z - a.z;
            Vector3 view = Math.Abs(dz) > 1e-12f ? a + (b - a) * ((-position.z - a.z) / dz) : a;
            return cameraToWorldMatrix.MultiplyPoint(view);
        }

        // The ray starts on the near plane and points through the far plane.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            Matrix4x4 toWorld = cameraToWorldMatrix;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            Vector3 a = toWorld.MultiplyPoint(Unproject(inv, nx, ny, -1f));
            Vector3 b = toWorld.MultiplyPoint(Unproject(inv, nx, ny, 1f));
            return new Ray(a, b - a);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // ---- rendering ----
        bool Clears
        {
            get { return clearFlags == CameraClearFlags.Skybox || clearFlags == CameraClearFlags.SolidColor; }
        }

        public void Render()
        {
            Camera previous = currentCam;
            currentCam = this;
            try
            {
                if (targetTexture != null && Clears)
                {
                    // With no target texture nothing happens at all, whereas Unity would draw this
                    // camera to the screen.
                    targetTexture.Clear(backgroundColor);
                }
            }
            finally
            {
                currentCam = previous;
            }
        }

        // False unless the texture is a cubemap render texture, as in Unity.
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask)
        {
            if (cubemap == null || !cubemap.isCubemap)
            {
                return false;
            }
            // faceMask is ignored, so every face is only cleared to the background color; Unity
            // instead renders the faces picked by the mask's bits into the cubemap.
            if (Clears)
            {
                cubemap.Clear(backgroundColor);
            }
            return true;
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            replacementShader = null;
            replacementTag = null;
        }
    }

    // Lens flares are not drawn; the component exists so that cameras can carry (and scripts can find) it.
    public sealed class FlareLayer : Behaviour
    {
    }
}
