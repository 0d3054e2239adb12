/*
 * Renders the attached camera offscreen at resWidth×resHeight and reads the pixels back into a
 * texture. The image is saved as a PNG under finalPath. TakeHiResShot only sets a flag, so the
 * capture runs in the next LateUpdate; the context menu entry captures at once.
 */
using UnityEngine;
using System.IO;

public class HiResScreenShots : MonoBehaviour 
{
 
    public int resWidth = 2550; 
    public int resHeight = 3300;
	public string finalPath;
 
    private bool takeHiResShot = false;
	
	public TextureFormat targetTextureFormat;
	public RenderTextureFormat renderTextureFormat;
	public int renderTextureDepth= 24;
 
    public string ScreenShotName(int width, int height) {
        // The name has the form finalPath/screen_2550x3300_ followed by the local time, so shots
        // taken in the same second overwrite each other.
        return string.Format("{0}/screen_{1}x{2}_{3}.png", 
                             finalPath,
                             width, height, 
                             System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") );
    }
 
    public void TakeHiResShot() {
        takeHiResShot = true;
    }

    void LateUpdate() {
        if (takeHiResShot) TakeScreenshot();
    }
	
	[ContextMenu("Take Screenshot")]
    public void TakeScreenshot() {
        RenderTexture rt = new RenderTexture(resWidth, resHeight, renderTextureDepth, renderTextureFormat);
        camera.targetTexture = rt;
        Texture2D screenShot = new Texture2D(resWidth, resHeight, targetTextureFormat, false);
        camera.Render();
        // ReadPixels copies from the active render texture, so it must be set after Render and
        // before the read.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        // The camera target and the active texture are cleared before the temporary texture is
        // destroyed, so neither is left pointing at it.
        camera.targetTexture = null;
		RenderTexture.active = null; // added to avoid errors
		GameObject.DestroyImmediate(rt);
		byte[] bytes = screenShot.EncodeToPNG();
		string filename = ScreenShotName(resWidth, resHeight);
		System.IO.File.WriteAllBytes(filename, bytes);
		Debug.Log(string.Format("Took screenshot to: {0}", filename));
        takeHiResShot = false;
    }
}
