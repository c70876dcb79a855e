using System;
using System.Collections.Generic;
using UnityEngine;

public class NetPacketBuffer
{
	// Sliding window protocol:
	// -------------------------

	public struct PacketFrame
	{
		public byte sequence;
		public bool acknowledged;
		public float time;
		public float resendTime;
		public float ackTime;
		public byte[] data;

		public void ResetFrame()
		{
			acknowledged = false;
			time = 0;
			resendTime = 0;
			ackTime = 0;
			data = null;
		}
	}

	const byte WindowSize = 40;
	const byte MaxSequenceNumber = 80;
	const byte InvalidSequenceNumber = MaxSequenceNumber;
	const float AckTimeout = 0.8f;		// how long to wait until we consider packet lost (used for checking if we should process new packets)
	const float ResendTimer = 0.4f;		// how often to accept repeated packet request (prevent mass resending of requested packets from multiple detected lost packets)

	// outgoing
	List<byte[]> outgoingBuffer;
	PacketFrame[] outgoingWindow;		// fixed size array as we need random indexing, using List with resizing capacity for performance reasons
	byte firstOutgoing;

	// incoming
	PacketFrame[] incomingWindow;
	List<byte[]> incomingBuffer;
	byte firstIncoming;
	float avgAckTime;


	// can modify if more control information is needed in a future version
	const byte FrameFlagAck = 0x80;


	///////////////////////////////////////////////////////////////////////////
	public NetPacketBuffer()
	{
		outgoingBuffer = new List<byte[]>();
		outgoingWindow = new PacketFrame[MaxSequenceNumber];

		incomingBuffer = new List<byte[]>();
		incomingWindow = new PacketFrame[MaxSequenceNumber];

		// the incoming window has to be initialized as we're waiting to receive a specific sequence incrementally, i.e.
		// initial state has to be known to properly initialize the buffer
		for (byte i = 0; i < MaxSequenceNumber; i++)
		{
			outgoingWindow[i].ResetFrame();
			outgoingWindow[i].sequence = i;

			incomingWindow[i].ResetFrame();
			incomingWindow[i].sequence = i;
		}
	}

	public float averageAckTime
	{
		get
		{
			return avgAckTime;
		}
	}



	///////////////////////////////////////////////////////////////////////////
	// SendData(byte[], uint)
	// Queues data to be sent reliably
	///////////////////////////////////////////////////////////////////////////
	public void SendData(byte[] data, uint size)
	{
		// The extra leading byte is reserved for the sequence number, so payloads arrive at the
		// receiver one byte shorter than the buffer. Array.Copy throws if size exceeds
		// data.Length.
		byte[] buffer = new byte[size + 1];
		buffer[0] = InvalidSequenceNumber;	// will be overwritten once we fetch it from the buffer
		Array.Copy(data, 0, buffer, 1, size);

		outgoingBuffer.Add(buffer);
	}

	///////////////////////////////////////////////////////////////////////////
	// SendOutgoingPackets(NetPlayer)
	// Sends all buffered packets
	///////////////////////////////////////////////////////////////////////////
	public void SendOutgoingPackets(NetPlayer target)
	{
		float time = Time.fixedTime;
		byte windowIndex = firstOutgoing;
		byte i = 0;

		// First make sure we send all unacknowledged packets so we're not stuck and other player doesn't get lost packets (for example if previous client reliable message packet never went through)
		for (; i < WindowSize; i++, windowIndex++)
		{
			if (windowIndex >= MaxSequenceNumber)
				windowIndex = 0;

			// reached end of buffer, all good
			if (outgoingWindow[windowIndex].data == null)
				break;

			if (outgoingWindow[windowIndex].acknowledged)
				continue;

			// packet probably lost (or reply was lost), resend
			if (outgoingWindow[windowIndex].time + AckTimeout < time)
			{
				outgoingWindow[windowIndex].time = time;
				outgoingWindow[windowIndex].resendTime = time;
				target.SendP2PData(outgoingWindow[windowIndex].data, (uint)outgoingWindow[windowIndex].data.Length, 1, false, true);
			}
		}

		// Send queued reliable messages if we have buffer space available
		if (outgoingBuffer.Count == 0)
			return;

		// The index i carries over from the resend loop, so new frames only fill slots left in the
		// 40-frame window. A full window leaves the remaining data queued in outgoingBuffer.
		for (; i < WindowSize; i++)
		{
			if (outgoingBuffer.Count == 0)
				break;

			outgoingWindow[windowIndex].ResetFrame();
			outgoingWindow[windowIndex].time = time;

			// data array contains 1 free byte which we'll use to store the frame sequence number
			outgoingBuffer[0][0] = windowIndex;
			outgoingWindow[windowIndex].data = outgoingBuffer[0];

			outgoingBuffer.RemoveAt(0);

			target.SendP2PData(outgoingWindow[windowIndex].data, (uint)outgoingWindow[windowIndex].data.Length, 1, false);

			// Increment window index with wrap-around
			if (++windowIndex >= MaxSequenceNumber)
			{
				windowIndex = 0;
			}
		}
	}

	void HandleAcknowledgement(NetPlayer source, byte acknowledgedSequence, byte firstMissingFrame)
	{
		float time = Time.fixedTime;

		outgoingWindow[acknowledgedSequence].acknowledged = true;
		outgoingWindow[acknowledgedSequence].ackTime = time;

		byte windowIndex = firstOutgoing;
		int seq = 0;
		avgAckTime = 0;

		// Update sliding window
		for (byte i = 0; i < WindowSize; i++)
		{
			if (outgoingWindow[windowIndex].acknowledged == false || outgoingWindow[windowIndex].data == null)
				break;

			avgAckTime += (outgoingWindow[windowIndex].ackTime - outgoingWindow[windowIndex].time);
			seq++;

			// This walk steps backwards from firstOutgoing, unlike the forward release loop below.
			// avgAckTime is zeroed first, so it stays 0 when no frame counts.
			if (windowIndex == 0)
				windowIndex = MaxSequenceNumber-1;
			else
				windowIndex--;
		}

		if (seq != 0)
		{
			avgAckTime = avgAckTime / seq;
		}

		windowIndex = firstOutgoing;

		for (byte i = 0; i < WindowSize; i++)
		{
			// check if we touched an already cleared buffer
			if (outgoingWindow[windowIndex].acknowledged == false || outgoingWindow[windowIndex].data == null)
				break;

			outgoingWindow[windowIndex].ResetFrame();

			if (++windowIndex >= MaxSequenceNumber)
			{
				windowIndex = 0;
			}

			// firstOutgoing only advances past a contiguous run of acknowledged frames. One
			// acknowledged frame after a gap keeps the window from sliding.
			firstOutgoing = windowIndex;
		}

		if (firstMissingFrame != InvalidSequenceNumber)
		{
			// process missing frames in window

			windowIndex = firstMissingFrame;
			// This counts frames from the missing frame up to the ack, inclusive and wrapped at
			// 80. Missing 78 and ack 1 give (80-78)+1+1 = 4, covering frames 78, 79, 0 and 1.
			byte length = (byte)(firstMissingFrame <= acknowledgedSequence ? (acknowledgedSequence - firstMissingFrame + 1) : ((MaxSequenceNumber - firstMissingFrame) + acknowledgedSequence + 1));

			while (true)
			{
				if (outgoingWindow[windowIndex].acknowledged == false && outgoingWindow[windowIndex].data != null)
				{
					outgoingWindow[windowIndex].time = time;
					outgoingWindow[windowIndex].resendTime = time;
					source.SendP2PData(outgoingWindow[windowIndex].data, (uint)outgoingWindow[windowIndex].data.Length, 1, false, true);
				}

				// Increment window index with wrap-around
				if (++windowIndex >= MaxSequenceNumber)
				{
					windowIndex = 0;
				}

				// Reached the end of missing frames
				if (--length == 0)
					break;
			}
		}
	}

	public bool IsWaitingToSendData()
	{
		return (true);
	}

	public void ReceiveData(NetPlayer source, byte[] buffer, uint size)
	{
		if (buffer == null || buffer.Length < 1)
			return;

		byte sequence = buffer[0];

		// The top bit marks an ack frame. This leaves 7 bits for the sequence, and all 80 values
		// (0-79) fit.
		if ((sequence & FrameFlagAck) != 0)
		{
			if (buffer.Length < 2)
				return;

			// remove chrl byte
			sequence &= 0x7F;
			byte firstMissingFrame = buffer[1];

			// sequence numbers must address the window, the missing frame may also be InvalidSequenceNumber
			if (sequence >= MaxSequenceNumber || firstMissingFrame > InvalidSequenceNumber)
				return;

			HandleAcknowledgement(source, sequence, firstMissingFrame);
			return;
		}

		if (sequence >= MaxSequenceNumber)
			return;

		float time = Time.fixedTime;
		byte[] data = new byte[buffer.Length - 1];
		Array.Copy(buffer, 1, data, 0, data.Length);

		// When the packet arrived incomplete (i.e. wrong sequence) we add the data, but don't acknowledge it as having properly received it
		byte missingFrame = InvalidSequenceNumber;

		if (IsInReceivingWindow(sequence))
		{
			// Store data
			incomingWindow[sequence].data = data;

			// Acknowledge frames
			byte windowIndex = firstIncoming;
			// This is the distance from firstIncoming to the received sequence, inclusive and
			// wrapped. firstIncoming 75 and sequence 2 give 5 + 2 + 1 = 8.
			byte frameCount = (byte)(firstIncoming <= sequence ? (sequence - firstIncoming + 1) : ((MaxSequenceNumber - firstIncoming) + sequence + 1));

			for (byte i = 0; i < WindowSize; i++)
			{
				// Reached end of first in-line packets
				if (incomingWindow[windowIndex].data == null)
				{
					// are we waiting for remaining packets?
					if (frameCount > 0 && incomingWindow[windowIndex].resendTime + ResendTimer < time)
					{
						// mark frame to re-send, the list end is reached only once (at the first packet that wasn't received yet), i.e.
						// firstNonOrderedPacket is expected to be the buffer's frame where packets were lost
						incomingWindow[windowIndex].resendTime = time;
						missingFrame = windowIndex;
					}

					// we've reached the end of available data, exit loop with last index
					break;
				}

				// we have full packet available, add it
				incomingBuffer.Add(incomingWindow[windowIndex].data);

				// free memory
				incomingWindow[windowIndex].ResetFrame();

				// Increment window index with wrap-around
				if (++windowIndex >= MaxSequenceNumber)
				{
					windowIndex = 0;
				}

				// remember current buffer index in case we need to resize (slide) the window next time
				firstIncoming = windowIndex;

				// Decrementing i inside this loop changes how many frames it can deliver per call.
				// Any edit here needs checking against the 40-frame bound.
				if (--i == 0)
					break;

				if (frameCount > 0)
					frameCount--;
			}
		}

		// An ack is sent for every data frame, even one outside the receiving window. This lets
		// the sender release frames whose earlier ack was lost.
		AcknowledgePacket(source, sequence, missingFrame);
	}

	bool IsInReceivingWindow(byte sequence)
	{
		if (firstIncoming < WindowSize)
		{
			// either in first window or before
			return (sequence >= firstIncoming && sequence < firstIncoming + WindowSize);
		}
		else
		{
			// The window wraps past index 79. firstIncoming 60 accepts 60-79 and 0-19, which is 40
			// sequences in total.
			return (sequence >= firstIncoming || sequence < (firstIncoming - WindowSize));
		}
	}

	void AcknowledgePacket(NetPlayer source, byte sequence, byte missingFrame)
	{
		byte[] ack = new byte[2];

		ack[0] = sequence;
		ack[0] |= FrameFlagAck;
		ack[1] = missingFrame;

		source.SendP2PData(ack, (uint)ack.Length, 1, false, false, true);
	}

	public NetPacket ReadPacket()
	{
		// ReadPacket throws if incomingBuffer is empty, so callers must check IsDataAvailable
		// first.
		NetPacket packet = new NetPacket(incomingBuffer[0]);		// takes ownership of pointer
		incomingBuffer.RemoveAt(0);

		return packet;
	}

	public bool IsDataAvailable()
	{
		return incomingBuffer.Count > 0;
	}
}
