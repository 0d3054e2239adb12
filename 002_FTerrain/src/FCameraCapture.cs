/*
 * Renders the chosen camera once into an offscreen texture at captureResolution, reads the pixels
 * back, and writes them as a timestamped PNG into saveFolder, then plays captureSound if one is
 * set.
 */
using UnityEngine;
using System;
using System.IO;

public class FCameraCapture : MonoBehaviour
{
    public string saveFolder;
    public AudioClip captureSound;
    public Camera sourceCamera;
    public Vector2 captureResolution = new Vector2(800,600);

    public void Capture()
    {
        // Falls back to a Camera on this GameObject and caches it there; with none found the
        // capture is abandoned.
        if (sourceCamera == null) sourceCamera = GetComponent<Camera>();
        if (sourceCamera == null)
        {
            Debug.LogError("Capture operation failed: Game Object without Camera component");
            return;
        }
        RenderTexture cap = new RenderTexture((int)captureResolution.x, (int)captureResolution.y, 24);
        sourceCamera.targetTexture = cap;
        Texture2D image = new Texture2D((int)captureResolution.x, (int)captureResolution.y, TextureFormat.RGB24, false);
        sourceCamera.Render();
        // ReadPixels copies from the active RenderTexture, so cap is made active only after Render
        // and released before it is destroyed.
        RenderTexture.active = cap;
        image.ReadPixels(new Rect(0, 0, captureResolution.x, captureResolution.y), 0, 0);
        sourceCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(cap);
        byte[] bytes = image.EncodeToPNG();
        string fName = string.Format("{0}-{1}-{2}", "F" , "CameraCapture", DateTime.Now.ToString().Replace("/", "-").Replace(":","."));
        // Path.Combine rejects null, so an unset folder becomes empty and the PNG is written to
        // the working directory.
        if (string.IsNullOrEmpty(saveFolder)) saveFolder = string.Empty;
        string fPath = Path.Combine(saveFolder, fName + ".png");
        File.WriteAllBytes(fPath, bytes);
        if (captureSound) AudioSource.PlayClipAtPoint(captureSound, transform.position);
        Debug.Log(string.Format("Took screenshot to: {0}", fPath));
    }
}
