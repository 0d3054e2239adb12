/*
 * Generates light probe positions by filling collider bounds with regular 3D grids and storing
 * them in LightProbeGroup components. The entry points differ in which colliders they scan and
 * which group they fill, and each computes the shared spacing cSize as resolution / density before
 * scanning. ProcessCollider3D is used when resolution3D is nonzero; otherwise some entry points
 * use ProcessColliderRelativeDensity in relativeMode, and the rest use ProcessCollider with fixed
 * spacing. With processLights, temporary box colliders are built around point and spot lights
 * before the scan and destroyed after it. Static helpers switch per-area probe objects on or off
 * and loop the per-area bake over daytime lightmaps.
 */
using System.Collections.Generic;
using UnityEngine;

public class SACLightProbeArea : MonoBehaviour
{
    public static void BakeAllProbes2()
    {
    }
    /// <summary>
    /// Does nothing without a DaytimeLightmapsStreamer; otherwise, for each daytime lightmap entry,
    /// bakes only the LightmappedArea found on the given object or its nearest ancestor, using that
    /// entry's daytime span.
    /// </summary>
    public static void BakeProbesForSACLPA(SACLightProbeArea area)
    {
        DaytimeLightmapsStreamer streamer = FindObjectOfType<DaytimeLightmapsStreamer>();
        if (streamer != null)
        {
            for (int i = 0; i < streamer.daytimeLightmaps.Count; i++)
            {
                LightmappedArea[] areas = FindObjectsOfType<LightmappedArea>();
                LightmappedArea lma = area.gameObject.GetComponentInParent<LightmappedArea>();
                for (int i1 = 0; i1 < areas.Length; i1++)
                {
                    if (areas[i1] == lma)
                    {
                        BakeLightmappedAreaProbes(areas[i1], streamer.daytimeLightmaps[i].daytimeSpan);
                        Debug.Log("Baked LIghtprobe for lma : " + areas[i1].gameObject.name);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Bakes every LightmappedArea once per daytime lightmap entry, so 3 entries and 4 areas give
    /// 12 bake calls and 12 log lines.
    /// </summary>
    public static void BakeAllProbes()
    {
        DaytimeLightmapsStreamer streamer = FindObjectOfType<DaytimeLightmapsStreamer>();
        if (streamer != null)
        {
            for (int i = 0; i < streamer.daytimeLightmaps.Count; i++)
            {
                LightmappedArea[] areas = FindObjectsOfType<LightmappedArea>();
                for (int i1 = 0; i1 < areas.Length; i1++)
                {
                    BakeLightmappedAreaProbes(areas[i1], streamer.daytimeLightmaps[i].daytimeSpan);
                    Debug.Log("Baked LIghtprobe for lma : " + areas[i1].gameObject.name);
                }
            }
        }
    }
    /// <summary>
    /// Activates probe areas whose direct parent carries the given LightmappedArea and deactivates
    /// those under any other LightmappedArea; probe areas whose parent has no LightmappedArea keep
    /// their current active state.
    /// </summary>
    public static void BakeLightmappedAreaProbesBakeTime(LightmappedArea area, DaytimeSpan daytime)
    {
        SACLightProbeArea[] sacs = FindObjectsOfType<SACLightProbeArea>();
        if (sacs != null)
        {

            for (int i = 0; i < sacs.Length; i++)
            {
                LightmappedArea lma = sacs[i].transform.parent.gameObject.GetComponent<LightmappedArea>();
                if (lma != null && lma == area)
                {
                    sacs[i].gameObject.SetActive(true);
                }
                else
                {
                    if (lma != null)
                    {
                        sacs[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    public static void BakeLightmappedAreaProbes(LightmappedArea area, DaytimeSpan daytime)
    {
    }
    /// <summary>
    /// Chooses the relative-density builder, but only in SetupAsGlobalProbeRoot and SetupLMAs, and
    /// only when resolution3D is zero.
    /// </summary>
    public bool relativeMode;
    public bool processLights;
    public bool doubleGrid;


    [Tooltip("Resolution is calculated relative to the collider bounds.")]
    public float relativeDensity = 0.1f;

    [Tooltip("Margin is calculated relative to the collider bounds.")]
    public float relativeMargin = 0.02f;

    /// <summary>
    /// Scales a light's range into the edge length of its temporary box, e.g. range 10 × 0.2 gives
    /// a 2-unit box.
    /// </summary>
    public float lightRangeModifier = 0.2f;



    /// <summary>
    /// Base spacing for the fixed grid; cSize = resolution / density, so 10 / 1 places probes 10
    /// units apart and also sets the border inset.
    /// </summary>
    public float resolution = 10;
    public float lowResGridResolution = 2;

    /// <summary>
    /// When not zero, gives a separate spacing per axis (divided by density) and overrides the
    /// fixed and relative grids in every entry point except Setup(float).
    /// </summary>
    public Vector3 resolution3D;

    public float density = 1f;

    private LightProbeGroup lightPGroup = null;

    /// <summary>
    /// True starts grids on the collider's bounds; false first insets the bounds by a margin on
    /// every side.
    /// </summary>
    public bool startAtBorder;
    /// <summary>
    /// Reset by the setup entry points and increased by each builder by the number of points it
    /// plans, which can differ from what one group receives.
    /// </summary>
    public int totalProbes;
    private float cSize;
    private Vector3 cSize3D;


    /// <summary>
    /// Read only by SetupSimple: true scans every collider under this object's parent, false only
    /// colliders on this object and its children.
    /// </summary>
    public bool findCollidersInParentsChildrens;

    /// <summary>
    /// Reruns the StreamingAreaCollider-based setup with the current resolution.
    /// </summary>
    public void Setup()
    {
        Setup(resolution);
    }



    /// <summary>
    /// Creates one new GameObject with a BoxCollider per light in the scene and returns the
    /// colliders; the caller owns them and must destroy their GameObjects after scanning.
    /// </summary>
    private List<BoxCollider> ProcessLights()
    {
        List<BoxCollider> lights = new List<BoxCollider>(1024);
        // find all lights in the current scene
        Light[] slights = FindObjectsOfType<Light>();

        foreach (Light l in slights)
        {

            // add box collider and gameobject to lights
            GameObject lightColl = new GameObject(l.name + ".Probes", new System.Type[]{
			    typeof(BoxCollider)});

            // set properties of boxcollider
            lightColl.transform.position = l.transform.position;
            lightColl.transform.rotation = l.transform.rotation;
            BoxCollider coll = lightColl.GetComponent<BoxCollider>();
            Vector3 size = Vector3.zero;
            // Lights that are neither point nor spot keep the zero size set above.
            float size2 = l.range * lightRangeModifier;

            // set size according to type
            if (l.type == LightType.Point)
            {
                size = new Vector3(size2, size2, size2);

            }
            if (l.type == LightType.Spot)
            {
                // move the collider position along it's forward direction with half of the scaled spot-range.
                lightColl.transform.position += l.transform.forward * size2 * 0.5f;
                // use the length as size for the y-coordinate
                size.y = size2;

                // use the tangent to calculate x and z coordinates according to spot-angle and length
                float xz = 2 * size2 * Mathf.Tan(l.spotAngle * 0.5f * Mathf.Deg2Rad);
                size.x = xz;
                size.z = size.x;
            }

            coll.size = size;
            coll.center = Vector3.zero;

            // parent the box to the streaming area containing its position, otherwise to the probe area
            StreamingArea area = StreamingArea.FindByPosition(lightColl.transform.position);
            if (area != null)
            {
                lightColl.transform.parent = area.transform;
            }
            else
            {
                lightColl.transform.parent = this.transform;
            }
            // add the box to the list
            lights.Add(coll);
        }
        return lights;

    }

    /// <summary>
    /// Fills a single group on this object from every collider under the parent; requires this
    /// object to have a parent.
    /// </summary>
    public void SetupAsGlobalProbeRoot()
    {
        cSize = this.resolution / this.density;
        totalProbes = 0;

        // Reuses the cached group, then one already on the object, and only adds a new component
        // if neither exists.
        if (lightPGroup == null)
        {
            lightPGroup = gameObject.GetComponent<LightProbeGroup>();
        }
        if (lightPGroup == null)
        {
            lightPGroup = gameObject.AddComponent<LightProbeGroup>();
        }

        List<BoxCollider> lights = null;
        // The light boxes are created before the collider query so that any parented to this
        // object are included in the scan.
        if (processLights)
        {
            lights = ProcessLights();
        }


        Collider[] colliders = this.transform.parent.gameObject.GetComponentsInChildren<Collider>();
        List<Vector3> probes = new List<Vector3>();
        foreach (Collider c in colliders)
        {
            if (resolution3D != Vector3.zero)
            {
                ProcessCollider3D(c, ref probes);
            }
            else
            {
                if (relativeMode)
                {
                    ProcessColliderRelativeDensity(c, ref probes, transform);
                }
                else
                {
                    ProcessCollider(c, ref probes);

                }
            }
        }

        // Replaces all previous probe positions of the group.
        this.lightPGroup.probePositions = probes.ToArray();

        // destroy the generated light colliders
        if (processLights)
        {
            foreach (BoxCollider coll in lights)
            {
                DestroyImmediate(coll.gameObject);
            }
        }
    }

    /// <summary>
    /// Gives each LightmappedArea under the parent its own group, filled only from colliders inside
    /// that area, and logs the combined count.
    /// </summary>
    public void SetupLMAs()
    {
        cSize = this.resolution / this.density;
        totalProbes = 0;


        List<BoxCollider> lights = null;
        if (processLights)
        {
            lights = ProcessLights();
        }


        int total = 0;
        LightmappedArea[] lmas = this.transform.parent.GetComponentsInChildren<LightmappedArea>();
        foreach (LightmappedArea lma in lmas)
        {
            LightProbeGroup g = null;
            // Inactive groups are included because each run leaves its groups deactivated; without
            // this, every rerun would add another Probes object.
            LightProbeGroup[] lpgs = lma.gameObject.GetComponentsInChildren<LightProbeGroup>(true);
            if (lpgs.Length > 0)
            {
                g = lpgs[0];
            }
            if (g == null)
            {
                g = new GameObject("Probes", new System.Type[] { typeof(LightProbeGroup) })
                {
                    transform =
                    {
                        parent = lma.transform,
                        position = lma.transform.position,
                        rotation = lma.transform.rotation
                    }
                }.GetComponent<LightProbeGroup>();
            }

            g.gameObject.SetActive(true);

            Collider[] colliders = lma.gameObject.GetComponentsInChildren<Collider>();
            List<Vector3> probes = new List<Vector3>();
            {


                foreach (Collider c in colliders)
                {
                    if (resolution3D != Vector3.zero)
                    {
                        ProcessCollider3D(c, ref probes);
                    }
                    else
                    {
                        if (relativeMode)
                        {
                            // Relative mode stores points in the LightmappedArea's local space,
                            // while the fixed-spacing branch below converts them from this
                            // object's space into the group's space.
                            ProcessColliderRelativeDensity(c, ref probes, lma.transform);
                        }
                        else
                        {
                            // Records where this collider's points begin so that only the new
                            // points are converted and earlier ones are not converted twice.
                            int first = probes.Count;
                            ProcessCollider(c, ref probes);
                            for (int p = first; p < probes.Count; p++)
                            {
                                probes[p] = g.transform.InverseTransformPoint(transform.TransformPoint(probes[p]));
                            }

                        }
                    }
                }
            }

            g.probePositions = probes.ToArray();
            total += probes.Count;
            g.gameObject.SetActive(false);
            // The name shows the count, e.g. "Probes (120)".
            g.gameObject.name = string.Format("Probes ({0})", probes.Count);
        }

        // destroy the generated light colliders
        if (processLights)
        {
            foreach (BoxCollider coll in lights)
            {
                DestroyImmediate(coll.gameObject);
            }
        }
        Debug.Log("Total created probes: " + total);
    }

    /// <summary>
    /// Fills this object's group without light boxes or relative mode.
    /// </summary>
    public void SetupSimple()
    {
        cSize = this.resolution / this.density;
        totalProbes = 0;

        if (lightPGroup == null)
        {
            lightPGroup = gameObject.GetComponent<LightProbeGroup>();
        }
        if (lightPGroup == null)
        {
            lightPGroup = gameObject.AddComponent<LightProbeGroup>();
        }


        List<Vector3> probes = new List<Vector3>();
        Collider[] colliders = null;
        if ( findCollidersInParentsChildrens )
        {
            colliders = this.transform.parent.gameObject.GetComponentsInChildren<Collider>();
        }
        else
        {
            colliders = this.gameObject.GetComponentsInChildren<Collider>();
        }

        {
            if (colliders != null)
            {
                for (int i = 0; i < colliders.Length; i++)
                {                    
                    if (resolution3D != Vector3.zero)
                    {
                        ProcessCollider3D(colliders[i], ref probes);
                    }
                    else
                    {
                        ProcessCollider(colliders[i], ref probes);

                    }

                }
            }
        }
        this.lightPGroup.probePositions = probes.ToArray();
    }

    /// <summary>
    /// Stores dns as the new resolution and scans only colliders under the parent LightmappedArea
    /// that also carry a StreamingAreaCollider, always with fixed spacing; without that parent it
    /// logs an error and leaves the group untouched.
    /// </summary>
    public void Setup(float dns)
    {
        this.resolution = dns;
        this.cSize = this.resolution / this.density;
        this.totalProbes = 0;

        if (lightPGroup == null)
        {
            lightPGroup = gameObject.GetComponent<LightProbeGroup>();
        }
        if (lightPGroup == null)
        {
            lightPGroup = gameObject.AddComponent<LightProbeGroup>();
        }

        LightmappedArea parentLMA = this.gameObject.transform.parent.gameObject.GetComponent<LightmappedArea>();
        if (parentLMA != null)
        {

            List<Vector3> probes = new List<Vector3>();
            Collider[] colliders = parentLMA.gameObject.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                StreamingAreaCollider c = colliders[i].gameObject.GetComponent<StreamingAreaCollider>();
                if (c != null)
                {
                    ProcessCollider(colliders[i], ref probes);
                }
            }
            this.lightPGroup.probePositions = probes.ToArray();
        }
        else
        {
            Debug.LogError("hum.. root is not a lightmapped area", this);
        }
    }

    /// <summary>
    /// The count per axis depends only on relativeDensity: 0.1 gives size / (size × 0.1) = 10, plus
    /// 1 = 11 points per axis and 1331 per collider, running from the minimum corner to the maximum
    /// corner of the inset bounds.
    /// </summary>
    public List<Vector3> ProcessColliderRelativeDensity(Collider coll, ref List<Vector3> results, Transform respectTo)
    {
        Bounds b;

        if (startAtBorder)
        {
            b = coll.bounds;
        }
        else
        {
            // Each face moves in by half of relativeMargin times the size, e.g. 0.02 on a 20-unit
            // side insets 0.2 at each end.
            Vector3 margins = coll.bounds.size * relativeMargin * 0.5f;            
            b = coll.bounds;
            b.extents -= margins;
        }
        Vector3 reldensity = Vector3.zero;
        Vector3 start = b.center - b.extents;

        Vector3 step = b.size * relativeDensity;       
        reldensity = b.size;
        reldensity.x /= step.x;
        reldensity.y /= step.y;
        reldensity.z /= step.z;

        reldensity.x = Mathf.RoundToInt(reldensity.x + 1);
        reldensity.y = Mathf.RoundToInt(reldensity.y + 1);
        reldensity.z = Mathf.RoundToInt(reldensity.z + 1);

        int x = 0;
        int z = 0;
        int y = 0;

        if (reldensity == Vector3.zero)
        {
            return results;
        }

        int count = Mathf.RoundToInt(reldensity.x * reldensity.y * reldensity.z);
        Vector3 curPos = start;
        totalProbes += count;

        for (x = 0; x < reldensity.x; x++)
        {
            for (z = 0; z < reldensity.z; z++)
            {
                for (y = 0; y < reldensity.y; y++)
                {
                    curPos.x = start.x + x * step.x;
                    curPos.z = start.z + z * step.z;
                    curPos.y = start.y + y * step.y;
                    // Points are stored in respectTo's local space.
                    results.Add(respectTo.InverseTransformPoint(curPos));
                }
            }
        }



        return results;
    }

    /// <summary>
    /// Skips any collider narrower than 2 × cSize on an axis, which also keeps the inset bounds
    /// from turning negative. Example: cSize 2 and size 10×6×20 inset to 6×2×16, giving 4×2×9 = 72
    /// points 2 units apart.
    /// </summary>
    public List<Vector3> ProcessCollider(Collider coll, ref List<Vector3> results)
    {
        if ((cSize > coll.bounds.extents.x || cSize > coll.bounds.extents.y || cSize > coll.bounds.extents.z))
        {
            return results;
        }
        Bounds b;

        if (startAtBorder)
        {
            b = coll.bounds;
        }
        else
        {
            Vector3 margins = new Vector3(cSize, cSize, cSize);
            b = coll.bounds;
            b.extents -= margins;
        }
        Vector3 density = Vector3.zero;
        Vector3 start = b.center - b.extents;
        density = b.size / cSize;
        // When the ratio is not whole the grid can overshoot, e.g. size 7.4 with cSize 2 gives 3.7
        // + 1 → 5 points reaching 8 units from the start.
        density.x = Mathf.RoundToInt(density.x + 1);
        density.y = Mathf.RoundToInt(density.y + 1);
        density.z = Mathf.RoundToInt(density.z + 1);

        int x = 0;
        int z = 0;
        int y = 0;

        if (density == Vector3.zero)
        {
            return results;
        }

        int count = Mathf.RoundToInt(density.x * density.y * density.z);
        Vector3 curPos = start;
        totalProbes += count;

        for (x = 0; x < density.x; x++)
        {
            for (z = 0; z < density.z; z++)
            {
                for (y = 0; y < density.y; y++)
                {
                    curPos.x = start.x + x * cSize;
                    curPos.z = start.z + z * cSize;
                    curPos.y = start.y + y * cSize;
                    // Positions are local to this object; SetupLMAs converts them to the space of
                    // the group on the LightmappedArea.
                    results.Add(transform.InverseTransformPoint(curPos));
                }
            }
        }

        Debug.Log("results.Count = " + results.Count);
        return results;
    }
    public List<Vector3> ProcessCollider3D(Collider coll, ref List<Vector3> results)
    {
        // Spacing is per axis and is clamped to the collider's size, so a thin axis still gets
        // both end points; e.g. resolution3D (4,2,4) on a 1-unit-tall box uses 1 on y.
        cSize3D = this.resolution3D / this.density;

        if ( cSize3D.x > coll.bounds.size.x ) { cSize3D.x = coll.bounds.size.x; }
        if (cSize3D.y > coll.bounds.size.y) { cSize3D.y = coll.bounds.size.y; }
        if (cSize3D.z > coll.bounds.size.z) { cSize3D.z = coll.bounds.size.z; }

       

        Bounds b;

        if (startAtBorder)
        {
            b = coll.bounds;
        }
        else
        {
            // The inset still uses the scalar cSize rather than the per-axis spacing.
            Vector3 margins = new Vector3(cSize, cSize, cSize);
            b = coll.bounds;
            b.extents -= margins;
        }
        Vector3 density = Vector3.zero;
        Vector3 start = b.center - b.extents;
        density.x = b.size.x / cSize3D.x;
        density.y = b.size.y / cSize3D.y;
        density.z = b.size.z / cSize3D.z;
        density.x = Mathf.RoundToInt(density.x + 1);
        density.y = Mathf.RoundToInt(density.y + 1);
        density.z = Mathf.RoundToInt(density.z + 1);

        int x = 0;
        int z = 0;
        int y = 0;

        if (density == Vector3.zero)
        {
            return results;
        }

        int count = Mathf.RoundToInt(density.x * density.y * density.z);
        Vector3 curPos = start;
        totalProbes += count;

        for (x = 0; x < density.x; x++)
        {
            for (z = 0; z < density.z; z++)
            {
                for (y = 0; y < density.y; y++)
                {
                    curPos.x = start.x + x * cSize3D.x;
                    curPos.z = start.z + z * cSize3D.z;
                    curPos.y = start.y + y * cSize3D.y;
                    results.Add(transform.InverseTransformPoint(curPos));
                }
            }
        }

        Debug.Log("results.Count = " + results.Count);
        return results;
    }

    /// <summary>
    /// Removes the group component immediately; Unity's null check treats the destroyed cached
    /// reference as null, so the next setup call finds or adds a new group.
    /// </summary>
    public void ClearLightProbes()
    {
        if (lightPGroup != null)
        {
            DestroyImmediate(this.lightPGroup);
        }
        else
        {
            lightPGroup = gameObject.GetComponent<LightProbeGroup>();
            if (lightPGroup != null)
            {
                DestroyImmediate(this.lightPGroup);
            }
        }
    }
}
