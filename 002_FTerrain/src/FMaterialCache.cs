/*
 * Indexes renderers by their shared materials so that materials or renderers can be chosen by
 * lightmap area. Add fills both a flat renderList and renderCache, which maps each material to the
 * renderers that use it; the two Remove overloads keep the two in step. Every area query goes
 * through GetUV2Area, the product of a renderer's lightmap tiling scale, so values are fractions
 * of one lightmap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class FMaterialCache
{
    /// <summary>
    /// A flat list of added renderers; it can hold duplicates and nulls, because Add appends the
    /// whole input before filtering.
    /// </summary>
    public List<Renderer> renderList;
    /// <summary>
    /// Each per-material list holds a renderer at most once.
    /// </summary>
    public Dictionary<Material, List<Renderer>> renderCache;

    public FMaterialCache()
    {
        renderList   = new List<Renderer>();
        renderCache  = new Dictionary<Material, List<Renderer>>();
    }

    /// <summary>
    /// A renderer with any material rejected by match is removed from renderList, even if other
    /// materials matched, yet it stays cached under those. onlyFirstSharedMaterial stops after the
    /// first non-null material that passes match, so later materials are never cached.
    /// </summary>
    public void Add(List<Renderer> renderlist, bool onlyFirstSharedMaterial = false, Predicate<Material> match = null)
    {
        if(renderlist == null)
        {
            return;
        }

        renderList.AddRange(renderlist);

        var excluded = new List<Renderer>();

        foreach (Renderer rr in renderlist)
        {
            if (rr == null)
            {
                continue;
            }

            if (rr.sharedMaterials.Length == 0)
            {
                continue;
            }

            if (rr.sharedMaterials.Length > 1)
            {
                Debug.LogWarning("Material Cache: renderer '" + rr.name + "' has " + rr.sharedMaterials.Length + " materials");
            }

            foreach (Material material in rr.sharedMaterials)
            {
                if (material == null)
                {
                    continue;
                }

                if(match != null && ! match(material))
                {
                    if(!excluded.Contains(rr))
                    {
                        excluded.Add(rr);
                    }
                    continue;
                }

                List<Renderer> materialRenderList = null;

                if (!renderCache.ContainsKey(material))
                {
                    renderCache[material] = new List<Renderer>();
                }
                
                materialRenderList = renderCache[material];

                if (!materialRenderList.Contains(rr))
                {
                    materialRenderList.Add(rr);
                }

                if (onlyFirstSharedMaterial)
                {
                    break;
                }                
            }
        }

        if(excluded.Count > 0)
        {
            // RemoveAll also drops copies that earlier calls added.
            renderList.RemoveAll( rr => excluded.Contains(rr) );
            excluded.Clear();
        }
    }

    /// <summary>
    /// Sums GetUV2Area over the material's renderers and skips nulls: tilings (0.5, 0.5) and (0.25,
    /// 0.5) give 0.25 + 0.125 = 0.375. An unknown material gives 0.
    /// </summary>
    public float GetUV2SpaceForMaterial(Material mat)
    {
        if (!renderCache.ContainsKey(mat))
        {
            return 0;
        }

        List<Renderer> items = renderCache[mat];
        float SpaceUsed = 0f;
        foreach (Renderer r in items)
        {
            if (r == null)
            {
                continue;
            }
            SpaceUsed += FMaterialCache.GetUV2Area(r);
        }
        return SpaceUsed;
    }

    /// <summary>
    /// Sorts each material's renderer list in place, largest area first, so list order changes as a
    /// side effect.
    /// </summary>
    public Material MaterialWithWidestRenderer(ref float outputArea)
    {
        // After sorting, index 0 holds each material's largest renderer, and the largest of these
        // wins. Ties keep the first material seen, and an empty cache returns null with outputArea
        // 0.
        Material best = null;
        outputArea = 0f;

        foreach (var kv in renderCache)
        {
            kv.Value.Sort(delegate(Renderer r0, Renderer r1)
            { 
                return FMaterialCache.GetUV2Area(r1).CompareTo(FMaterialCache.GetUV2Area(r0));
            });
            
            var rr = kv.Value[0];
            var area = FMaterialCache.GetUV2Area(rr);
            
            if (area > outputArea)
            {
                outputArea = area;
                best = kv.Key;
            }
        }

        return best;
    }

    public Material MaterialWithWidestUV2SpacePerRenderer(ref float outputArea)
    {
        Material best = null;
        outputArea = 0f;

        foreach (var kv in renderCache)
        {
            // Average area per renderer.
            var space = GetUV2SpaceForMaterial(kv.Key) / kv.Value.Count;
            // The count includes null renderers, which add no area, so 0.375 over two renderers
            // gives 0.1875.
            if (space > outputArea)
            {
                outputArea = space;
                best = kv.Key;
            }
        }

        return best;
    }

    public Material MaterialWithWidestUV2Space(ref float outputArea)
    {
        Material best = null;
        outputArea = 0f;

        foreach (var kv in renderCache)
        {
            var space = GetUV2SpaceForMaterial(kv.Key);
            if (space > outputArea)
            {
                outputArea = space;
                best = kv.Key;
            }
        }

        return best;
    }

    public Material MaterialWithSmallestUV2Space(ref float outputArea)
    {
        Material worst = null;
        // Starting at positive infinity lets any finite area win; with an empty cache the result
        // is null and outputArea stays infinite.
        outputArea = float.PositiveInfinity;

        foreach (var kv in renderCache)
        {
            var space = GetUV2SpaceForMaterial(kv.Key);
            if (space < outputArea)
            {
                outputArea = space;
                worst = kv.Key;
            }
        }

        return worst;
    }

    public Material MaterialWithSmallestUV2SpacePerRenderer(ref float outputArea)
    {
        Material worst = null;
        outputArea = float.PositiveInfinity;

        foreach (var kv in renderCache)
        {
            var space = GetUV2SpaceForMaterial(kv.Key) / kv.Value.Count;
            if (space < outputArea)
            {
                outputArea = space;
                worst = kv.Key;
            }
        }

        return worst;
    }

    /// <summary>
    /// Picks the material whose total area is largest while still strictly below actual: with
    /// actual 1.0 and totals 0.9, 1.0 and 0.5, 0.9 wins. When none is below, it returns null with
    /// bestSize 0.
    /// </summary>
    public Material MaterialWithUV2SpaceClosestTo(float actual, ref float bestSize)
    {
        Material closest = null;
        var closestDiff = float.PositiveInfinity;
        bestSize = 0f;

        foreach (var kv in renderCache)
        {
            var space = GetUV2SpaceForMaterial(kv.Key);
            var diff = actual - space;

            if (diff > 0 && diff < closestDiff)
            {
                closestDiff = diff;
                closest = kv.Key;
                bestSize = space;
            }
        }

        return closest;
    }

    /// <summary>
    /// Applies the same strictly-below rule to single renderers in renderList; an empty list is
    /// logged, and the method still returns null.
    /// </summary>
    public Renderer RendererWithUV2SpaceClosestTo(float actual)
    {
        Renderer closest = null;
        var closestDiff = float.PositiveInfinity;

        if (renderList.Count == 0)
        {
            Debug.LogError("FMaterialCache::RendererWithUV2SpaceClosestTo() empty render list");
        }

        foreach (Renderer r in renderList)
        {
            if (r == null)
            {
                continue;
            }

            float rArea = FMaterialCache.GetUV2Area(r);
            float diff = actual - rArea;

            if (diff > 0 && diff < closestDiff)
            {
                closestDiff = diff;
                closest = r;
            }
        }

        return closest;
    }

    /// <summary>
    /// Every renderer of the material leaves renderList, even one that also uses other materials
    /// and stays in their lists, and List.Remove drops one copy each. clearList empties the list
    /// object itself, so a caller holding that list sees it empty.
    /// </summary>
    public bool Remove(Material mat, bool clearList = true)
    {
        if (mat != null && renderCache.ContainsKey(mat))
        {
            List<Renderer> items = renderCache[mat];
            foreach (Renderer r in items)
            {
                if (r == null)
                {
                    continue;
                }

                renderList.Remove(r);
            }

            if (clearList)
            {
                items.Clear();
            }

            renderCache.Remove(mat);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the renderer's current sharedMaterials, removes it from each matching list and deletes
    /// lists left empty, so this path leaves no empty entries.
    /// </summary>
    public bool Remove(Renderer rend)
    {
        if (rend != null && renderList.Contains(rend))
        {
            foreach (Material mat in rend.sharedMaterials)
            {
                // Null shared materials are skipped, since a null key would throw in ContainsKey.
                if (mat != null && renderCache.ContainsKey(mat))
                {
                    var items = renderCache[mat];
                    if (items.Contains(rend))
                    {
                        items.Remove(rend);
                    }
                    if (items.Count == 0)
                    {
                        renderCache.Remove(mat);
                    }
                }
            }
            renderList.Remove(rend);
            return true;
        }

        return false;
    }

    public void Clear()
    {
        if (renderList != null)
        {
            renderList.Clear();
        }

        if (renderCache != null)
        {
            renderCache.Clear();
        }
    }

    /// <summary>
    /// The x and y of lightmapTilingOffset are the lightmap scale, so (0.5, 0.25) gives 0.125. A
    /// NaN or infinite scale logs an error pinned to the GameObject and counts as 0.
    /// </summary>
    public static float GetUV2Area(Renderer rend)
    {
        if (float.IsNaN(rend.lightmapTilingOffset.x) || float.IsNaN(rend.lightmapTilingOffset.y) ||
            float.IsInfinity(rend.lightmapTilingOffset.x) || float.IsInfinity(rend.lightmapTilingOffset.y))
        {
            Debug.LogError("Renderer " + rend.gameObject.name + " has invalid tiling in lightmap (NaN or Infinity)", rend.gameObject);
            return 0;
        }

        return rend.lightmapTilingOffset.x * rend.lightmapTilingOffset.y;
    }
}
