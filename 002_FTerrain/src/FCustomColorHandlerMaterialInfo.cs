/*
 * Wraps one material and the renderers that use it, so callers can change shader properties and
 * swap materials. The property setters write to a private copy when useInstance is set by
 * CreateMatInstance, and to the shared material otherwise. SetTmpMaterial temporarily puts another
 * material on every listed renderer or hides them. RestoreMaterial puts back whatever GetMaterial
 * returns. CheckProperty tells callers whether a property name is listed for this material.
 */
using System;
using UnityEngine;

[Serializable]
public class FCustomColorHandlerMaterialInfo {
    #region Data

    public Material material;
    /// <summary>
    /// Copy made by CreateMatInstance; read only while useInstance is true.
    /// </summary>
    public Material matInstance;

    /// <summary>
    /// Holds the temporary material between SetTmpMaterial and RestoreMaterial.
    /// </summary>
    private Material tmpMaterial = null;
    public bool allowTmpMaterial;
    public bool disableOnTmpMaterial;

    public bool changeColor;
    public bool handleCubemap;

    public bool useInstance;

    public string[] properties;
    public Renderer[] renderers;

    #endregion

    #region Constructor

    public FCustomColorHandlerMaterialInfo() {}

    public FCustomColorHandlerMaterialInfo(Material mat)
    {
        material = mat;
    }

    #endregion

    #region Material_Instance

    public void CreateMatInstance()
    {
        if (material != null)
        {
            useInstance = true;
            // new Material copies the source, so property changes on the copy do not reach other
            // users of the shared material.
            matInstance = new Material(material);
        }
    }

    public void ClearInstanceMaterial()
    {
        if (matInstance != null)
        {
            // Materials created with new Material are not freed with the objects that use them, so
            // they must be destroyed explicitly.
            GameObject.Destroy(matInstance);
        }
    }

    public Material GetMaterial()
    {
        if (useInstance)
        {
            return matInstance;
        }

        return material;
    }

    #endregion

    #region TMP_Material

    public void SetTmpMaterial(Material mat)
    {
        if (renderers != null)
        {
            // A non-null mat with allowTmpMaterial wins and swaps without hiding. Otherwise
            // renderers are hidden only if disableOnTmpMaterial is set, and with neither flag
            // nothing changes.
            if (mat != null && allowTmpMaterial)
            {
                tmpMaterial = mat;

                SetMaterialToAllRenderers(tmpMaterial);
            }
            else if(disableOnTmpMaterial)
            {
                ToggleAllRenderers(false);
            }
        }
    }

    public void ToggleAllRenderers(bool st)
    {
        if (renderers == null)
        {
            return;
        }

        for (int j = 0; j < renderers.Length; j++)
        {
            if (renderers[j] != null)
            {
                renderers[j].enabled = st;
            }
        }
    }


    public void RestoreMaterial()
    {
        // Renderers are re-enabled first in case SetTmpMaterial hid them; this has no effect on
        // renderers that stayed enabled.
        if (disableOnTmpMaterial)
        {
            ToggleAllRenderers(true);            
        }

        // The instance or shared material is chosen by useInstance, even if SetTmpMaterial never
        // ran.
        SetMaterialToAllRenderers(GetMaterial());
        tmpMaterial = null;
    }

    private void SetMaterialToAllRenderers(Material mat)
    {
        if (renderers == null)
        {
            return;
        }

        for (int j = 0; j < renderers.Length; j++)
        {
            if (renderers[j] != null)
            {
                // sharedMaterial assigns without Unity making a per-renderer copy, so all listed
                // renderers reference exactly mat.
                renderers[j].sharedMaterial = mat;
            }
        }
    }

    #endregion

    #region Property_Handling

    /// <summary>
    /// Exact, case-sensitive match against the listed names; a null list gives false.
    /// </summary>
    public bool CheckProperty(string inprp)
    {
        if (properties != null)
        {
            for (int i = 0; i < properties.Length; i++)
            {
                if (inprp == properties[i])
                {
                    return true;
                }
            }   
        }
        return false;
    }

    /// <summary>
    /// In every setter, when useInstance is set but no instance exists, the call does nothing
    /// rather than falling back to the shared material.
    /// </summary>
    public void SetTexture(string pr, Texture txt)
    {
        if (useInstance)
        {
            if (matInstance != null)
            {
                matInstance.SetTexture(pr, txt);
            }
        }
        else if (material != null)
        {
            material.SetTexture(pr, txt);
        }
    }

    public void SetFloat(string pr, float vl)
    {
        if (useInstance)
        {
            if (matInstance != null)
            {
                matInstance.SetFloat(pr, vl);
            }
        }
        else if (material != null)
        {
            material.SetFloat(pr, vl);
        }
    }

    public void SetInt(string pr, int vl)
    {
        if (useInstance)
        {
            if (matInstance != null)
            {
                matInstance.SetInt(pr, vl);
            }
        }
        else if (material != null)
        {
            material.SetInt(pr, vl);
        }
    }

    public void SetColor(string pr, Color vl)
    {
        if (useInstance)
        {
            if (matInstance != null)
            {
                matInstance.SetColor(pr, vl);
            }
        }
        else if (material != null)
        {
            material.SetColor(pr, vl);
        }
    }

    public void SetVector(string pr, Vector4 vl)
    {
        if (useInstance)
        {
            if (matInstance != null)
            {
                matInstance.SetVector(pr, vl);
            }
        }
        else if (material != null)
        {
            material.SetVector(pr, vl);
        }
    }

    #endregion
}
