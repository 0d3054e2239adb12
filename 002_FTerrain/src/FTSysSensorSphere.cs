/*
 * Detects a target whose bounds, taken in the relativeTo space, reach within radius and whose
 * centre lies inside angular limits around local forward. The horizontal projection is checked
 * against limits.y first, then the y-z projection against limits.x, each compared with half the
 * limit; a limit of 360 skips that check.
 */
using UnityEngine;

/// <summary>
/// Sphere Collider Sensor
/// </summary>
public class FTSysSensorSphere:FTSysSensorBase
{
	/*
	 * Sensor Parameters
	 */
	public float radius=0.5f;
	public Vector2 limits=new Vector3(360,360,0);
	
	/*
	 * TransformSensor interface
	 */	
	/// <summary>
	/// Initializes the sensor.
	/// </summary>
	public override void InitializeSensor(){
		
	}
	
    /// <summary>
    /// test a specific entity regarding this sensor
    /// </summary>
    public override bool TestSensor(Transform relativeTo, FTarget testTarget){
		Bounds testBounds=testTarget.GetRelativeSpaceBounds(relativeTo);
		Vector3 testVector=testBounds.center;
		// Subtracting the extents' length lets a target pass whose centre is beyond radius but
		// whose bounds still reach into the sphere.
		if(testVector.magnitude-testBounds.extents.magnitude<=radius){
			bool xLimitedAll=false;
			bool yLimitedAll=false;
			//test targeting limits
			if(limits.y<360){
				Vector3 testVectorY=testVector;
				testVectorY.y=0f;
				float sizeAngleY=Vector3.Angle(Vector3.forward, testVectorY);
				if(sizeAngleY<0){
					sizeAngleY+=360;
				}		
				if(sizeAngleY<limits.y*0.5f){
					xLimitedAll=true;
				}
			}else{
				xLimitedAll=true;
			}
			if(xLimitedAll){
				if(limits.x<360){
					Vector3 testVectorX=testVector;
					testVectorX.x=0f;
					float sizeAngleX=Vector3.Angle(Vector3.forward, testVectorX);
					if(sizeAngleX<0){
						sizeAngleX+=360;
					}		
					if(sizeAngleX<limits.x*0.5f){
						yLimitedAll=true;
					}
				}else{
					yLimitedAll=true;
				}
			}
			return xLimitedAll && yLimitedAll;				
		}
		return false;
    }
}
