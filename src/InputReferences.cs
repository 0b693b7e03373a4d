/*
 * Serializable binding for one input: its type, engine button, joystick name, positive and
 * negative key names with default and alternative keys, and icons for the input viewer.
 */
using System;
using UnityEngine;

[Serializable]
public class InputReferences
{
    public InputType inputType;
    public string name;
    public InputButton engineRelatedButton;

    public string joystickName;

    public string cInputPositiveKeyName;
    public string cInputPositiveDefaultKey;
    public string cInputPositiveAlternativeKey;

    public string cInputNegativeKeyName;
    public string cInputNegativeDefaultKey;
    public string cInputNegativeAlternativeKey;

    public Texture2D inputViewerIcon1;
    public Texture2D inputViewerIcon2;
    public Texture2D activeIcon;

    /// <summary>
    /// This is a property, so Unity does not serialize it, and it carries runtime state only.
    /// </summary>
    public float heldDown { get; set; }
}
