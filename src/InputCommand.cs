/*
 * Input command sequences, with None as 0 for no command.
 */
using UnityEngine;

public enum InputCommand
{
    None,
    A,
    AHold,
    AA,
    B,
    AAA,
    ForwardForwardA,
    BackA,
    ForwardA,
    AAAB,
    RunForwardA
}
