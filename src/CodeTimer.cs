/*
 * Measures stopwatch ticks between StartTimer and StopTimer on a single scene-wide instance,
 * logging the elapsed ticks after each stop.
 */
using UnityEngine;
using System.Diagnostics;

public class CodeTimer : MonoBehaviour 
{
	private	Stopwatch		watch;

	public CodeTimer()
	{
	}

	public static CodeTimer Instance { get; protected set; }

	void Awake() 
	{
		Instance = this;
		watch = new Stopwatch();
	}

	public void StartTimer()
	{
		watch.Start();
	}

	public void StopTimer(string name = "")
	{
		watch.Stop ();
		UnityEngine.Debug.Log (name + " Function Time Taken: " + watch.ElapsedTicks + "ticks");
		// Resetting here makes each timing start again from zero.
		watch.Reset ();
	}
}
