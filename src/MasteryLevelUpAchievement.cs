/// <summary>
/// Achievement that counts as complete once the character's level, read from the store for the
/// player's progress, reaches masteryLevelRequired. Its title joins the character's localized name
/// with a mastery label, and the unlock description reuses the normal description.
/// </summary>
public class MasteryLevelUpAchievement : AchievementBase
{
	public CharacterID characterID;

	public int masteryLevelRequired = 1;

	public override bool IsCompleted(PlatformPlayerData pData)
	{
		// The enum's name string is used as the character ID for the level lookup.
		int characterLevel = Singleton<StoreManager>.Instance.GetCharacterLevel(pData.playerProgressHelper.PlayerProgress, characterID.ToString());
		if (characterLevel >= masteryLevelRequired)
		{
			return true;
		}
		return false;
	}

	public override string DisplayTitleName()
	{
		HeroInfo heroInfoByID = HeroInfo.GetHeroInfoByID(characterID);
		return Localization.Get(heroInfoByID.displayName, true) + " " + Localization.Get("MASTERY_LEVEL", true);
	}

	public override string DisplayDescription()
	{
		// With masteryLevelRequired 5, the localized format string gets 5 in its placeholder.
		return string.Format(Localization.Get("REACHED_MASTERY_LEVEL_X", true), masteryLevelRequired);
	}

	public override string DisplayUnlockPopupTitle()
	{
		return Localization.Get("NEW_MASTERY_LEVEL", true);
	}

	public override string DisplayUnlockDescriptionTitle()
	{
		return DisplayDescription();
	}
}
