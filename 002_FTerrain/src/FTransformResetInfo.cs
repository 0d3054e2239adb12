/*
 * Records a transform's local and world pose and its parent in Start. ResetLocalPosition later
 * returns the transform to the recorded parent and local pose. Without an assigned transform, this
 * component's own is used.
 */
using UnityEngine;
#pragma warning disable 1591
public class FTransformResetInfo : MonoBehaviour  {
	public Transform wTransform ;
	Vector3 startLocalPosition ;
	Vector3 startPosition ;
	Quaternion startLocalRotation ;
	Quaternion startRotation ;
	Transform startParent ;
	
	public bool recordOnAwake = true ;
	
	void Start() {
			RecordPositions() ;
	}
	
	public void RecordPositions(Transform tr) {
			wTransform = tr;
			RecordPositions() ;
	}
	
	public void RecordPositions() {
				if(wTransform == null)
					wTransform = transform ;
				startLocalPosition = wTransform.localPosition ;
				startPosition = wTransform.position ;
				startLocalRotation = wTransform.localRotation ;
				startRotation = wTransform.rotation ;
				startParent = wTransform.parent ;
	}
	
	public void ResetLocalPosition()
	{
				// A transform first recorded with no parent keeps its current parent, so the local
				// pose is applied relative to that parent.
				if(startParent != null)
					wTransform.parent = startParent;
				wTransform.localPosition = startLocalPosition ;
				wTransform.localRotation = startLocalRotation ;

	}
}
