/*
 * Captures a component's layer, tag, local transform relative to a wanted parent and type-specific
 * settings, then rebuilds it later from a pooled object of the matching type. GetInstance and
 * ReleaseInstance share a retain count: when no component is live, GetInstance takes an object
 * from FGenObjectPool, and otherwise it only counts another user. The release that brings the
 * count back to zero disables the pooled object and drops every reference to it. Subclasses plug
 * in through the component getter and the early setup (before PoolEnable), late setup (after),
 * release and destroy hooks; RendInstance covers mesh renderers and CollInstance covers box,
 * sphere, capsule and mesh colliders.
 */
using System;
using UnityEngine;

[Serializable]
public class ComponentInstance
{
	public Transform wantedParent;
	public Transform transform;
	public int objectLayer;
	public string objectTag;
	public Vector3 position;
	public Quaternion rotation;
	public Vector3 scale;
	
	/// <summary>
	/// Pooled object currently backing this instance, or null when nothing is live.
	/// </summary>
	protected FPoolableBehaviour pbh;
	/// <summary>
	/// Number of GetInstance callers that have not yet released; it only grows while a component is
	/// actually returned.
	/// </summary>
	private int retainCount;

	public ComponentInstance() {}
	
	/// <summary>
	/// With None the base class cannot pull anything from the pool; subclasses return the type
	/// detected in Init.
	/// </summary>
	protected virtual FGenObjectPool.ObjType GenObjType { get { return FGenObjectPool.ObjType.None; }}

	public virtual void Init(Component component, Transform wantedParentTr)
	{
		this.wantedParent = wantedParentTr;
		this.transform = component.GetComponent<Transform>();
		GameObject go = transform.gameObject;
		objectLayer = go.layer;
		objectTag = go.tag;
		
		var oldParent = transform.parent;
		// When the wanted parent is the component's own transform, the stored local transform
		// falls back to identity values instead of being measured.
		bool selfDecoupled = wantedParent == transform;
		
		//---Switch to wanted parent, in order to extract the proper local TRS---//
		if(!selfDecoupled && oldParent != wantedParent)
		{
			// Unity's parent setter keeps the world pose, so the local values read below become
			// relative to wantedParent: an object at world x=5 under a wanted parent at x=2 stores
			// position x=3.
			transform.parent = this.wantedParent;
		}
		//---Extract local TRS---//
		if(selfDecoupled)
		{
			position = Vector3.zero;
			rotation = Quaternion.identity;
			scale = Vector3.one;
		}
		else
		{
			position = transform.localPosition;
			rotation = transform.localRotation;
			scale = transform.localScale;
		}
		//---Restore parent---//
		if(transform.parent != oldParent)
		{
			// Puts the object back under its original parent, so Init leaves the scene hierarchy
			// as it found it.
			transform.parent = oldParent;
		}
	}

	public void PostProcess()
	{
		Internal_PostProcess();
	}

	protected virtual void Internal_PostProcess() {}

	public Component GetInstance()
	{
		// A live component means this is another user of the same object, so only the count goes
		// up.
		Component res = Internal_GetComponentDirect();
		
		if(!res)
		{
			//In-need-of-instantiation case (don't test retainCount)//
			
			//---First allocate pbh if need be---//
			if(!pbh) 
			{
				// The pool may return nothing; res then stays null below and retainCount is left
				// unchanged.
				pbh = FGenObjectPool.GetInstanceOfType(GenObjType);
			}
			if(pbh)
			{
				//---Set properties before enabling---//
				transform = pbh.thisTransform;
				
				var go = pbh.cachedGameObject;
				go.layer = objectLayer;
				go.tag = objectTag;
				
				// Early setup runs before PoolEnable, so the pooled renderer or collider is
				// reconfigured and switched off before its GameObject becomes active.
				EarlySetupInstance();
				pbh.PoolEnable(position, rotation, true, wantedParent);
				{
					//NOTE: scale is not saved by PoolEnable-PoolDisable cycle
					if(transform.localScale != scale) transform.localScale = scale;
				}
				// Late setup runs after the object is enabled and reparented; CollInstance applies
				// its shape dimensions here.
				LateSetupInstance();
			}
			
			// Asked again because the subclass early setup has just stored the pooled component in
			// its own field.
			res = Internal_GetComponentDirect();
			if(res) retainCount++;
		}
		else
		{
			//Already-instantiate case (do test retainCount)//
			retainCount++;
		}
		
		return res;
	}
	
	public Component GetComponentDirect()
	{
		return Internal_GetComponentDirect();
	}
	
	protected virtual Component Internal_GetComponentDirect() { return null; }
	
	protected virtual void EarlySetupInstance() { }
	
	protected virtual void LateSetupInstance() { }
	
	public void DestroyComponent()
	{
		Internal_DestroyComponent();
	}

	protected virtual void Internal_DestroyComponent() {}
	
	public void ReleaseInstance(Component inst)
	{
		// Only a release of the component this instance currently holds counts; any other
		// component is ignored.
		if(inst && inst == GetComponentDirect())
		{
			retainCount--;
			if(retainCount == 0)
			{
				if(pbh)
				{
					if(wantedParent != null) pbh.PoolResetParent();
					pbh.PoolDisable();
					Internal_InstanceReleased();
					// Clearing pbh and transform makes the next GetInstance take a fresh object
					// from the pool.
					pbh = null;
					transform = null;
				}
			}
			else if(retainCount < 0)
			{
				// A negative count means more releases than retains; it is logged and reset to
				// zero so later retains start cleanly.
				Debug.LogError("retainCount < 0 inst " + inst, inst);
				retainCount = 0;
			}
		}
	}
	
	protected virtual void Internal_InstanceReleased() { }
}

[Serializable]
public class RendInstance : ComponentInstance
{
	//--Settings--//
	[ReadOnlyField] public FGenObjectPool.ObjType objType;
	public Renderer renderer;
	public bool castShadows;
	public bool receiveShadows;
	/// <summary>
	/// One shared empty array, so releasing a renderer does not allocate a new one.
	/// </summary>
	private static readonly Material[] EmptyMaterials = new Material[0];
	/// <summary>
	/// Filled in PostProcess from the source renderer and copied onto each pooled renderer in
	/// EarlySetupInstance.
	/// </summary>
	public Material[] actualMats;
	public int lightmapIndex;
	public Vector4 lightmapTilingOffset;
	public bool useLightProbes;

	public RendInstance() {}

	public override void Init(Component component, Transform wantedParentTr)
	{
		base.Init(component, wantedParentTr);
		this.renderer = component as Renderer;
		if(renderer)
		{
			castShadows = renderer.castShadows;
			receiveShadows = renderer.receiveShadows;
			lightmapIndex = renderer.lightmapIndex;
			lightmapTilingOffset = renderer.lightmapTilingOffset;
			useLightProbes = renderer.useLightProbes;
			
			// Only MeshRenderer sets objType; any other renderer keeps the default type and is
			// only logged.
			if(renderer is MeshRenderer) objType = FGenObjectPool.ObjType.MeshRenderer;
			
			else Debug.LogError(string.Format("RendInstance: unhandled component type: {0}", renderer), renderer.gameObject);
		}
	}

	protected override void Internal_PostProcess()
	{
		base.Internal_PostProcess();
		if(renderer)
		{
			// Materials are read here, not in Init, so the copy reflects the renderer's shared
			// materials when PostProcess runs.
			actualMats = renderer.sharedMaterials;
		}
		else
		{
			Debug.LogError("RendInstance: renderer was destroyed before PostProcess. "+
			"This could be caused by a wrong setup.", transform ? transform.gameObject : null);
		}
	}
	
	protected override void Internal_DestroyComponent()
	{
		if(renderer)
		{
			// The MeshFilter is removed together with the renderer, so no mesh component is left
			// behind on the object.
			var mf = renderer.GetComponent<MeshFilter>();
			if(mf) GameObject.DestroyImmediate(mf);
			GameObject.DestroyImmediate(renderer);
		}
	}

	protected override FGenObjectPool.ObjType GenObjType { get { return objType; }}

	protected override Component Internal_GetComponentDirect() { return renderer; }
	
	protected override void EarlySetupInstance()
	{
		base.EarlySetupInstance();
		
		// The pooled renderer is left disabled here; it is switched on later by whoever enables
		// the components.
		this.renderer = pbh.pooledComponent as Renderer;
		renderer.enabled = false;
		renderer.castShadows = castShadows;
		renderer.receiveShadows = receiveShadows;
		renderer.useLightProbes = useLightProbes;
		renderer.lightmapIndex = lightmapIndex;
		renderer.lightmapTilingOffset = lightmapTilingOffset;
		
		renderer.sharedMaterials = actualMats;
		
		if(renderer is MeshRenderer)
		{
			MeshFilter mf = renderer.gameObject.GetComponent<MeshFilter>();
			// Clears any mesh left on the pooled filter from its previous use.
			if(mf != null) mf.sharedMesh = null;
		}
	}

	protected override void Internal_InstanceReleased()
	{
		base.Internal_InstanceReleased();
		if(renderer != null)
		{
			if(renderer is MeshRenderer)
			{
				MeshFilter mf = renderer.gameObject.GetComponent<MeshFilter>();
				if(mf != null) mf.sharedMesh = null;
			}

			//Set no mat, to de-reference previous mats
			renderer.sharedMaterials = EmptyMaterials;
			
			// Dropping the field makes GetComponentDirect return null, so later releases for this
			// instance are ignored.
			this.renderer = null;
			
		}
	}
}

[Serializable]
public class CollInstance : ComponentInstance
{
	//--Settings--//
	[ReadOnlyField] public FGenObjectPool.ObjType objType;
	public Collider collider;
	public bool isTrigger;
	public Vector3 center;
	/// <summary>
	/// Size is packed by shape: a box uses all three axes, a sphere stores radius in x, a capsule
	/// stores radius in x and height in y, so radius 0.5 and height 2 give (0.5, 2, 0).
	/// </summary>
	public Vector3 size;
	public bool convex;
	public bool smoothSphereCollisions;

	public CollInstance() {}

	public override void Init(Component component, Transform wantedTransformTr) {
		base.Init(component, wantedTransformTr);
		this.collider = component as Collider;
		if(this.collider)
		{
			this.isTrigger = collider.isTrigger;
			if(this.collider is BoxCollider)
			{
				var box = (BoxCollider)this.collider;
				this.center = box.center;
				this.size = box.size;
				objType = FGenObjectPool.ObjType.BoxCollider;
			}
			else if(this.collider is SphereCollider)
			{
				var sphere = (SphereCollider)this.collider;
				this.center = sphere.center;
				this.size = new Vector3(sphere.radius, 0, 0);
				objType = FGenObjectPool.ObjType.SphereCollider;
			}
			else if(this.collider is CapsuleCollider)
			{	
				var capsule = (CapsuleCollider)this.collider;
				this.center = capsule.center;
				this.size = new Vector3(capsule.radius, capsule.height, 0);
				objType = FGenObjectPool.ObjType.CapsuleCollider;
			}
			else if(this.collider is MeshCollider)
			{
				// No mesh is stored for a mesh collider; EarlySetupInstance clears the pooled
				// collider's mesh instead.
				var mesh = (MeshCollider)this.collider;
				this.convex = mesh.convex;
				this.smoothSphereCollisions = mesh.smoothSphereCollisions;
				objType = FGenObjectPool.ObjType.MeshCollider;
			}
			else
			{	
				Debug.LogError(string.Format("CollInstance: unhandled component type: {0}", this.collider), this.collider.gameObject);
			}
		}
	}
	
	protected override FGenObjectPool.ObjType GenObjType { get { return objType; }}

	protected override Component Internal_GetComponentDirect() { return collider; }
	
	protected override void EarlySetupInstance()
	{
		base.EarlySetupInstance();
		
		this.collider = pbh.pooledComponent as Collider;
		collider.enabled = false;
		collider.isTrigger = isTrigger;
		// The physics material is not captured in Init, so the pooled collider is always reset to
		// none.
		collider.sharedMaterial = null;
		
		if(collider is MeshCollider) ((MeshCollider)collider).sharedMesh = null;
	}
	
	/// <summary>
	/// The shape values are written after PoolEnable, using the packing described for size.
	/// </summary>
	protected override void LateSetupInstance()
	{
		base.LateSetupInstance();
		if(collider is BoxCollider)
		{
			var box		= (BoxCollider)		collider;
			box.center	= center;
			box.size	= size;
		}
		else if(collider is SphereCollider)
		{
			var sphere	= (SphereCollider)	collider;
			sphere.center	= center;
			sphere.radius	= size.x;
		}
		else if(collider is CapsuleCollider)
		{
			var capsule	= (CapsuleCollider)	collider;
			capsule.center	= center;
			capsule.radius	= size.x;
			capsule.height	= size.y;
		}
		else if(collider is MeshCollider)
		{
			var mesh = (MeshCollider)collider;
			mesh.convex = convex;
			mesh.smoothSphereCollisions = smoothSphereCollisions;
		}
	}

	protected override void Internal_DestroyComponent()
	{
		// Only the collider component is destroyed; the GameObject itself remains.
		if(this.collider) GameObject.DestroyImmediate(this.collider);
		base.Internal_DestroyComponent();
	}

	protected override void Internal_InstanceReleased()
	{
		base.Internal_InstanceReleased();
		
		if(this.collider != null)
		{
			// Clears the physics material and, for mesh colliders, the mesh, so the pooled
			// collider keeps no references from its last use.
			collider.sharedMaterial = null;
			
			if(collider is MeshCollider) ((MeshCollider)collider).sharedMesh = null;
			
			this.collider = null;
		}
	}
}
