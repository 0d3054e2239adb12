/*
 * Synchronizes a watched Transform's position and/or rotation across the network, choosing which
 * fields by synchronizationTarget. On send, Internal_Serialize snapshots the transform through
 * ReadValues and writes the selected fields after the base data. Internal_SerializedLength must
 * report exactly that byte count. On receive, ReadNetworkState fills an FNetTransformState, which
 * is applied directly by SetFirstNetworkState or blended by InterpolateNetworkStates or
 * ExtrapolateNetworkStates. Update drives this each frame only for non-local views. Two attributes
 * for marking network-called methods follow.
 */
using System;
using UnityEngine;


[AddComponentMenu("Networking/FNetTransform")]
public class FNetTransform : FNetView {
	
	
	/// The transform to watch and synchronize
	[SerializeField] protected Transform watchedTransform;
	
	public Transform WatchedTransform
	{
		get { return watchedTransform; }
		// InitializeNetworking runs only when the reference actually changes, so assigning the
		// same transform again has no side effect.
		set { bool diff = watchedTransform != value; watchedTransform = value; if ( diff ) InitializeNetworking(); }
	}
	
	public float netSlerpSpeed = 5.0f;
	
	// temporary variables used to save data transfered over network
	private Vector3 pos = Vector3.zero;
	/// <summary>
	/// ReadValues refreshes these on every serialize, so PositionChanged and RotationChanged
	/// compare against the last sent snapshot.
	/// </summary>
	private Quaternion rot = Quaternion.identity;
	
	void Update () {
		
		//Do not update if there is no transform to update
		if ( watchedTransform != null && !IsLocal ) {
			// Local views are the source of the data and are never overwritten by received states.
			Interpolate();
		}
	}
	
	protected override void Internal_OnBeforeDestroy() {
		// The watched object is destroyed only when it is a separate GameObject, so this
		// component's own object is not destroyed here.
		if ( watchedTransform != null && watchedTransform.gameObject != gameObject ) {
			UnityEngine.Object.Destroy( watchedTransform.gameObject );
		}
		
		base.Internal_OnBeforeDestroy();
	}
	
	
	/// <summary>
	/// The casts in ReadNetworkState and the apply methods rely on the base receiving
	/// FNetTransformState instances from this factory.
	/// </summary>
	protected override FNetViewState AllocNetviewState () {
		return new FNetTransformState();
	}
	
	protected override FNetViewState[] CreateStateArray(int size) {
		return new FNetTransformState[size];
	}
	
	
	// Does this transform need to be sent to the network
	protected bool PositionChanged { get{ return (watchedTransform.position - pos).sqrMagnitude > 0.05f; } }
	/// <summary>
	/// PositionChanged compares squared distance to 0.05, about 0.22 units, so a 0.2 move gives
	/// 0.04 and counts as unchanged. This property compares the angle in degrees to 0.05.
	/// </summary>
	protected bool RotationChanged { get{ return Quaternion.Angle(watchedTransform.rotation, rot) > 0.05f;} }
	
	
	/// <summary>
	/// Must match exactly what Internal_Serialize writes: 12 bytes for three position floats, 16
	/// for four rotation floats, 28 for both. The same is added when no transform is watched.
	/// </summary>
	protected override int Internal_SerializedLength () {
		int length = base.Internal_SerializedLength();
		switch ( synchronizationTarget ) {
			case SynchronizationTarget.Nothing:
				break;
			case SynchronizationTarget.Position:
				length += 12;
				break;
			case SynchronizationTarget.Rotation:
				length += 16;
				break;
			case SynchronizationTarget.PositionAndRotation:
				length += 28;
				break;
		}
		return length;
	}
	
	protected void ReadValues() {
		if ( watchedTransform != null ) {
			pos = watchedTransform.position;
			rot = watchedTransform.rotation;
		} else {
			// With no transform, a zero position and identity rotation are written so the stream
			// still has the declared length.
			pos.Set(0,0,0);
			rot = Quaternion.identity;
		}
	}
	
	// network send
	protected override void Internal_Serialize(RawBuffer intoStream) {
		// Base fields are written first, and ReadNetworkState reads the base first, so both sides
		// stay aligned.
		base.Internal_Serialize(intoStream);
		
		ReadValues();
		
		// Position precedes rotation, the same order ReadNetworkState reads them in.
		if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Position )
			intoStream.Serialize(pos);
		if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Rotation )
			intoStream.Serialize(rot);
		
	}
	
	
	/// <summary>
	/// Read the temporary variables from the network
	/// </summary>
	protected override void ReadNetworkState(RawBuffer stream, FNetViewState bstate) {
		base.ReadNetworkState(stream, bstate);
		// The field order read here must mirror Internal_Serialize exactly, or every later value
		// is misread.
		FNetTransformState current = (FNetTransformState)bstate;
		if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Position )
			stream.Unserialize(ref current.pos);
		if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Rotation )
			stream.Unserialize(ref current.rot);
	}
	
	/// <summary>
	/// First network transmission, immediately apply without interpolation
	/// </summary>
	protected override void SetFirstNetworkState( FNetViewState bstate ) {
		base.SetFirstNetworkState(bstate);
		if ( watchedTransform != null ) {
			FNetTransformState new_state = (FNetTransformState)bstate;
			if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Position)
				watchedTransform.position = new_state.pos;
			if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Rotation)
				watchedTransform.rotation = new_state.rot;
		}
	}
	/// <summary>
	/// Unity's Vector3.Lerp and Quaternion.Lerp clamp lerpConstant to 0..1. For example, 0.25
	/// between (0,0,0) and (4,0,0) gives (1,0,0).
	/// </summary>
	protected override void InterpolateNetworkStates(FNetViewState bpstate, FNetViewState bcstate, float lerpConstant) {
		base.InterpolateNetworkStates(bpstate, bcstate, lerpConstant);
		if ( watchedTransform != null ) {
			FNetTransformState statePtr = (FNetTransformState)bpstate;
			FNetTransformState stateCur = (FNetTransformState)bcstate;
			if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Position ) {
				Vector3 new_pos = Vector3.Lerp(statePtr.pos, stateCur.pos, lerpConstant);
				watchedTransform.position = new_pos;
			}
			if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Rotation ) {
				Quaternion new_rot = Quaternion.Lerp(statePtr.rot, stateCur.rot, lerpConstant);
				watchedTransform.rotation = new_rot;
			}
		}
	}
	protected override void ExtrapolateNetworkStates(FNetViewState bpstate, FNetViewState bcstate, float lerpConstant) {
		base.ExtrapolateNetworkStates(bpstate, bcstate, lerpConstant);
		if ( watchedTransform != null ) {
			FNetTransformState statePtr = (FNetTransformState)bpstate;
			FNetTransformState stateCur = (FNetTransformState)bcstate;
			if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Position ) {
				// This is unclamped, so lerpConstant 1.5 from (0,0,0) to (2,0,0) projects to
				// (3,0,0).
				watchedTransform.position = (statePtr.pos) + (stateCur.pos - statePtr.pos)*( lerpConstant);
			}
			if ( synchronizationTarget == SynchronizationTarget.PositionAndRotation || synchronizationTarget == SynchronizationTarget.Rotation ) {
				// Extrapolate the rotation by scaling the angle of the delta rotation around its axis
				Quaternion deltaRotation = stateCur.rot * Quaternion.Inverse(statePtr.rot);
				Vector3 axis;
				float angle;
				deltaRotation.ToAngleAxis( out angle, out axis );
				// ToAngleAxis yields 0..360. Values above 180 become negative to take the shorter
				// turn, so 350 becomes -10, and with a constant of 1.5 that gives -15.
				if ( angle > 180 ) angle -= 360;
				angle = (angle * lerpConstant) % 360;
				
				// The scaled delta is applied on the left of the previous rotation, matching how
				// deltaRotation was formed, so lerpConstant 1 reproduces stateCur.rot.
				watchedTransform.rotation = Quaternion.AngleAxis( angle, axis ) * statePtr.rot;
			}
		}
	}
}

/// <summary>
/// This attribute should be added to methods which are called over the network
/// </summary>
public class FNetEventAttribute : System.Attribute {
	
	/// <summary>
	/// the function id
	/// </summary>
	internal readonly int eventId;
	
	/// <summary>
	/// The id is stored unchanged, and the attribute itself does not check it for uniqueness.
	/// </summary>
	public FNetEventAttribute(int id) {
		eventId = id;
	}
}

/// <summary>
/// Carries no data, so only its presence on a method matters.
/// </summary>
public class FNetRPCAttribute : System.Attribute {
	public FNetRPCAttribute() {
	}
}
