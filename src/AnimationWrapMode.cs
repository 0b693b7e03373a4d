/*
 * Exposes three Unity WrapMode values, keeping their numeric values unchanged.
 */
using UnityEngine;



public enum AnimationWrapMode {
    Once = WrapMode.Once,
    Loop = WrapMode.Loop,
    ClampForever = WrapMode.ClampForever
}
