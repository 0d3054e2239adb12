/*
 * Shows an "out of play area" warning over animated static. In sprite mode it pulses a tiled
 * sprite's opacity and jitters its tile scroll; in mesh mode it pulses a material's alpha, scrolls
 * its texture and sways the mesh sideways. ShowPanel does nothing if the panel is already shown;
 * otherwise it sets the text, restores opacityRange from the copy cached in Awake, plays the audio
 * and starts the coroutine for the mode. HidePanel stops the audio and coroutine. Each coroutine
 * loops while actualStatus is true, advancing one step per frame.
 */
using System.Collections;
using UnityEngine;

public class FGUIOUtOfScenarioScreen : FGUIBasePanel
{
    public float verticalScrollSpeed;
    public dfTiledSprite staticBackground;
    public dfLabel warningLabel;

    public string defaultText = "WARNING : \n \nLow signal, get back into play area";
    public string audioName;

    private float opChanger = 1;
    public Vector2 opacityRange = new Vector2(0.5f, 0.8f);
    private float nextOpacityChange = 0f;
    private Vector2 scrollV;
    public Vector2 backgorundScrollSpeed;

    public bool meshMode = false;
    public GameObject staticMeshGO;
    public Material staticMeshMat;
    public Vector2 staticMeshXMovRange = new Vector2(-0.5f, 0.5f);
    private float xMov_opChanger = 1;
    public float opacityAnimSpeed = 2;
    public float staticMesh_XMovSpeed = 1;

    private Vector2 cachedOpacityRange;

    public override void Awake()
    {
        // The inspector value is kept so ShowPanel can restore it each time.
        cachedOpacityRange = opacityRange;
        base.Awake();
    }

    public override void ShowPanel()
    {
        if (actualStatus == true)
            return;

        base.ShowPanel();

        warningLabel.Text = defaultText;
        opacityRange = cachedOpacityRange;
        GuiSoundController.PlayClip(audioName);
        if (!meshMode)
            StartCoroutine(StaticAnimation());
        else
        {
            if (staticMeshGO != null)
                staticMeshGO.SetActive(true);
            StartCoroutine("StaticAnimation_Mesh");
        }
    }

    public void ShowPanel(string txt)
    {
        ShowPanel();
        // The custom text replaces defaultText, and is set even if the panel was already showing.
        warningLabel.Text = txt;
    }

    public override void HidePanel()
    {
        base.HidePanel();
        GuiSoundController.StopClip(audioName);
        if (!meshMode)
        {
            StopCoroutine("StaticAnimation");
        }
        else
        {
            StopCoroutine("StaticAnimation_Mesh");
            if (staticMeshGO != null)
                staticMeshGO.SetActive(false);
        }
    }

    public virtual IEnumerator StaticAnimation()
    {
        while (actualStatus)
        {
            if (Time.time > nextOpacityChange)
            {
                // Opacity moves between fixed bounds of 0.5 and 0.8 at about 1 unit per second, so
                // one sweep takes roughly 0.3 s.
                if (staticBackground.Opacity >= 0.8f)
                {
                    opChanger = -1;
                }
                if (staticBackground.Opacity <= 0.5f)
                {
                    opChanger = 1;
                }
                staticBackground.Opacity += Time.deltaTime * opChanger;
            }

            // The tile scroll takes a random walk, moving up to ±backgorundScrollSpeed per second
            // on each axis.
            scrollV.x += UnityEngine.Random.Range(-backgorundScrollSpeed.x, backgorundScrollSpeed.x) * Time.deltaTime;
            scrollV.y += UnityEngine.Random.Range(-backgorundScrollSpeed.y, backgorundScrollSpeed.y) * Time.deltaTime;

            staticBackground.TileScroll = scrollV;

            yield return null;
        }
        yield break;
    }

    public virtual IEnumerator StaticAnimation_Mesh()
    {
        while (actualStatus)
        {
            Color tmpC = staticMeshMat.color;
            // Alpha ping-pongs within opacityRange at opacityAnimSpeed per second. With 0.5 to 0.8
            // and speed 2, each sweep takes about 0.15 s. It may overshoot a bound by one frame's
            // step.
            if (tmpC.a >= opacityRange.y)
            {
                opChanger = -1;
            }

            if (tmpC.a <= opacityRange.x)
            {
                opChanger = 1;
            }
            tmpC.a += Time.deltaTime * opChanger * opacityAnimSpeed;
            staticMeshMat.color = tmpC;

            Vector2 uvOff = staticMeshMat.mainTextureOffset;
            uvOff.y += verticalScrollSpeed * Time.deltaTime;
            // The offset resets to 0 past ±1000 so it does not keep growing.
            if (uvOff.y > 1000 || uvOff.y < -1000)
                uvOff.y = 0;
            staticMeshMat.mainTextureOffset = uvOff;

            Vector3 wLocPos = staticMeshGO.transform.localPosition;

            // The mesh sways between staticMeshXMovRange.x and .y at staticMesh_XMovSpeed,
            // reversing once it crosses a bound.
            if (wLocPos.x > staticMeshXMovRange.y)
            {
                xMov_opChanger = -1;
            }

            if (wLocPos.x < staticMeshXMovRange.x)
            {
                xMov_opChanger = 1;
            }

            wLocPos.x += staticMesh_XMovSpeed * xMov_opChanger * Time.deltaTime;
            staticMeshGO.transform.localPosition = wLocPos;
            yield return null;
        }

        yield break;
    }
}
