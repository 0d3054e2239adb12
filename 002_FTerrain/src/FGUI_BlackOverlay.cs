using UnityEngine;
using System.Collections;

/// <summary>
/// Full-screen fade overlay (black or white). Show and Hide fade the control's opacity in the frame
/// loop; FastCrossFade fades in, holds and fades out. Real time is used, so fades run while paused.
/// </summary>
public class FGUI_BlackOverlay : MonoBehaviour
{
	public dfControl control;

	public float fadeTime = 0.3f;
	public float maxOpacity = 1f;

	float targetOpacity;
	float lastTime;
	bool fading;

	public void Awake()
	{
		if(control == null)
		{
			control = GetComponent<dfControl>();
		}
	}

	public void Show()
	{
		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		control.IsVisible = true;
		FadeTo(maxOpacity);
	}

	public void Hide()
	{
		FadeTo(0f);
	}

	void FadeTo(float op)
	{
		targetOpacity = op;
		lastTime = Time.realtimeSinceStartup;
		fading = true;
	}

	public void Update()
	{
		if(!fading)
		{
			return;
		}

		float now = Time.realtimeSinceStartup;
		float step = fadeTime > 0f ? maxOpacity * (now - lastTime) / fadeTime : maxOpacity;
		lastTime = now;

		control.Opacity = Mathf.MoveTowards(control.Opacity, targetOpacity, step);

		if(Mathf.Approximately(control.Opacity, targetOpacity))
		{
			control.Opacity = targetOpacity;
			fading = false;
			if(targetOpacity <= 0f)
			{
				control.IsVisible = false;
			}
		}
	}

	/// <summary>
	/// Fades in over half of time, stays covered for holdTime, then fades out over the other half.
	/// </summary>
	public IEnumerator FastCrossFade(float time, float holdTime)
	{
		fading = false;
		control.IsVisible = true;

		yield return StartFade(control.Opacity, maxOpacity, time * 0.5f);

		float endTime = Time.realtimeSinceStartup + holdTime;
		while(Time.realtimeSinceStartup < endTime)
		{
			yield return null;
		}

		yield return StartFade(control.Opacity, 0f, time * 0.5f);

		control.IsVisible = false;
	}

	IEnumerator StartFade(float from, float to, float tm)
	{
		float startTime = Time.realtimeSinceStartup;
		float t = 0f;

		while(t < 1f)
		{
			t = tm > 0f ? (Time.realtimeSinceStartup - startTime) / tm : 1f;
			control.Opacity = Mathf.Lerp(from, to, t);
			if(t < 1f)
			{
				yield return null;
			}
		}
	}
}
