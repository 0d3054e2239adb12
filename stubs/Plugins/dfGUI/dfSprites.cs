// Stand-in for dfGUI's sprites (dfSprite, dfSlicedSprite, dfTiledSprite, dfTextureSprite, dfWebSprite), dfSpriteAnimation, dfAtlas and dfFontBase: keep what is shown and draw nothing; the web sprite downloads its image.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class dfSprite : dfControl
{
    [SerializeField] protected dfAtlas atlas;
    [SerializeField] protected string spriteName = "";
    [SerializeField] protected dfSpriteFlip flip;
    [SerializeField] protected float fillAmount = 1f;

    public dfAtlas Atlas { get { return atlas; } set { atlas = value; } }
    public string SpriteName { get { return spriteName; } set { spriteName = value; } }
    public dfSpriteFlip Flip { get { return flip; } set { flip = value; } }
    public float FillAmount { get { return fillAmount; } set { fillAmount = Mathf.Clamp01(value); } }
}

public class dfSlicedSprite : dfSprite
{
}

public class dfTiledSprite : dfSprite
{
    [SerializeField] protected Vector2 tileScroll;

    public Vector2 TileScroll { get { return tileScroll; } set { tileScroll = value; } }
}

public class dfTextureSprite : dfControl
{
    [SerializeField] protected Texture texture;

    public Texture Texture { get { return texture; } set { texture = value; } }
}

// LoadImage downloads the URL's image into the sprite's texture, then sends its scripts OnDownloadComplete.
public class dfWebSprite : dfTextureSprite
{
    [SerializeField] protected string url = "";

    public string URL { get { return url; } set { url = value; } }

    public void LoadImage()
    {
        StartCoroutine(Download(url));
    }

    IEnumerator Download(string from)
    {
        using (WWW www = new WWW(from))
        {
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                Texture = www.texture;
                Signal("OnDownloadComplete", this, Texture);
            }
        }
    }
}

public class dfSpriteAnimation : MonoBehaviour
{
    [SerializeField] protected int frame;

    public void setFrame(int index)
    {
        frame = Mathf.Max(0, index);
    }
}

public class dfAtlas : MonoBehaviour
{
    [Serializable]
    public class ItemInfo
    {
        /// <summary>
        /// In this stub ItemInfo keeps only the sprite's name. dfGUI's ItemInfo also holds the
        /// sprite's region in the atlas texture and its border.
        /// </summary>
        public string name = "";
    }

    public List<ItemInfo> Items = new List<ItemInfo>();
}

public class dfFontBase : MonoBehaviour
{
}
