/*
 * Asset listing per-controller font sets. FontPerController returns the first set whose controller
 * type matches: its text font when alsoShowText is true, its large-button font otherwise, or null
 * if none matches.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu]
public class FontsPerPlatformHolder : ScriptableObject
{
	public NGUIFontPerPlatform[] fonts;

	public UIFont FontPerController(ControllerFonts controller, bool alsoShowText)
	{
		foreach(var font in fonts)
		{
			if(font.controllerType==controller)
			{
				if(alsoShowText)
				{
					return font.fontButtonsAndText;
				}
				return font.fontLargeButtons;
			}
		}
		
		return null;
    }
}
