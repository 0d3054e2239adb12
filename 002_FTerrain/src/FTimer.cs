using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Game timer (FGameMode.gameTimer, GameController.timer) and countdown (FGameMode.countdownTimer,
/// FGameModePlayer.mainTimer): counts elapsedTime in game time while running and not paused and,
/// with hasTimeout, counts remainingTime down and calls the timeout action once when it reaches 0.
/// The counting is done by TimerUpdateCoroutine, which StartTimerCO runs itself.
/// </summary>
[Serializable]
public class FTimer
{
	public bool hasTimeout;

	public float elapsedTime;
	public float remainingTime;

	public bool running;
	public bool paused;

	[NonSerialized]
	Action timeoutAction;

	// Each started update coroutine keeps the run id it was started for and ends when a newer start
	// or a reset changes it, so a restarted timer is never counted twice.
	[NonSerialized]
	int runId;

	public void SetTimeoutAction(Action ac)
	{
		timeoutAction = ac;
	}

	public void AddRemainingTime(float tm)
	{
		remainingTime += tm;
	}

	/// <summary>
	/// Stops the timer and clears both times.
	/// </summary>
	public void TimerReset()
	{
		runId++;
		running = false;
		paused = false;
		elapsedTime = 0f;
		remainingTime = 0f;
	}

	/// <summary>
	/// Marks the timer running from its current times; the counting is TimerUpdateCoroutine.
	/// </summary>
	public void TimerStart()
	{
		runId++;
		running = true;
		paused = false;
	}

	/// <summary>
	/// Adds startTime to the remaining time (the time allowed before the timeout), starts the timer
	/// and its update coroutine.
	/// </summary>
	public void StartTimerCO(float startTime = 0f)
	{
		AddRemainingTime(startTime);
		TimerStart();
		FMonoTools.FStartCoroutine(TimerUpdateCoroutine());
	}

	public void Stop()
	{
		running = false;
		paused = false;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Play()
	{
		paused = false;
	}

	/// <summary>
	/// The timeout will not fire any more (the mode was completed); the timer keeps counting.
	/// </summary>
	public void StopTimeout()
	{
		hasTimeout = false;
	}

	public IEnumerator TimerUpdateCoroutine()
	{
		int id = runId;

		while(running && id == runId)
		{
			if(!paused)
			{
				float dt = Time.deltaTime;
				elapsedTime += dt;

				if(hasTimeout)
				{
					remainingTime -= dt;

					if(remainingTime <= 0f)
					{
						remainingTime = 0f;
						running = false;

						if(timeoutAction != null)
							timeoutAction();

						yield break;
					}
				}
			}

			yield return null;
		}
	}
}
