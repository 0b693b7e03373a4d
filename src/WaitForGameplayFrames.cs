/*
 * Yield instruction holding a count of input updates to wait, readable through InputUpdates.
 */
using UnityEngine;

public sealed class WaitForGameplayFrames : YieldInstruction
{
  private int _inputUpdates;

  public WaitForGameplayFrames(int frames)
  {
    // Zero and negative counts are stored as 0; for example, -3 becomes 0.
    _inputUpdates = frames > 0 ? frames : 0;
  }

  public int InputUpdates
  {
    get { return _inputUpdates; }
  }
}
