using System;


// FPoolPrototype

// This class references a prototype for the pool, its instance count and
// how many instances of it should be instantiated when it empties
/// <summary>
/// FPoolPrototype.
/// Describes a Prototype Gameobject and its spawned instances' varieties
/// </summary>
[System.Serializable]
public class FPoolPrototype
{
	/// <summary>
	/// FPool_Effects.CheckPrototype compares only the segment after the last '/' of this path.
	/// </summary>
	public	string			prototype;					// name of prototype resource
	public	bool			disabled;					// specifies whether instances are disabled the first time this pool is being setup
	public	int				instanceCount;				// number of instances to load to the scene (prerender ) 
	public	int				addWhenEmpty;				// number of new instances if the pool is empty when executing a spawn
	public	bool			warnWhenOutOfInstances;		// warns if the pool is empty and unable to spawn a new instance
	public	bool			addKinematicRigidbody = true;	// add a kinematic Rigidbody if there is none for this prototype

	[ReadOnlyField]
	public	int				prototypeId = -1;

};
