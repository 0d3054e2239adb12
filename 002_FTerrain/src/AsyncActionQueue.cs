/*
 * A queue of AsyncAction that keeps the union of the effect and execute masks of its items. Each
 * ExecuteNext call starts at most one action, and only once the time has reached
 * nextExecutionTime. Dequeue recomputes both masks from the items left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AsyncActionQueue : Queue<AsyncAction>
{
	private ulong effect = 0;
	private ulong executeMask = 0;
	private double nextExecutionTime = 0;
	
	public void SetNextExecutionTime(double time)
	{
		nextExecutionTime = time;
	}
	
	private void MyClear()
	{
		effect = 0;
		executeMask = 0;
		nextExecutionTime = 0;
	}

	public new void Clear()
	{
		MyClear();
		base.Clear();
	}

	public new void Enqueue(AsyncAction action)
	{
		// An action sharing no effect bit with those queued empties the queue and is then queued
		// alone. For example, queued 0b011 and new 0b100.
		if ((effect > 0) && ((effect & action.effect) == 0)) {
			Clear();
		}
		effect |= action.effect;
		executeMask |= action.executeMask;
		base.Enqueue(action);
	}

	public new AsyncAction Dequeue()
	{
		AsyncAction a = base.Dequeue();
		RecalculateMasks();
		return a;
	}

	protected void RecalculateMasks()
	{
		MyClear();
		foreach (AsyncAction a in this) {
			effect |= a.effect;
			executeMask |= a.executeMask;
		}
	}
	
	public void ExecuteNext(double currentTime = 0)
	{
		if ((currentTime >= nextExecutionTime) && (Count > 0)) {
			AsyncAction a = Peek();
			// Drops front actions that are done or whose dontExecuteMask overlaps the queue's
			// executeMask, which includes their own; e.g. executeMask 0b010 with dontExecuteMask
			// 0b011 gives 0b010, so it is dropped.
			while (a.done || ((executeMask & a.dontExecuteMask) > 0)) {
				Dequeue();
				a = null;
				if (Count > 0) {
					a = Peek();
				} else {
					break;
				}
			}
			if (a != null) {
				// A running front action stays queued until a later call sees it done.
				if (!a.executing) {
					if (!a.Execute()) {
						Dequeue();
					}
				}
			} 
		} 
	}
}
