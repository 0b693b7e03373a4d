/*
 * Holds the plain data types shared by the multiplayer code. A station record for each peer works
 * out its round-trip time from paired ping timestamps and records when it started waiting to
 * connect. The file also has value structs for session attributes and listed sessions, and an
 * exception for a bad attribute type.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

	namespace Brawlout.Multiplayer {

public class MultiplayerStation
{
	/// <summary>
	/// Steam ID
	/// </summary>
	public ulong Id { get; private set; }	
	

	/// <summary>
	/// Station name
	/// </summary>
	public string Name { get; internal set; }

	/// <summary>
	/// Ping in ms, -1 unknown. Refreshed periodically.
	/// </summary>
	public int Rtt { get; internal set; }
	
	public string SDA { get; internal set; }

	public uint IpAddress { get; internal set; }

	public int Port { get; internal set; }

	public ushort RoomMemberId { get; internal set; }

	internal float lastPingTime;
	/// <summary>
	/// Setting the response time closes a ping. If a send time is pending and both times are
	/// positive, Rtt becomes their difference in milliseconds; for example, sent at 10.20 s and
	/// answered at 10.25 s gives 50. lastPingTime is always reset to 0 afterwards, which marks that
	/// no ping is outstanding.
	/// </summary>
	internal float lastPingResponseTime
	{
		get { return _lastPingResponseTime; }
		set
		{
			_lastPingResponseTime = value;
			if (lastPingTime > 0 && _lastPingResponseTime > 0)
			{
				Rtt = Mathf.RoundToInt((_lastPingResponseTime - lastPingTime) * 1000f);
			}

			lastPingTime = 0;
		}
	}

	private float _lastPingResponseTime;

	internal float p2pDisconnectTime;
	/// <summary>
	/// Only a real change of the flag touches the timestamp, so setting it to true again keeps the
	/// original start time. Clearing the flag resets the time to 0.
	/// </summary>
	internal bool isWaitingToConnect
	{
		get { return _isWaitingToConnect; }
		set
		{
			if (value != _isWaitingToConnect)
			{
				_isWaitingToConnect = value;
				if (_isWaitingToConnect)
				{
					waitingToConnectTime = Time.realtimeSinceStartup;
				}
				else
				{
					waitingToConnectTime = 0;
				}
			}
		}
	}
	internal float waitingToConnectTime { get; private set; }

	private bool _isWaitingToConnect;

	public MultiplayerStation()
	{
		Rtt = -1;
	}

	public MultiplayerStation(ulong id, string name)
		: this()
	{
		// An id of 0 is rejected, and a null or empty name becomes "Unknown", so a built station
		// always has a non-zero id and a name.
		if (id == 0)
		{
			throw new ArgumentOutOfRangeException("id");
		}

		if (string.IsNullOrEmpty(name))
		{
			name = "Unknown";
		}

		Id = id;
		Name = name;
	}
}


public struct SessionAttribute
{
	public string name;
	public uint value;

	/// <summary>
	/// An attribute counts as present only when its name is non-empty; its value plays no part.
	/// </summary>
	public bool HasValue()
	{
		return !string.IsNullOrEmpty(name);
	}
}

public struct ListSessionInfo
{
	public string id;
	public string joinHandle;
	public ulong ownerId;
	public string ownerName;
	public uint members;
	public uint maxMembers;
	public SessionAttribute[] attributes;

	public override string ToString()
	{
		// Falls back to the numeric owner id when no owner name is set.
		return "sessionId: " + id + ", owner: " + (!string.IsNullOrEmpty(ownerName) ? ownerName : ownerId.ToString())
			+ ", " + members + "/" + maxMembers + " members, joinHandle: " + joinHandle;
	}
}

public class InvalidAttributeTypeException : InvalidOperationException
{
	public InvalidAttributeTypeException()
		: base("Invalid attribute type!")
	{
	}
}
}
