/*
 * Yield instruction holding a wait length in seconds, readable through Seconds.
 */
using UnityEngine;

public sealed class WaitForGameTime : YieldInstruction
{
  private float _seconds;

  public WaitForGameTime(float secodns)
  {
    // Zero, negative and NaN values are stored as 0; for example, -2 becomes 0.
    _seconds = secodns > 0 ? secodns : 0f;
  }

  public float Seconds
  {
    get { return _seconds; }
  }
}
