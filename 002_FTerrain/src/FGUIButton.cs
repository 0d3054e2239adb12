/*
 * Turns clicks and touches on a dfButton into game actions: either plays a sound and sends its
 * object messages, or, for input buttons, drives an input channel's value. ButtonPress rate-limits
 * presses against real time, then Communicate does the work. With advancedMouseUpDownHandling the
 * action starts on mouse down rather than click; input buttons set their channel to 1 on down and
 * 0 on up, while other buttons repeat ButtonPress each frame while held. Awake finds the button
 * and label and applies a shared visual prototype, and Start binds the input channel unless
 * externalSetup is set.
 */
using UnityEngine;
using System.Collections;

public class FGUIButton : MonoBehaviour
{
	public FGameGUIController controller;

	public float pressRate = 0.3f;
	public float inputTime = 0.2f;

	public FGeneralObjMessage message;

	public FGeneralObjMessageHandler otherMessages;

	private float endTime;

	public bool pressed;

	public bool advancedMouseUpDownHandling;

	public bool isInputButton;
	public bool externalSetup;

	public InputId inputId;

	public FInputChannel input;

	public string soundId;

	public bool platformDependant;
	public RuntimePlatform[] showOnPlatforms;

	public FGUIButtonPrototypeType prototype;

	public dfLabel label;
	public dfButton button;



	private string _Text;

	public string Text
	{ 
		get{ return _Text; }
		// Keeps a cached copy and mirrors it to the label when there is one; Awake seeds the cache
		// from the label's text.
		set
		{ 
			_Text = value;
			if(label != null)
			{
				label.Text = _Text;
			}
		}
	}


	private bool dfEventsRegistered;

	


	/// <summary>
	/// Goes through the FGUIButton when it has a label, so the cached Text stays in sync; otherwise
	/// it writes the dfButton text directly.
	/// </summary>
	public static void SetText(dfButton dfButton, string newText)
	{
		if(dfButton == null)
		{
			Debug.LogError("FGUIButton SetText() with dfButton NULL");
			return;
		}

		FGUIButton fButton = dfButton.GetComponent<FGUIButton>();

		if(fButton != null && fButton.label != null)
		{
			fButton.Text = newText;
		}
		else
		{
			dfButton.Text = newText;
		}
	}

	/// <summary>
	/// The cached text is null until Awake finds a label, in which case the dfButton's own text is
	/// returned instead.
	/// </summary>
	public static string GetText(dfButton dfButton)
	{
		if(dfButton == null)
		{
			Debug.LogError("FGUIButton GetText() with dfButton NULL");
			return string.Empty;
		}
		
		FGUIButton fButton = dfButton.GetComponent<FGUIButton>();
		
		if(fButton != null && fButton.Text != null)
		{
			return fButton.Text;
		}
		else
		{
			return dfButton.Text;
		}
	}

	public void SetController(FGameGUIController cnt)
	{
		controller = cnt;
	}

	/// <summary>
	/// A null or empty platform list means visible on every platform; otherwise the current
	/// platform must be in the list.
	/// </summary>
	public bool CheckPlatform()
	{
		if(showOnPlatforms == null || showOnPlatforms.Length == 0)
		{
			return true;
		}
		else
		{
			for(int i = 0; i < showOnPlatforms.Length; i++)
			{
				if(showOnPlatforms[i] == MainController.actualPlatform)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void InputSetup()
	{
		if(MainController.inputController != null)
		{
			input = MainController.inputController.GetInput(inputId);
		}
	}

	public void OnEnable()
	{
		if(platformDependant)
		{
			// Checking on enable as well as in Start hides the button again each time it is
			// re-enabled on the wrong platform.
			gameObject.SetActive(CheckPlatform());
		}

		if(message != null)
		{
			message.Setup();
		}
	}

	public void OnDestroy()
	{
		DeRegisterDfEvents();
	}

	public virtual void Awake()
	{
		button = gameObject.GetComponent<dfButton>();
		
		// The dfEventsRegistered flag keeps repeated calls from subscribing the handlers twice.
		RegisterDfEvents();
	

		if(prototype != FGUIButtonPrototypeType.None)
		{
			FGUIButtonPrototypeInfo info = null;

			if(MainController.persistantGUI == null)
			{
				Debug.LogWarning("MainController.persistantGUI IS NULL");
			}
			else
			{
				info = MainController.persistantGUI.GeButtonPrototype(prototype);
			}

			if(info != null)
			{
				ApplyPrototype(info);
			}
		}


		// An explicitly assigned label takes precedence over the first dfLabel found among the
		// children.
		if(label == null)
		{
			label = GetComponentInChildren<dfLabel>();
		}

		if(label != null)
		{
			_Text = label.Text;
		}

		if(otherMessages != null)
		{
			otherMessages.Setup();
		}
	}


	public void ApplyPrototype(FGUIButtonPrototypeInfo prt)
	{
		dfButton df = GetComponent<dfButton>();

		if(df != null)
		{
			// A zero size or an empty sprite name in the prototype keeps the button's own value.
			if(prt.size != Vector2.zero)
			{
				df.Size = prt.size;			
			}

			if(prt.normalSprite != null && prt.normalSprite.Length > 0)
			{
				df.BackgroundSprite = prt.normalSprite;
			}

			if(prt.pressedSprite != null && prt.pressedSprite.Length > 0)
			{
				df.PressedSprite = prt.pressedSprite;
			}
		
			// Unlike the sprites, an empty sound id still overrides, which leaves the button
			// silent because Communicate skips empty ids.
			if(prt.soundId != null)
			{
				soundId = prt.soundId;
			}
		}
	}


	public void SetMessageValue(float vl)
	{
		message.commValue = vl;
		message.messageType = FGeneralObjMessageType.Value;
	}

	public virtual void Start()
	{
		if(externalSetup)
		{
			return;
		}

		if(isInputButton)
		{
			InputSetup();
		}	

		if(platformDependant)
		{
			gameObject.SetActive(CheckPlatform());
		}
	}

	public void SetMessage(FGeneralObjMessage msg)
	{
		message = msg;
	}

	//---------- DEFAULT DF EVENTS ------------------

	private void RegisterDfEvents()
	{
		if(dfEventsRegistered)
		{
			return;
		}

		if(button != null)
		{
			button.MouseDown += MouseDown;
			button.MouseUp += MouseUp;

			dfEventsRegistered = true;
		}
	}

	private void DeRegisterDfEvents()
	{
		if(!dfEventsRegistered)
		{
			return;
		}

		if(button != null)
		{
			button.MouseDown -= MouseDown;
			button.MouseUp -= MouseUp;

			dfEventsRegistered = false;
		}	
	}

	public void MouseDown(dfControl cnt, dfMouseEventArgs args)
	{
		// Repeated downs are ignored until MouseUp clears pressed.
		if(pressed)
		{
			return;
		}

		pressed = true;

		// Input buttons act at once and release on MouseUp; other buttons repeat through the
		// coroutine while held. Without advanced handling nothing happens here and OnClick
		// triggers the press.
		if(isInputButton && advancedMouseUpDownHandling)
		{
			ButtonPress();
		}
		else if(advancedMouseUpDownHandling)
		{
			StartCoroutine(MouseDownCoroutine());
		}
	}

	/// <summary>
	/// ButtonPress runs every frame while held, and its cooldown turns that into one action per
	/// pressRate, e.g. 0.3 s gives about three actions per second of holding.
	/// </summary>
	public IEnumerator MouseDownCoroutine()
	{
		ButtonPress();

		while(pressed)
		{
			yield return null;
			ButtonPress();
		}

		yield break;
	}

	public void MouseUp(dfControl cnt, dfMouseEventArgs args)
	{
		pressed = false;

		if(advancedMouseUpDownHandling)
		{
			AdvancedMouseUpDownHandling_Up();
		}
	}

	public virtual void OnClick()
	{
		if(!advancedMouseUpDownHandling)
		{
			ButtonPress();
		}
	}

	public virtual void FingerEnd()
	{
		ButtonPress();
	}

	public virtual void ButtonPress()
	{
		// A press at t=10.0 with pressRate 0.3 sets endTime to 10.3, so a press at 10.2 is dropped
		// and one at 10.31 goes through.
		if(endTime > Time.realtimeSinceStartup)
			return;

		endTime = Time.realtimeSinceStartup + pressRate;

		Communicate();
	}


	public virtual void Communicate()
	{
		if(soundId != null && soundId.Length > 0)
		{
			GuiSoundController.PlayClip(soundId);
		}

		// Input buttons stop here and never send the object messages; clearing pressed lets the
		// next MouseDown be accepted.
		if(isInputButton)
		{
			pressed = false;

			if(advancedMouseUpDownHandling)
			{
				AdvancedMouseUpDownHandling_Down();
			}
			else
			{
				// Without advanced handling the channel is pulsed: 1 for inputTime seconds, then
				// 0.
				StartCoroutine(InputCommunicate());
			}
			return;
		}

		if(message != null)
		{
			message.Communicate();
		}

		if(otherMessages != null)
		{
			otherMessages.Communicate();
		}
	}

	public virtual void AdvancedMouseUpDownHandling_Down()
	{
		if(!isInputButton)
		{
			return;
		}

		// The release path resets the value to 0 even while a lock is active, so a value set to 1
		// is not left stuck.
		if(MainController.inputController.inputLock)
		{
			return;
		}

		// Player inputs are also blocked by the player-only lock.
		if(input.isPlayerInput && MainController.inputController.playerInputLock)
		{
			return;
		}


		input.SetValue(1f);
	}

	public virtual void AdvancedMouseUpDownHandling_Up()
	{
		if(!isInputButton)
		{
			return;
		}
		
		if(MainController.inputController.inputLock)
		{
			input.SetValue(0f);
			return;
		}
		
		if(input.isPlayerInput && MainController.inputController.playerInputLock)
		{
			input.SetValue(0f);
			return;
		}

		input.SetValue(0f);
	}

	/// <summary>
	/// If a lock is active when the press starts, the channel is not touched at all.
	/// </summary>
	public virtual IEnumerator InputCommunicate()
	{
		if(MainController.inputController.inputLock)
		{
			yield break;
		}

		if(input.isPlayerInput && MainController.inputController.playerInputLock)
		{
			yield break;
		}

		input.SetValue(1f);
		yield return StartCoroutine(FTools.FWaitForSeconds(inputTime));
		input.SetValue(0f);
	}

	public virtual void SetupMessage(FGeneralObjMessage msg)
	{
		message = msg;
	}
}
