/*
 * Declares a message that carries one string, but both of its serialization overrides throw
 * NotSupportedException.
 */
using System;
using UnityEngine;

public class NotificationMessage : BinarySerializable
{
    public string message;

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        throw new NotSupportedException();
    }

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        throw new NotSupportedException();
    }
}
