/*
 * Wraps a coroutine enumerator so a MonoBehaviour can run it, and tracks its progress in the
 * executing and done flags. The effect and mask bits are not used here; AsyncActionQueue reads
 * them to group actions and to skip them.
 */
using UnityEngine;
using System;
using System.Collections;

public class AsyncAction
{
	public ulong effect;
	public ulong executeMask;
	public ulong dontExecuteMask;
	private MonoBehaviour executor;
	private IEnumerator action;
	public bool done;
	public bool executing;

	public AsyncAction(ulong anEffect, MonoBehaviour anExecutor, IEnumerator anAction, ulong anExecuteMask = 0, ulong aDontExecuteMask = 0)
	{
		effect = anEffect;
		executeMask = anExecuteMask;
		dontExecuteMask = aDontExecuteMask;
		executor = anExecutor;
		action = anAction;
		done = false;
		executing = false;
	}

	public bool Execute()
	{
		if (executor != null && action != null) {
			// Reports success only when Unity returns a coroutine handle, so the caller can drop
			// an action that never started.
			return (executor.StartCoroutine(Action()) != null);
		} else {
			Debug.LogError("Cannot execute async action, invalid parameters!");
			return false;
		}
	}

	private IEnumerator Action()
	{
		done = false;
		executing = true;
		// Steps the wrapped enumerator by hand and passes on each yielded value, so Unity still
		// waits as the inner routine asks; done turns true only after it ends.
		while (action.MoveNext()) {
			yield return action.Current;
		}
		done = true;
		executing = false;
	}

	public void Dispose()
	{
		effect = 0;
		executeMask = 0;
		dontExecuteMask = 0;
		executor = null;
		action = null;
		done = false;
		executing = false;
	}
}
