/*
 * Models a vehicle part's aerodynamics as a set of FAerodynamicSurface children grouped by the
 * axis their normal faces (Y for lift-type surfaces, X for vertical, Z for front). Setup captures
 * the inspector drag and lift values as the realistic baseline, subscribes to the controller's
 * arcade toggle, and then runs SetupParameters, which sets up each surface, sums areas per axis
 * and derives induced-drag coefficients. Each physics step, ApplyForces lets every surface add
 * into the shared force and torque sums. GetCL gives those surfaces a lift coefficient and also
 * records per-axis angle-of-attack averages.
 */
using UnityEngine;

public class FAerodynamicVehiclePart : FVehiclePhysicsObject
{
    [Header("Aerodynamic Part")]
    public Transform thisTransform;
    public Rigidbody thisRigidbody;
    public FAerodynamicSurface[] surfaces;

    public Vector3 positiveDragCoeff=Vector3.one;
    public Vector3 negativeDragCoeff=Vector3.one;

    public float dragMultiplier=1.0f;

    public float totalSurface;
    public float totalSurface_Vertical;
    public float totalSurface_Front;

    public bool positiveDragsOnly=false;
    public bool dragDisabled=false;

    /// <summary>
    /// Snapshot of the inspector drag multiplier, taken in Setup so that leaving arcade mode can
    /// restore it.
    /// </summary>
    private float realisticDragMultiplier;
    private float arcadeDragMultiplier=0.0f;

    public float aspectRatio = 7.442233f;
    public float aspectRatio_Vertical;
    public float aspectRatio_Front;
    public float efficiency = 0.85f;
    public float efficiency_Vertical = 0.85f;
    public float efficiency_Front = 0.85f;

    public Vector3 liftEfficency = new Vector3(1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Inspector lift efficiency captured in Setup; arcade efficiency is always derived from this,
    /// not from the current value.
    /// </summary>
    private Vector3 realisticLiftEfficiency;
    private Vector3 arcadeLiftEfficiency;

    public float sizeMultiplier = 0.1f;

    private float realisticSizeMultiplier = 0.1f;
    private float arcadeSizeMultiplier = 0.1f;

    public bool noLift_x = false;
    public bool noLift_y = false;
    public bool noLift_z = false;

    public Vector3 baseAngleOfAttack = Vector3.zero;

    [Header("- Runtime")]

    public float liftInducedDragCoeff;
    public float liftInducedDragCoeff_Vertical;
    public float liftInducedDragCoeff_Front;

    public float angleOfAttack;
    public float angleOfAttack_Vertical;
    public float angleOfAttack_Front;

    public Vector3 localRigidPosition;
    public Quaternion localRigidRotation;
    public Quaternion cachedLocalMegaRotation;

    /// <summary>
    /// Last lift coefficient per axis; the arcade branch of GetCL writes every axis into cL.
    /// </summary>
    protected float cL;
    protected float cL_Vertical;
    protected float cL_Front;

    protected float PIaspectRatio;
    protected float PIaspectRatio_Vertical;
    protected float PIaspectRatio_Front;

    public float generatedLift_x;
    public float generatedLift_y;
    public float generatedLift_z;

    public float averageAoA_x;
    public float averageAoA_y;
    public float averageAoA_z;

    /// <summary>
    /// Sample counts that turn the averageAoA sums into means at the end of ApplyForces.
    /// </summary>
    public float averageAoA_x_cnt;
    public float averageAoA_y_cnt;
    public float averageAoA_z_cnt;


    private bool arcadeMode;

    public bool dontUseArcadeCL;

    //Setup
    public override void Setup(VehicleController cnt)
    {
        base.Setup(cnt);

        // These snapshots must be taken before the arcade callback can fire, or arcade values
        // would be saved as the baseline.
        realisticDragMultiplier = dragMultiplier;
        realisticLiftEfficiency = liftEfficency;

        // Matched by the unsubscribe in OnDestroy so the controller keeps no handler for a
        // destroyed part.
        cnt.onArcadePhysicsChange += ArcadeModeSet;

        if (thisTransform == null)
        {
            thisTransform = transform;
               
        }

        if (controller != null && thisRigidbody == null)
        {
            thisRigidbody = controller.this_rigidbody;
        }
        // Runs after the rigidbody is resolved, because SetupSurfaces needs it to compute local
        // positions.
        SetupParameters();
    }

    protected override void OnDestroy()
    {
        if (controller != null)
        {
            controller.onArcadePhysicsChange -= ArcadeModeSet;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Switches between the two presets. Arcade sets drag to zero and scales the realistic lift,
    /// e.g. realistic (1,1,1) with an arcade multiplier of 2 gives (2,2,2). Realistic restores the
    /// Setup snapshots.
    /// </summary>
    private void ArcadeModeSet(bool st)
    {
        arcadeMode = st;

        if (st)
        {
            arcadeDragMultiplier = 0f;
            dragMultiplier = arcadeDragMultiplier;

            arcadeLiftEfficiency = realisticLiftEfficiency * controller.arcadeModeLiftMultiplier;

            liftEfficency = arcadeLiftEfficiency;
        }
        else
        {
            dragMultiplier= realisticDragMultiplier;
            liftEfficency = realisticLiftEfficiency;
        }

        // This pushes the new efficiency into every surface's liftMultiplier. It skips a missing
        // surfaces array and empty entries.
        ApplyLiftEfficency();
    }

    public void SetupParameters()
    {
        SetupSurfaces();
        InitVariables();
    }

    /// <summary>
    /// Resets the three angles of attack and recomputes the induced-drag coefficients from the
    /// current aspect ratios.
    /// </summary>
    public void InitVariables()
    {
        angleOfAttack = 0.0f;
        angleOfAttack_Front = 0.0f;
        angleOfAttack_Vertical = 0.0f;
        ProcessLiftInducedDrag();
    }

    /// <summary>
    /// Induced-drag coefficient is 1/(pi·AR·e), clamped to 0..1. Defaults AR 7.442233 and e 0.85
    /// give pi·AR ≈ 23.38 and a coefficient ≈ 0.0503. An aspect ratio of 0 divides by zero, giving
    /// +Infinity, which Clamp01 turns into 1.
    /// </summary>
    public void ProcessLiftInducedDrag()
    {
        PIaspectRatio = 3.1415927f * aspectRatio;
        PIaspectRatio_Front = 3.1415927f * aspectRatio_Front;
        PIaspectRatio_Vertical = 3.1415927f * aspectRatio_Vertical;

        liftInducedDragCoeff = Mathf.Clamp01(1.0f / (PIaspectRatio * efficiency));
        liftInducedDragCoeff_Front = Mathf.Clamp01(1.0f / (PIaspectRatio_Front * efficiency_Front));
        liftInducedDragCoeff_Vertical = Mathf.Clamp01(1.0f / (PIaspectRatio_Vertical * efficiency_Vertical));
    }

    /// <summary>
    /// Rebuilds the per-axis area totals from scratch, so it can be called again after the surfaces
    /// change. YAxis surfaces add to totalSurface, XAxis to the vertical total and ZAxis to the
    /// front total. Null entries are skipped.
    /// </summary>
    public void SetupSurfaces()
    {
        totalSurface = 0.0f;
        totalSurface_Front = 0.0f;
        totalSurface_Vertical = 0.0f;
        SetupLocalPositions();
        if (surfaces != null && surfaces.Length > 0)
        {
            for (int i = 0; i < surfaces.Length; i++)
            {
                if (surfaces[i] != null)
                {
                    surfaces[i].Setup(this);
                    switch (surfaces[i].surfaceNormal)
                    {
                        case FAerodynamicSurface.Orientation.YAxis:
                            totalSurface += surfaces[i].size;
                            break;
                        case FAerodynamicSurface.Orientation.XAxis:
                            totalSurface_Vertical += surfaces[i].size;
                            break;
                        case FAerodynamicSurface.Orientation.ZAxis:
                            totalSurface_Front += surfaces[i].size;
                            break;
                    }
                }
            }
        }
        else
        {
            Debug.Log("SetupSurfaces FAIL (no surfaces) on "+gameObject.name, this);
        }
    }

    /// <summary>
    /// Stores this part's pose in the rigidbody's local frame. For example, with the rigidbody at
    /// the origin turned 90° about Y and the part at world (1,0,0), localRigidPosition is (0,0,1).
    /// </summary>
    public void SetupLocalPositions()
    {
        if (thisRigidbody == null) { thisRigidbody = transform.root.rigidbody; }

        localRigidPosition = Quaternion.Inverse(thisRigidbody.rotation) * (this.transform.position - thisRigidbody.position);
        localRigidRotation = Quaternion.Inverse(thisRigidbody.rotation) * this.transform.rotation;

    }


    /// <summary>
    /// Gives the airfoil to every surface whose normal vector is dominated by the requested axis. A
    /// normal with two equal largest components, such as (1,1,0), matches no axis and keeps its
    /// airfoil.
    /// </summary>
    public void AssignAirfoil(FAirfoilData airfoilData, FAerodynamicSurface.Orientation orientation)
    {
        if (surfaces == null) { return; }

        FAerodynamicSurface sf;
        bool isRight = false;
        Vector3 absv = new Vector3(0, 0, 0);

        for (int i = 0; i < surfaces.Length; i++)
        {
            sf = surfaces[i];
            if (sf == null) { continue; }

            absv = sf.normal;
            absv.x = Mathf.Abs(absv.x);
            absv.y = Mathf.Abs(absv.y);
            absv.z = Mathf.Abs(absv.z);

            if (orientation == FAerodynamicSurface.Orientation.XAxis)
            {
                isRight = (absv.x > absv.y && absv.x > absv.z);
            }
            else if (orientation == FAerodynamicSurface.Orientation.YAxis)
            {
                isRight = (absv.y > absv.x && absv.y > absv.z);
            }
            else if (orientation == FAerodynamicSurface.Orientation.ZAxis)
            {
                isRight = (absv.z > absv.x && absv.z > absv.y);
            }
            
            if (isRight)
            {
                sf.airfoilData = airfoilData;
            }            
        }
    }

    /// <summary>
    /// The base forces are applied first. Then every surface adds its own force and torque into the
    /// same ref sums.
    /// </summary>
    protected override void ApplyForces(Vector3 drag, FAtmosphericData atmosphericData, ref Vector3 forceSum, ref Vector3 torqueSum)
    {
        base.ApplyForces(drag, atmosphericData, ref forceSum, ref torqueSum);


        if (surfaces != null && surfaces.Length > 0)
        {
            // Clears the outputs and AoA accumulators that GetCL fills during the surface loop
            // below.
            generatedLift_x = 0.0f;
            generatedLift_y = 0.0f;
            generatedLift_z = 0.0f;

            averageAoA_x = 0.0f;
            averageAoA_y = 0.0f;
            averageAoA_z = 0.0f;

            averageAoA_x_cnt = 0.0f;
            averageAoA_y_cnt = 0.0f;
            averageAoA_z_cnt = 0.0f;

            // Rigidbody rotation × inverse(controller rigidbody transform rotation) × this
            // rotation. When the first two are equal, it reduces to this transform's rotation.
            cachedLocalMegaRotation = (thisRigidbody.rotation * Quaternion.Inverse(controller.this_rigidbodyTransform.rotation)) * thisTransform.rotation;

            for (int i = 0; i < surfaces.Length; i++)
            {
                if (surfaces[i] != null)
                {
                    surfaces[i].ApplyForces(thisRigidbody, drag,atmosphericData, cachedLocalMegaRotation, ref forceSum, ref torqueSum);
                }
            }

            // Turns the sums gathered by GetCL into per-axis means.
            averageAoA_x = averageAoA_x / averageAoA_x_cnt;
            averageAoA_y = averageAoA_y / averageAoA_y_cnt;
            averageAoA_z = averageAoA_z / averageAoA_z_cnt;
        }

    }

    /// <summary>
    /// Returns the lift coefficient for one surface axis at angle x, with baseAngleOfAttack for
    /// that axis added first. In arcade mode, unless dontUseArcadeCL is set, it returns the bare
    /// sine shape for every axis: it uses no airfoil, no ±20 window, no aspect-ratio correction and
    /// no averaging.
    /// </summary>
    public float GetCL(float x, FAirfoilData airfoilData, FAerodynamicSurface.Orientation sNorm = FAerodynamicSurface.Orientation.YAxis)
    {
        if (arcadeMode && !dontUseArcadeCL)
        {
            switch (sNorm)
            {
                case FAerodynamicSurface.Orientation.YAxis:
                    angleOfAttack = baseAngleOfAttack.y + x;
                    // Degrees are converted by 0.0174532924; the 2.85 factor compresses the curve.
                    // At 10° the sine argument is about 1.563 rad, giving cL ≈ 1.0. At 20° it is
                    // about 3.125 rad, giving cL ≈ 0.016.
                    cL = Mathf.Sin(Mathf.PI * 2.85000014f * angleOfAttack * 0.0174532924f);                
                    return cL;
                case FAerodynamicSurface.Orientation.XAxis:
                    angleOfAttack_Vertical = baseAngleOfAttack.x + x;
                    cL= Mathf.Sin(Mathf.PI * 2.85000014f * angleOfAttack_Vertical * 0.0174532924f); 
                    return cL;
                case FAerodynamicSurface.Orientation.ZAxis:
                    angleOfAttack_Front = baseAngleOfAttack.z + x;
                    cL= Mathf.Sin(Mathf.PI * 2.85000014f * angleOfAttack_Front * 0.0174532924f); 
                    return cL;
            }
        }

        switch (sNorm)
        {
            case FAerodynamicSurface.Orientation.YAxis:
                angleOfAttack = baseAngleOfAttack.y + x;
                // Only the realistic branch feeds the averages, so in arcade mode the means divide
                // zero by zero.
                averageAoA_y += angleOfAttack;
                averageAoA_y_cnt += 1.0f;
                if (airfoilData != null)
                {
                    cL = airfoilData.GetCL(angleOfAttack);
                }
                else
                {
                    // The ±20 window is tested on the raw x, before baseAngleOfAttack is added.
                    if (x >= -20.0f && x <= 20.0f)
                    {
                        cL = Mathf.Sin(Mathf.PI * 2.85000014f * angleOfAttack * 0.0174532924f);
                    }
                    else
                    {
                        cL = 0;
                    }
                }
                // Finite-wing correction cL/(1+cL/(pi·AR)). With the default AR, cL 1.0 becomes
                // 1/(1+1/23.38) ≈ 0.959.
                cL = cL / (1.0f + (cL / PIaspectRatio));
                return cL;
            case FAerodynamicSurface.Orientation.XAxis:
                angleOfAttack_Vertical = baseAngleOfAttack.x + x;
                averageAoA_x += angleOfAttack_Vertical;
                averageAoA_x_cnt += 1.0f;
                if (airfoilData != null)
                {
                    cL_Vertical = airfoilData.GetCL(angleOfAttack_Vertical);
                }
                else
                {
                    if (x >= -20.0f && x <= 20.0f)
                    {
                        cL_Vertical = Mathf.Sin(Mathf.PI * 2.85000014f * angleOfAttack_Vertical * 0.0174532924f);
                    }
                    else
                    {
                        cL_Vertical = 0;
                    }
                }
                // Skips the correction when this axis has no aspect ratio, so the raw coefficient
                // is returned.
                if (PIaspectRatio_Vertical != 0.0f) { cL_Vertical = cL_Vertical / (1.0f + (cL_Vertical / PIaspectRatio_Vertical)); }
                return cL_Vertical;
            case FAerodynamicSurface.Orientation.ZAxis:
                angleOfAttack_Front = baseAngleOfAttack.z + x;
                averageAoA_z += angleOfAttack_Front;
                averageAoA_z_cnt += 1.0f;
                if (airfoilData != null)
                {
                    cL_Front = airfoilData.GetCL(angleOfAttack_Front);
                }
                else
                {
                    if (x >= -20.0f && x <= 20.0f)
                    {
                        cL_Front = Mathf.Sin(Mathf.PI * 2.85000014f * angleOfAttack_Front * 0.0174532924f);
                    }
                    else
                    {
                        cL_Front = 0;
                    }
                }
                if (PIaspectRatio_Front != 0.0f) { cL_Front = cL_Front / (1.0f + (cL_Front / PIaspectRatio_Front)); }

                return cL_Front;
        }
        return 0;
    }

    /// <summary>
    /// Two-argument calls resolve to this overload, because C# prefers a match that needs no
    /// default parameter. It ignores arcade mode and baseAngleOfAttack and leaves the averages
    /// untouched. It always uses the Y-axis aspect ratio.
    /// </summary>
    public float GetCL(float x, FAirfoilData airfoilData)
    {
        angleOfAttack = x;

        if (airfoilData != null)
        {
            cL = airfoilData.GetCL(angleOfAttack);
        }
        else
        {
            if (x >= -20.0f && x <= 20.0f)
            {
                cL = Mathf.Sin(Mathf.PI * 2.85000014f * angleOfAttack * 0.0174532924f);
            }
            else
            {
                cL = 0;
            }
        }

        cL = cL / (1.0f + (cL / PIaspectRatio));
        return cL;
    }

    /// <summary>
    /// Positive axes take right/up/front and negative axes take left/down/back. The setup is then
    /// rerun so that surfaces and coefficients reflect the change.
    /// </summary>
    public void SetDrags(float front, float back, float up, float down, float left, float right)
    {
        positiveDragCoeff.x= right;
        positiveDragCoeff.y = up;
        positiveDragCoeff.z = front;

        negativeDragCoeff.x= left;
        negativeDragCoeff.y = down;
        negativeDragCoeff.z = back;

        SetupParameters();
    }


    /// <summary>
    /// Chooses by each surface's surfaceNormal enum rather than its normal vector, unlike
    /// AssignAirfoil and ApplyLiftEfficency.
    /// </summary>
    public void ApplyNoLiftSettings()
    {
        for (int i = 0; i < surfaces.Length; i++)
        {
            switch (surfaces[i].surfaceNormal)
            {
                case FAerodynamicSurface.Orientation.XAxis:
                    surfaces[i].noLift = noLift_x;
                    break;
                case FAerodynamicSurface.Orientation.YAxis:
                    surfaces[i].noLift = noLift_y;
                    break;
                case FAerodynamicSurface.Orientation.ZAxis:
                    surfaces[i].noLift = noLift_z;
                    break;

            }

        }
    }

    /// <summary>
    /// Sets each surface's liftMultiplier from the liftEfficency component of its dominant normal
    /// axis. Ties between components leave the multiplier unchanged.
    /// </summary>
    public void ApplyLiftEfficency()
    {
        if (surfaces == null) { return; }
        for (int i = 0; i < surfaces.Length; i++)
        {
            if (surfaces[i] == null) { continue; }
            if(Mathf.Abs(surfaces[i].normal.x) > Mathf.Abs(surfaces[i].normal.y) && 
                Mathf.Abs(surfaces[i].normal.x) > Mathf.Abs(surfaces[i].normal.z))
            {
                surfaces[i].liftMultiplier = liftEfficency.x;
            }

            if (Mathf.Abs(surfaces[i].normal.y) > Mathf.Abs(surfaces[i].normal.x) &&
                Mathf.Abs(surfaces[i].normal.y) > Mathf.Abs(surfaces[i].normal.z))
            {
                surfaces[i].liftMultiplier = liftEfficency.y;
            }

            if (Mathf.Abs(surfaces[i].normal.z) > Mathf.Abs(surfaces[i].normal.y) &&
                Mathf.Abs(surfaces[i].normal.z) > Mathf.Abs(surfaces[i].normal.x))
            {
                surfaces[i].liftMultiplier = liftEfficency.z;
            }
        }
    }
}
