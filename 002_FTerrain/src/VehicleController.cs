/*
 * Coordinates one physics vehicle. It gathers the rigidbody, engines, colliders and physics parts
 * in Awake, and MainSetup finishes setup after GameController.startStatus allows it. Each frame,
 * Update checks the throttle to turn the vehicle on or off and then runs engine and effect
 * updates. Each physics step, FixedUpdate caches rigidbody state and casts for ground height, then
 * runs the stabilizer, the arcade or realistic physics path and the engines. Collisions, shots and
 * repairs become FDamage values sent through ApplyDamage; the net view forwards them, and only the
 * network-local copy changes health, crashing the vehicle at zero. SetPlayer and the CReset
 * overloads rebuild inputs, GUI, layers and spawn placement around who is aboard and where home
 * is.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Most methods are virtual. Awake fills netView, this_rigidbody, this_transform and
/// collisionSoundHandler by component lookup when they are left unset in the inspector.
/// </summary>
public class VehicleController : MonoBehaviour {

	
	public FVehicleType type;
	/// <summary>
	/// Declared in this class, so every use of name inside it, such as the debug GUI label, reads
	/// this string and not the GameObject name.
	/// </summary>
	public string name;
	/// <summary>
	/// Written by EnableVehicle and DisableVehicle. MainSetup passes the inspector value to
	/// ToggleVehicle, and Update, FixedUpdate and ToggleVehicleOn all require it to be true.
	/// </summary>
	public bool active;
	
	public VehicleTurnOnMode vehicleTurnOnMode;
	/// <summary>
	/// UpDown turns on when the throttle goes above 0.2 and then drops below 0.05. Simple turns on
	/// when the throttle moves more than 0.05 from a sampled value. None turns on at once on the
	/// next check.
	/// </summary>
	public enum VehicleTurnOnMode {
		UpDown,
		Simple,
		None
	}
	
	/// <summary>
	/// Set and cleared together with active. TurnOnVehicle and TurnOffVehicle return early while it
	/// is false, which is why DisableVehicle turns the vehicle off before clearing it.
	/// </summary>
	private bool canTurnOn;
	/// <summary>
	/// True while the engines run. Collisions only count toward damage while it is set.
	/// </summary>
	private bool on;
	/// <summary>
	/// In CReset its localPosition is subtracted from the ground hit point, so this point, rather
	/// than the pivot, lands on the ground.
	/// </summary>
	public Transform spawnTransform;
	
	public FVehicleInfo vehicleInfo;
	
	//PlayerInfo
	public FPlayer player;

	//Graphics
	public FVehicleGraphics graphics;
	
	//Addons
	public FVehicleAddonController addonController;
	
	//PowerUP
	public FVehiclePowerUpHandler powerUpHandler;
	
	//CollisionSound
	public FCollisionSoundHandler collisionSoundHandler;
	
	//PHYSICS
	public BasicEngine[] engines;
	/// <summary>
	/// Overwritten in VehicleObjectsSetup by every FVehiclePhysicsObject found in the children, so
	/// an inspector assignment does not survive setup.
	/// </summary>
	public FVehiclePhysicsObject[] physics;
	
	//Center of Mass
	public bool udpateCenterOfMass;
	/// <summary>
	/// UpdateCenterOfMass copies its localPosition to the rigidbody. When udpateCenterOfMass is
	/// set, FixedUpdate repeats that copy every active step.
	/// </summary>
	public Transform centerOfMass;
	
	/// <summary>
	/// Starts as the rigidbody mass and changes only through AddMass and ResetTotalMass. It is
	/// never written back to the rigidbody here.
	/// </summary>
	public float totalMass;
	
	public FCameraTarget cameraInfos;
	
	//BatterySources
	public FBattery battery;
	
	//Wind
	public bool addWind;
	
	//Drags
	public bool useCustomDrags;
	
	//Rigidbody
	public Rigidbody this_rigidbody;
		
	//Transform
	public Transform this_transform;
			
	//NetView
	public FNetView netView;
		
	//Sounds
	public string enableVehicleAudioClip;
	public string disableVehicleAudioClip;
	
	//Stabilizer
	public FVehicleStabilizerBase stabilizer;
	
	//Ground check
	private LayerMask noCollisionDamageLayerMask;

	public float maxHealth = 100;
	/// <summary>
	/// Relative collision speed above which a contact that no vehicle collider claims deals damage
	/// equal to that speed.
	/// </summary>
	public float collisionThreshold = 5.0f;
	
	
	public LayerMask groundHeightLayerMask = 2048;
	/// <summary>
	/// Number of physics steps between ground raycasts. The counter starts at 0, so with a value of
	/// 3 the ray is cast on the 4th step and on every 4th step after that.
	/// </summary>
	public int groundHeightUpdateFreq = 3;
	public bool grounded = false;
	
	/// <summary>
	/// Multiplies only positive damage, so repairs keep their size. For example, a hit of 10 with a
	/// modifier of 1.5 removes 15 health.
	/// </summary>
	public float damageModifier = 1;
	
	//General arcade
	public bool arcadePhysics = false;
	/// <summary>
	/// Filled in Awake when the same GameObject has the component. Without it, arcade mode falls
	/// back to UpdatePhysicsParts.
	/// </summary>
	public VehicleArcadePhysics arcadePhysicsCnt;
	
	//Info states
	public bool updateGameGUI;
	public bool updateDebugGUI;
	
	[SerializeField]
	public FDebugGUITicket debugGUIDelegate;
	
	/// <summary>
	/// Sum of actualThrottle over the engines, rebuilt every physics step. For example, two engines
	/// at 0.5 and 1 give 1.5.
	/// </summary>
	public float actualEnginesPower;
		
	//Info driver vehicle
	public float arcadeModeEnginePowerMultiplier = 0.1f;
	public float arcadeModeLiftMultiplier = 0.5f;

	//Info
	public Vector3 startPosition;
	/// <summary>
	/// Set by CReset(FVehicleHome) and GoHome. CReset() uses it to choose a team spawn or a general
	/// spawn.
	/// </summary>
	public FVehicleHome home;
	
	//vehicleObjects
	public List<FVehicleObject> vehicleObjects;
	
	public FVehicleCollider[] vehicleColliders;
	/// <summary>
	/// Every collider in the children, triggers included. IgnoreCollider pairs outside colliders
	/// against these.
	/// </summary>
	public Collider[] allColliders;
		
	//Health
	public float actualHealth;
	/// <summary>
	/// Ratio actualHealth/maxHealth, kept between 0 and 1 by the clamping in DoApplyDamage. For
	/// example, 25 of 100 gives 0.25.
	/// </summary>
	public float normalizedHealth;	//Normalized health
	
	public FParticleEffect damageEffect;

	//Physics settup
	private bool settedUp = false;
	/// <summary>
	/// Guards the static event subscriptions, because both Awake and OnLevelWasLoaded call
	/// RegisterEvents.
	/// </summary>
	private bool eventsRegistered = false;

	private Vector3 r_inertiaTensor;
	private Quaternion r_inertiaTensor_rot;
	
	//Rigidbody info
	public Vector3 thisRigidbodyVelocity;
	public Vector3 thisRigidbodyAngularVelocity;
	public float thisRigidbodyVelocityMagnitude;
	public float thisRigidbodyAngularVelocityMagnitude;
	/// <summary>
	/// Speed relative to the wind. For example, moving 10 forward in a wind of 4 forward gives 6.
	/// </summary>
	public float thisRigidbodyAirSpeed;
	/// <summary>
	/// World height of the rigidbody. groundHeight is the ray distance to the ground below and
	/// keeps its last value when the ray misses.
	/// </summary>
	public float seaHeight;
	public float groundHeight;
	
	/// <summary>
	/// Mass captured in Awake. SetRealisticMode restores it when arcade mode ends.
	/// </summary>
	protected float realisticMass;
	
	public FVehicleGraphicEffects grEffects;
	
	public Action<FPlayer> onSetPlayer;
	public Action onPlayerLeft;
	public Action<bool> onVehicleToggle;
	public Action onFxUpdate;
	public Action onPhysicsUpdate;
	public Action onPrePhysicsUpdate;
	public Action onVehicleReset;
	
	public Vector3 windDragVector;
	private Vector3 localizedWind;
	
	public static float generalPhysicsArcadeMultiplier = 1f;
	
	/// <summary>
	/// With no net view, the server counts as the local owner and every other peer counts as
	/// remote.
	/// </summary>
	public bool isNetworkLocal
	{
		get
		{
			if(netView != null)
			{
				return netView.IsLocal;
			}
			else
			{
				return FNetwork.IsServer;
			}
		}
	}

	/// <summary>
	/// The order matters. The rigidbody must be resolved before ResetTotalMass and SetupEngines
	/// read it, and GatherColliders must build the array that VehicleCollidersSetup walks.
	/// </summary>
	public virtual void Awake()
	{	
		noCollisionDamageLayerMask = FLayerMask.GetMask(FLayerMaskType.NoCollisionDamage);
		
		// The local variable shadows the field. The field is only overwritten when a component is
		// found, so an inspector value is kept otherwise.
		VehicleArcadePhysics arcadePhysicsCnt = gameObject.GetComponent<VehicleArcadePhysics>();
		if(arcadePhysicsCnt != null)
		{	
			this.arcadePhysicsCnt = arcadePhysicsCnt;
		}
		
		RegisterEvents();
		
		//Net regs
		if (!netView) {
			netView = GetComponent<FNetView> ();
		}
		RegisterToNetView(netView);
		
		//Rigidbody
		if (!this_rigidbody) {
			// Reads the legacy rigidbody accessor. The inertia tensor is only recorded when the
			// rigidbody came from this lookup.
			this_rigidbody = rigidbody;
			r_inertiaTensor = this_rigidbody.inertiaTensor;
			r_inertiaTensor_rot = this_rigidbody.inertiaTensorRotation;
		}
		
		realisticMass = this_rigidbody.mass;
				
		if(this_rigidbody != null)
		{
			this_rigidbodyTransform = this_rigidbody.transform;
		}
		
		// With custom drags, Unity's built-in drag is zeroed so that ApplyDrag and
		// ApplyAngularDrag are the only drag acting.
		if (useCustomDrags) {
			this_rigidbody.drag = 0;
			this_rigidbody.angularDrag = 0;
		}
		
		ResetTotalMass();
		
		//Transform
		if (!this_transform) {
			this_transform = transform;
		}
		
		//Graphics
		if (graphics) {
			graphics.Setup(this);
		}
				
		GatherAndSetupObjects();
				
		VehicleObjectsSetup();
		
		//VehicleCollidersSetup
		GatherColliders();
		VehicleCollidersSetup();
		
		SetupEngines();
		
		//GUI
		DebugGUISetup();
		
		//Health
		ResetHealth();
		
		// Scene types not listed in the switch keep the Game mode.
		FObjectDisplayMode displayMode = FObjectDisplayMode.Game;
		
		switch(MainController.actualSceneType)
		{
		case FSceneType.GameScene:
			displayMode = FObjectDisplayMode.Game;
			break;
		case FSceneType.MainMenu:
			displayMode = FObjectDisplayMode.Display;
			break;
			
		}
		
		// Reaches every component on this GameObject that has a SetDisplayMode method. When none
		// does, nothing happens.
		gameObject.SendMessage("SetDisplayMode", displayMode, SendMessageOptions.DontRequireReceiver);
		
		if(!collisionSoundHandler)
		{
			collisionSoundHandler = transform.GetComponentInChildren<FCollisionSoundHandler>();
		}
	}
	
	/// <summary>
	/// Subscribes only in a game scene, and only once until DeRegisterEvents clears the flag.
	/// </summary>
	void RegisterEvents()
	{
		if(MainController.actualSceneType != FSceneType.GameScene || eventsRegistered)
		{
			return;
		}
		
		GameController.onGameModeStart += OnGameModeStart;
		
		MainController.onArcadeModeSet += HandleArcadeMode;
		
		eventsRegistered = true;
	}
	
	void DeRegisterEvents()
	{
		if(!eventsRegistered)
		{
			return;
		}
		
		GameController.onGameModeStart -= OnGameModeStart;
		
		MainController.onArcadeModeSet -= HandleArcadeMode;
		
		eventsRegistered = false;
	}
	
	/// <summary>
	/// Acts only on a real change, so switching modes and the onArcadePhysicsChange callback happen
	/// once per flip.
	/// </summary>
	protected virtual void HandleArcadeMode(bool st){
		
		if(arcadePhysics != st){
			
			arcadePhysics = st;
			
			if(st)
			{
				SetArcadeMode();
			}
			else
			{
				SetRealisticMode();
			}
			
			if(onArcadePhysicsChange != null)
			{
				onArcadePhysicsChange(st);
			}
		}
	}
	
	protected virtual void SetArcadeMode()
	{
		if(arcadePhysicsCnt != null)
		{
			arcadePhysicsCnt.Setup(this);
			arcadePhysicsCnt.Toggle(true);
		}
	}
	
	/// <summary>
	/// Turns the arcade controller off, restores the mass captured in Awake and reapplies the
	/// center of mass.
	/// </summary>
	protected virtual void SetRealisticMode()
	{
		if(arcadePhysicsCnt != null)
		{
			arcadePhysicsCnt.Toggle(false);
		}
		
		this_rigidbody.mass = realisticMass;
		
		UpdateCenterOfMass();
	}
	
	/// <summary>
	/// Wires inputs and GUI only when a player is aboard at game start.
	/// </summary>
	void OnGameModeStart()
	{
		if(player == null)
		{
			return;
		}
		
		SetupInputs();
		SetupGUI();
	}
	
	/// <summary>
	/// Clamped at zero. For example, a total of 50 with -80 added gives 0, not -30.
	/// </summary>
	public virtual void AddMass(float massToAdd)
	{
		totalMass = Mathf.Max(0, totalMass + massToAdd);
	}
	
	public virtual void ResetTotalMass()
	{
		totalMass = 0f;
		
		if(this_rigidbody != null)
		{
			totalMass = this_rigidbody.mass;
		}
	}
	
	public Action onWillDestroyObject;
	
	/// <summary>
	/// onWillDestroyObject fires first, while subscribers are still attached. After that, every
	/// delegate is cleared and global and player links to this vehicle are released.
	/// </summary>
	protected virtual void OnDestroy()
	{

		if(onWillDestroyObject != null){
			onWillDestroyObject();
		}
		this.onSetPlayer = null;
		this.onPlayerLeft = null;
		this.onVehicleToggle = null;
		this.onFxUpdate = null;
		this.onPhysicsUpdate = null;
		this.onPrePhysicsUpdate = null;
		this.onVehicleReset = null;
		this.onVehicleDestroyed = null;
		this.onVehicleHit = null;
		this.onWillDestroyObject = null;
		this.onArcadePhysicsChange = null;
		
		if(graphics != null)
		{
			graphics.COnDestroy();
		}
		
		// Clears the handler's current vehicle only when it points to this one, so another
		// vehicle's entry is left alone.
		if(MainController.vehicleHandler != null && MainController.vehicleHandler.actualPlayerVehicle == this){
			MainController.vehicleHandler.actualPlayerVehicle = null;
		}
		
		UnregisterFromNetView(netView);
		
		DeRegisterEvents();
		
		if(player != null && player.actualVehicle == this){
			player.AbandonVehicle();
		}
	}
	
	public virtual void GatherAndSetupObjects(){
		
		if(grEffects != null)
		{
			grEffects.VehicleControllerSetup(this);
		}
	}
	
	/// <summary>
	/// Vector from the graphics root to the rigidbody position. It is zero when no graphics object
	/// is assigned.
	/// </summary>
	public virtual Vector3 GetGraphicsOffset(){
		if(graphics != null){
			return this_rigidbody.position - graphics.transform.position;
		}
		else
		{
			return Vector3.zero;
		}
	}
	
	/// <summary>
	/// Keeps the non-null inspector entries of vehicleColliders. It then adds an FVehicleCollider
	/// for every non-trigger child collider that no kept entry claims through CheckCollider,
	/// reusing an existing component or adding and setting up a new one.
	/// </summary>
	public virtual void GatherColliders(){
		
		allColliders = GetComponentsInChildren<Collider>();
		
		List<FVehicleCollider> tmpVehicleColliders = new List<FVehicleCollider>();
		
		if(vehicleColliders != null)
		{
			for(int i = 0; i < vehicleColliders.Length; i++)
			{
				if(vehicleColliders[i] != null)
				{
					tmpVehicleColliders.Add(vehicleColliders[i]);
				}
			}
		}
		
		if(allColliders != null)
		{
			for (int i = 0; i < allColliders.Length; i++)
			{
				if (tmpVehicleColliders != null)
				{
					bool foundCollider = false;
					
					if(allColliders[i].isTrigger){
						continue;
					}
					
					// There is no break, so a collider stays matched once any entry claims it and
					// the rest of the entries are still checked.
					for (int j = 0; j < tmpVehicleColliders.Count; j++)
					{				
						if (tmpVehicleColliders[j] != null && tmpVehicleColliders[j].CheckCollider(allColliders[i]))
						{
							foundCollider = true;
						}
					}

					if (!foundCollider)
					{
						FVehicleCollider v_coll = allColliders[i].GetComponent<FVehicleCollider>();
																
						if (v_coll == null)
						{
							// A component added here is set up now and again by
							// VehicleCollidersSetup, which runs right after in Awake.
							v_coll = allColliders[i].gameObject.AddComponent<FVehicleCollider>();
							v_coll.Setup(this);
						}
						
						if (v_coll != null)
						{
							tmpVehicleColliders.Add(v_coll);
						}
						
					}
				}
			}
			
			Debug.Log("GatherColliders tmpVehicleColliders.Count = " + tmpVehicleColliders.Count, this);
			
			vehicleColliders = tmpVehicleColliders.ToArray();
		}
	}
	
	/// <summary>
	/// Only enabled colliders on active objects are paired, on both sides.
	/// </summary>
	public virtual void IgnoreCollider(Collider coll){

		if(allColliders != null && coll != null && coll.enabled && coll.gameObject.activeInHierarchy)
		{
		
			for(int i = 0; i < allColliders.Length; i++)
			{
				if(allColliders[i] != null && allColliders[i].enabled && allColliders[i].gameObject.activeInHierarchy)
				{
					Physics.IgnoreCollision(coll, allColliders[i]);
				}
			}
		}
		
	}
	
	/// <summary>
	/// Expects engines to be assigned. Null entries inside it are skipped. It uses the shared ei
	/// field as its loop index.
	/// </summary>
	public virtual void VehicleObjectsSetup(){
		
		//Setup engines
		for(ei = 0; ei < engines.Length; ei++)
		{
			if(engines[ei] != null)
			{
				engines[ei].Setup(this);
			}
		}
		
		physics = GetComponentsInChildren<FVehiclePhysicsObject>();
		
		for(int i = 0; i < physics.Length; i++)
		{
			physics[i].Setup(this);
		}
		
	}
	
	/// <summary>
	/// Sets up every entry. GatherColliders has already dropped null entries before this runs in
	/// Awake.
	/// </summary>
	public virtual void VehicleCollidersSetup(){
		
		if(vehicleColliders != null)
		{
			for (int i = 0; i < vehicleColliders.Length; i++)
			{
				vehicleColliders[i].Setup(this);
			}
		}
		
	}
	
	/// <summary>
	/// Creates the list on first use. Null objects and objects already in the list are ignored.
	/// </summary>
	public virtual void AddVehicleObj(FVehicleObject obj){
		
		if(vehicleObjects == null){
			vehicleObjects = new List<FVehicleObject>();
		}
		
		if(obj != null && !vehicleObjects.Contains(obj)){
			vehicleObjects.Add(obj);
		}
		
	}
	
	public virtual void RemoveVehicleObj(FVehicleObject obj){

		if(vehicleObjects == null){
			return;
		}
		
		vehicleObjects.Remove(obj);
		
	}
	
	public virtual void SetupGUI(){
		if(addonController != null){
			addonController.SetupGUI();
		}
	}
	
	/// <summary>
	/// Returns at once without a player. Otherwise inputs are wired in order: engines, addons, then
	/// vehicle objects.
	/// </summary>
	public virtual void SetupInputs()
	{
		
		if(player == null)
		{
			return;
		}
		//Engines
		for(ei = 0; ei < engines.Length; ei++)
		{
			if(engines[ei] != null)
			{
				engines[ei].SetupInput();
			}
		}
		
		if(addonController != null)
		{
			addonController.SetupInput();
		}
		
		//VehicleObjects
		if (vehicleObjects != null)
		{
			int i = 0;
			for (i = 0; i < vehicleObjects.Count; i++)
			{
				if (vehicleObjects[i] != null)
				{
					vehicleObjects[i].SetupInput();
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Has no player check, so it runs even after the player has been cleared, as NoPlayer needs.
	/// </summary>
	public virtual void DisableInputs()
	{
		//Engines
		for(ei = 0; ei < engines.Length; ei++)
		{
			if(engines[ei] != null)
			{
				engines[ei].DisableInput();
			}
		}
		
		//VehicleObjects
		if (vehicleObjects != null)
		{
			int i = 0;
			for (i = 0; i < vehicleObjects.Count; i++)
			{
				if (vehicleObjects[i] != null)
				{
					vehicleObjects[i].DisableInput();
				}
			}
		}
		
		if(addonController != null)
		{
			addonController.DisableInput();
		}
	}
	
	/// <summary>
	/// GameSceneSetup repeats the power source and stabilizer setup once the start status is
	/// reached, because the coroutine only starts here.
	/// </summary>
	public virtual void Start () {
		MainSetup();
		SetupPowerSources();
		if(stabilizer != null)
		{
			stabilizer.Setup(this_rigidbody, this);
		}
		if(arcadePhysicsCnt != null)
		{
			arcadePhysicsCnt.Setup(this);
		}
	}
	
	/// <summary>
	/// Repeats the full setup after a level load. RegisterEvents does nothing when already
	/// subscribed or outside a game scene.
	/// </summary>
	public virtual void OnLevelWasLoaded()
	{
		MainSetup();
		RegisterEvents();
	}
	
	/// <summary>
	/// settedUp becomes true only at the end. Until then FixedUpdate skips physics, and
	/// PlayerOnBoard runs this method itself.
	/// </summary>
	public virtual void MainSetup()
	{
		VehicleObjectsSetup();
		SetupEngines();
		DebugGUISetup();
		ResetHealth();
		
		switch(MainController.actualSceneType)
		{
		case FSceneType.GameScene:
			// The coroutine continues after this method returns, so startPosition and the drag
			// settings are applied some frames later.
			StartCoroutine(GameSceneSetup());
			break;
		case FSceneType.MainMenu:
			StartCoroutine(MenuSceneSetup());
			break;
		}
		
		if(powerUpHandler){
			powerUpHandler.Setup(this);
		}
		
		UpdateCenterOfMass();
		
		ToggleVehicle(active);
		
		settedUp = true;
	}
	
	public virtual void SetAddons(string[] resNames)
	{
		if(addonController != null)
		{
			addonController.SetAddons(resNames);
			addonController.ExternalSetup(this);
		}
	}
	
	/// <summary>
	/// Only waits for the start status and does nothing after it.
	/// </summary>
	public virtual IEnumerator MenuSceneSetup()
	{
		while(GameController.startStatus < 3)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Polls once per frame until GameController.startStatus reaches 3, then records startPosition
	/// for CReset() and repeats the drag, power and stabilizer setup.
	/// </summary>
	public virtual IEnumerator GameSceneSetup()
	{
		while(GameController.startStatus < 3)
		{
			yield return null;
		}
		
		startPosition = transform.position;
		
		if(useCustomDrags)
		{
			this_rigidbody.drag = 0;
			this_rigidbody.angularDrag = 0;
		}
		
		SetupPowerSources();
		
		if(stabilizer != null)
		{
			stabilizer.Setup(this_rigidbody, this);
		}
		
	}
	
	/// <summary>
	/// Only engines that are FElectricEngine get the battery. Other engine types are skipped.
	/// </summary>
	protected virtual void SetupPowerSources()
	{
		if(this.engines != null && this.engines.Length > 0)
		{
			for(int i = 0; i < engines.Length; i++)
			{
				FElectricEngine electricEngine = engines[i] as FElectricEngine;
				
				if(electricEngine != null)
				{
					electricEngine.BatterySetup(this.battery);
				}
			}
		}
	}
	
	/// <summary>
	/// A null home only logs and returns, leaving the vehicle where it is. A team id of 0 or more
	/// selects the team spawn.
	/// </summary>
	public virtual void CReset(FVehicleHome hm){
		
		if(hm == null)
		{
			Debug.Log("ERROR ERROR FvehicleController Reset but no FVehicleHome ....");
			return;
		}
		
		home = hm;
		
		if(player != null && player.inTeam_id >= 0){
			CReset(home.GetSpawnPosition(player.inTeam_id));
		}
		else{
			CReset(home.GetSpawnPosition());
		}
	}
	
	/// <summary>
	/// A null transform falls back to CReset(), which uses the stored home or startPosition.
	/// </summary>
	public virtual void CReset(Transform pos)
	{
		if(pos == null)
		{
			CReset();
		}
		else
		{
			CReset(pos.position, pos.rotation);
		}
	}
	
	/// <summary>
	/// Without a home, the rotation is set to identity and the vehicle returns to the position
	/// recorded by GameSceneSetup.
	/// </summary>
	public virtual void CReset()
	{
		
		if(Debug.isDebugBuild)
		{
			if(home == null)
			{
				Debug.Log("VehicleController Home == null");
			}
			else
			{
				Debug.Log("VehicleController Home = " + home.name);
			}
		}
		
		if(home == null){
			this_transform.rotation = Quaternion.identity;
			CReset(startPosition);
		}else if(player != null && player.inTeam_id >= 0){
			CReset(home.GetSpawnPosition(player.inTeam_id));
		}else{
			CReset(home.GetSpawnPosition());
		}
	}
	
	/// <summary>
	/// Runs only on non-local copies. The local copy that sent the RPC has already reset itself.
	/// </summary>
	void RemoteCReset(FNetRPC rpc)
	{
		if(!isNetworkLocal)
		{
			CReset();
		}
	}
	
	/// <summary>
	/// An omitted rotation arrives as default(Quaternion) and is replaced by identity. The network
	/// RPC and onVehicleReset come first, and health, engine multipliers, graphics, battery and
	/// vehicle objects are restored last.
	/// </summary>
	public virtual void CReset(Vector3 position, Quaternion rotation = default(Quaternion))
	{

		if(rotation == default(Quaternion))
		{
			rotation = Quaternion.identity;
		}
		
		//Send reset command to network
		if(isNetworkLocal && (netView != null))
		{
			// Remote copies reach this method through RemoteCReset, where isNetworkLocal is false,
			// so they do not send the RPC again.
			netView.RPC("RemoteCReset");
		}
		
		if(onVehicleReset != null)
		{
			onVehicleReset();
		}
		
		ResetWateredPhysics();
		
		ResetRigidbody();
		
		// ResetRigidbody has just called Sleep, so this check wakes the rigidbody again right
		// away.
		if(this_rigidbody.IsSleeping())
		{
			this_rigidbody.WakeUp();
		}
		
		// Has no effect unless canTurnOn and active are both set.
		ToggleVehicleOn(false);
		
		// The rigidbody is made non-kinematic for the raycast and then put back in its previous
		// state before the transform moves.
		bool oldIsKinematicState = false;
		
		if(this_rigidbody != null)
		{
			oldIsKinematicState = this_rigidbody.isKinematic;
			this_rigidbody.isKinematic = false;
		}
		
		if(spawnTransform != null)
		{
			RaycastHit hit = new RaycastHit();
			Vector3 newPos = position;
			// The ray starts 15 units above the target and reaches 1000 units down, so ground
			// slightly above the requested spot is still found.
			newPos.y += 15;
			
			Ray ray = new Ray(newPos, -Vector3.up);
			
			if(Physics.Raycast(ray, out hit, 1000f, groundHeightLayerMask))
			{
				// Worked example: a hit at y 10 with a spawnTransform local y of -1.5 gives a
				// position y of 11.5. The offset is subtracted without applying rotation.
				position = hit.point - spawnTransform.localPosition;
			}
			else if(Debug.isDebugBuild)
			{
				Debug.LogError("VehicleController CReset RAYCAST hit nothing..");
			}
		}
		else if(Debug.isDebugBuild)
		{
			Debug.LogError("VehicleController CReset RAYCAST no spawnTransform !!!!", this);
		}
		
		if(this_rigidbody != null)
		{
			this_rigidbody.isKinematic = oldIsKinematicState;
		}
		
		// Moves the Transform directly rather than calling a rigidbody move.
		transform.position = position;
		transform.rotation = rotation;
		
		ResetHealth();
		
		// A value of 1 clears any damage or power-up scaling left from before the reset.
		SetEnginesDamageMultiplier(1);
		
		SetEnginesPowerUpMultiplier(1);
		
		if(graphics != null)
		{
			graphics.CReset();
		}
		else
		{
			//Error
			Debug.LogError("Null graphics for vehicle", this.gameObject);
		}
		
		if(battery != null)
		{
			battery.CompleteRecharge();
		}
		
		ResetVehicleObjects();
	}

	public virtual void ResetRigidbody(){
		if (this_rigidbody != null)
		{
			this_rigidbody.Sleep();
			
			this_rigidbody.velocity = Vector3.zero;
			this_rigidbody.angularVelocity = Vector3.zero;
			
			// Reapplies the center of mass 0.01 s later through Invoke by method name, so that
			// method must keep its name.
			Invoke("UpdateCenterOfMass", 0.01f);
		}
	}
	
	/// <summary>
	/// Resets every non-null vehicle object and then the addons. ResetAddons resets only the
	/// addons.
	/// </summary>
	public virtual void ResetVehicleObjects()
	{
		if(vehicleObjects != null && vehicleObjects.Count > 0)
		{
			for(int i = 0; i < vehicleObjects.Count; i++)
			{
				if(vehicleObjects[i] != null)
					vehicleObjects[i].CReset();
			}
		}
		
		if(addonController != null)
		{
			addonController.CReset();
		}
	}
	
	public virtual void ResetAddons(){
		if(addonController != null){
			addonController.CReset();
		}
	}
	
	/// <summary>
	/// Builds a new ticket on each call, so a repeated MainSetup replaces the earlier one. The
	/// ticket starts inactive until PlayerOnBoard enables it for the local player.
	/// </summary>
	public void DebugGUISetup()
	{
		debugGUIDelegate = new FDebugGUITicket();
		
		debugGUIDelegate.name = "Vehicle : " + name;
		
		debugGUIDelegate.onGUIDelegate = COnGUI;
		
	}
	
	public virtual void COnGUI()
	{
		
	}
	
	/// <summary>
	/// Toggles vehicle objects first, then enables or disables the vehicle, then raises
	/// onVehicleToggle with the new state.
	/// </summary>
	public void ToggleVehicle(bool st)
	{		
				
		if(vehicleObjects != null)
		{
			for(int i = 0; i < vehicleObjects.Count; i++)
			{
				vehicleObjects[i].Toggle(st);
			}
		}
		
		if(st)
		{
			EnableVehicle();
		}
		else
		{
			DisableVehicle();
		}
		
		
		if(onVehicleToggle != null)
		{
			onVehicleToggle(st);
		}
	}
	
	/// <summary>
	/// RPC target. DisableVehicle sends the RPC again only where netView.IsLocal, so remote copies
	/// do not echo it.
	/// </summary>
	void RemoteDisableVehicle(FNetRPC rpc)
	{
		DisableVehicle();
	}
	
	/// <summary>
	/// Turns the vehicle off before clearing canTurnOn, because TurnOffVehicle returns early once
	/// canTurnOn is false.
	/// </summary>
	public virtual void DisableVehicle(){
		
		if((netView != null) && netView.IsLocal)
		{
			netView.RPC("RemoteDisableVehicle");
		}
		
		TurnOffVehicle();
		
		active = false;
		canTurnOn = false;
	}
	
	void RemoteEnableVehicle(FNetRPC rpc)
	{
		EnableVehicle();
	}
	
	/// <summary>
	/// Only allows turning on. The engines start later, when the input checks in Update call
	/// ToggleVehicleOn.
	/// </summary>
	public virtual void EnableVehicle()
	{
		
		if((netView != null) && netView.IsLocal)
		{
			netView.RPC("RemoteEnableVehicle");
		}
		
		active = true;
		canTurnOn = true;
	}
	
	public virtual void ToggleVehicleOn(bool st)
	{
		if(canTurnOn && active)
		{
			if(st)
			{
				TurnOnVehicle();
			}
			else
			{
				TurnOffVehicle();
			}
		}
	}

	/// <summary>
	/// The RPC uses this method's own name, so the remote copy runs it directly. There
	/// netView.IsLocal is false and it is not sent again.
	/// </summary>
	public virtual void TurnOnVehicle()
	{		
		//Network
		if(!canTurnOn)
		{
			return;
		}
		
		//In multiplayer remote control
		if(player != null && player.isNetworkLocal && (netView != null) && netView.IsLocal)
		{
			netView.RPC("TurnOnVehicle");
		}
		
		// Engines and the start sound run only on the off-to-on change, so repeated calls are
		// harmless.
		if(!on)
		{
			on = true;

			ToggleEngines(true);

			if(!string.IsNullOrEmpty(enableVehicleAudioClip) && player != null && player.isLocal)
			{
				GuiSoundController.PlayClip(enableVehicleAudioClip);
			}

		}
	}
	
	/// <summary>
	/// Unlike TurnOnVehicle, this stops the engines and plays the sound on every allowed call, even
	/// when the vehicle is already off.
	/// </summary>
	public virtual void TurnOffVehicle(){
	
		//Network
		if(!canTurnOn)
		{
			return;
		}
		
		//In multiplayer remote control
		if(player != null && player.isNetworkLocal && (netView != null) && netView.IsLocal)
		{
			netView.RPC("TurnOffVehicle");
		}
		
		on = false;
		ToggleEngines(false);

		if(!string.IsNullOrEmpty(disableVehicleAudioClip) && player != null && player.isLocal)
		{
			GuiSoundController.PlayClip(disableVehicleAudioClip);
		}
	}
	
	/// <summary>
	/// Applies to every engine. CReset passes 1 to clear damage scaling.
	/// </summary>
	public virtual void SetEnginesDamageMultiplier(float vl)
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].damageEfficiency = vl;
				}
			}
		}
	}
	
	public virtual void SetEngineDamageMultiplier(int engineId, float vl)
	{
		// An engineId at or past the end of the array, or a null engine slot, is ignored.
		if(engines != null && engines.Length > engineId && engines[engineId] != null)
		{
			engines[engineId].damageEfficiency = vl;
		}
	}
	
	public virtual void SetEnginesPowerUpMultiplier(float vl)
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].powerUpMultiplier = vl;
				}
			}
		}
	}
	
	public virtual void ResetEnginesPowerUp()
	{
		SetEnginesPowerUpMultiplier(1);
	}
	
	public virtual void SetEnginePowerUpMultiplier(int engineId, float vl)
	{
		if(engines != null && engines.Length > engineId && engines[engineId] != null)
		{
			engines[engineId].powerUpMultiplier = vl;
		}
	}
	
	public virtual void ToggleEngines(bool st)
	{
		if(!st)
		{
			DisableEngines();
		}
		else
		{
			EnableEngines();
		}
	}
	
	public virtual void DisableEngines()
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].Disable();
				}
			}
		}
	}
	
	public virtual void EnableEngines()
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].Enable();
				}
			}
		}
	}
	
	/// <summary>
	/// PlayerOnBoard calls these per player type. Engines still get CFixedUpdate; the flag is read
	/// by the engines themselves.
	/// </summary>
	public virtual void EnablePhysics()
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].disablePhysics = false;
				}
			}
		}
	}
	
	public virtual void DisablePhysics()
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].disablePhysics = true;
				}
			}
		}
	}
	
	public virtual void EnableFX()
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].disableFX = false;
				}
			}
		}
	}
	
	public virtual void DisableFX()
	{
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].disableFX = true;
				}
			}
		}
	}
	
	/// <summary>
	/// RPC target. Argument 0 is the player id. SetPlayer here runs on a copy where isNetworkLocal
	/// is false, so it does not resend.
	/// </summary>
	void SetRemotePlayer(FNetRPC rpc)
	{
		int playerId = -1;
		//player id int 
		bool success = rpc.GetArg<int>(0, ref playerId);
		
		if(success)
		{	
			FPlayer remotePlayer = GameController.PlayerById(playerId);
			
			if(remotePlayer != null)
			{			
				Debug.Log("SetRemotePlayer " + remotePlayer.PlayerName + " on vehicle " + gameObject, gameObject);
				
				SetPlayer(remotePlayer);
				
			}
			else
			{
				Debug.LogError(gameObject + " SetRemotePlayer invalid playerId " + playerId, gameObject);
			}
		}
		else
		{
			Debug.LogError(gameObject + " SetRemotePlayer invalid parameters", gameObject);
		}
	}
	
	public virtual void OnPlayerLeft()
	{
		if(onPlayerLeft != null)
		{
			onPlayerLeft();
		}
	}
	
	public virtual void OnSetPlayer(FPlayer pl)
	{		
		if(pl != null && onSetPlayer != null)
		{
			onSetPlayer(pl);
		}
	}
	
	/// <summary>
	/// A null player still clears the camera target and the player field and runs NoPlayer.
	/// OnSetPlayer fires before the field is assigned, so subscribers still see the old player
	/// there.
	/// </summary>
	public virtual void SetPlayer(FPlayer pl)
	{
		if(pl == null)
		{
			Debug.Log("VehicleController SetPlayer  WITH NULL PLAYER!");
		}
		else
		{
			OnSetPlayer(pl);
			if(isNetworkLocal && (netView != null))
			{
				// The error is logged only when the RPC is refused while FNetwork.Running is true.
				if(!netView.RPC("SetRemotePlayer", FNetRPC.CacheMethod.Cache, pl.id) && FNetwork.Running )
				{
					Debug.LogError(this + " CANNOT SEND SETREMOTEPLAYER RPC",gameObject);
				}
			}
		}
		
		if(cameraInfos != null)
		{
			cameraInfos.SetPlayer(pl);
		}
		
		player = pl;
		
		if(player == null)
		{
			NoPlayer();
		}
		else
		{
			PlayerOnBoard();
		}
	}
	
	/// <summary>
	/// onPlayerLeft fires while the player field still holds the leaving player.
	/// </summary>
	public virtual void PlayerLeft()
	{
		OnPlayerLeft();
		
		SetPlayer(null);
	}
	
	/// <summary>
	/// Switches off GUI updates and the debug ticket, disables the vehicle and drops the inputs.
	/// </summary>
	public virtual void NoPlayer()
	{
		updateGameGUI = false;
		updateDebugGUI = false;
		debugGUIDelegate.active = false;
			
		DisableVehicle();
		DisableInputs();
	}
	
	/// <summary>
	/// Requires graphics, because the player object is parented to the graphics root at its origin.
	/// </summary>
	public virtual void PlayerOnBoard()
	{
		if(!settedUp)
		{
			MainSetup();
		}
		
		
		player.actualVehicle = this;
		
		player.transform.parent = graphics.transform;
		player.transform.localPosition = Vector3.zero;
		player.transform.localRotation = Quaternion.identity;
		
		//Change colors
		gameObject.SendMessage("SetMainColor", player.chosenColor, SendMessageOptions.DontRequireReceiver);
		
		if(player.vehicleSetup != null && player.vehicleSetup.vehicleAddons != null){
			SetAddons(player.vehicleSetup.vehicleAddons);
		}
		
		// The local player gets the camera, GUI, physics, effects and inputs. Other players get
		// effects and inputs, physics only for AI, and the pro stabilizer when they are not
		// network-local.
		if(player == GameController.localPlayer)
		{
			
			GameController.playerTransform = this.transform;
			
			updateGameGUI = true;
			updateDebugGUI = true;
			
			if(cameraInfos != null)
			{
				GameController.cameraController.SetTarget(cameraInfos);
			}
			
			if(debugGUIDelegate != null)
			{
				debugGUIDelegate.active = true;
			}
			
			EnablePhysics();
			EnableFX();
			
			SetupGUI();
			SetupInputs();
		}
		else
		{	
			
			updateGameGUI = false;
			updateDebugGUI = false;
			debugGUIDelegate.active = false;
			
			if(player.isAi)
			{
				EnablePhysics();
			}
			else
			{
				DisablePhysics();
			}
			
			if(!player.isNetworkLocal)
			{
				NetworkRemotePlayerSetup();
			}
			
			EnableFX();
			
			SetupInputs();
		}
		

		// Renderers are searched only under the graphics root, but colliders under the whole
		// vehicle. Only objects on the Player or RemotePlayer layers are moved; other layers stay
		// as they are.
		Renderer[] renderers = graphics.gameObject.GetComponentsInChildren<Renderer>();
		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
		
		if(player.isLocal)
		{
			//Need to set trueplayers layers
			for (int i = 0; i < renderers.Length; i++)
			{
				if(renderers[i].gameObject.layer == LayerMask.NameToLayer("RemotePlayer"))
				{
					renderers[i].gameObject.layer = LayerMask.NameToLayer("Player");
				}
			}
			
			for (int i = 0; i < colliders.Length; i++)
			{
				if(colliders[i].gameObject.layer == LayerMask.NameToLayer("RemotePlayer"))
				{
					colliders[i].gameObject.layer = LayerMask.NameToLayer("Player");
				}
			}
		}
		else
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				if(renderers[i].gameObject.layer == LayerMask.NameToLayer("Player"))
				{
					renderers[i].gameObject.layer = LayerMask.NameToLayer("RemotePlayer");
				}
			}
			
			for (int i = 0; i < colliders.Length; i++)
			{
				if(colliders[i].gameObject.layer == LayerMask.NameToLayer("Player"))
				{
					colliders[i].gameObject.layer = LayerMask.NameToLayer("RemotePlayer");
				}
			}
		}
		
		// Sent to this object and its children, and to the graphics hierarchy as well. The
		// graphics may lie outside this object's hierarchy.
		gameObject.BroadcastMessage("PlayerSet", player, SendMessageOptions.DontRequireReceiver);
		
		if(graphics != null)
		{
			graphics.gameObject.BroadcastMessage("PlayerSet", player, SendMessageOptions.DontRequireReceiver);
		}
		
		// Any boarding makes the rigidbody simulate physics again.
		this_rigidbody.isKinematic = false;
		
		// Only the local player's vehicle follows the global arcade setting.
		if(player == GameController.localPlayer)
		{
			HandleArcadeMode(MainController.arcadePhysics);
		}
	}
	
	/// <summary>
	/// A network-remote human player gets the stabilizer in Pro difficulty.
	/// </summary>
	protected virtual void NetworkRemotePlayerSetup()
	{
		//Remote controlled vehicle, set to pro mode
		if(stabilizer != null)
		{
			stabilizer.SetDifficultyMode(FDifficultyMode.Pro);
		}
	}
	
	/// <summary>
	/// Wakes the rigidbody after setting the center of mass, so a parked vehicle responds on the
	/// next step.
	/// </summary>
	public void UpdateCenterOfMass(){
		if(centerOfMass != null){
			
			
			this_rigidbody.centerOfMass = centerOfMass.localPosition;
		}
	
		if(this_rigidbody.IsSleeping()){
			this_rigidbody.WakeUp();
		}
	}
	
	/// <summary>
	/// On and off checks run only for a local player on a vehicle that is not crashed and is
	/// enabled. CUpdate runs every frame regardless.
	/// </summary>
	public virtual void Update()
	{
		if(player != null && player.isLocal && !crashed && canTurnOn && active)
		{
			if(!on)
			{
				CheckTurnOnCondition();
			}
			else
			{
				CheckTurnOffCondition();
			}
			
			CheckStuckCondition();
		}
		
		CUpdate();
		
	}
	
	protected virtual void CheckTurnOnCondition()
	{
		if(MainController.inputController.playerInputLock)
		{
			return;
		}
		
		// Read even while off. A held throttle drives all three turn-on modes.
		float gInput = MainController.inputController.GetInput(InputId.Throttle).GetValue();
		
		switch(vehicleTurnOnMode)
		{
		// inputTurnOnUpCk starts true, so the first frame with throttle below 0.05 turns the
		// vehicle on. After that the throttle must rise above 0.2 and fall below 0.05 again.
		case VehicleTurnOnMode.UpDown:
			if(inputTurnOnUpCk && gInput < 0.05f)
			{
				ToggleVehicleOn(true);
				inputTurnOnUpCk = false;
				tkCk = true;
			}
			else if(gInput > 0.2f)
			{
				inputTurnOnUpCk = true;
			}
			break;
			
			
		// The first call samples the throttle. For example, with a sample of 0 a throttle of 0.1
		// turns the vehicle on, and the next time the vehicle is off a fresh sample is taken.
		case VehicleTurnOnMode.Simple:
			if(!canTurnOn_r)
			{
				canTurnOn_r = true;
				cenTurnOn_stInput = gInput;
			}
			else if(Mathf.Abs(gInput - cenTurnOn_stInput) > 0.05f)
			{
				
				ToggleVehicleOn(true);
				inputTurnOnUpCk = false;
				tkCk = true;
				canTurnOn_r = false;
			}
			
			break;
			
#region VTMODE_NONE
		// Requests turn-on every frame while off. ToggleVehicleOn still requires canTurnOn and
		// active.
		case VehicleTurnOnMode.None:
			ToggleVehicleOn(true);
			break;
#endregion
		}
	}
	
	/// <summary>
	/// Whether Simple mode has taken its baseline sample, with the sample stored in
	/// cenTurnOn_stInput.
	/// </summary>
	protected bool canTurnOn_r = false;
	protected float cenTurnOn_stInput;
	
#region TURNOFF_params
	protected bool inputTurnOnUpCk = true;
	/// <summary>
	/// True while no turn-off is pending. It is cleared when a contact from below starts the
	/// turn-off timer.
	/// </summary>
	protected bool inputTurnOffCk = true;
	
	/// <summary>
	/// Set when the vehicle turns on and whenever throttle is given. While it is set, contacts from
	/// below only push toffTime3 and cannot start the turn-off timer.
	/// </summary>
	protected bool tkCk = true;
	
	/// <summary>
	/// Earliest time the vehicle may turn off, set 2 s after a qualifying contact.
	/// </summary>
	private float toffTime1 = 0;
	
	/// <summary>
	/// End of the grace window in which a recent contact still counts as touching. toffTime3 is the
	/// time after which tkCk may clear.
	/// </summary>
	private float toffTime2 = 0;
	private float toffTime3 = 0;
	
	/// <summary>
	/// Whether toffTime2 was set for the current stretch without contact, so it is not pushed back
	/// every frame.
	/// </summary>
	private bool toffCollCk = false;
	private bool toffTkCk = false;
#endregion
	
	/// <summary>
	/// Turns the vehicle off after it rests about 2 s on a contact below it with the throttle at or
	/// under 0.05. Any throttle above 0.05 cancels the pending turn-off.
	/// </summary>
	protected virtual void CheckTurnOffCondition(){
		
		// Reference point 0.05 above the local origin, used to judge whether the average contact
		// lies underneath the vehicle.
		Vector3 ccheck = this_transform.TransformPoint(0, 0.05f, 0);
		
		if(MainController.inputController.playerInputLock)
		{
			return;
		}
		
		float curTime = Time.time;
		
		// Fires once the 2 s delay set by a contact below has passed, while contact continues or
		// the grace window in toffTime2 is open.
		if(!tkCk && !inputTurnOffCk && (colliding || curTime < toffTime2) && MainController.inputController.GetInput(InputId.Throttle).GetValue() <= 0.05f)
		{
			
			if(Time.time >= toffTime1)
			{
				ToggleVehicleOn(false);
				inputTurnOffCk = true;
			}
		}
		//PROCESS
		else if(MainController.inputController.GetInput(InputId.Throttle).GetValue() > 0.05f)
		{
			// Throttle resets the sequence, so a new contact-free phase and a new contact below
			// are needed to start over.
			toffCollCk = false;
			
			toffTime1 = 0;
			
			tkCk = true;
			
			inputTurnOffCk = true;
		}
		else
		{
			
			// When leaving contact, a 0.3 s grace window opens. tkCk clears once toffTime3 has
			// passed without contact.
			if(!colliding)
			{
				if(!toffCollCk)
				{
					toffTime2 = curTime + 0.3f;
					toffCollCk = true;
				}
				
				if(tkCk && curTime > toffTime3)
				{
					tkCk = false;
				}
				
			}
			else
			{
				// Compares the direction from the reference point to the average contact point
				// with the vehicle's down axis. Only values above the fixed threshold count as a
				// contact below.
				float dotInput = Vector3.Dot((avarageContactPoint - (ccheck)).normalized, -this_transform.up.normalized);
				
				if(dotInput > 0.52532196f)
				{
					
					toffCollCk = false;
					toffTime2 = curTime + 0.1f;
					
					if(!tkCk)
					{
						toffTime1 = curTime + 2.0f;
						inputTurnOffCk = false;
					}
					
					if(tkCk)
					{
						toffTime3 = curTime + 0.5f;
					}
				}
			}
		}
	}

	public virtual void CheckStuckCondition(){
	}
	
	/// <summary>
	/// Rigidbody info is refreshed even with no player, so the cached values stay current. Physics
	/// runs only with an active player, a finished setup and an active vehicle, and not while the
	/// local player's vehicle is locked.
	/// </summary>
	public void FixedUpdate()
	{
		
		if(this_rigidbody != null) {
			UpdateRigidbodyInfo();
		}
		
		//Return if there is no active player or the vehicle is not set up and active
		if(player == null || !player.active || !settedUp || !active || (player.isLocal && GameController.playerVehicleLock)) {
			return;
		}
		
		if(udpateCenterOfMass)
		{
			UpdateCenterOfMass();
		}
		
		UpdatePhysics();
	}

	public virtual void UpdateRigidbodyInfo()
	{
		
		rigidPos = this_rigidbody.position;
		
		thisRigidbodyVelocity = this_rigidbody.velocity;
		thisRigidbodyAngularVelocity = this_rigidbody.angularVelocity;
		
		thisRigidbodyVelocityMagnitude = thisRigidbodyVelocity.magnitude;
		thisRigidbodyAngularVelocityMagnitude = thisRigidbodyAngularVelocity.magnitude;
		
		//Wind
		windDrag = WeatherController.GetWind(rigidPos);
		
		// Uses the wind at the rigidbody position. ApplyDrag later overwrites windDrag with its
		// own value.
		thisRigidbodyAirSpeed = (thisRigidbodyVelocity - windDrag).magnitude;
		
		seaHeight = rigidPos.y;
		
		// Casts straight down with no distance limit on groundHeightLayerMask. On a miss only
		// lastGroundLayer changes, to -1.
		if(groundHeightUpdate_cnt >= groundHeightUpdateFreq){
		
			heightRay.origin = rigidPos;
			heightRay.direction = -Vector3.up;
			
			if(Physics.Raycast(heightRay, out heightRayHit, Mathf.Infinity, groundHeightLayerMask))
			{
				groundHeight = heightRayHit.distance;
				lastGroundLayer = heightRayHit.collider.gameObject.layer;
			}else{
				lastGroundLayer = -1;
			}
			
			groundHeightUpdate_cnt = 0;
		}else{
			
			groundHeightUpdate_cnt++;
		}
		
	}
	
	public Vector3 rigidPos = Vector3.zero;
	
	protected int groundHeightUpdate_cnt = 0;
	
	protected Ray heightRay;
	protected RaycastHit heightRayHit;
	
	public int lastGroundLayer = 0;
	
	/// <summary>
	/// Shared loop index reused by the engine loops in this class.
	/// </summary>
	private int ei = 0;
	
	/// <summary>
	/// Order: stabilizer, pre-physics callback, then arcade or realistic forces for a network-local
	/// player only, then the engines for every player, then the post-physics callback for a
	/// network-local player only.
	/// </summary>
	public virtual void UpdatePhysics()
	{

		UpdateStabilizer();
		
		if(onPrePhysicsUpdate != null)
		{
			onPrePhysicsUpdate();
		}
		
		if(player.isNetworkLocal)
		{
			if(arcadePhysics)
			{
				ArcadePhysicsUpdate();
			}
			else
			{
				RealisticPhysicsUpdate();
			}
		}
		
		UpdateEngines();
		
		if(player.isNetworkLocal && onPhysicsUpdate != null)
		{
			onPhysicsUpdate();
		}
		
	}
	
	public bool useCustomDragInArcadeMode = false;
	
	/// <summary>
	/// Applies custom drag only when useCustomDragInArcadeMode is set. Then the arcade controller
	/// runs, or the physics parts when there is no controller.
	/// </summary>
	protected virtual void ArcadePhysicsUpdate()
	{
		if(useCustomDragInArcadeMode)
		{
			ApplyDrag();
			ApplyAngularDrag();
		}
		
		if(arcadePhysicsCnt != null)
		{	
			arcadePhysicsCnt.CFixedUpdate();
		}
		else
		{
			UpdatePhysicsParts();
		}
	}
	
	protected virtual void RealisticPhysicsUpdate()
	{
		if(useCustomDrags)
		{
			ApplyDrag();
			ApplyAngularDrag();
		}
		
		UpdatePhysicsParts();
	}
	
	/// <summary>
	/// Computes atmospheric values once from the current altitude and passes the same force and
	/// torque accumulators by reference to each part in array order. The wind is zero unless
	/// addWind is set.
	/// </summary>
	protected virtual void UpdatePhysicsParts()
	{
		if(physics != null && physics.Length > 0)
		{
			FAtmosphericData atmosphericData = FAtmosphericModel.ComputeValues(rigidPos.y);
			
			Vector3 usedWind = Vector3.zero;
			
			if(addWind)
			{
				usedWind = windDrag;
			}
			
			Vector3 resForce = Vector3.zero;
			Vector3 resTorque = Vector3.zero;
			
			FVehiclePhysicsObject pO = null;
			
			for(int i = 0; i < physics.Length; i++)
			{
				pO = physics[i];
				
				if(pO != null)
				{
					pO.PhysicsUpdate(usedWind, atmosphericData, ref resForce, ref resTorque);
				}
			}
		}
	}
	
	/// <summary>
	/// Per-frame engine updates come first, then the effects.
	/// </summary>
	public virtual void CUpdate()
	{
		//Engines
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].CUpdate();
				}
			}
		}

		//Eff update
		UpdateFX();
	}
	
	public virtual void UpdateFX()
	{
		if(player != null && player.isLocal)
		{
			UpdateLocalPlayerFX();
		}
		
		if(onFxUpdate != null)
		{
			onFxUpdate();
		}
	}

	private FWindCreator windCreator;
	public bool speedWindSound;

	/// <summary>
	/// The first call with speedWindSound only caches the singleton, so the sound starts on the
	/// next frame. Example: speed 50 with maxSpeedForWind 100 gives 0.5, and 150 is clamped to 1.
	/// </summary>
	public virtual void UpdateLocalPlayerFX()
	{
		if(speedWindSound)
		{
			if(windCreator == null)
			{
				windCreator = FWindCreator.instance;
			}
			else
			{
				windCreator.SpeedWindSound(Mathf.Clamp(Mathf.Abs(thisRigidbodyVelocityMagnitude), 0, maxSpeedForWind) / maxSpeedForWind, this_transform.localEulerAngles);
			}
		}
	}
	
	public virtual void UpdateStabilizer()
	{
		if(stabilizer != null)
		{
			stabilizer.UpdateStabilizer();
		}
	}

	/// <summary>
	/// Engines are set up only when a rigidbody exists. Null slots are skipped.
	/// </summary>
	public void SetupEngines()
	{
		
		if(engines != null)
		{
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null && this_rigidbody != null)
				{
					engines[ei].EngineSetup(this_rigidbody);
				}
			}
		}
		
	}
	
	/// <summary>
	/// Per engine: physics step, add its throttle to actualEnginesPower, then the fixed-rate
	/// effects.
	/// </summary>
	public void UpdateEngines()
	{
		if(engines != null)
		{
			actualEnginesPower = 0;
			
			for(ei = 0; ei < engines.Length; ei++)
			{
				if(engines[ei] != null)
				{
					engines[ei].CFixedUpdate();
					
					actualEnginesPower += engines[ei].actualThrottle;
					
					engines[ei].FixedEffectsUpdate();
				}
			}
		}
	}
	
	public float maxSpeedForWind = 100;
	
	/// <summary>
	/// Per-axis drag coefficients in the vehicle's local space. AddDrag adds to them for one
	/// application.
	/// </summary>
	public Vector3 drag = Vector3.zero;

	private Vector3 dragDirection = Vector3.zero;
	private Vector3 dragAndBrake = Vector3.zero;
	private Vector3 dragForces = Vector3.zero;
	
	private Vector3 windDrag = Vector3.zero;
	
	private Vector3 totalDrag;
	
	private Vector3 finalDrag;
	
	public Vector3 angularDrag = Vector3.zero;
	
	private Vector3 angDragDirection = Vector3.zero;
	private Vector3 angDragForces = Vector3.zero;
	
	public Transform this_rigidbodyTransform;
	
	/// <summary>
	/// Worked example: a local velocity of (0,0,10) with a drag z of 0.2 gives a force z of -10 ×
	/// 0.2 × 10 = -20.
	/// </summary>
	protected virtual void ApplyArcadeDrags()
	{
		dragDirection = this_transform.InverseTransformDirection(this_rigidbody.velocity);
		
		dragForces = (- Vector3.Scale(dragDirection, drag)) * (this_rigidbody.velocity.magnitude);
		
		this_rigidbody.AddForce(this_transform.TransformDirection(dragForces));
		
		angDragDirection = this_transform.InverseTransformDirection(this_rigidbody.angularVelocity);
		
		angDragForces = (- Vector3.Scale(angDragDirection, angularDrag)) * (this_rigidbody.angularVelocity.magnitude);
		
		this_rigidbody.AddTorque(this_transform.TransformDirection(angDragForces));
		
	}
	
	/// <summary>
	/// Drag grows with the square of the airspeed: half of the relative air velocity times its
	/// magnitude, scaled per local axis by the coefficients, the step time and the fixed air
	/// density.
	/// </summary>
	public virtual void ApplyDrag()
	{
		
		windDrag = Vector3.zero;
		
		if(addWind)
		{
			windDrag = WeatherController.GetWind(this_transform.position);
		}
		
		
		totalDrag = -thisRigidbodyVelocity + windDrag;
		
		// Multiplying the vector by its own length gives a vector along the relative air velocity
		// whose size is the speed squared.
		totalDrag *= totalDrag.magnitude;
		
		totalDrag *= 0.5f;
		
		dragDirection = this_transform.InverseTransformDirection(totalDrag);
		
		finalDrag = drag + additionalDrag;
		
		// Inside FixedUpdate, Time.deltaTime returns the fixed step. Worked example: 10 forward,
		// no wind, a drag z of 0.3 and a step of 0.02 give 50 × 0.3 × 0.02 × 1.225 = 0.3675
		// backward.
		dragForces = Vector3.Scale(dragDirection, finalDrag * Time.deltaTime * 1.225f); //Air density fixed !
		
		// Skips a zero force and any force with a NaN component, so a bad value never reaches the
		// rigidbody.
		if(dragForces != Vector3.zero && !float.IsNaN(dragForces.x) && !float.IsNaN(dragForces.y) && !float.IsNaN(dragForces.z))
		{
			this_rigidbody.AddForce(this_transform.TransformDirection(dragForces));
		}
		
		// Extra drag lasts for exactly one ApplyDrag call. When ApplyDrag does not run, AddDrag
		// keeps adding to it.
		additionalDrag = Vector3.zero;
	}
	
	private Vector3 additionalDrag = Vector3.zero;
	public void AddDrag(Vector3 ad)
	{
		additionalDrag += ad;
	}

	/// <summary>
	/// Reads the angular values cached by UpdateRigidbodyInfo earlier in the same step. Example: a
	/// local spin of (0,2,0) with an angular drag y of 0.5 gives a torque y of -2.
	/// </summary>
	public virtual void ApplyAngularDrag()
	{
		angDragDirection = this_transform.InverseTransformDirection(thisRigidbodyAngularVelocity);
		
		angDragForces = (- Vector3.Scale(angDragDirection, angularDrag)) * thisRigidbodyAngularVelocityMagnitude;
				
		this_rigidbody.AddTorque(this_transform.TransformDirection(angDragForces));
	}
	
	/// <summary>
	/// StartCoroutine runs a coroutine up to its first yield immediately, so both paths process the
	/// collision within the same callback.
	/// </summary>
	public bool onCollisionCoroutine = true;
	public float maxCollisionMagnitude = 20;
	
	protected FDamage m_CollisionDmg;
	/// <summary>
	/// A single flag: any enter sets it and any exit clears it, even while other contacts remain.
	/// </summary>
	protected bool colliding;
	
	public virtual void OnCollisionEnter(Collision other)
	{
		if(onCollisionCoroutine)
		{
			StartCoroutine(ProcessOnCollisionEnter_CO(other));
		}
		else
		{
			ProcessOnCollisionEnter(other);
		}
	}
	
	public void OnCollisionExit(Collision other)
	{
		if(onCollisionCoroutine)
		{
			StartCoroutine(ProcessOnCollisionExit_CO(other));
		}
		else
		{
			ProcessOnCollisionExit(other);
		}
	}
	
	public IEnumerator ProcessOnCollisionExit_CO(Collision other)
	{
		ProcessOnCollisionExit(other);
		yield break;
	}
	
	public virtual void ProcessOnCollisionExit(Collision other)
	{
		colliding = false;
	}
	
	public IEnumerator ProcessOnCollisionEnter_CO(Collision other)
	{
		ProcessOnCollisionEnter(other);
		yield break;
	}
	
	public virtual void ProcessOnCollisionEnterRemote(Collision other)
	{
		//Remote notifications
	}
	
	public virtual void ProcessOnCollisionEnter(Collision other)
	{
		// Set before the early returns, so the turn-off logic sees contacts even while the vehicle
		// is off.
		colliding = true;
		
		if(!on || player == null)
		{
			return;
		}
		
		// Copies that are not network-local and carry a remote human player hand the collision to
		// the remote hook instead of dealing damage.
		if(!isNetworkLocal && !player.isLocal && !player.isAi)
		{
			ProcessOnCollisionEnterRemote(other);
			return;
		}
		
		// Incremented before the layer check, so ignored contacts still use up an id. Each vehicle
		// collider receives the id with its hit.
		collisionId++;
		
		if(FTools.IsInLayerMask(other.gameObject, noCollisionDamageLayerMask))
		{
			return;
		}
		
		float other_velocityMagnitude = other.relativeVelocity.magnitude;
		
		if(collisionSoundHandler != null)
		{
			collisionSoundHandler.Play(this_transform.position, other_velocityMagnitude);
		}
		
		// Stored in a field because CheckTurnOffCondition reads it to decide whether a contact
		// lies below the vehicle.
		avarageContactPoint = ComputeAverageContactPoint(other.contacts);
		
		//Determine in which of the vehicle colliders the collision happened
		int colliderFound = 0;
		
		Collider collCollider = null;
		
		if(vehicleColliders != null && vehicleColliders.Length > 0)
		{
			for(int ni = 0; ni < other.contacts.Length; ni++)
			{
				// Speed along each contact's normal, so a glancing scrape reports less than a
				// head-on hit.
				adjCMag = Mathf.Abs(Vector3.Dot(other.relativeVelocity, other.contacts[ni].normal));
				
				if(other.contacts[ni].thisCollider != null)
				{
					collCollider = other.contacts[ni].thisCollider;
				}
				
				colliderFound += ProcessCollisionForColliders(adjCMag, other.contacts[ni].thisCollider, other.relativeVelocity, collisionId, avarageContactPoint);
			}
		}
		
		//Generic hit effect
		if(generalHitEffect != null)
		{
			generalHitEffect.ProcessHitEffect(other_velocityMagnitude, other.relativeVelocity, avarageContactPoint);
		}
		
		// Generic damage is used only when no vehicle collider claimed a contact. For example, a
		// speed of 12 with a threshold of 5 deals 12 damage owned by the scenario player.
		if(colliderFound == 0)
		{	
			if(other_velocityMagnitude > collisionThreshold)
			{
				if(m_CollisionDmg == null)
				{
					m_CollisionDmg = new FDamage();
				}
				
				//Send damage only if relative velocity is > threshold
				m_CollisionDmg.Owner = GameController.scenarioPlayer;
				m_CollisionDmg.damage = other_velocityMagnitude;
				ApplyDamage(m_CollisionDmg);
				
			}
		}
	}
	
	/// <summary>
	/// Returns the arithmetic mean of the contact points.
	/// </summary>
	private Vector3 ComputeAverageContactPoint(ContactPoint[] points)
	{
		Vector3 avPoint = Vector3.zero;
		
		for(int i = 0; i < points.Length; i++)
		{
			avPoint += points[i].point;
		}
		
		avPoint /= (float)points.Length;
		
		return avPoint;
	}
	
	private void ResetCollidersCheck()
	{
		if(vehicleColliders != null && vehicleColliders.Length > 0)
		{
			for(int i = 0; i < vehicleColliders.Length; i++)
			{
				if(vehicleColliders[i] != null)
				{
					vehicleColliders[i].ResetCollCheck();
				}
			}
		}
	}
	
	/// <summary>
	/// Returns how many vehicle colliders claimed this collider. One contact can match more than
	/// one.
	/// </summary>
	private int ProcessCollisionForColliders(float mag, Collider coll, Vector3 vel, int collId, Vector3 hitPos)
	{

		int ret = 0;
		
		for(int i = 0; i < vehicleColliders.Length; i++)
		{
			if(vehicleColliders[i].CheckCollider(coll))
			{
				vehicleColliders[i].ProcessCollision(mag, vel, collId, hitPos);
				ret++;
			}
		}
		
		return ret;
	}
	
	private int collisionId = 0;
	
	private float actualWindMultiplier = 1;
	
	public virtual void ShotHit(FDamagerBase info)
	{
		ApplyDamage(info.damage);
		
		// Plays the hit sound only when the shooter is the local player.
		if(info.damage.Owner != null && info.damage.Owner.isLocal)
		{
			GuiSoundController.PlayClip("EnemyHitSound2");
		}
	}
	
	public virtual void IRShotHit(FIRShot info)
	{
		ApplyDamage(info.damage);
	}
	
	public Action<bool> onVehicleAtHome;
	
	public virtual void VehicleRepaired()
	{
		
		if(Debug.isDebugBuild)
		{
			Debug.Log("VehicleRepaired()");
		}
		
		if(player != null && player.isLocal)
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("GuiSoundController.PlayClip REPAIR!!!");
			}
			GuiSoundController.PlayClip("Repair");
		}
	}

	/// <summary>
	/// Set when health first reaches maxHealth from a repair and cleared by any positive damage, so
	/// the repair sound plays once per full repair.
	/// </summary>
	protected bool justRepaired;
	
	public FPlayer lastDamager;
	float lastDamageTime;
	
	/// <summary>
	/// Refuses when there is no player, and refuses in god mode unless forcedMode is set. It
	/// returns true when the damage is applied locally or only forwarded to the owning copy.
	/// </summary>
	public virtual bool ApplyDamage(FDamage aDamage, bool forcedMode = false)
	{
		
		if(player == null || (player.godMode && !forcedMode))
		{
			return false;
		}
		
		if(aDamage.damage > 0f)
		{
			if(justRepaired)
			{
				justRepaired = false;
			}
		}
		
		bool forwardMessage;
		
		// The damage decides both whether it applies and whether to forward it. forcedMode
		// overrides only the refusal.
		if(!aDamage.CanApplyDamageTo(player, out forwardMessage) && !forcedMode)
		{
			return false;
		}
		
		// The local owner sends DamageL2R to the other copies; a remote copy sends DamageR2L to
		// the owner.
		if(forwardMessage)
		{
			netView.Event(isNetworkLocal ? (int)FVehicleEvent.DamageL2R : (int)FVehicleEvent.DamageR2L, aDamage);
		}
		
		//At this point we apply the damage localy if this vehicle is local
		if(isNetworkLocal)
		{
			DoApplyDamage(aDamage);
		}

		return true;
	}

	public virtual void SetLastDamager(FPlayer pl)
	{
		if(pl != null)
		{
			this.lastDamager = pl;
			this.lastDamageTime = Time.time;
		}
	}
	
	//Apply damage to target
	protected void DoApplyDamage(FDamage aDamage)
	{
		
		// Negative damage heals and is not scaled. Example: health 30 hit for 20 with a modifier
		// of 2 drops to -10, is clamped to 0, and crashes the vehicle.
		if(aDamage.damage > 0f){
			aDamage.damage *= damageModifier;
		}
		
		actualHealth -= aDamage.damage;
		
		if(onVehicleHit != null)
		{
			onVehicleHit(this, aDamage);
		}
		
		// Pushes the rigidbody at the hit point only when it is simulated and the force is
		// non-trivial.
		if(this_rigidbody != null && !this_rigidbody.isKinematic && aDamage.hitForce.sqrMagnitude > 0.001f) {			
			this_rigidbody.AddForceAtPosition(aDamage.hitForce, aDamage.hitPoint);
		}
		
		if(aDamage.damage < 0f)
		{
			if(actualHealth >= maxHealth)
			{
				if(!justRepaired) 
				{
					VehicleRepaired();
				}
			
				justRepaired = true;
			}
		}
		
		if(aDamage.damage > 0f)
		{
			FPlayer aDamager = aDamage.Owner;
			
			// Damage from the scenario player is never recorded as the last damager, so Crash can
			// pass the credit to the earlier attacker.
			if(aDamager != GameController.scenarioPlayer){
				//Damager set last damager
				SetLastDamager(aDamager);
			}
		}
		
		if(actualHealth <= 0)
		{
			actualHealth = 0;
			Crash(aDamage);
		}
		else if(actualHealth > maxHealth)
		{
			actualHealth = maxHealth;
		}
		
		// Recomputed after clamping, so the damage effect always gets a value between 0 and 1.
		normalizedHealth = actualHealth/maxHealth;
		
		if(damageEffect != null){

			damageEffect.UpdateStatus(normalizedHealth);
		}

	}
	
	/// <summary>
	/// Records the dry drag only on the first water entry, so repeated entries do not save the
	/// water value of 20 as the original.
	/// </summary>
	private bool waterDragSet = false;
	private float b4waterdrag;
	
	/// <summary>
	/// Raises drag to 20 and then applies 1000 damage from the scenario player, far above the
	/// default maxHealth of 100.
	/// </summary>
	public virtual void OnWaterEnter()
	{
		
		WateredPhysics();
		
		if(m_CollisionDmg == null)
		{
			m_CollisionDmg = new FDamage();
		}
		
		m_CollisionDmg.Owner = GameController.scenarioPlayer;
		m_CollisionDmg.damage = 1000;
		ApplyDamage(m_CollisionDmg);
	}
	
	public virtual void WateredPhysics(){
		
		if(!waterDragSet)
		{
			b4waterdrag = rigidbody.drag;
			waterDragSet = true;
		}
		
		rigidbody.drag = 20;
	}
	
	/// <summary>
	/// Restores the recorded drag only when WateredPhysics changed it. CReset calls this first.
	/// </summary>
	public virtual void ResetWateredPhysics()
	{
		if(waterDragSet)
		{
			rigidbody.drag = b4waterdrag;
			waterDragSet = false;
		}
	}
	
	protected bool crashed = false;
	
	/// <summary>
	/// Runs once until ResetHealth clears crashed. It disables the vehicle, notifies listeners and
	/// the GameController, and forgets the last damager.
	/// </summary>
	public virtual void Crash(FDamage dmg)
	{
		if(crashed)
		{
			return;
		}
		
		crashed = true;
		
		// Kill credit: scenario damage within 10 s of a player's hit is credited to that player.
		// For example, a shot at 100 s and a fall at 105 s credit the shooter, but a fall at 115 s
		// does not.
		if(this.lastDamager != null && (Time.time - this.lastDamageTime) <= 10 && dmg.Owner == GameController.scenarioPlayer)
		{
			
			if(Debug.isDebugBuild)
			{
				Debug.Log("<b>Crash lastDamager</b>: " + (this.lastDamager ? this.lastDamager.PlayerName : "(null)") + " lastDamageTime: " + (Time.time - this.lastDamageTime) + " sec ago dmgr is scenario player: " + (dmg.Owner == GameController.scenarioPlayer));
			}
			
			dmg.Owner = this.lastDamager;
		}
		
		if(Debug.isDebugBuild)
		{	
			Debug.Log(this.gameObject.name + " CRASHED !!!  might want to go back to flight school you ..... !!");
		}
		
		DisableVehicle();
		
		if(onVehicleDestroyed != null)
		{
			onVehicleDestroyed(this, dmg);
		}
		
		//Destroy
		GameController.OnVehicleDestroyed(this, dmg);
		
		GameController.PlayerDead(player);

		lastDamager = null;
	}
	
	public FGeneralHitEffect generalHitEffect;
	protected Vector3 avarageContactPoint;
	protected float adjCMag;
	
	public Action<VehicleController, FDamage> onVehicleDestroyed;
	public Action<VehicleController, FDamage> onVehicleHit;
	
	public Action<bool> onArcadePhysicsChange;
	
	/// <summary>
	/// Also clears crashed, which lets a reset vehicle crash again later.
	/// </summary>
	public virtual void ResetHealth()
	{
		
		crashed = false;
		actualHealth = maxHealth;
		
		normalizedHealth = actualHealth/maxHealth;
		
		if(damageEffect != null){
			damageEffect.Off();
		}
		
	}
	
	FDamage m_RepairDmg;
	
	/// <summary>
	/// Does nothing at full health. Otherwise it heals through ApplyDamage with negative damage, so
	/// it needs a player and is blocked by god mode. Example: health 90 with a rate of 5 becomes
	/// 95.
	/// </summary>
	public virtual void Repair(float rRate){
		
		if(actualHealth >= maxHealth){
			return;
		}
		
		if(m_RepairDmg == null){
			m_RepairDmg = new FDamage();
		}
		
		m_RepairDmg.playerId = -1;
		
		m_RepairDmg.damage = -rRate;
		
		ApplyDamage(m_RepairDmg);
	}
	
	public virtual void VehicleAtHome(bool st)
	{
		if(onVehicleAtHome != null)
			onVehicleAtHome(st);
	}
	
	/// <summary>
	/// Moves straight to the home spawn without stopping the rigidbody or restoring health, unlike
	/// CReset.
	/// </summary>
	public virtual void GoHome(FVehicleHome hm){
		
		if(hm != null){		
			home = hm;
			
			this_transform.transform.position = hm.spawnPosition.position;
			this_transform.transform.rotation = hm.spawnPosition.rotation;
		}
	}
	
	/// <summary>
	/// Subscribed in Awake and removed in OnDestroy, with the same netView reference.
	/// </summary>
	private void RegisterToNetView(FNetView netView)
	{
		if(netView != null)
		{
			netView.OnNetworkEvent += OnNetworkEvent;
		}
	}
	
	private void UnregisterFromNetView(FNetView netView)
	{
		if(netView != null)
		{
			netView.OnNetworkEvent -= OnNetworkEvent;
		}
	}

	/// <summary>
	/// DamageR2L is handled by the owning copy, which rebroadcasts it as DamageL2R and applies it.
	/// DamageL2R is applied only by non-owning copies, so each copy applies each hit once.
	/// </summary>
	private void OnNetworkEvent(FNetEvent netEvent)
	{
		switch((FVehicleEvent)netEvent.Method)
		{
		case FVehicleEvent.DamageR2L:
			FDamage dmg = netEvent.GetArg<FDamage>(0);
			if(dmg != null && isNetworkLocal){
				
				//Forward dgm to all clients
				netView.Event((int)FVehicleEvent.DamageL2R, dmg);
				
				//Execute only locally
				DoApplyDamage(dmg);
				
			}
			break;
			
		case FVehicleEvent.DamageL2R:
			FDamage dmg2 = netEvent.GetArg<FDamage>(0);
			if(dmg2 != null && !isNetworkLocal){
				
				//Execute only remotely
				DoApplyDamage(dmg2);
			}
			break;
			
			
		default:
			break;
		}
	}
}
