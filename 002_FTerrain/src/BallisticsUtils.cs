/*
 * Solves projectile problems under Unity's global gravity. ComputeToss finds the two flight times,
 * and their launch directions, that carry a shot of fixed muzzle speed from start to end.
 * ComputeBallistic follows a given direction until the shot returns to launch height, and the
 * intercept methods predict where a moving target will be met. Both arc methods stand in two line
 * segments through a computed apex point for the curve and linecast them against a layer mask. The
 * remaining helpers combine per-tick drag decay with gravity, and InterceptPositionETA iterates
 * that to refine a per-axis time of arrival.
 */
using UnityEngine;

public class BallisticsUtils
{
	public struct TossInfo
	{
		public bool outOfRange;
		public float shortestFlyTime;
		public float longestFlyTime;
		public Vector3 shortestPathDir;
		public Vector3 longestPathDir; 
		public bool shortPathLineCastHit;
		public bool longPathLineCastHit;
	}
	
	public struct BallisticInfo
	{
		public bool lineCastHit;
		public float timeOfFlight;
		public Vector3 apex;
		public Vector3 landPoint;
	}

	public static TossInfo ComputeToss(Vector3 start, Vector3 end, float Sm, bool rayCheck, bool outOfRangeCheck, LayerMask occludersLayerMask)
	{
		TossInfo result= new TossInfo();
		float shortestTime;
		float longestTime;
		Vector3 d;			// fundamental toss vector
		float d2;			// ... and its squared magnitude
		float Sm2;			// Squared muzzle speed
		float ds;			// Scalar product of d and gravity
		float a;			// 0.5 * squared magnitude of gravity
		float b;			// Sed of relevant discriminant terms
		float disc;			// Squared discriminant
		float e;			// Shared exponent term
		Vector3 apex= Vector3.zero;
		
		
		Vector3 g= Physics.gravity;
		float g2= g.sqrMagnitude;
		
		// Requiring |d − ½·g·t²| = Sm·t gives a quadratic in t², (g²/4)t⁴ − (d·g + Sm²)t² + d² =
		// 0, whose discriminant (over 4) is b² − g²·d² below.
		d= end-start;
		d2= d.sqrMagnitude;
		Sm2= Sm*Sm;
		ds= Vector3.Dot(g,d);
		
		b= (ds + Sm2);
		disc= (b*b - g2*d2);
		
		// A negative discriminant means no flight time reaches end at this muzzle speed. With
		// outOfRangeCheck the raw, unnormalised d is returned as both directions with zero times;
		// otherwise the discriminant is clamped so both roots collapse to one time.
		if (disc < 0.0f) {
			if (outOfRangeCheck) {
				result.shortestPathDir= d;
				result.longestPathDir= d;
				result.outOfRange= true;
				return result;
			} else {
				disc = 0.0f;
			}
		}

		a= 2.0f*g2;
		e= Mathf.Sqrt(disc);

		// Each line computes t = sqrt(2(b ± e)/g²). The b + e root is the larger time, so the
		// Min/Max calls below put the values into the right fields.
		shortestTime= 2.0f*Mathf.Sqrt((b + e) / a);
		longestTime= 2.0f*Mathf.Sqrt((b - e) / a);

		if (disc == 0.0f) {
				if (longestTime < 0) {
					longestTime = shortestTime;
				} else if (shortestTime < 0) {
					shortestTime = longestTime;
				}
		}
			
		result.shortestFlyTime= Mathf.Min(shortestTime, longestTime);
		result.longestFlyTime= Mathf.Max(shortestTime, longestTime);
		// Launch velocity is (d − ½·g·t²)/t; dividing by Sm gives a unit-length direction when t
		// is an exact root.
		result.shortestPathDir= (2.0f*d - g* (result.shortestFlyTime* result.shortestFlyTime)) / (2f* Sm* result.shortestFlyTime);
		result.longestPathDir= (2.0f*d - g* (result.longestFlyTime* result.longestFlyTime)) / (2f* Sm* result.longestFlyTime);
		
		bool wasRayHit= false;
		// This is start + v0·t/2, where the launch tangent meets the arrival tangent. The two
		// segments start→apex→end therefore enclose the parabola rather than cut through it.
		apex= start+ (2.0f* d- g* (result.shortestFlyTime* result.shortestFlyTime))* 0.25f;
		// The linecasts run even when rayCheck is false, but the hit flags are only set true when
		// rayCheck is on.
		wasRayHit= AdvancedRayCheck(start, apex, end, occludersLayerMask.value);
		if (rayCheck && wasRayHit)
		{
			result.shortPathLineCastHit= true;
		}
		else
		{
			result.shortPathLineCastHit= false;
		}
		
		apex= start+ (2.0f* d- g* (result.longestFlyTime* result.longestFlyTime))* 0.25f;
		wasRayHit= AdvancedRayCheck(start, apex, end, occludersLayerMask.value);
		if (rayCheck && wasRayHit)
		{
			result.longPathLineCastHit= true;
		}
		else
		{
			result.longPathLineCastHit= false;
		}
		
		return result;
	}

	protected static bool AdvancedRayCheck(Vector3 start, Vector3 apex, Vector3 end, int layerMask)
	{
		// The || stops after the first segment if it already hits.
		return (Physics.Linecast (start, apex, layerMask) || Physics.Linecast (apex, end, layerMask));
	}

	public static BallisticInfo ComputeBallistic(Vector3 start, Vector3 dir, float Sm, bool rayCheck, LayerMask occludersLayerMask)
	{
		BallisticInfo result= new BallisticInfo();
		
		Vector3 g= Physics.gravity;
		Vector3 v= dir * Sm;
		Vector3 end;
		
		// This is the time to come back to the launch height, using only the y components. For
		// example, v.y = 10 and g.y = −9.81 give t ≈ 2.04 s.
		float t= -2f * v.y / g.y;
		end= start + v * t + 0.5f * t * t * g;
		
		result.apex= start+ (2.0f* (end- start)- g* (t* t))* 0.25f;
		RaycastHit rHit;
		// Because of the short-circuit, rHit comes from whichever segment hit first. landPoint is
		// then a point on the two-segment outline, not on the true arc.
		if (rayCheck && (Physics.Linecast (start, result.apex, out rHit, occludersLayerMask.value) || Physics.Linecast (result.apex, end, out rHit, occludersLayerMask.value)))
		{
			result.lineCastHit= true;
			result.landPoint= rHit.point;
		}
		else
		{
			result.lineCastHit= false;
			result.landPoint= end;
		}
		return result;
	}

	/// <summary>
	/// Impulse rule: applying force for deltaTime changes velocity by F·Δt/m.
	/// </summary>
	public static Vector3 InstantVelocity(Vector3 force, float mass, float deltaTime)
	{
		return (force * deltaTime) / mass; 
	}

	public static float InstantVelocity(float force, float mass, float deltaTime)
	{
		return (force * deltaTime) / mass;
	}
	
	public static float BulletFinalVelocity(float startVelocity, float gravity, float drag, float deltaTime, float time)
	{
		// The drag factor (1 − Δt·drag) is applied once per tick for time/Δt ticks, and
		// gravity·time is added without drag. For example, Δt = 0.02, drag = 0.5 and time = 1 give
		// 0.99^50 ≈ 0.605 of the start velocity.
		return startVelocity * Mathf.Pow(1.0f - deltaTime*drag, time/deltaTime) + gravity * time;
	}
	
	public static Vector3 BulletFinalVelocity(Vector3 startVelocity, Vector3 gravity, float drag, float deltaTime, float time)
	{
		return startVelocity * Mathf.Pow(1.0f - deltaTime*drag, time/deltaTime) + gravity * time;
	}
	
	public static Vector3 BulletFinalVelocity(Vector3 startVelocity, Vector3 gravity, Vector3 drag, Vector3 deltaTime, Vector3 time)
	{
		// Per-axis form: each component has its own drag, tick length and time.
		return V3Mul(startVelocity, V3Pow(new Vector3(1f, 1f, 1f) - V3Mul(deltaTime, drag), V3Div(time,deltaTime))) + V3Mul(gravity, time);
	}

	public static Vector3 FirstOrderIntercept(Vector3 shooterPosition, Vector3 targetPosition, Vector3 shooterVelocity, Vector3 targetVelocity, float shotSpeed)
	{
		// Positions and velocities are made relative to the shooter. The aim point is the target
		// advanced by relative velocity times the intercept time, so a time of 0 aims at the
		// current position.
		Vector3 targetRelativePosition= targetPosition- shooterPosition;
		Vector3 targetRelativeVelocity= targetVelocity- shooterVelocity;
		float t= FirstOrderInterceptTime(shotSpeed, targetRelativePosition, targetRelativeVelocity);
		return targetPosition+ t* targetRelativeVelocity;
	}

	/// <summary>
	/// Solves |P + V·t| = s·t, which expands to (V² − s²)t² + 2(V·P)t + P² = 0, and returns the
	/// earliest non-negative root, or 0 when there is none.
	/// </summary>
	public static float FirstOrderInterceptTime(float shotSpeed, Vector3 targetRelativePosition, Vector3 targetRelativeVelocity )
	{
		float velocitySquared= targetRelativeVelocity.sqrMagnitude;
		if (velocitySquared <= float.Epsilon) return 0.0f;
		
		float a= velocitySquared - shotSpeed * shotSpeed;
		
		// Handle similar velocities
		if (Mathf.Abs(a) <= float.Epsilon)
		{
			// With equal speeds the equation is linear, b·t + c = 0. A target moving away gives a
			// negative t, which is clamped to 0.
			float t= -targetRelativePosition.sqrMagnitude / (2.0f * Vector3.Dot (targetRelativeVelocity, targetRelativePosition));
			return Mathf.Max (t, 0.0f);
		}
		
		float b= 2.0f * Vector3.Dot (targetRelativeVelocity, targetRelativePosition);
		float c= targetRelativePosition.sqrMagnitude;
		
		float determinant= b * b - 4f * a * c;
		if (determinant > 0.0f)
		{
			float t1 = (-b + Mathf.Sqrt (determinant)) / (2f * a);
			float t2 = (-b - Mathf.Sqrt (determinant)) / (2f * a);
			// This keeps the smallest positive root; if neither root is positive, Max with 0
			// returns 0.
			if (t1 > 0.0f) {
				if (t2 > 0.0f)
				{
					return Mathf.Min (t1, t2);
				}
				else
				{
					return t1;
				}
			}
			else
			{
				return Mathf.Max (t2, 0.0f);
			}
		}
		else if (determinant < 0.0f)
		{
			// With no real root the shot can never catch the target, and 0 is returned.
			return 0.0f;
		}
		else
		{
			return Mathf.Max (-b / (2.0f * a), 0.0f);
		}
	}

	/// <summary>
	/// These componentwise helpers serve the per-axis drag and ETA code; a zero divisor component
	/// yields infinity in that axis.
	/// </summary>
	private static Vector3 V3Div (Vector3 lhs, Vector3 rhs) {
		return new Vector3 (lhs.x / rhs.x, lhs.y / rhs.y, lhs.z / rhs.z);
	}
	
	private static Vector3 V3Mul (Vector3 lhs, Vector3 rhs) {
		return new Vector3 (lhs.x * rhs.x, lhs.y * rhs.y, lhs.z * rhs.z);
	}

	private static Vector3 V3Pow (Vector3 lhs, Vector3 rhs) {
		return new Vector3 (Mathf.Pow (lhs.x, rhs.x), Mathf.Pow (lhs.y, rhs.y), Mathf.Pow (lhs.z, rhs.z));
	}

	private static Vector3 V3Pow (Vector3 lhs, float rhs) {
		return new Vector3 (Mathf.Pow (lhs.x, rhs), Mathf.Pow (lhs.y, rhs), Mathf.Pow (lhs.z, rhs));
	}

	private static void IntegrateETAAndBulletSpeed (Vector3 toTarget, Vector3 gravity, Vector3 bulletDrag, Vector3 deltaTime, ref Vector3 eta, ref Vector3 bulletSpeed) {
		// Speed is a fixed blend (weights sum to 1) of the current speed and the drag-and-gravity
		// speed after eta seconds. eta is then the per-axis distance divided by that speed.
		bulletSpeed = bulletSpeed*0.5417f + 0.4583f * BulletFinalVelocity (bulletSpeed, gravity, bulletDrag, deltaTime, eta);
		eta = V3Div(toTarget, bulletSpeed);
	}

	public static Vector3 InterceptPositionETA(
		Vector3 bulletStart, Vector3 targetPosition,
		Vector3 myVelocity, Vector3 targetVelocity,
		Vector3 bulletSpeed,
		Vector3 bulletDrag, Vector3 gravity) {

		// The physics tick length is used as the drag step on every axis.
		Vector3 deltaTime = new Vector3 (Time.fixedDeltaTime, Time.fixedDeltaTime, Time.fixedDeltaTime);

		Vector3 toTarget = targetPosition - bulletStart;

		// The first guess assumes constant bullet speed; five passes refine it. bulletSpeed is a
		// struct copy, so the caller's vector is not changed.
		Vector3 eta = V3Div (toTarget, bulletSpeed);

		for (int iteration=0; iteration<5; iteration++) {
			IntegrateETAAndBulletSpeed (toTarget, gravity, bulletDrag, deltaTime, ref eta, ref bulletSpeed);
		}

		return targetPosition + V3Mul (targetVelocity - myVelocity, eta);
	}
}
