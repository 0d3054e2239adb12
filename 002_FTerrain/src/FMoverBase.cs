/*
 * Base for movers: Unity's per-frame Update calls the virtual UpdateMover, while MoverOn, MoverOff
 * and Steer are hooks that subclasses override.
 */
using UnityEngine;

public class FMoverBase : MonoBehaviour {

	public FMoverBase() {
		
	}
	
	public virtual void MoverOn() {
		
	}
	public virtual void UpdateMover() {
		
	}
	
	// Unity moves the mover each frame.
	void Update() {
		UpdateMover();
	}
	
	public virtual void MoverOff() {
		
	}
	
	public virtual void Steer(FSteeringOutput steering) {
		throw new System.NotImplementedException("FMoveBase:Steer() base method must not be called.");
	}
	
}
