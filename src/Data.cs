using System;
using UnityEngine;

/// <summary>
/// NoBuffer is 2, listed last despite meaning no buffering at all.
/// </summary>
public enum ExecutionBufferType
{
    OnlyMoveLinks,
    AnyMove,
    NoBuffer,
}

/// <summary>
/// Up through Out continue implicitly from Random (3), giving 4 to 7.
/// </summary>
public enum DIType
{
    Normal = 0,
    Survivor = 1,
    Combo = 2,
    Random = 3,
    Up,
    Down,
    In,
    Out,
}

/// <summary>
/// Frame Data that is used in a move
/// </summary>
public enum CurrentFrameData
{
    Any,
    StartupFrames,
    ActiveFrames,
    RecoveryFrames
}
