/*
 * On-screen console that mirrors FConsole messages into a dfLabel. Each incoming message is
 * matched to the first enabled settings entry for its type, which supplies colour, sound and
 * lifetime; messages with no such entry are dropped. Messages are stored with an expiry time and
 * rebuilt into one colour-tagged string, while a repeating MainConsoleUpdate removes expired ones,
 * trims the list toward maxMessages and hides the label once it is empty. With a scrollbar and
 * scroll panel set, a new message keeps the view at the bottom only if it was already near the
 * bottom.
 */
using UnityEngine;
using System.Collections.Generic;

public class FGUIConsoleBase : MonoBehaviour
{
	public int maxMessages = 10;
	public float mainUpdateRate = 0.5f;
	
	public TimeType timeSetting;

	public FGUIFConsoleMessageTypeSettings[] messageSettings; 
	
	public bool ignoreTimeOnAllMessages;
	
	public float messageLifeTime;
	
	protected float actualTime;



	protected bool changeCheck;

	
	public List<FGUIConsoleMessage> messages;
	
	public dfLabel textDisplay;
	
	public dfControl panelBackground;
	
	public Vector2 textDisplayPosition = Vector2.zero;
	
	public string consoleSound = "ConsoleSound";
	
	protected bool eventsRegistered;

	protected string completeString;

	protected bool txtShowStatus = false;




	public bool automaticScrollToBottom;

	public dfScrollbar scrollBar;

	public dfScrollPanel scrollPanel;

	int offset = 10;
	int realValue;
	bool scrollToBottom;

	[System.Serializable]
	public class FGUIFConsoleMessageTypeSettings
	{
		public bool disabled;
		
		public Color wantedColor = Color.white;

		public string sound;
		
		public FConsole.MessageType wantedType = FConsole.MessageType.General;
		
		public float lifeTime = 3f;

		public bool ignoreTime;

		public FGUIFConsoleMessageTypeSettings()
		{
			wantedColor = Color.white;
		}

		public string GetStringColor()
		{
			// Channels are scaled to 0–255, truncated and written as two hex digits, e.g. (1, 0.5,
			// 0) becomes #FF7F00.
			string colorString = string.Format("#{0:X2}{1:X2}{2:X2}",
			                           (int)(wantedColor.r * 255), (int)(wantedColor.g * 255), (int)(wantedColor.b * 255));
			return colorString;
		}
	}
	
	[System.Serializable]
	public class FGUIConsoleMessage
	{
		public string message;
		
		public float endTime;
		
		public bool ignoreTime;

		public FConsole.MessageType messageType;

		public dfLabel label;
		public bool busy;

		public dfTweenVector3 tween;

		public string string_color = "white";

		public FGUIConsoleMessage()
		{}
		
		public FGUIConsoleMessage(string msg, float lifeTime)
		{
			message = msg;
			endTime = Time.time +lifeTime;
			
		}

		public FGUIConsoleMessage(FGUIFConsoleMessageTypeSettings st, FConsole.ConsoleMessage cmsg, float tm)
		{
			string_color = st.GetStringColor();
			// Expiry is relative to the time passed in, which LogGUI takes from the console's
			// chosen clock, so lifetimes run in real or game time to match MainConsoleUpdate.
			endTime = tm + st.lifeTime;
			ignoreTime = st.ignoreTime;
			message = cmsg.message;
			messageType = cmsg.type;
		}
	}


	public enum TimeType
	{
		RealtimeSinceStartup,
		GameTime
	}


	#region STANDAR METHODS


	public virtual void Awake()
	{
		RegisterEvents();

		// Auto-scroll needs both scroll components, so it is switched off when either is missing.
		if(scrollBar == null || scrollPanel == null)
		{
			automaticScrollToBottom = false;
		}
	}
	
	public virtual void Start()
	{
		Setup();
		HideTextConsole();
	}
	
	public virtual void OnDestroy()
	{
		DeRegisterEvents();
		CancelInvoke("MainConsoleUpdate");
	}

	#endregion

	#region EVENT MANAGEMT

	protected virtual void RegisterEvents()
	{
		if(eventsRegistered)
		{
			return;
		}

		FConsole.onConsoleLog += LogBase;

		if(textDisplay != null)
		{
			textDisplay.SizeChanged += HandleSizeChanged;
		}

		eventsRegistered = true;
	}

	protected virtual void DeRegisterEvents()
	{
		if(!eventsRegistered)
		{
			return;
		}

		FConsole.onConsoleLog -= LogBase;

		if(textDisplay != null)
		{
			textDisplay.SizeChanged -= HandleSizeChanged;
		}

		eventsRegistered = false;
	}
	
	protected virtual void HandleSizeChanged (dfControl control, Vector2 value)
	{
	}

	#endregion


	protected virtual void LogBase(FConsole.ConsoleMessage msg)
	{
		for(int i = 0; i < messageSettings.Length; i++)
		{
			if(!messageSettings[i].disabled && messageSettings[i].wantedType == msg.type)
			{
				LogGUI(messageSettings[i], msg);
				return;
			}
		}
	}
	
	#region GUI UPDATE


	protected virtual void LogGUI(FGUIFConsoleMessageTypeSettings st, FConsole.ConsoleMessage msg)
	{
		scrollToBottom = false;

		if(automaticScrollToBottom)
		{
			// The view counts as at the bottom when its visible end is within offset units of
			// MaxValue; Value 180 plus ScrollSize 100 gives 280, inside 275–295 for MaxValue 285,
			// so the panel scrolls after adding.
			realValue = (int)(scrollBar.Value + scrollBar.ScrollSize);
			int scrollSizeSum = (int)scrollBar.MaxValue;

			if(realValue >= (scrollSizeSum - offset) &&
			   realValue <= (scrollSizeSum + offset))
			{
				scrollToBottom = true;
			}
		}

		// actualTime must be current here, because the new message's expiry is computed from it.
		UpdateTime();

		ShowTextConsole();

		
		// A per-type sound takes priority over the general consoleSound; with both empty nothing
		// plays.
		if(!string.IsNullOrEmpty(st.sound))
		{
			GuiSoundController.PlayClip(st.sound);
		}
		else if(!string.IsNullOrEmpty(consoleSound))
		{
			GuiSoundController.PlayClip(consoleSound);
		}

		messages.Add(new FGUIConsoleMessage(st, msg, actualTime));
		UpdateConsole();

		if(scrollToBottom)
		{
			scrollPanel.ScrollToBottom();
		}
	}
	
	
	protected virtual void UpdateTime()
	{
		switch(timeSetting)
		{
		case TimeType.RealtimeSinceStartup: actualTime = Time.realtimeSinceStartup;
			break;
			
		case TimeType.GameTime: actualTime = Time.time;
			break;
		}
	}


	protected virtual void ShowTextConsole()
	{
		textDisplay.IsVisible = true;
		txtShowStatus = false;
	}
	
	protected virtual void HideTextConsole()
	{
		textDisplay.IsVisible = false;
		txtShowStatus = false;
	}

	
	protected virtual void UpdateConsole(string cpS)
	{
		// Empty text leaves the label as it was, but the background is laid out again in every
		// case.
		if(cpS != null && cpS.Length > 0)
		{
			textDisplay.Text = cpS;
		}
		
		panelBackground.PerformLayout();

	}

	#endregion	
	#region LOGIC METHODS

	protected virtual void Setup()
	{
		messages = new List<FGUIConsoleMessage>();

		
		// Expiry is checked only every mainUpdateRate seconds, so a 3 s message with a 0.5 s rate
		// disappears between 3 and 3.5 s after it was logged.
		InvokeRepeating("MainConsoleUpdate", 0f, mainUpdateRate);
	}
	
	protected virtual void MainConsoleUpdate()
	{
		changeCheck = false;
		
		UpdateTime();
		
		for(int i = 0; i < messages.Count; i++)
		{
			// A message expires only if neither it nor the whole console ignores time; otherwise
			// an index below Count minus maxMessages marks one of the oldest surplus entries,
			// which is removed.
			if(messages[i] != null && messages[i].endTime < actualTime && !messages[i].ignoreTime && !ignoreTimeOnAllMessages)
			{
				messages.RemoveAt(i);
				changeCheck = true;
			}

			else if(i < (messages.Count - maxMessages))
			{
				messages.RemoveAt(i);
				changeCheck = true;
			}
		}
		
		if(changeCheck)
		{
			UpdateConsole();
		}

	}
	
	
	protected virtual void UpdateConsole()
	{
		
		completeString = string.Empty;
		
		for(int i = 0; i < messages.Count; i++)
		{
			if(messages[i] != null)
			{
				// Each line is wrapped in a dfGUI colour tag, e.g. [color #FF0000]- text[/color].
				completeString += "[color " + messages[i].string_color + "]- " + messages[i].message + "[/color]\n";
			}
		}
		
		// An empty list hides the label rather than showing an empty panel.
		if(messages.Count == 0)
		{
			HideTextConsole();
		}
		else
		{
			UpdateConsole(completeString);
			
			if(!txtShowStatus)
			{
				ShowTextConsole();
			}
		}
		
		UpdateGUI();
	}
	
	protected virtual void UpdateGUI()
	{
		if(textDisplay != null)
		{
			textDisplay.RelativePosition = textDisplayPosition;
		}
	}
	
	#endregion
	
	/// <summary>
	/// Clears only the list; the label keeps its old text until UpdateConsole next runs.
	/// </summary>
	public void ClearAll()
	{
		if(messages != null)
		{
			messages.Clear();
		}
	}
	
	
	public void ClearMessages(FConsole.MessageType tp)
	{
		if(messages != null)
		{
			// Going backwards keeps each removal from shifting entries that have not been checked
			// yet; the display is not refreshed here.
			for(int i = messages.Count - 1; i >= 0; i--)
			{
				if(messages[i].messageType == tp)
				{
					messages.RemoveAt(i);
				}
			}
		}
	}
}
