/*
 * Broad character categories; Regular is 0, the default value.
 */
using UnityEngine;

public enum CharacterType
{
    Regular,
    Hawk,
    Frog,
    Walrus,
    Juan
}
