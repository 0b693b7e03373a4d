using System;

/// <summary>
/// A reward the server grants for a claimed achievement or objective; the client passes the list
/// on and reads no field of it.
/// </summary>
[Serializable]
public class ServerRewardItem
{
}
