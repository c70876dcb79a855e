/*
 * Keeps static local clocks and network clocks, both driven by the real time handed to Update and
 * FixedUpdate. Each call advances local and network clocks by the same step, so the network clocks
 * keep the offset last set by SetNetworkTime.
 */
using UnityEngine;

//**************************************************************************************
//**************************************************************************************
//**************************************************************************************
// Global time class that can be used along with SetNetworkTime to synchronize time across
// server and client instances.
//**************************************************************************************
//**************************************************************************************
//**************************************************************************************
public class NetTime
{
	static float myTime;
	static float myUnscaledTime;
	static float myFixedTime;
	static float networkTime;
	static float unscaledNetworkTime;
	static float fixedNetworkTime;
	static float myDeltaTime;
	static float myUnscaledDeltaTime;
	static float myFixedDeltaTime;
	static float myLatency;

	public static float localTime
	{
		get{return myTime;}
	}

	public static float localUnscaledTime
	{
		get{return myUnscaledTime;}
	}

	public static float localFixedTime
	{
		get{return myUnscaledTime;}
	}

	public static float time
	{
		get{return networkTime;}
	}

	public static float unscaledTime
	{
		get{return unscaledNetworkTime;}
	}

	public static float fixedTime
	{
		get{return fixedNetworkTime;}
	}

	public static float deltaTime
	{
		get{return myDeltaTime;}
	}

	public static float unscaledDeltaTime
	{
		get{return myUnscaledDeltaTime;}
	}

	public static float fixedDeltaTime
	{
		get{return myFixedDeltaTime;}
	}

	public static void Update(float realTime)
	{
		float timeScale = Time.timeScale;

		// The step is the given real time minus the time built up so far, so after this call the
		// unscaled clock equals realTime. For example, with a stored 10, realTime 10.5 and
		// timeScale 0.5, the unscaled step is 0.5 and the scaled step is 0.25.
		myUnscaledDeltaTime = realTime - myUnscaledTime;
		myDeltaTime = timeScale * myUnscaledDeltaTime;
		myUnscaledTime += myUnscaledDeltaTime;
		unscaledNetworkTime += myUnscaledDeltaTime;
		myTime += myDeltaTime;
		networkTime += myDeltaTime;
	}

	//**************************************************************************************
	public static void FixedUpdate(float realTime)
	{
		// The same pattern as Update, kept on its own so the fixed clock moves only at fixed
		// steps.
		myFixedDeltaTime = realTime - myFixedTime;
		myFixedTime += myFixedDeltaTime;
		fixedNetworkTime += myFixedDeltaTime;
	}

	//**************************************************************************************
	public static void SetNetworkTime(float time, float fixedTime, float latency)
	{
		// Adding latency pushes the sender's clock forward by the transit time; both unscaled and
		// fixed network time are set from the sender's fixed time.
		networkTime = time + latency;
		unscaledNetworkTime = fixedTime + latency;
		fixedNetworkTime = fixedTime + latency;
	}

}
