/*
 * Declares a message carrying a player id string, but both of its serialization overrides throw
 * NotSupportedException.
 */
using UnityEngine;
using System;

public class SuggestInviteMessage : BinarySerializable
{
    public string playerId;

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        throw new NotSupportedException();
    }

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        throw new NotSupportedException();
    }
}
