using UnityEngine;

/// <summary>
/// Defines an F scenario limits.
/// </summary>
public class FScenarioLimits : MonoBehaviour {
	/// <summary>
	/// The guardian eagle.
	/// </summary>
	public FEagleController guardianEagle;
	/// <summary>
	/// The message rate.
	/// </summary>
	public float messageRate = 1f;
	/// <summary>
	/// The custom message.
	/// </summary>
	public string customMessage;
	/// <summary>
	/// The next message time.
	/// </summary>
	private float nextMessageTime;
	/// <summary>
	/// True to pop up.
	/// </summary>
	public bool popUp;
	/// <summary>
	/// Th epop up title.
	/// </summary>
	public string popUp_title;
	/// <summary>
	/// The pop up description.
	/// </summary>
	public string popUp_description;
	/// <summary>
	/// True to use in app
	/// </summary>
	public bool useInApp;
	/// <summary>
	/// The in app title.
	/// </summary>
	public string inApp_title;
	/// <summary>
	/// The in app description.
	/// </summary>
	public string inApp_description;
	/// <summary>
	/// The in app.
	/// </summary>
	public FInAppItemHandler inApp;
	/// <summary>
	/// True to enter lock.
	/// </summary>
	private bool enterLock;
	/// <summary>
	/// True to player check.
	/// </summary>
	private bool playerCheck;
	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start()
	{
		if(inApp != null)
		{
			inApp.Setup();
		}
	}
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="other">Other.</param>
	public void OnTriggerEnter(Collider other)
	{
		// Reset on every event so a result from an earlier collider cannot carry over.
		playerCheck = false;
		if(other.attachedRigidbody != null)
		{
			VehicleController vC = other.attachedRigidbody.gameObject.GetComponent<VehicleController>();
			if(vC != null)
			{
				if(vC.player != null)
				{
					// Only the local player counts on entry, and god mode exempts them; exit does
					// not check god mode.
					if(vC.player.isLocal && !vC.player.godMode)
					{
						playerCheck = true;
					}
				}
			}
		}
		else
		{
			// Colliders without a rigidbody are ignored, so a vehicle only counts through the body
			// its colliders are attached to.
			return;
		}

		if(!playerCheck)
		{
			return;
		}

		if(guardianEagle != null)
		{
			// The eagle attacks the root of the entering object, which is the whole vehicle
			// hierarchy rather than the single collider.
			EagleAttack(other.gameObject.transform.root);
		} 
		else if(GameController.sceneGUIController != null)
		{
			GameController.sceneGUIController.PlayerOutOfScenario(null);
		}
		// Messages are throttled to one per messageRate seconds however often the trigger fires.
		if(Time.time > nextMessageTime)
		{
			nextMessageTime = Time.time + messageRate;
			if(popUp)
			{
				if(MainController.persistantGUI != null)
				{
					MainController.persistantGUI.ShowAcceptWindow(popUp_title,popUp_description);
				}
			}
			if(useInApp)
			{
				if(Time.time > GameController.purchasePopUpTimer_1)
				{
					if(GameController.gameMode != null)
					{
						if(!GameController.gameMode.gameEnded)
						{
							if(GameController.gameMode.gameStarted)
							{
								if(MainController.persistantGUI != null)
								{
									// The shared timer is set before the window opens, so every
									// limit volume waits 20 seconds before offering a purchase
									// again.
									GameController.purchasePopUpTimer_1 = Time.time + 20f;
									MainController.persistantGUI.ShowAcceptWindow(AcceptPurchase,inApp_title,inApp_description);
								}
							}
						}
					}
				}

			}
		}
		enterLock = true;
	}
	/// <summary>
	/// Accepts the purchase.
	/// </summary>
	/// <param name="vl">Vl.</param>
	public void AcceptPurchase(int vl)
	{
		// Any positive answer from the accept window counts as a yes; zero or negative does
		// nothing.
		if(vl > 0)
		{
			FInAppStore.instance.PurchaseItem(inApp);
		}
	}
	/// <summary>
	/// Raises the trigger exit event.
	/// </summary>
	/// <param name="other">Other.</param>
	public void OnTriggerExit(Collider other)
	{
		playerCheck = false;
		if(other.attachedRigidbody != null)
		{
			VehicleController vC = other.attachedRigidbody.gameObject.GetComponent<VehicleController>();
			if(vC != null)
			{
				if(vC.player != null)
				{
					if(vC.player.isLocal)
					{
						playerCheck = true;
					}
				}
			}
		}
		else
		{
			return;
		}

		if(!playerCheck)
		{
			return;
		}

		// With an eagle set, leaving the volume sends no back-in-scenario notice.
		if(guardianEagle != null)
		{
		}
		else if(GameController.sceneGUIController != null)
		{
			GameController.sceneGUIController.PlayerBackInScenario();
		}

		enterLock = false;
	}
	/// <summary>
	/// Eagles the attack.
	/// </summary>
	/// <param name="target">Target.</param>
	public void EagleAttack(Transform target)
	{
		guardianEagle.AttackTarget(target);
	}
}
