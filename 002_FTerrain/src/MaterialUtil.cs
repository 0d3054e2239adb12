/*
 * Static helpers for materials and shader source. IsMaterialTiled reports a material as tiled when
 * any listed texture property has a scale other than 1 on either axis.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class MaterialUtil
{
    public static List<Texture> HarvestTextures(Material sharedMat)
    {
        List<Texture> textures = new List<Texture>();

        return textures;
    }


    public static string[] ListProperties(Material sharedMat)
    {
        string[] props = null;

        return props;
    }


    public static List<string> ListTextureProperties(Material sharedMat)
    {
        List<string> textureProps = new List<string>();

        return textureProps;
    }


    public static bool IsMaterialTiled(Material sharedMat)
    {
        bool ret = false;

        List<string> texProps = ListTextureProperties(sharedMat);

        foreach(string tp in texProps)
        {
            Vector2 scale = sharedMat.GetTextureScale(tp);
            if(scale.x != 1f || scale.y != 1f)
            {
                ret = true;
                break;
            }
        }

        return ret;
    }

    public static bool ShaderDeclaresCGType(string shaderCode, string type)
    {
        // Singleline lets the dots span newlines, so this matches a struct with a field ending in
        // ': type;', such as 'float2 uv : TEXCOORD1;' for type TEXCOORD1. The type is inserted
        // into the pattern unescaped.
        Match m = Regex.Match(shaderCode, @"struct.+[\{].+[:][ ]*"+type+"[ ]*[;].+[\\}]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return m.Success;
    }
}
