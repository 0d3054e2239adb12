using UnityEngine;
using System;

public class FTarget : MonoBehaviour
{
	/// <summary>
	/// Define Modes
	/// </summary>
	/// <remarks>
	///		1. UserDefined: Private identifier.
	///		2. NetViewDependent: Uses registered NetView.
	/// </remarks>
	public enum Mode
	{
		UserDefined,
		NetviewDependent
	}

	public enum TargetType
	{
		General,
		Player,
		Vehicle,
		Air,
		Missile,
		None
	}

	public const string kDefaultTargetLayer = "TargetLayer";

	public Mode type;
	public TargetType targetType;
	public FNetView netView;
	public string m_Identifier;
	/// <summary>
	/// Component Cache Strategy
	/// </summary>
	/// <remarks>
	/// Derived classes like FVehicle.cs
	/// </remarks>
	public Component component;
	/// <summary>
	/// GameObject Cache
	/// </summary>
	public GameObject _gameObject;
	/// <summary>
	/// Transform reference.
	/// </summary>
	public Transform _transform;

	/// <summary>
	/// Offset and size relative to the transform; with the default bounds, GetPosition is the
	/// transform position itself.
	/// </summary>
	public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
	public Rigidbody targetRigidbody;

	public FTargetProp[] properties;
	public bool fallbackDead = false;
	public FPlayer owner;

	// used when no owner FPlayer is set
	public int fallbackTeamId = -1;
	public int importance = 0;

	/// <summary>
	/// A null netView makes NetviewDependent fall back to m_Identifier; the derived key appends
	/// SubViewID only for sub-views, so sub-views of one view get distinct keys.
	/// </summary>
	public string identifier
	{
		get
		{
			switch (type)
			{
				case Mode.NetviewDependent:
					if (netView != null)
					{
						return string.Format("{0}{1}", netView.Id.guid.ToString(), netView.IsSubView ? netView.SubViewID.ToString() : string.Empty);
					}
					return m_Identifier;
				case Mode.UserDefined:
					return m_Identifier;
			}
			return null;
		}
		set
		{
			m_Identifier = value;
		}
	}

	/// <summary>
	/// With an owner, death is read from the owner's vehicle health; fallbackDead is used when
	/// there is no owner or the owner has no vehicle.
	/// </summary>
	public virtual bool dead
	{
		get
		{
			if (this.owner != null)
			{
				if (owner.actualVehicle != null)
				{
					return owner.actualVehicle.actualHealth <= 0;
				}
				else
				{
					Debug.LogWarning("Target owner has no vehicle assigned.", this.gameObject);
				}
			}
			return fallbackDead;
		}
	}
	public virtual int teamId
	{
		get
		{
			if (this.owner != null)
			{
				return owner.teamId;
			}
			return fallbackTeamId;
		}
	}

	// by default register FTarget when enabled, use this variable to delay the registration until a FPlayer is actually 'set'
	public bool registerOnlyWhenPlayerSet = true;

	public event Action<FTargetingSystem> targetLocked;
	public event Action<FTargetingSystem> targetUnlocked;
	public bool isRegistered = false;

	public void LockedBy(FTargetingSystem tsys)
	{
		if (targetLocked != null)
		{
			targetLocked(tsys);
		}
	}

	public void UnlockedBy(FTargetingSystem tsys)
	{
		if (targetUnlocked != null)
		{
			targetUnlocked(tsys);
		}
	}

	public Vector3 GetPosition()
	{
		return _transform.position + bounds.center;
	}

	/// <summary>
	/// The result is centred on the target in relativeTo's local axes, but keeps its world size;
	/// relativeTo's scale is not applied.
	/// </summary>
	public Bounds GetRelativeSpaceBounds(Transform relativeTo)
	{
		Vector3 positionInOtherSpace = GetPosition() - relativeTo.position;
		positionInOtherSpace = Quaternion.Inverse(relativeTo.rotation) * positionInOtherSpace;
		return new Bounds(positionInOtherSpace, bounds.size);
	}

	/// <summary>
	/// For a NetviewDependent target registration follows the net view, so the target re-registers
	/// and unregisters each time the view does.
	/// </summary>
	protected void FirstRegister()
	{
		if (type == Mode.NetviewDependent && netView != null)
		{
			if (netView.isRegistered)
			{
				Register();	// first activation, register the target
			}
			// Unsubscribed first, so a repeated call before a disable keeps one subscription.
			netView.OnNetViewRegister -= Register;
			netView.OnNetViewUnregister -= Unregister;
			netView.OnNetViewRegister += Register;
			netView.OnNetViewUnregister += Unregister;
		}
		else
		{
			Register();
		}
	}

	protected void Awake()
	{
		CacheReferences();
	}

	protected void OnEnable()
	{
		if (!registerOnlyWhenPlayerSet || owner != null)
		{
			FirstRegister();
		}
	}

	protected virtual void CacheReferences()
	{
		_transform = this.transform;
		_gameObject = this.gameObject;
	}

	protected void OnDisable()
	{
		if (type == Mode.NetviewDependent && netView != null)
		{
			// Deregister delegates to be sure.
			netView.OnNetViewRegister -= Register;
			netView.OnNetViewUnregister -= Unregister;
		}

		// Deregister the target if it has a valid identifier.
		// Valid identifiers will only be present after a
		// registration occured.
		if (!String.IsNullOrEmpty(identifier))
		{
			Unregister();
		}
	}

	/// <summary>
	/// Registers this target.
	/// </summary>
	public void Register()
	{
		FTargetManager.RegisterTarget(this);
		isRegistered = true;
	}

	/// <summary>
	/// Unregister this target.
	/// </summary>
	public void Unregister()
	{
		FTargetManager.UnregisterTarget(this);
		isRegistered = false;
	}

	public FTargetProp FindProperty(FTargetProp.Type type)
	{
		// properties must be non-null here; the first entry of the given type wins and null is
		// returned if none match.
		int n = properties.Length;
		FTargetProp prop = null;
		
		for (int i = 0; i < n; i++)
		{
			if (properties[i].type == type)
			{
				prop = properties[i];
				break;
			}
		}
		
		return prop;
	}
	/// <summary>
	/// Called by FPlayer as soon as it links with this target.
	/// </summary>
	/// <param name="pl"></param>
	public virtual void PlayerSet(FPlayer pl)
	{
		owner = pl;

		if (registerOnlyWhenPlayerSet)
		{
			FirstRegister();
		}
	}
}
