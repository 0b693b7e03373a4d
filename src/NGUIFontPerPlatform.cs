/*
 * Asset pairing a ControllerFonts value with two NGUI fonts, which
 * FontsPerPlatformHolder.FontPerController selects between.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu]
public class NGUIFontPerPlatform : ScriptableObject
{
	public ControllerFonts controllerType;
	public UIFont fontLargeButtons;
	public UIFont fontButtonsAndText;
}
