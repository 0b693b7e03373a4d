using System;

/// <summary>
/// One line of a pre-fight dialogue, said by character. The text is a localisation key whose
/// {0} and {1} stand for the main and the opponent hero's names.
/// </summary>
[Serializable]
public class DialogueLine
{
	public CharacterID character;
	public string localizationKey;

	public string Text(HeroInfo mainHero, HeroInfo opponentHero)
	{
		string mainName = mainHero != null ? Localization.Get(mainHero.displayName) : string.Empty;
		string opponentName = opponentHero != null ? Localization.Get(opponentHero.displayName) : string.Empty;
		return string.Format(Localization.Get(localizationKey), mainName, opponentName);
	}
}
