/*
 * Defines the lobby messages exchanged between clients and the server. Each class writes its
 * fields in a fixed order and reads them back in the same order, and both methods return the
 * number of bytes consumed. ClientLobbyState describes one player. ServerLobbyState bundles those
 * with an index and the synced game-mode settings. FullClientPlayerData adds nested player data
 * and equipped items to the lobby status. ServerGoToStageSelectMessage bundles those records with
 * the settings. Reads pass extra arguments that writes lack: 100 for strings and 20 for nested
 * arrays.
 */
using UnityEngine;
using Rewired;

public class ClientLobbyState : BinarySerializable
{
    /// <summary>
    /// Travels as a single byte, so PlayerLobbyStatus values must fit in 0 to 255.
    /// </summary>
    public PlayerLobbyStatus status;
    public int teamIndex;
    public ulong playerId;
    public string playerName;
    public bool isLeader;
    public ushort tauntEmojiL;
    public ushort tauntEmojiU;
    public ushort tauntEmojiR;

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        int writeIndex = startIndex;
        // The field sequence here is the wire format; adding, removing or reordering a field must
        // be mirrored in ReadFromBuffer and on every peer, or all following fields misalign.
        writeIndex += Write((byte)status, buffer, writeIndex);
        writeIndex += Write(teamIndex, buffer, writeIndex);
        writeIndex += Write(playerId, buffer, writeIndex);
        writeIndex += Write(playerName, buffer, writeIndex);
        writeIndex += Write(isLeader, buffer, writeIndex);
		writeIndex += Write(tauntEmojiL, buffer, writeIndex);
		writeIndex += Write(tauntEmojiU, buffer, writeIndex);
		writeIndex += Write(tauntEmojiR, buffer, writeIndex);
        // Returns the bytes written, not the end position; starting at 10 and ending at 40 returns
        // 30.
        return writeIndex - startIndex;
    }

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        int readIndex = startIndex;
        // The status is read as a raw byte and cast without a range check; C# allows a byte with
        // no matching enum member, and it produces an unnamed status value.
        byte statusByte = 0;
        readIndex += Read(out statusByte, buffer, readIndex);
        status = (PlayerLobbyStatus)statusByte;
        readIndex += Read(out teamIndex, buffer, readIndex);
        readIndex += Read(out playerId, buffer, readIndex);
        // The 100 passed with playerName has no counterpart in WriteToBuffer.
        readIndex += Read(out playerName, buffer, readIndex, 100);
        readIndex += Read(out isLeader, buffer, readIndex);
		readIndex += Read(out tauntEmojiL, buffer, readIndex);
		readIndex += Read(out tauntEmojiU, buffer, readIndex);
		readIndex += Read(out tauntEmojiR, buffer, readIndex);
        return readIndex - startIndex;
    }
}

//Client -> Server -> All Clients
//Server sends this message to all players when a player joins or some lobby attribute changes
public class ServerLobbyState : BinarySerializable
{
    public int playerIndex;
    public ClientLobbyState[] players;
    public SyncedGameModeSettings gameModeSettings;

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        int writeIndex = startIndex;
        writeIndex += Write(playerIndex, buffer, writeIndex);
        // The nested player array comes before the settings, matching the read order below.
        writeIndex += WriteNestedArr(players, buffer, writeIndex);
        writeIndex += WriteNested(gameModeSettings, buffer, writeIndex);
        return writeIndex - startIndex;
    }

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        int readIndex = startIndex;
        readIndex += Read(out playerIndex, buffer, readIndex);
        // Both nested fields are passed by ref, so ReadNestedArr and ReadNested receive the
        // existing references along with the buffer.
        readIndex += ReadNestedArr(ref players, buffer, readIndex, 20);
        readIndex += ReadNested(ref gameModeSettings, buffer, readIndex);
        return readIndex - startIndex;
    }
}

public class FullClientPlayerData : BinarySerializable
{
    public PlayerData playerData;
    public PlayerEquippedItems playerEquippedItems;
    public bool usingJoystick;
    public bool stickUpJump;
    
    
    public PlayerLobbyStatus status;
    public int teamIndex;
    public bool isLeader;

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        int writeIndex = startIndex;
        // The nested objects come first here, ahead of the flags, unlike ClientLobbyState, which
        // starts with status.
        writeIndex += WriteNested(playerData, buffer, writeIndex);
        writeIndex += WriteNested(playerEquippedItems, buffer, writeIndex);
        writeIndex += Write(usingJoystick, buffer, writeIndex);
        writeIndex += Write(stickUpJump, buffer, writeIndex);
        // Status uses the same single-byte encoding as ClientLobbyState and is cast back the same
        // way on read.
        writeIndex += Write((byte)status, buffer, writeIndex);
        writeIndex += Write(teamIndex, buffer, writeIndex);
        writeIndex += Write(isLeader, buffer, writeIndex);
        return writeIndex - startIndex;
    }

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        int readIndex = startIndex;
        readIndex += ReadNested(ref playerData, buffer, readIndex);
        readIndex += ReadNested(ref playerEquippedItems, buffer, readIndex);
        readIndex += Read(out usingJoystick, buffer, readIndex);
        readIndex += Read(out stickUpJump, buffer, readIndex);
        byte statusByte = 0;
        readIndex += Read(out statusByte, buffer, readIndex);
        status = (PlayerLobbyStatus)statusByte;
        readIndex += Read(out teamIndex, buffer, readIndex);
        readIndex += Read(out isLeader, buffer, readIndex);
        return readIndex - startIndex;
    }
}

//Server -> All Clients
//Tells all clients to go to stage select screen, sending the data they need to share
public class ServerGoToStageSelectMessage : BinarySerializable
{
    public FullClientPlayerData[] players;
    public SyncedGameModeSettings gameModeSettings;

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        int writeIndex = startIndex;
        writeIndex += WriteNestedArr(players, buffer, writeIndex);
        writeIndex += WriteNested(gameModeSettings, buffer, writeIndex);
        return writeIndex - startIndex;
    }

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        int readIndex = startIndex;
        // Uses the same 20 array argument as ServerLobbyState.
        readIndex += ReadNestedArr(ref players, buffer, readIndex, 20);
        readIndex += ReadNested(ref gameModeSettings, buffer, readIndex);
        return readIndex - startIndex;
    }
}
