/*
 * Tab that shows another player's per-character stats and mastery. It reads the progress data held
 * by the parent OtherPlayerProfileMenuView and fills a character option list from that view's
 * sorted character list. It then refreshes the stats panel and the showcase character whenever the
 * game type or character option changes. Show reads the ranked stats directly, so the parent must
 * have loaded otherPlayerProgress before this tab is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class OtherPlayerBrawlersSection : TabView
{
    public UICharacterStats characterStats;
    public UIOptionsButton optionGameType;
    public UIOptionsButton optionCharacter;

    public ProgressBarHorseshoeAnimated progressBarHeroMastery;

    OtherPlayerProgressInfo otherPlayerProgress;

    public override void Show()
    {
        base.Show();

        optionGameType.OnOptionChanged += OptionGameType_OnOptionChanged;
        optionCharacter.OnOptionChanged += OptionCharacter_OnOptionChanged;

        BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowShowcase(false);

        var playerProfile = parentMenuView as OtherPlayerProfileMenuView;


        if (playerProfile)
        {
            // Hides the select, X and Y input hints, then repositions the remaining hint list.
            playerProfile.uiInputSelect.gameObject.SetActive(false);
            playerProfile.uiInputX.gameObject.SetActive(false);
            playerProfile.uiInputY.gameObject.SetActive(false);
            playerProfile.uiInputTips.Reposition();

            otherPlayerProgress = playerProfile.otherPlayerProgress;

            // Selects the ranked option (index 0) when the player has started any ranked match,
            // otherwise index 1.
            optionGameType.SetCurrentOption(otherPlayerProgress.onlineStats.Ranked.startedMatches > 0 ? 0 : 1, true);

            // The character list is built only once; later shows reuse it and keep the order from
            // the first load.
            if (optionCharacter.options.Count == 0)
            {
                List<string> displayNames = new List<string>(playerProfile.charactersSorted.Count);
                List<object> characterIds = new List<object>(playerProfile.charactersSorted.Count);

                for (int i = 0, iMax = playerProfile.charactersSorted.Count; i < iMax; i++)
                {
                    CharacterUsageInfo charInfo = playerProfile.charactersSorted[i];
                    displayNames.Add(charInfo.displayName);
                    characterIds.Add(charInfo.characterId);

                }

                optionCharacter.SetOptions(displayNames, characterIds);
            }

            // If the handler fires for the -1 call, its idx > -1 check skips it; the second call
            // selects the first character in the sorted list.
            optionCharacter.SetCurrentOption(-1, true);
            optionCharacter.SetCurrentOption(0, false);
        }
    }

    public override void Hide(System.Action onHideDelayed)
    {
        optionGameType.OnOptionChanged -= OptionGameType_OnOptionChanged;
        optionCharacter.OnOptionChanged -= OptionCharacter_OnOptionChanged;

        if (BaseMenuController<MainMenuController>.Instance)
        {
            BaseMenuController<MainMenuController>.Instance.characterShowcase.HideCurrentCharacter(false);
        }

        base.Hide(onHideDelayed);
    }

    void UpdateCharacterStats()
    {
        // The option values are the character ids stored in Show; when no HeroInfo is found, the
        // stats are left unchanged.
        string heroId = optionCharacter.GetCurrentValue() as string;
        HeroInfo heroInfo = StoreManager.STORE.GetHeroInfo(heroId);

        if (heroInfo)
        {
            // The nullable flag is true for ranked (option 0) and false for the other game type.
            characterStats.UpdateData(otherPlayerProgress.onlineStats, heroInfo, (bool?)(optionGameType.CurrentOptionIndex == 0));
        }
    }

    void OptionCharacter_OnOptionChanged(int idx, string option)
    {
        if (idx > -1 && otherPlayerProgress != null)
        {
            UpdateCharacterStats();

            //Update character to reflect mastery level
            string heroId = optionCharacter.GetCurrentValue() as string;
            HeroInfo heroInfo = StoreManager.STORE.GetHeroInfo(heroId);

            CharacterColorInfo displayColorVariation = null;
            if (otherPlayerProgress.characters != null)
            {
                CharacterProgress charProgress;
                // A missing entry leaves charProgress null, which counts as 0 XP and uses the
                // default color.
                otherPlayerProgress.characters.TryGetValue(heroInfo.CharacterId, out charProgress);

                int charXP = 0;
                if (charProgress != null)
                {
                    charXP = charProgress.xp;
                }

                Formulas.XPrequiredBrackets masteryInfo = Formulas.MasteryLevelByXP(charXP);

                // The fill is progress within the current level: 150 XP with floor 100 and ceil
                // 300 gives (150-100)/(300-100) = 0.25.
                progressBarHeroMastery.Show(masteryInfo._levelNumber, ((float)charXP - masteryInfo._levelFloor)/ (masteryInfo._levelCeil - masteryInfo._levelFloor), .4f);

                if (charProgress != null && charProgress.equippedColor > 0)
                {
                    displayColorVariation = Singleton<StoreManager>.Instance.GetItem(charProgress.equippedColor) as CharacterColorInfo;
                }
                else
                {
                    // With no equipped color, the hero's first color variation is shown; when
                    // characters is null, the color stays null and the mastery bar is not updated.
                    displayColorVariation = heroInfo.colorVariations[0];
                }
            }

            BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowCharacter(heroInfo, displayColorVariation, null);
        }
    }

    void OptionGameType_OnOptionChanged(int idx, string option)
    {
        if (otherPlayerProgress != null)
        {
            UpdateCharacterStats();
        }
    }
}
