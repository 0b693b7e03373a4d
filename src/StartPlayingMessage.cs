/*
 * Carries a start delay in seconds, nested synced random state and a match id string. They are
 * written and read in that order, and each method returns the bytes it consumed.
 */
using UnityEngine;
public class StartPlayingMessage : BinarySerializable
{
    //data
    public float delaySeconds;
    public SyncedRandoms syncedRandoms;
    public string matchId;

    //implementation
    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        int writeIndex = startIndex;
        writeIndex += Write(delaySeconds, buffer, writeIndex);
        writeIndex += WriteNested(syncedRandoms, buffer, writeIndex);
        // The match id is written last; the read side passes 100 with it, an argument that has no
        // counterpart here.
        writeIndex += Write(matchId, buffer, writeIndex);
        return writeIndex - startIndex;
    }

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        int readIndex = startIndex;
        readIndex += Read(out delaySeconds, buffer, readIndex);
        readIndex += ReadNested(ref syncedRandoms, buffer, readIndex);
        readIndex += Read(out matchId, buffer, readIndex, 100);
        return readIndex - startIndex;
    }
}
