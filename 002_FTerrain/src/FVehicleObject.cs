using UnityEngine;

/// <summary>
/// Base of every vehicle part. Setup registers the part with its VehicleController, which then
/// drives it through Toggle, CReset, SetupInput/DisableInput and its events (FX update, pre-physics
/// update, destroyed, at home, will destroy). The part reads the channel inputId of the vehicle's
/// player, unless a private channel was handed to it. RPCs go through the FNetView of the part.
/// </summary>
public class FVehicleObject : FNetBehaviour
{
	public VehicleController controller;
	
	public bool on = true;
	
	//Input
	public InputId inputId;
	public FInputChannel input;
	public bool inputActive;
	public bool privateInput;
	public bool registerInputDelegate;
	protected InputDelegate dg;
	
	//Pool
	public bool isPooled;
	public FPoolableBehaviour poolBehaviour;
	
	private bool eventsRegistered;
	private VehicleController eventsController;
	
	/// <summary>
	/// A part nobody set up finds the vehicle above it.
	/// </summary>
	public virtual void Start()
	{
		if(controller == null)
		{
			VehicleController cnt = GetComponentInParent<VehicleController>();
			if(cnt != null)
			{
				Setup(cnt);
			}
		}
	}
	
	/// <summary>
	/// May run more than once; registration with the controller and its events happens once per
	/// controller.
	/// </summary>
	public virtual void Setup(VehicleController cnt)
	{
		if(eventsRegistered && eventsController != cnt)
		{
			DeregisterEvents();
			if(eventsController != null)
			{
				eventsController.RemoveVehicleObj(this);
			}
		}
		
		controller = cnt;
		
		if(controller != null)
		{
			controller.AddVehicleObj(this);
		}
		
		RegisterEvents();
	}
	
	/// <summary>
	/// Marks the prototype of a pool, so that its instances are pooled too.
	/// </summary>
	public virtual void PrototypeSetup()
	{
		isPooled = true;
		poolBehaviour = GetComponent<FPoolableBehaviour>();
	}
	
	public virtual void CReset()
	{
	}
	
	public virtual void Toggle(bool st)
	{
		on = st;
	}
	
	public virtual void FxUpdate()
	{
	}
	
	public virtual void PrePhysicsUpdate()
	{
	}
	
	public virtual void VehicleDestroyed(FDamage dmg)
	{
	}
	
	protected virtual void VehicleAtHome(bool st)
	{
	}
	
	protected virtual void WillDestroyObject()
	{
	}
	
	protected virtual void OnDestroy()
	{
		ReleaseFromVehicle();
	}
	
	/// <summary>
	/// A pooled part is disabled instead of destroyed: once it is off its vehicle (back in the
	/// pool) it leaves the vehicle here.
	/// </summary>
	protected virtual void OnDisable()
	{
		if(isPooled && (controller == null || !transform.IsChildOf(controller.transform)))
		{
			ReleaseFromVehicle();
		}
	}
	
	private void ReleaseFromVehicle()
	{
		DeregisterEvents();
		
		if(input != null && dg != null)
		{
			input.RemoveDelegate(dg);
		}
		
		if(controller != null)
		{
			controller.RemoveVehicleObj(this);
		}
	}
	
	#region Events
	protected void RegisterEvents()
	{
		if(eventsRegistered)
		{
			return;
		}
		eventsController = controller;
		Internal_RegisterEvents();
		eventsRegistered = true;
	}
	
	protected void DeregisterEvents()
	{
		if(!eventsRegistered)
		{
			return;
		}
		Internal_DeregisterEvents();
		eventsRegistered = false;
		eventsController = null;
	}
	
	protected virtual void Internal_RegisterEvents()
	{
		if(eventsController != null)
		{
			eventsController.onFxUpdate += FxUpdate;
			eventsController.onPrePhysicsUpdate += PrePhysicsUpdate;
			eventsController.onVehicleDestroyed += OnVehicleDestroyed;
			eventsController.onVehicleAtHome += VehicleAtHome;
			eventsController.onWillDestroyObject += WillDestroyObject;
		}
	}
	
	protected virtual void Internal_DeregisterEvents()
	{
		if(eventsController != null)
		{
			eventsController.onFxUpdate -= FxUpdate;
			eventsController.onPrePhysicsUpdate -= PrePhysicsUpdate;
			eventsController.onVehicleDestroyed -= OnVehicleDestroyed;
			eventsController.onVehicleAtHome -= VehicleAtHome;
			eventsController.onWillDestroyObject -= WillDestroyObject;
		}
	}
	
	private void OnVehicleDestroyed(VehicleController vc, FDamage dmg)
	{
		VehicleDestroyed(dmg);
	}
	#endregion
	
	#region Input
	/// <summary>
	/// Takes the player's channel inputId, unless a private channel was set. With
	/// registerInputDelegate the channel calls OnInput on every change.
	/// </summary>
	public virtual void SetupInput()
	{
		if(!privateInput)
		{
			FInputChannel ch = null;
			
			if(controller != null && controller.player != null)
			{
				ch = controller.player.GetInput(inputId);
			}
			
			if(ch != input && input != null && dg != null)
			{
				input.RemoveDelegate(dg);
			}
			
			input = ch;
		}
		
		if(input == null)
		{
			inputActive = false;
			return;
		}
		
		if(registerInputDelegate)
		{
			if(dg == null)
			{
				dg = new InputDelegate(OnInput);
			}
			input.RemoveDelegate(dg);
			input.RegisterDelegate(dg);
		}
		
		inputActive = true;
	}
	
	/// <summary>
	/// Sets the channel id and, once the vehicle has a player, reads that channel.
	/// </summary>
	public void SetInput(InputId iId)
	{
		inputId = iId;
		
		if(!privateInput && controller != null && controller.player != null)
		{
			SetupInput();
		}
	}
	
	/// <summary>
	/// The part reads ch (e.g. a stabilizer output) instead of the player's channel from now on.
	/// </summary>
	public virtual void SetPrivateInput(FInputChannel ch)
	{
		if(input != null && dg != null)
		{
			input.RemoveDelegate(dg);
		}
		
		privateInput = true;
		input = ch;
		
		SetupInput();
	}
	
	public virtual void DisableInput()
	{
		inputActive = false;
		
		if(input != null && dg != null)
		{
			input.RemoveDelegate(dg);
		}
	}
	
	/// <summary>
	/// Called by the input channel when registerInputDelegate is set. Reliable channels are sent on
	/// to the other peers.
	/// </summary>
	public virtual void OnInput(float vl)
	{
		if(input != null && input.syncType == FInputSyncType.Reliable)
		{
			SendReliableInputOverNetwork(vl);
		}
	}
	
	/// <summary>
	/// The owner of the player sends the value as the player's Input event, which sets the same
	/// channel on the other peers. Weapons override this, their shots travel instead.
	/// </summary>
	protected virtual void SendReliableInputOverNetwork(float vl)
	{
		if(controller == null || controller.player == null)
		{
			return;
		}
		
		FPlayer pl = controller.player;
		
		if(pl.netView != null && pl.isNetworkLocal)
		{
			pl.netView.Event((int)FPlayerEvent.Input, new FNetInput(inputId, vl));
		}
	}
	#endregion
}
