/// <summary>
/// Log entry holding only a frame number, stored as a 64-bit long.
/// </summary>
public struct InputFrameLog
{
    public long frameNumber;
}
