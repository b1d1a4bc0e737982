using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs Routines (iterator methods) frame by frame. A yielded number waits that many seconds,
/// a yielded Routine waits until it finishes, anything else (null) waits one frame.
/// </summary>
public class RoutineManager : MonoBehaviour
{
	private static RoutineManager core;
	private readonly List<Routine> routines = new List<Routine>();

	public static RoutineManager Core
	{
		get
		{
			if (core == null)
			{
				GameObject go = new GameObject("RoutineManager");
				DontDestroyOnLoad(go);
				core = go.AddComponent<RoutineManager>();
			}
			return core;
		}
	}

	/// <summary>
	/// Runs the routine to its first yield at once, then on later frames.
	/// </summary>
	public Routine startRoutine(IEnumerable fiber)
	{
		Routine routine = new Routine(fiber);
		routines.Add(routine);
		Step(routine);
		return routine;
	}

	public void stopRoutine(Routine routine)
	{
		routine.finished = true;
		routines.Remove(routine);
	}

	private void Update()
	{
		foreach (Routine routine in routines.ToArray())
		{
			if (routine.paused || routine.finished)
			{
				continue;
			}
			if (routine.waitForTime >= 0f)
			{
				routine.waitForTime -= Time.deltaTime;
				if (routine.waitForTime > 0f)
				{
					continue;
				}
				routine.waitForTime = -1f;
			}
			if (routine.waitForCoroutine != null)
			{
				if (!routine.waitForCoroutine.finished)
				{
					continue;
				}
				routine.waitForCoroutine = null;
			}
			Step(routine);
		}
	}

	private void Step(Routine routine)
	{
		if (!routine.fiberEnum.MoveNext())
		{
			stopRoutine(routine);
			return;
		}
		object current = routine.fiberEnum.Current;
		if (current is float || current is int || current is double)
		{
			routine.waitForTime = System.Convert.ToSingle(current);
		}
		else if (current is Routine)
		{
			routine.waitForCoroutine = (Routine)current;
		}
	}
}
