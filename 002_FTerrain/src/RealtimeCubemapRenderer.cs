/*
 * Renders a camera into a RenderTexture created on enable and freed on disable. Cube textures get
 * one face per qualifying LateUpdate; flat textures get the whole view each time. Instances that
 * pass the MainController.reflectionRendererMaxImportance limit are kept in a static array indexed
 * by instanceID, which grows in steps of 32. Importance 0 makes an instance the main renderer.
 * Static events announce registration, deregistration and texture creation or release. Lookups
 * find an instance by uniqueID or fall back to the main one. OnValidate and Reset keep inspector
 * values within supported ranges.
 */
using UnityEngine;

public class RealtimeCubemapRenderer : MonoBehaviour {

    // RENDER CALLBACKS

    public static event System.Action<RealtimeCubemapRenderer> onRendererRegistered;
    public static event System.Action<RealtimeCubemapRenderer> onRendererDeregistered;
    public static event System.Action<RealtimeCubemapRenderer> onRendererRenderTextureChanged;


    // GENERAL STUFFS

    public bool canRender {
        get {
            // Lower numbers pass: with a limit of 2, importance 0, 1 and 2 can render, and 3
            // cannot.
            return importance <= MainController.reflectionRendererMaxImportance;
        }
    }

    [Header("Rendering Options")]
    public string uniqueID = string.Empty;

    [Tooltip("The smaller the more important is this instance")]
    public int importance = 1;               // priority. Less is more

    public bool render = true;               // render flag

    [Tooltip("Frames to wait between face renders")]
    public int framesBetweenFaceRenders = 1; // render delay in frames

    [Tooltip("Delay between 6-face renders")]
    public float renderDelayInSeconds;       // render delay in seconds

    [Space(4), ContextMenuItem("Setup Camera", "SetupRenderCamera")]
    public Camera renderCamera;   // camera to use for rendering


    // RENDER TEXTURE

    [Header("Render Texture Options"), Tooltip("Must be NPOT")]
    public int textureSize = 16;            // width/height to use (power of two)

    [Tooltip("Supported values are: 0, 16, 24 (bits)")]
    public int depthBuffer = 16;            // depth buffer (supported: 0,16,24)

    public int antiAliasing = 1;

    [Tooltip("Are we rendering a cubemap or a normal render texture?")]
    public bool isCubemap = true;

    [Header("Advance Rendering Options"), Tooltip("Sets QualitySettings.pixelLightCount to zero before rendering")]
    public bool disablePixelLights;         // disable pixel light while rendering

    [Tooltip("Calls GL.SetRevertBackfacing before rendering")]
    public bool revertBackfacing;           // revert back-faces

    [Header("Advanced Render Texture Options")]
    public RenderTextureFormat format = RenderTextureFormat.Default;                  // format to use

    public RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default;         // how to handle textures (r/rw)

    public bool generateMips;
    public bool useMipMap;
    public int mipMapBias;
    bool useTemporaryRenderTexture = false;


    // RUNTIME STUFFS

    [Header("Runtime"), ContextMenuItem("Refresh Render Texture", "RefreshRenderTexture")]
    public RenderTexture renderTexture = null;      // generated render texture



    float renderTime = 0f;                          // next render time

    int faceIndex = 0;                              // face index to use for rendering

    int renderedFaces = 0;                          // number of faces we've rendered


    // rtcr valid

    int instanceID = -1;
    const int crListInitialCap = 64;
    const int crListCapIncStep = 32;
    /// <summary>
    /// Shared registry: null slots are free and are reused before the array grows.
    /// </summary>
    static RealtimeCubemapRenderer[] crList = new RealtimeCubemapRenderer[crListInitialCap];

    static RealtimeCubemapRenderer mainCubemapRenderer = null;


    void OnValidate() {
        if (importance < 0) {
            importance = 0;
        }

        if (renderCamera) {
            renderCamera.enabled = false;
        }

        if (framesBetweenFaceRenders < 1) {
            framesBetweenFaceRenders = 1;
        }

        if (renderDelayInSeconds < 0f) {
            renderDelayInSeconds = 0f;
        }

        // Rounds to the nearest power of two: 20 becomes 16, 28 becomes 32.
        textureSize = Mathf.ClosestPowerOfTwo(textureSize);

        // Snaps to the nearest supported depth. Only a strictly smaller distance replaces the
        // choice, so ties keep the lower value: 8 becomes 0, 20 becomes 16.
        if (depthBuffer != 0 && depthBuffer != 16 && depthBuffer != 24) {
            int minDist = 1000;
            int closestSize = 0;
            int dif = 0;

            dif = Mathf.Abs(depthBuffer);
            if (minDist > dif) { minDist = dif; closestSize = 0; }

            dif = Mathf.Abs(depthBuffer - 16);
            if (minDist > dif) { minDist = dif; closestSize = 16; }

            dif = Mathf.Abs(depthBuffer - 24);
            if (minDist > dif) { minDist = dif; closestSize = 24; }

            depthBuffer = closestSize;
        }

        // Same nearest-value snap: 0 becomes 1, 3 becomes 2, 6 becomes 4, 12 becomes 8.
        if (antiAliasing != 1 && antiAliasing != 2 && antiAliasing != 4 && antiAliasing != 8) {
            int minDist = 1000;
            int closestSize = 0;
            int dif = 0;

            dif = Mathf.Abs(antiAliasing - 1);
            if (minDist > dif) { minDist = dif; closestSize = 1; }

            dif = Mathf.Abs(antiAliasing - 2);
            if (minDist > dif) { minDist = dif; closestSize = 2; }

            dif = Mathf.Abs(antiAliasing - 4);
            if (minDist > dif) { minDist = dif; closestSize = 4; }

            dif = Mathf.Abs(antiAliasing - 8);
            if (minDist > dif) { minDist = dif; closestSize = 8; }

            antiAliasing = closestSize;
        }
    }

    void Reset() {
        if (!renderCamera) {
            // Reset runs when the component is added or reset in the editor; it picks a child
            // camera when none is set.
            renderCamera = GetComponentInChildren<Camera>();
        }

        importance = 0;

        render = true;
        framesBetweenFaceRenders = 1;
        renderDelayInSeconds = 0f;
        revertBackfacing = false;
        disablePixelLights = false;
        isCubemap = true;

        textureSize = 16;
        depthBuffer = 16;
        antiAliasing = 1;

        generateMips = true;
        useMipMap = false;
        mipMapBias = 0;

        format = RenderTextureFormat.Default;
        readWrite = RenderTextureReadWrite.Default;

        useTemporaryRenderTexture = false;
    }

    void RefreshRenderTexture() {
        // Turning the component off and on runs OnDisable (when it was enabled) and then OnEnable,
        // freeing and rebuilding the texture with current settings.
        enabled = false;
        enabled = true;
    }

    void SetupRenderCamera() {
        if (renderCamera) {
            // A disabled camera draws only when LateUpdate renders it explicitly.
            renderCamera.enabled = false;
            renderCamera.renderingPath = (RenderingPath)(-1);
        }
    }


    // CREATE RENDER TEXTURE

    void OnEnable() {
        // Instances over the importance limit switch off before allocating anything.
        if (!canRender) {
            enabled = false;
            return;
        }

        // setup data
        renderTime = 0f;
        faceIndex = 0;
        renderedFaces = 0;

        // setup camera settings
        if (renderCamera) {
            // The camera must stay disabled so it renders only on LateUpdate's calls; an enabled
            // one is switched off and logged.
            if (renderCamera.enabled) {
                renderCamera.enabled = false;
                Debug.LogError("renderCamera.enabled");
            }
        }
        else {
            Debug.LogError("RealtimeCubemapRenderer: renderCamera == null", gameObject);
            enabled = false;
            return;
        }

        // create render texture
        if (renderTexture == null) {
            // Pooled textures are returned with ReleaseTemporary in OnDisable; owned ones are
            // destroyed there instead.
            if (useTemporaryRenderTexture) {
                renderTexture = RenderTexture.GetTemporary(textureSize, textureSize, depthBuffer, format, readWrite, antiAliasing);
            }
            else {
                renderTexture = new RenderTexture(textureSize, textureSize, depthBuffer, format, readWrite);
                renderTexture.hideFlags = HideFlags.DontSaveInEditor;
                renderTexture.antiAliasing = antiAliasing;
                renderTexture.name = gameObject.name;
            }

            // setup render texture settings
            renderTexture.isCubemap = isCubemap;
            renderTexture.isPowerOfTwo = Mathf.IsPowerOfTwo(textureSize); 
            renderTexture.generateMips = generateMips;
            renderTexture.useMipMap = useMipMap;
            renderTexture.mipMapBias = mipMapBias;

            // setup camera to use our render texture
            if (!isCubemap) {
                // Flat mode draws through the camera's own target. Cube mode instead hands the
                // texture to RenderToCubemap on every call.
                renderCamera.targetTexture = renderTexture;
            }

            // Registration happens only when a texture is created here. An instance enabling with
            // a texture already set is neither rebuilt nor registered.
            RegisterInstance(this);

            if (onRendererRenderTextureChanged != null) {
                onRendererRenderTextureChanged(this);
            }
        }
        else {
            Debug.LogError("RealtimeCubemapRenderer: renderTexture != null", gameObject);
        }
    }

    public void SetRenderCamera(Camera cam) {
        renderCamera = cam;
        // Re-enabling retries OnEnable, which turned the component off if no camera was assigned
        // before.
        if (!enabled) {
            enabled = true;
        }
    }


    // DESTROY RENDER TEXTURE

    void OnDisable() {
        // Deregistration runs before the texture is freed, so onRendererDeregistered listeners can
        // still reach renderTexture.
        if (instanceID >= 0) {
            DeregisterInstance(this);
        }

        // free render texture
        if (renderTexture != null) {
            // detach from camera
            if (!isCubemap) {
                if (renderCamera) {
                    renderCamera.targetTexture = null;
                }
            }

            if (useTemporaryRenderTexture) {
                RenderTexture.ReleaseTemporary(renderTexture);
            }
            else {
                DestroyImmediate(renderTexture);
            }

            // clear reference
            renderTexture = null;

            if (onRendererRenderTextureChanged != null) {
                onRendererRenderTextureChanged(this);
            }
        }
    }


    void LateUpdate() {
        // All of the render flag, camera, texture and time delay must pass.
        // framesBetweenFaceRenders then keeps only frames whose number it divides: with 3, frames
        // 0, 3, 6 and so on.
        if (render && renderCamera && renderTexture && Time.time >= renderTime) {
            if (framesBetweenFaceRenders <= 1 || Time.frameCount % framesBetweenFaceRenders == 0) {
                // revert backfaces if requested
                if (revertBackfacing) {
                    GL.SetRevertBackfacing(true);
                }

                // now render current face (if possible)
                if (isCubemap) {
                    // 1 << faceIndex selects a single face, so faces 0 to 5 go out one per
                    // qualifying frame. After face 5 the delay before the next cycle begins. A
                    // failed render leaves faceIndex unchanged, so the same face is retried.
                    if (renderCamera.RenderToCubemap(renderTexture, (1 << faceIndex))) {
                        // schedule next face
                        if (faceIndex == 5) {
                            faceIndex = 0;
                            renderTime = Time.time + renderDelayInSeconds;
                        }
                        else {
                            faceIndex++;
                        }

                        renderedFaces++;
                    }
                    else {
                        Debug.LogError("Could not render to cubemap!", gameObject);
                    }
                }
                else {
                    renderCamera.Render();
                }

                // restore backfaces if requested
                if (revertBackfacing) {
                    GL.SetRevertBackfacing(false);
                }
            }
        }
    }

    public static RealtimeCubemapRenderer GetMainCubemapRenderer() {
        return mainCubemapRenderer;
    }

    /// <summary>
    /// Already-registered instances are refused so one object never holds two slots.
    /// </summary>
    public static void RegisterInstance(RealtimeCubemapRenderer rtcr) {
        if (rtcr.instanceID >= 0) {
            Debug.LogError("<b>RealtimeCubemapRenderer cannot registe an instance that is already registered with id: " + rtcr.instanceID + "</b>", rtcr.gameObject);
            return;
        }

        int cri = -1;
        // An instance that cannot render skips the array and keeps instanceID -1.
        if (rtcr.canRender) {
            int capBefore = crList.Length;
            // Takes the first empty slot, or the instance's own slot.
            for (int i = 0; i < crList.Length; i++) {
                RealtimeCubemapRenderer _rtcr = crList[i];
                if (_rtcr == null || _rtcr == rtcr) {
                    cri = i;
                    break;
                }
            }

            // Growth example: with all 64 slots full, the array becomes 96 and the instance takes
            // slot 64.
            if (cri < 0) {
                RealtimeCubemapRenderer[] tmp = new RealtimeCubemapRenderer[capBefore + crListCapIncStep];
                for (int i = 0; i < capBefore; i++) {
                    tmp[i] = crList[i];
                }
                crList = tmp;
                cri = capBefore;
            }

            crList[cri] = rtcr;
            // A later importance-0 registration replaces the current main renderer.
            if (rtcr.importance == 0) {
                mainCubemapRenderer = rtcr;
            }

            if (onRendererRegistered != null) {
                onRendererRegistered(rtcr);
            }
        }

        rtcr.instanceID = cri;
    }

    public static void DeregisterInstance(RealtimeCubemapRenderer rtcr) {
        int i = rtcr.instanceID;
        if (i < 0) {
            Debug.LogError("<b>RealtimeCubemapRenderer cannot deregister an instance that was not registered.</b>", rtcr.gameObject);
            return;
        }
        // instanceID is cleared first, so later checks treat the instance as unregistered whatever
        // happens below.
        rtcr.instanceID = -1;

        if (i >= 0 && i < crList.Length) {
            RealtimeCubemapRenderer _rtcr = crList[i];
            // The slot is emptied only if it still holds this instance. Dropping the main
            // reference leaves no main renderer until another importance-0 instance registers.
            if (_rtcr == rtcr) {
                crList[i] = null;
                if (mainCubemapRenderer == _rtcr) {
                    mainCubemapRenderer = null;
                }

                if (onRendererDeregistered != null) {
                    onRendererDeregistered(_rtcr);
                }
            }
            else {
                Debug.LogError("<b>Realtime Cubemap Renderer instance with ID: " + i + " is either null or != current</b>");
            }
        }
        else {
            Debug.LogError("<b>Realtime Cubemap Renderer instance ID: " + i + " is out of range.</b>");
        }
    }

    public static RealtimeCubemapRenderer GetInstanceByUniqueID(string uniqueID) {
        RealtimeCubemapRenderer result = null;

        // Linear scan in slot order; the first match wins, so duplicate uniqueIDs resolve to the
        // lowest slot. A null argument never matches.
        for (int i = 0; i < crList.Length; i++) {
            RealtimeCubemapRenderer _crr = crList[i];
            if (_crr && _crr.uniqueID != null && _crr.uniqueID.Equals(uniqueID)) {
                result = _crr;
                break;
            }
        }

        return result;
    }

    public static RealtimeCubemapRenderer GetBestInstance(string preferredUniqueID) {
        RealtimeCubemapRenderer _crr = GetInstanceByUniqueID(preferredUniqueID);

        // Falls back to the main renderer, which may itself be null.
        if (_crr == null) {
            _crr = mainCubemapRenderer;
        }

        return _crr;
    }
}
