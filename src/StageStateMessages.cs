/// <summary>
/// Defines the messages used around stage selection and loading. ClientStageState carries one
/// player's level string. ServerStageState carries an array of those, read with a 20 argument.
/// LoadGameplayMessage carries a level plus a one-byte input lag. Each class writes its fields in
/// order, reads them back in the same order and returns the bytes consumed.
/// </summary>
public class ClientStageState : BinarySerializable
{
    public string level;

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        var readIndex = startIndex;
        readIndex += Read(out level, buffer, readIndex, 100);
        return readIndex - startIndex;
    }

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        var writeIndex = startIndex;
        writeIndex += Write(level, buffer, writeIndex);
        return writeIndex - startIndex;
    }
}

public class ServerStageState : BinarySerializable
{
    public ClientStageState[] players;

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        var readIndex = startIndex;
        readIndex += ReadNestedArr(ref players, buffer, readIndex, 20);
        return readIndex - startIndex;
    }

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        var writeIndex = startIndex;
        writeIndex += WriteNestedArr(players, buffer, writeIndex);
        return writeIndex - startIndex;
    }
}

public class LoadGameplayMessage : BinarySerializable
{
    public string level;
    /// <summary>
    /// A single byte, so only values from 0 to 255 can be sent.
    /// </summary>
    public byte inputLag;

    public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        var writeIndex = startIndex;
        // The level goes before inputLag; both sides must keep this order, or the lag byte is read
        // from inside the string data.
        writeIndex += Write(level, buffer, writeIndex);
        writeIndex += Write(inputLag, buffer, writeIndex);
        return writeIndex - startIndex;
    }

    public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        var readIndex = startIndex;
        readIndex += Read(out level, buffer, readIndex, 100);
        readIndex += Read(out inputLag, buffer, readIndex);
        return readIndex - startIndex;
    }
}
