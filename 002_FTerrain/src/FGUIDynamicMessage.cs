/*
 * Shows a short coloured text message at a point on the GUI camera's viewport. DisplayMsg fills in
 * the label, colours and places it, then starts a coroutine. The coroutine holds the message for
 * the given time, fades it out, optionally moves it, and hides it after animOutTime.
 */
using UnityEngine;
using System.Collections;

public class FGUIDynamicMessage : MonoBehaviour 
{
	public string message;
	public dfLabel label;
	/// <summary>
	/// Set by DisplayMsg and cleared by AnimEnd, so it is true while a message is shown or
	/// animating.
	/// </summary>
	public bool busy;
	public dfTweenVector3 tween;
	public dfTweenFloat opacityTween;
	/// <summary>
	/// Seconds used for both tween lengths and for the wait before the label is hidden.
	/// </summary>
	public float animOutTime = 1f;

	private bool listenersRegistered = false;

	public void Awake()
	{
	}

	public void Start()
	{
		this.label.IsVisible = false;
		// Copies animOutTime into both tweens so they finish when AnimWaitAndStart's second wait
		// ends; call it again after changing animOutTime.
		this.UpdateTweensTime ();
	}
	
	public void OnDestroy()
	{
		this.DeRegisterListeners ();
	}

	private void RegisterListeners()
	{
		if (this.listenersRegistered) { return; }
		this.tween.TweenCompleted += AnimEnd;
		this.listenersRegistered = true;
	}

	private void DeRegisterListeners()
	{
		if (!this.listenersRegistered) { return; }
		this.tween.TweenCompleted -= AnimEnd;
		this.listenersRegistered = false;
	}

	public void UpdateTweensTime()
	{
		this.tween.Length = animOutTime;
		this.opacityTween.Length = animOutTime;
	}

	public void DisplayMsg(Vector3 viewportPos, string msg , Color32 color, float time, bool move)
	{
		this.label.Text = msg;
		this.busy = true;
		this.label.Opacity = 1f;
		this.label.Color = color;
		this.label.IsVisible = true;
		// viewportPos uses the GUI camera's 0..1 viewport space, so (0.5, 0.5) places the message
		// at the screen centre.
		this.transform.position = GameController.sceneGUIController.guiCamera.ViewportToWorldPoint(viewportPos);
		this.StartCoroutine(this.AnimWaitAndStart(time,move));
	}

	private IEnumerator AnimWaitAndStart(float time, bool move)
	{
		yield return this.StartCoroutine(FTools.FWaitForSeconds(time));
		if(move)
		{
			this.tween.Play ();
		}
		// The fade always plays, while the move tween plays only when move is true.
		this.opacityTween.Play ();
		yield return this.StartCoroutine(FTools.FWaitForSeconds(this.animOutTime));
		// Passes null because no tween triggered this end; it hides the label once the fade time
		// has passed.
		this.AnimEnd (null);
	}

	public void AnimEnd(dfTweenPlayableBase cnt)
	{
		this.busy = false;
		this.label.IsVisible = false;
	}

}
