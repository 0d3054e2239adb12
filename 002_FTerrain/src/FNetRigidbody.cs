/*
 * Keeps a Rigidbody in step across the network through the FNetView state pipeline. The owning
 * side writes position, velocity, angular velocity and rotation as selected by
 * synchronizationTarget. Remote sides read each snapshot into an FNetRigidbodyState, nudged
 * forward by half its time offset. In FixedUpdate they then blend the body toward interpolated
 * states or push it with extrapolated ones. Ownership changes switch gravity and kinematic mode so
 * only the owner simulates; collisions of a local view with a remote body either claim scene
 * objects or ask the owner by RPC to apply the hit.
 */
using UnityEngine;

/// <summary>
/// Collision data passed to OnNetRigidbodyCollision: the view that hit, the hit point and the
/// relative velocity; Set refills an existing value in place.
/// </summary>
public struct FNetCollision
{
    public FNetView Collider;

    public Vector3 point;

    public Vector3 velocity;


    public FNetCollision(FNetView collider, Vector3 hitPoint, Vector3 relativeVelocity)
    {
        this.Collider = collider;
        this.point = hitPoint;
        this.velocity = relativeVelocity;
    }

    public void Set(FNetView collider, Vector3 hitPoint, Vector3 relativeVelocity)
    {
        this.Collider = collider;
        this.point = hitPoint;
        this.velocity = relativeVelocity;
    }
}



[AddComponentMenu("Networking/FNetRigidbody")]
public class FNetRigidbody : FNetView 
{
    // Serialized Component vars
    [SerializeField] protected Rigidbody    watchedRigidbody;


    // All the other Instance values
    public  bool    setsIsKinematic         = false;
    /// <summary>
    /// When on, only the owner has gravity enabled; setsIsKinematic likewise makes remote copies
    /// kinematic.
    /// </summary>
    public  bool    setsUsesGravity         = true;
    /// <summary>
    /// Multiplied by Time.deltaTime to give the per-call blend factor in InterpolateNetworkStates.
    /// </summary>
    public  float   netSlerpSpeed           = 5.0f;


    /// <summary>
    /// Hold the values last sampled by ReadValues for Internal_Serialize.
    /// </summary>
    private Vector3 pos                 = Vector3.zero;     //Network buffer
    private Vector3 vel                 = Vector3.zero;     //Network buffer
    private Vector3 avel                = Vector3.zero;     //Network buffer
    private Quaternion rot              = Quaternion.identity; //Network buffer

    public FNetRigidbody() : base()
    {
    }

    // Serialized class accessors
    public Rigidbody WatchedRigidbody
    {
        get{return watchedRigidbody;}
        set{
            // Networking is re-initialized only when a different body is assigned.
            bool diffSetting = watchedRigidbody != value;
            watchedRigidbody = value;

            if(diffSetting)
                InitializeNetworking();

        }
    }

    // The sync target
    void FixedUpdate() 
    {
        // The owner simulates the body itself; only remote copies follow network states.
        if(watchedRigidbody==null || this.IsLocal==true) 
        {
            return;
        }

        Interpolate();
    }

    #region Collision Handling

    private void OnNetRigidbodyCollision(FNetCollision collision)
    {
        // Only a remote body hit by a locally owned view reacts. Scene views, and views that
        // become scene views on dispose, are taken by the local player to simulate the hit. Any
        // other body's owner is sent the hit point and velocity instead.
        if(!this.IsLocal && collision.Collider.IsLocal)
        {
            if(IsSceneView || becomeSceneViewOnDispose)
            {
                AssignToLocalPlayer();
            }
            else
            {
                RPC("OnNetworkCollision", collision.point, collision.velocity);
            }
        }
    }

    void OnNetworkCollision(FNetRPC netRpc) 
    {
        // UserArgs[0] and [1] follow the argument order of the RPC call in
        // OnNetRigidbodyCollision. VelocityChange applies the velocity directly, regardless of
        // mass.
        if(this.IsLocal && watchedRigidbody!=null && watchedRigidbody.isKinematic!=true)// does not matter who sent this rpc
        {

            Vector3 point = (Vector3)netRpc.UserArgs[0];
            Vector3 velocity = (Vector3)netRpc.UserArgs[1];
            watchedRigidbody.AddForceAtPosition(velocity,point,ForceMode.VelocityChange);
        }
    }

    #endregion


    protected override void OwnerChanged(FNetPlayer oldOwner)
    {
        base.OwnerChanged(oldOwner);
        
        if(watchedRigidbody != null)
        {
            // Example: with both flags on, the owner gets gravity and a non-kinematic body. Every
            // other peer sees the same body with gravity off and kinematic on.
            bool local = IsLocal;
            if(setsUsesGravity)
                watchedRigidbody.useGravity = local;
            {
                if(setsIsKinematic)
                watchedRigidbody.isKinematic = (local==false);
            }
        }
    }


    protected override void Internal_OnBeforeDestroy ()
    {
        // A rigidbody on another GameObject is destroyed together with this view.
        if ( watchedRigidbody != null &&  watchedRigidbody.gameObject != gameObject )
        {
            Destroy( watchedRigidbody.gameObject);
        }
        base.Internal_OnBeforeDestroy ();
    }

    protected override FNetViewState AllocNetviewState()
    {
        // These overrides make the base allocate FNetRigidbodyState objects, which the casts in
        // ReadNetworkState and the interpolation methods rely on.
        return new FNetRigidbodyState();
    }

    protected override FNetViewState[] CreateStateArray(int size)
    {
        return new FNetRigidbodyState[size];   
    }
    
    
    // Serialization & Unserialization    
    protected override int Internal_SerializedLength()
    {
        // Counts 12 bytes per Vector3 and 16 per Quaternion, so Position is 12 + 12 = 24, Rotation
        // 12 + 16 = 28 and both 52. They must match what Internal_Serialize writes for each
        // target.
        int length = base.Internal_SerializedLength() ;
        // Counted with or without a watched rigidbody, as Internal_Serialize writes zeros then.
        switch(synchronizationTarget)
        {
        case FNetView.SynchronizationTarget.Nothing:
            break;

        case FNetView.SynchronizationTarget.Position:
            length += 24;                                       // pos, vel
            break;

        case FNetView.SynchronizationTarget.Rotation:
            length += 28;                                       // angvel,rot
            break;

        case FNetView.SynchronizationTarget.PositionAndRotation:
            length += 52;                                       // pos,vel,angvel,rot
            break;
        }
        return length;
    }

    protected void ReadValues()
    {
        if(watchedRigidbody != null)
        {
            pos              = watchedRigidbody.position;
            rot              = watchedRigidbody.rotation;

            // Velocities of a kinematic body are not sampled, so vel and avel keep the last values
            // read while it was non-kinematic.
            if(watchedRigidbody.isKinematic == false)
            {
                vel                 = watchedRigidbody.velocity;
                avel                = watchedRigidbody.angularVelocity;
            }
        }
        else
        {
            pos.Set(0,0,0);
            vel.Set(0,0,0);
            avel.Set(0,0,0);
            rot = Quaternion.identity;
        }
    }

    protected override void Internal_Serialize (RawBuffer intoStream)
    {
        base.Internal_Serialize(intoStream);
        
        // Values are sampled at write time, and the write order pos, vel, avel, rot must match
        // ReadNetworkState.
        ReadValues();

        if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Position)
        {
            intoStream.Serialize(pos);       
            intoStream.Serialize(vel);       
        }
        
        if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Rotation)
        {
            intoStream.Serialize(avel);
            intoStream.Serialize(rot);
        }   
    }


    protected override void ReadNetworkState (RawBuffer stream, FNetViewState bstate)
    {
        base.ReadNetworkState(stream, bstate);
        // Positive when the snapshot is newer than the current interpolation time; the state is
        // moved forward by half this offset.
        float timeOffset = bstate.time - interpolationTime;
        
        FNetRigidbodyState networkState = (FNetRigidbodyState) bstate; 

        if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Position)
        {
            stream.Unserialize(ref networkState.pos);       
            stream.Unserialize(ref networkState.vel);

            // Example: vel (10,0,0) and timeOffset 0.2 give a 1-unit shift. A shift longer than
            // 100 units, a squared length over 10000, is skipped and the received position kept.
            Vector3 dist = networkState.vel * timeOffset*0.5f;
            if(dist.sqrMagnitude<=10000)
            {
                networkState.pos += dist;
            }
        }
        
        if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Rotation)
        {
            stream.Unserialize(ref networkState.angvel);
            stream.Unserialize(ref networkState.rot);
            // The half-offset spin is applied as Euler angles only when its length is at most 5.
            Vector3 spin = networkState.angvel * timeOffset*0.5f;
            if(spin.sqrMagnitude<=25)
            {
                networkState.rot *= Quaternion.Euler(spin); 
            }
        }  
    }


    /// <summary>
    /// Applies the first received state directly, with no blending; velocities are set only on
    /// non-kinematic bodies.
    /// </summary>
    protected override void SetFirstNetworkState(FNetViewState bstate)
    {
        base.SetFirstNetworkState(bstate);
        
        if((watchedRigidbody!=null) )
        {
            FNetRigidbodyState networkState = (FNetRigidbodyState) bstate;

            if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Position)
            {
                watchedRigidbody.position = networkState.pos;

                if(watchedRigidbody.isKinematic == false )
                {
                    watchedRigidbody.velocity = networkState.vel; 
                }
            }
            
            if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Rotation)
            {
                watchedRigidbody.rotation = networkState.rot;

                if(watchedRigidbody.isKinematic == false)
                {
                    watchedRigidbody.angularVelocity = networkState.angvel; 
                }
            }
        }
    }

    
    // Interpolation functions
    protected override void InterpolateNetworkStates(FNetViewState bpstate, FNetViewState bcstate, float lerpConstant)
    {
        base.InterpolateNetworkStates(bpstate, bcstate, lerpConstant);

        if((watchedRigidbody!=null))
        {
            FNetRigidbodyState prevState = (FNetRigidbodyState) bpstate;
            FNetRigidbodyState currState = (FNetRigidbodyState) bcstate;

            if(watchedRigidbody.IsSleeping() )
            {
                watchedRigidbody.WakeUp();
            }

            // Example: netSlerpSpeed 5 and a frame time of 0.02 give 0.1, so each call covers 10%
            // of the remaining way to the target.
            float slerpFactor = netSlerpSpeed * Time.deltaTime;
        
            if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Position)
            {
                if(watchedRigidbody.isKinematic == false)
                {
                    Vector3 currVel             = watchedRigidbody.velocity;
                    // The velocity target is blended between the two states by lerpConstant, then
                    // approached from the current velocity by slerpFactor.
                    Vector3 targetVel           = Vector3.Lerp(prevState.vel, currState.vel, lerpConstant);
                    watchedRigidbody.velocity   = Vector3.Slerp(currVel,targetVel, slerpFactor);
                }

                Vector3 position        = watchedRigidbody.position;
                Vector3 targetPosition  = Vector3.Lerp(prevState.pos, currState.pos, lerpConstant);

                // Lag compensation
                if((position - targetPosition).sqrMagnitude >= 772.84f)
                {
                    // A squared distance of 772.84 is 27.8 units; a body at least that far off
                    // jumps straight to the target instead of blending.
                    watchedRigidbody.position = targetPosition;
                }
                else
                {
                    watchedRigidbody.position = Vector3.Slerp(position, targetPosition, slerpFactor); 
                }
            }
            
            if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Rotation)
            {
                if(watchedRigidbody.isKinematic == false)
                {
                    Vector3 currAngvel          = watchedRigidbody.angularVelocity;
                    Vector3 targetAngvel        = Vector3.Lerp(prevState.angvel, currState.angvel, lerpConstant);
                    watchedRigidbody.angularVelocity = Vector3.Slerp(currAngvel, targetAngvel, slerpFactor);
                }
                
                Quaternion rotation         = watchedRigidbody.rotation;
                Quaternion targetRotation   = Quaternion.Lerp(prevState.rot, currState.rot, lerpConstant);
                // Rotation is blended for kinematic and non-kinematic bodies alike; only angular
                // velocity depends on isKinematic.
                watchedRigidbody.rotation   = Quaternion.Slerp(rotation, targetRotation, slerpFactor);  
            }
        }
    }

    /// <summary>
    /// Non-kinematic bodies get the latest velocities and are left to physics. Kinematic bodies are
    /// placed by scaling the change from the previous to the current state by lerpConstant.
    /// </summary>
    protected override void ExtrapolateNetworkStates(FNetViewState bpstate, FNetViewState bcstate, float lerpConstant)
    {
        base.ExtrapolateNetworkStates(bpstate, bcstate, lerpConstant);

        if((watchedRigidbody!=null))
        {
            FNetRigidbodyState prevState    = (FNetRigidbodyState) bpstate;
            FNetRigidbodyState currState    = (FNetRigidbodyState) bcstate;
            
            if(watchedRigidbody.IsSleeping() )
            {
                watchedRigidbody.WakeUp();
            }
            
            if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Position)
            {
                if(watchedRigidbody.isKinematic == false)
                {
                    watchedRigidbody.velocity = currState.vel;
                }
                else
                {
                    watchedRigidbody.position = prevState.pos + (currState.pos - prevState.pos) * lerpConstant;        
                }
            }
            
            if(synchronizationTarget == FNetView.SynchronizationTarget.PositionAndRotation || synchronizationTarget == FNetView.SynchronizationTarget.Rotation)
            {
                if(watchedRigidbody.isKinematic == false)
                {
                    watchedRigidbody.angularVelocity = currState.angvel;
                }
                else
                {
                    Quaternion extrapolatedRotation = Quaternion.Inverse(prevState.rot) * (currState.rot);
                    float angle;
                    Vector3 axis;
                    extrapolatedRotation.ToAngleAxis(out angle, out axis);
                    
                    // Angles over 180 become their negative equivalent so the rotation keeps the
                    // shorter way. Example: a 350-degree change becomes -10, and lerpConstant 1.5
                    // gives -15 degrees from the previous rotation.
                    if(angle > 180)
                    {
                        angle -= 360;
                    }
                    angle = ( angle * lerpConstant ) % 360;
                    watchedRigidbody.rotation = (prevState.rot) * Quaternion.AngleAxis(angle, axis);     
                }
            }   
        }
    
    }
};
