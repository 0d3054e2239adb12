using UnityEngine;

/// <summary>
/// Comic speech bubbles of the HUD (tutorial and mission messages): a timed or persistent bubble
/// with an optional author and sound, and an accept window that calls back when accepted.
/// </summary>
public class FGUIComicBubbleController : MonoBehaviour
{
	public dfControl bubble;
	public dfLabel messageLabel;
	public dfLabel authorLabel;

	public dfControl acceptWindow;
	public dfLabel acceptTitleLabel;
	public dfLabel acceptTextLabel;

	public bool bubbleVisible;
	public bool acceptWindowVisible;

	float hideTime;
	FDelegate onAccept;

	public void Start()
	{
		if(!bubbleVisible && bubble != null) bubble.IsVisible = false;
		if(!acceptWindowVisible && acceptWindow != null) acceptWindow.IsVisible = false;
	}

	/// <summary>
	/// A time of zero or less keeps the bubble until ForceHideBubble or the next bubble; soundClip is
	/// a GUI sound id.
	/// </summary>
	public void ShowBubble(string msg, string author = null, float time = -1f, string soundClip = null)
	{
		messageLabel.Text = msg;

		if(authorLabel != null)
		{
			authorLabel.Text = string.IsNullOrEmpty(author) ? string.Empty : author;
			authorLabel.IsVisible = !string.IsNullOrEmpty(author);
		}

		hideTime = time > 0f ? Time.time + time : -1f;

		bubbleVisible = true;
		bubble.IsVisible = true;

		if(!string.IsNullOrEmpty(soundClip))
		{
			GuiSoundController.PlayClip(soundClip);
		}
	}

	public void Update()
	{
		if(bubbleVisible && hideTime > 0f && Time.time >= hideTime)
		{
			ForceHideBubble();
		}
	}

	public void ForceHideBubble()
	{
		bubbleVisible = false;
		hideTime = -1f;
		if(bubble != null)
		{
			bubble.IsVisible = false;
		}
	}

	/// <summary>
	/// Hides the bubble and the accept window; a pending accept callback is dropped.
	/// </summary>
	public void ForceHideAll()
	{
		ForceHideBubble();
		HideAcceptWindow();
		onAccept = null;
	}

	public void ShowAcceptWindow(string title, string text, FDelegate callback)
	{
		onAccept = callback;

		acceptTitleLabel.Text = title;
		acceptTextLabel.Text = text;

		acceptWindowVisible = true;
		acceptWindow.IsVisible = true;
	}

	/// <summary>
	/// Accept button: closes the window, then calls the callback it was opened with.
	/// </summary>
	public void AcceptButton()
	{
		if(!acceptWindowVisible)
		{
			return;
		}

		HideAcceptWindow();

		FDelegate cb = onAccept;
		onAccept = null;
		if(cb != null)
		{
			cb();
		}
	}

	void HideAcceptWindow()
	{
		acceptWindowVisible = false;
		if(acceptWindow != null)
		{
			acceptWindow.IsVisible = false;
		}
	}
}
