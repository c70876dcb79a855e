/*
 * A countdown advanced by hand through Tick that fires once or repeatedly. Its length is either
 * fixed or picked at random between a minimum and maximum at construction, on Restart and on each
 * loop.
 */
using System;
using UnityEngine;

public class Timer
{
	private float totalTime;
	private float remainingTime;
	private bool looping;
	private bool running;

	private float minimumTime;
	private float maximumTime;
	private bool randomizeAfterLooping;

	public Timer(float TimeInSeconds, bool looping)
	{
		totalTime = TimeInSeconds;
		remainingTime = totalTime;
		this.looping = looping;
		running = true;
	}

	public Timer(float minimumTime, float maximumTime, bool looping)
	{
		totalTime = UnityEngine.Random.Range(minimumTime, maximumTime);
		remainingTime = totalTime;
		this.looping = looping;
		this.minimumTime = minimumTime;
		this.maximumTime = maximumTime;
		randomizeAfterLooping = true;
		running = true;
	}

	public float Remaining
	{
		get {
			// Fraction left: 1 at start, falling toward 0, and 0 once stopped.
			if (running)
				return remainingTime / totalTime;
			else
				return 0;
		}
	}

	public float RemainingTime
	{
		get {
			if (running)
				return remainingTime;
			else
				return 0;
		}
	}

	public void Restart()
	{
		if (randomizeAfterLooping)
		{
			totalTime = UnityEngine.Random.Range(minimumTime, maximumTime);
		}
		remainingTime = totalTime;
		running = true;
	}

	public bool Tick(float deltaTime)
	{
		if (!running) return false;

		// Returns true on the call after time reaches zero, not on the call that crosses it.
		if (remainingTime <= 0)
		{
			if (looping)
			{
				if (randomizeAfterLooping)
				{
					totalTime = UnityEngine.Random.Range(minimumTime, maximumTime);				
				}
				// Adding instead of resetting carries any overshoot into the next cycle, so a
				// 1-second loop sitting at -0.2 restarts at 0.8.
				remainingTime += totalTime;
			}
			else
			{
				running = false;
			}

			return true;
		}

		remainingTime -= deltaTime;
		return false;
	}

}
