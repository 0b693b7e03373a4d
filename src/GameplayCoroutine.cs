/*
 * Empty YieldInstruction subclass with no fields or behavior beyond a parameterless constructor.
 */
using UnityEngine;

public sealed class GameplayCoroutine : YieldInstruction
{
  public GameplayCoroutine()
  {
  }
}
