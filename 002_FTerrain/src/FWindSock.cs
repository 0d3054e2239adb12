using UnityEngine;

/// <summary>
/// Defines an F wind sock.
/// </summary>
public class FWindSock : MonoBehaviour {
	/// <summary>
	/// The animation.
	/// </summary>
	public Animation animation;
	/// <summary>
	/// Th ename of the strength animation.
	/// </summary>
	public string strengthAnimationName;
	/// <summary>
	/// The strengh animation.
	/// </summary>
	private AnimationState strenghAnimation;
	/// <summary>
	/// The wind direction transform.
	/// </summary>
	public Transform windDirectionTransform;
	/// <summary>
	/// The get wind position transform.
	/// </summary>
	public Transform getWindPositionTransform;
	/// <summary>
	/// The current wind.
	/// </summary>
	public Vector3 currentWind;
	/// <summary>
	/// The current strength norm.
	/// </summary>
	private float currentStrengthNorm;
	/// <summary>
	/// The animation hash.
	/// </summary>
	private int animationHash;
	/// <summary>
	/// The max wind intensity.
	/// </summary>
	public float maxWindIntensity = 40f;
	/// <summary>
	/// True to is visible.
	/// </summary>
	public bool isVisible;
	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start()
	{
		// The sock's look is driven by scrubbing this clip, so it is made to blend at full weight
		// with speed zero.
		strenghAnimation = animation[strengthAnimationName];
		if(strenghAnimation != null)
		{
			animationHash = strenghAnimation.GetHashCode();
			strenghAnimation.blendMode = AnimationBlendMode.Blend;
			strenghAnimation.speed = 0f;
			strenghAnimation.weight = 1f;
			strenghAnimation.enabled = true;
		}
		else
		{
			Debug.LogError(string.Format("Wind Sock cannot find animation named '{0}'", strengthAnimationName));
			// Disabling stops Update, which would otherwise use the missing clip every frame.
			this.enabled = false;
		}
	}
	/// <summary>
	/// Update this instance.
	/// </summary>
	public void Update()
	{
		currentWind = WeatherController.GetWind(getWindPositionTransform.position);
		// Clamped to the maximum intensity first, so the result runs from 0 to 1; for wind 20 and
		// max 40 it is 0.5.
		currentStrengthNorm = Mathf.Clamp(currentWind.magnitude,0f,maxWindIntensity);
		currentStrengthNorm /= maxWindIntensity;

		// A max intensity of zero gives a division by zero; NaN or infinity then resets the clip
		// to its start.
		if(currentStrengthNorm != Mathf.Infinity && !float.IsNaN(currentStrengthNorm))
		{
			strenghAnimation.normalizedTime = currentStrengthNorm;
		}
		else
		{
			strenghAnimation.normalizedTime = 0f;
		}

		
		// The normalized vector is zero for no wind, so the sock keeps its last direction instead
		// of turning to a zero look.
		if(currentWind.normalized.sqrMagnitude < 0.1f)
		{
			return;
		}
		windDirectionTransform.rotation = Quaternion.LookRotation(currentWind.normalized, Vector3.up);
	}
}
