/*
 * Counts bytes and packets sent and received, then turns those counts into per-second rates,
 * peaks, a reliable resend ratio and session averages. Send and Receive add to both running totals
 * and per-interval counters, and they count nothing while GameManager.instance is null. Process
 * must be called repeatedly: once at least averageInterval seconds have passed, it turns the
 * per-interval counters into rates, raises the peaks and clears the counters. Process also adds to
 * the time the interface has been up, which the average rates divide by.
 */
using UnityEngine;
//**************************************************************************************
//**************************************************************************************
//**************************************************************************************
// NetStats computes useful statistics about the connection quality of a server or client
// instance. This includes packet loss, upload and download kb/s, as well as total
// bytes and packets transferred.
//
// Stat processing functions are called whenever data enters or leaves a NetPeer, so in
// most cases you will not need to call anything manually in order to use the functionality
// provided by this class.
//**************************************************************************************
//**************************************************************************************
//**************************************************************************************
public class NetStats
{
	//**************************************************************************************
	//   PROPERTIES
	//**************************************************************************************

	public const float averageInterval = 1f;


	/// <summary>
	/// Seconds during which at least one player was counted by the peer; it starts at 1 so the
	/// average rates never divide by zero.
	/// </summary>
	float interfaceUp;
	/// <summary>
	/// Time of the last rate update; it starts at 0, so the first window runs from time zero to the
	/// first call after one second.
	/// </summary>
	float prevUpdate;


	//**************************************************************************************
	//   CONSTRUCTOR / DESTRUCTOR
	//**************************************************************************************


	public NetStats()
	{
		interfaceUp = 1f;
	}



	//**************************************************************************************
	//   INTERFACE
	//**************************************************************************************

	//**************************************************************************************
	public ulong receivedPackets
	{
		get{return receivedPacketCount;}
	}

	//**************************************************************************************
	public float receivedPPS
	{
		get{return receivedPacketsRateCache;}
	}

	//**************************************************************************************
	public float receivedPeakPPS
	{
		get{return receivedPacketsRatePeak;}
	}

	//**************************************************************************************
	public ulong received
	{
		get{return receivedBytes;}
	}

	//**************************************************************************************
	public ulong sentPackets
	{
		get{return sentPacketCount;}
	}

	//**************************************************************************************
	public float sentPPS
	{
		get{return sentPacketsRateCache;}
	}

	//**************************************************************************************
	public float sentPeakPPS
	{
		get{return sentPacketsRatePeak;}
	}

	//**************************************************************************************
	public ulong sent
	{
		get{return sentBytes;}
	}

	//**************************************************************************************
	public float sentPacketLoss
	{
		get{return reliableSentPacketLoss;}
	}

	//**************************************************************************************
	public float uploadRate
	{
		get{return uploadRateCache;}
	}

	//**************************************************************************************
	public float uploadPeak
	{
		get{return uploadRatePeak;}
	}

	//**************************************************************************************
	public float downloadRate
	{
		get{return downloadRateCache;}
	}

	//**************************************************************************************
	public float downloadPeak
	{
		get{return downloadRatePeak;}
	}

	//**************************************************************************************
	public float uploadRateAvg
	{
		// Whole kilobytes sent divided by seconds up; the integer division drops any remainder, so
		// 5120 bytes over 2.5 seconds gives 5 / 2.5 = 2 KB/s, while 1500 bytes counts as 1 KB.
		get{return (float)(sentBytes / 1024uL) / interfaceUp;}
	}

	//**************************************************************************************
	public float downloadRateAvg
	{
		get{return (float)(receivedBytes / 1024uL) / interfaceUp;}
	}

	//**************************************************************************************
	// Internally NetStats is using this method to compute statistics. You should never call
	// this function yourself manually.
	//**************************************************************************************
	public void Process()
	{
		float t = NetTime.localFixedTime;
		// The window is the real time since the last rate update, not one frame, so rates stay
		// correct when calls are uneven.
		float dt = t - prevUpdate;

		// Example: 3072 bytes gathered over a 1.5 second window gives (3072 / 1024) / 1.5 = 2
		// KB/s.
		if(dt >= averageInterval)
		{
			//compute bytes per second
			uploadRateCache = ((float)uploadRateBytes / 1024f) / dt;
			downloadRateCache = ((float)downloadRateBytes / 1024f) / dt;

			//compute packets per second
			sentPacketsRateCache = sentPacketsRate / dt;
			receivedPacketsRateCache = receivedPacketsRate / dt;

			//update peaks
			if(uploadRateCache > uploadRatePeak)
			{
				// Peaks only ever rise here and nothing shown resets them, so they hold the
				// highest rate seen for the life of this object.
				uploadRatePeak = uploadRateCache;
			}

			if(downloadRateCache > downloadRatePeak)
			{
				downloadRatePeak = downloadRateCache;
			}

			if(sentPacketsRateCache > sentPacketsRatePeak)
			{
				sentPacketsRatePeak = sentPacketsRateCache;
			}

			if(receivedPacketsRateCache > receivedPacketsRatePeak)
			{
				receivedPacketsRatePeak = receivedPacketsRateCache;
			}

			//clean up for the next interval
			uploadRateBytes = 0uL;
			// Only the per-interval counters are cleared; the totals such as sentBytes keep
			// growing.
			downloadRateBytes = 0uL;
			sentPacketsRate = 0uL;
			receivedPacketsRate = 0uL;

			// Taking the current time as the new window start means leftover time past the
			// interval is not carried over.
			prevUpdate = t;
		}

		// Uptime only grows while the peer has a player, so the averages measure time spent
		// connected.
		interfaceUp += NetworkManager.instance.peer.playerCount >= 1 ? Time.unscaledDeltaTime : 0f;
	}

	//**************************************************************************************
	//call this function when sending a packet to another peer
	public void Send(uint bytes, bool isReliable, bool isResent, bool isAckOrRequest)
	{
		// Nothing is counted outside a running game, so stats from menus or loading never enter
		// the totals.
		if(GameManager.instance == null) return;
		// Ack and request packets are left out of every counter, including the byte totals.
		if(isAckOrRequest) return;

		++sentPacketCount;
		++sentPacketsRate;
	
		// Loss is estimated as resent reliable packets over all reliable packets sent; for example
		// 2 resends out of 40 gives 0.05. The count is raised before the division, so the divisor
		// is never zero.
		if(isReliable)
		{
			++sentReliablePacketCount;
			sentReliableBytes += bytes;
			if(isResent)
			{
				++resentReliablePacketCount;
				resentReliableBytes += bytes;
			}

			//update packet loss
			reliableSentPacketLoss = (float)resentReliablePacketCount / (float)sentReliablePacketCount;
		}
	
		sentBytes += bytes;
		uploadRateBytes += bytes;
	}

	//**************************************************************************************
	//call this function when receiving a packet from another peer
	public void Receive(uint bytes)
	{
		// Incoming data is only counted while a game is running, matching Send.
		if(GameManager.instance == null) return;

		++receivedPacketCount;
		++receivedPacketsRate;
	
		receivedBytes += bytes;
		downloadRateBytes += bytes;
	}

	/// <summary>
	/// Fields ending in Rate or RateBytes hold counts for the current interval, those ending in
	/// Cache hold the last computed rate, and those ending in Peak hold the highest rate seen.
	/// </summary>
	ulong receivedPacketCount;
	ulong receivedPacketsRate;
	float receivedPacketsRateCache;
	float receivedPacketsRatePeak;
	ulong receivedBytes;
	ulong sentPacketCount;
	ulong sentPacketsRate;
	float sentPacketsRateCache;
	float sentPacketsRatePeak;
	ulong sentBytes;
	ulong sentReliablePacketCount;
	ulong sentReliableBytes;
	ulong resentReliablePacketCount;
	ulong resentReliableBytes;
	float reliableSentPacketLoss;
	ulong uploadRateBytes;
	float uploadRateCache;
	float uploadRatePeak;
	ulong downloadRateBytes;
	float downloadRateCache;
	float downloadRatePeak;
}
