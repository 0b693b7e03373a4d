/*
 * Replay records with two encodings. Newtonsoft.Json uses short JsonProperty keys, and every class
 * here except OnlineFrameInputs also overrides WriteToBuffer and ReadFromBuffer from
 * BinarySerializable. Each binary pair visits the same fields in the same order and adds each
 * Write or Read result to a running index. It returns the total bytes handled, so callers can
 * place several records one after another in a single buffer. MatchReplayData nests SyncedRandoms,
 * SyncedGameModeSettings and an array of MatchReplayRound, and MatchReplayPlayer nests
 * PlayerEquippedItems and PlayerStats.
 */
using Newtonsoft.Json;
using UnityEngine;

public class MatchReplayPlayerDataChange : BinarySerializable
{
	#region FIELDS
	
	public int frame;
	public byte playerIndex;
	public bool characterChanged;
	public string characterId;
	public byte colorIndex;
	public bool debugDamageChanged;
	public bool useDebugDamage;
	public byte debugDamage;
	
	#endregion
	
	#region MODULE OVERRIDE
	
	/// <summary>
	/// This field order is the binary layout. ReadFromBuffer must follow it exactly, and adding or
	/// reordering a field makes buffers written earlier unreadable.
	/// </summary>
	public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
	{
		int index = startIndex;
		index += Write(frame, buffer, index);
		index += Write(playerIndex, buffer, index);
		index += Write(characterChanged, buffer, index);
		index += Write(characterId, buffer, index);
		index += Write(colorIndex, buffer, index);
		index += Write(debugDamageChanged, buffer, index);
		index += Write(useDebugDamage, buffer, index);
		index += Write(debugDamage, buffer, index);
		// Returns the number of bytes written, not the end offset, so a caller adds it to its own
		// offset.
		return index - startIndex;
	}
	
	public override int ReadFromBuffer(byte[] buffer, int startIndex)
	{
		int index = startIndex;
		index += Read(out frame, buffer, index);
		index += Read(out playerIndex, buffer, index);
		index += Read(out characterChanged, buffer, index);
		// String reads pass an extra argument of 100 that the matching Write call does not take.
		// Every string read in this file uses the same value.
		index += Read(out characterId, buffer, index, 100);
		index += Read(out colorIndex, buffer, index);
		index += Read(out debugDamageChanged, buffer, index);
		index += Read(out useDebugDamage, buffer, index);
		index += Read(out debugDamage, buffer, index);
		return index - startIndex;
	}
	
	#endregion
}

/// <summary>
/// One round, located by its starting frame and frame count. Its binary form is the three fields in
/// declared order.
/// </summary>
public class MatchReplayRound : BinarySerializable
{
	#region FIELDS
	
    [JsonProperty("s")]
    public int startFrame;
    [JsonProperty("c")]
	public int framesCount;
    [JsonProperty("f")]
	public bool finished;
	
	#endregion
	
	#region MODULE OVERRIDE

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
		int index = startIndex;
		index += Write(startFrame, buffer, index);
		index += Write(framesCount, buffer, index);
		index += Write(finished, buffer, index);
		return index - startIndex;
    }

	public override int ReadFromBuffer(byte[] buffer, int startIndex)
	{
		int index = startIndex;
		index += Read(out startFrame, buffer, index);
		index += Read(out framesCount, buffer, index);
		index += Read(out finished, buffer, index);
		return index - startIndex;
    }
	
	#endregion
}

/// <summary>
/// The JSON and binary forms cover different fields. stats is ignored by JSON but written in
/// binary. elo is left out of the binary form. isVerifiedOnlineAccount and playerNameLoaded appear
/// in neither.
/// </summary>
public class MatchReplayPlayer : BinarySerializable {
	
	#region FIELDS
	
	[JsonProperty ("i")]
	public byte index;
	[JsonProperty ("pN")]
	public string playerName;
	[JsonProperty ("pId")]
	public string playerId;
	[JsonProperty ("cId")]
	public string characterId;
	[JsonProperty ("c")]
	public byte colorIndex;
	[JsonProperty ("eq")]
	public PlayerEquippedItems equippedItems;
	[JsonProperty ("t")]
	public byte teamIndex;
	[JsonProperty ("gId")]
	public ushort gearId;
	[JsonProperty ("j")]
	[JsonConverter (typeof(BoolConverter))]
	public bool usingJoystick;
	[JsonProperty ("sUj")]
	[JsonConverter (typeof(BoolConverter))]
	public bool stickUpJump;

	[JsonIgnore]
	public PlayerStats stats;
	[JsonIgnore]
	public bool isVerifiedOnlineAccount;
	
	public int elo;
	
	[JsonIgnore]
	public bool playerNameLoaded;

	#endregion
	
	#region METHODS
	
	/// <summary>
	/// isVerified defaults to false, so a call that passes only a name also clears an earlier
	/// verification.
	/// </summary>
	public void SetName(string name, bool isVerified = false) {
		this.playerName = name;
		this.isVerifiedOnlineAccount = isVerified;
	}
	
	#endregion
	
	#region MODULE OVERRIDE
	
	public override int WriteToBuffer (byte[] buffer, int startIndex = 0)
	{
		int index = startIndex;
		// this.index refers to the field, because the running offset local is also named index.
		index += Write(this.index, buffer, index);
		index += Write(playerName, buffer, index);
		index += Write(playerId, buffer, index);
		index += Write(characterId, buffer, index);
		index += Write(colorIndex, buffer, index);
		// The nested record's byte count is added like any other field's, so the returned total
		// includes it.
		index += WriteNested<PlayerEquippedItems>(equippedItems, buffer, index);
		index += Write(teamIndex, buffer, index);
		index += Write(gearId, buffer, index);
		index += Write(usingJoystick, buffer, index);
		index += Write(stickUpJump, buffer, index);
		index += WriteNested<PlayerStats>(stats, buffer, index);
		return index - startIndex;
	}

	public override int ReadFromBuffer (byte[] buffer, int startIndex)
	{
		int index = startIndex;
		index += Read(out this.index, buffer, index);
		index += Read(out playerName, buffer, index, 100);
		index += Read(out playerId, buffer, index, 100);
		index += Read(out characterId, buffer, index, 100);
		index += Read(out colorIndex, buffer, index);
		// ReadNested takes the field by ref, so it can fill in or replace the nested object.
		index += ReadNested<PlayerEquippedItems>(ref equippedItems, buffer, index);
		index += Read(out teamIndex, buffer, index);
		index += Read(out gearId, buffer, index);
		index += Read(out usingJoystick, buffer, index);
		index += Read(out stickUpJump, buffer, index);
		index += ReadNested<PlayerStats>(ref stats, buffer, index);
		return index - startIndex;
	}
	
	#endregion
}

/// <summary>
/// Top-level replay record. matchId and dateTime are ignored by JSON but still written in binary,
/// and their position in the layout must stay fixed.
/// </summary>
public class MatchReplayData : BinarySerializable
{
	#region FIELDS

	[JsonProperty ("v")]
	public string version;
	[JsonIgnore]
	public string matchId;
	[JsonIgnore]
	public long dateTime;
	public byte gameType;
	[JsonProperty ("l")]
	public string level;
	[JsonProperty ("f")]
	public int framesCount;
	[JsonProperty ("aT")]
	public byte arcadeTower;
	[JsonProperty ("gF")]
	[JsonConverter (typeof(BoolConverter))]
	public bool gameFinished;
	[JsonProperty("sR")]
	public SyncedRandoms syncedRandoms;
	[JsonProperty("gM")]
	public SyncedGameModeSettings gameModeSettings;
	[JsonProperty ("rounds")]
	public MatchReplayRound[] rounds;

	#endregion
	
	#region MODULE OVERRIDE

	public override int WriteToBuffer (byte[] buffer, int startIndex = 0)
	{
		int index = startIndex;
		index += Write(version, buffer, index);
		index += Write(matchId, buffer, index);
		index += Write(dateTime, buffer, index);
		index += Write(gameType, buffer, index);
		index += Write(level, buffer, index);
		index += Write(framesCount, buffer, index);
		index += Write(arcadeTower, buffer, index);
		index += Write(gameFinished, buffer, index);
		index += WriteNested<SyncedRandoms>(syncedRandoms, buffer, index);
		index += WriteNested<SyncedGameModeSettings>(gameModeSettings, buffer, index);
		index += WriteNestedArr<MatchReplayRound>(rounds, buffer, index);
		return index - startIndex;
	}

	public override int ReadFromBuffer (byte[] buffer, int startIndex)
	{
		int index = startIndex;
		index += Read(out version, buffer, index, 100);
		index += Read(out matchId, buffer, index, 100);
		index += Read(out dateTime, buffer, index);
		index += Read(out gameType, buffer, index);
		index += Read(out level, buffer, index, 100);
		index += Read(out framesCount, buffer, index);
		index += Read(out arcadeTower, buffer, index);
		index += Read(out gameFinished, buffer, index);
		index += ReadNested<SyncedRandoms>(ref syncedRandoms, buffer, index);
		index += ReadNested<SyncedGameModeSettings>(ref gameModeSettings, buffer, index);
		// ReadNestedArr is given an extra argument of 20 that WriteNestedArr does not take.
		index += ReadNestedArr<MatchReplayRound>(ref rounds, buffer, index, 20);
		return index - startIndex;
	}

	#endregion
}

/// <summary>
/// Not BinarySerializable: only its JSON form, with keys f, i and p, is defined, and inputs and
/// positions travel as strings.
/// </summary>
public class OnlineFrameInputs
{
    [JsonProperty("f")]
    public int frames;

    [JsonProperty("i")]
    public string inputs;

    [JsonProperty("p")]
    public string positions;
}
