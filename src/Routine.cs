/*
 * Holds the state of one coroutine: the enumerator that is stepped, its neighbours in a doubly
 * linked list, pause and finish flags, and what it is waiting on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Routine
{
	public Routine      listPrevious;
	public Routine		listNext;
		
	public IEnumerable  fiberSource;
	public IEnumerator  fiberEnum;
	
	public bool         paused;
	public bool         finished;
	
	/// <summary>
	/// A value of -1 means no frame or time wait is set, and Reset restores it.
	/// </summary>
	public int          waitForFrame = -1;
	public float        waitForTime = -1;
	public bool         waitForBool;
	public Routine		waitForCoroutine;
	
	public Routine(){}
	
	public Routine(IEnumerable fiberSource)
	{
		this.fiberSource = fiberSource;
		fiberEnum = fiberSource.GetEnumerator();
	}

	public Routine(IEnumerator fiberEnum)
	{
		this.fiberEnum = fiberEnum;
	}
	
	public Routine(Routine coroutine)
	{
		// Only the enumerator is shared, so stepping either Routine advances both.
		this.fiberEnum = coroutine.fiberEnum;
	}

	public Routine SetTo(IEnumerable fiberSource)
	{
		this.fiberSource = fiberSource;
		fiberEnum = fiberSource.GetEnumerator();
		return this;
	}
	
	public Routine SetTo(IEnumerator fiberEnum)
	{
		this.fiberEnum = fiberEnum;
		return this;
	}
	
	public void Reset()
	{
		paused = false;
		finished = false;
		waitForFrame = -1;
		waitForTime = -1;
	}
}
