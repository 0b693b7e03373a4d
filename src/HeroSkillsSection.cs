/*
 * Fills the skills tab: for the parent view's character, it creates one grid item for each move
 * flagged for the special skills list, with its icon, name, description and attack type. The row
 * height is picked from the number of listed moves, and the grid is repositioned at once and again
 * one frame later through a coroutine. The item list is cleared at the start of each Show, so the
 * grid is rebuilt on every visit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroSkillsSection : TabView
{
    public UIGrid				grid;
    public UISpecialSkillDetails    			prefabUiSpecialSkill;

    /// <summary>
    /// Row heights picked by the number of listed moves: five or fewer, six, seven, and eight or
    /// more.
    /// </summary>
    public int gridSpacing5 = 200;
    public int gridSpacing6 = 180;
    public int gridSpacing7 = 140;
    public int gridSpacing8 = 92;

	private HeroDetailsMenuView _parentView;

	private List<UISpecialSkillDetails>				allItems = new List<UISpecialSkillDetails>();

	public override void Show()
	{
		base.Show();
		
		_parentView = parentMenuView as HeroDetailsMenuView;

		UIGridListsWithPrefabsHelper.ClearGridList(grid, ref allItems);

		HeroInfo heroInfo = HeroInfo.GetHeroInfoByID(_parentView.CurrentCharacterID);

		int moveCount = 0;
		foreach (CharacterMoveBase characterMove in heroInfo.characterMovesForListing)
		{
			if (characterMove.showInSpecialSkills)
			{	
				moveCount++;
				UISpecialSkillDetails itemSpecialSkill = UIGridListsWithPrefabsHelper.CreateListItem(grid, prefabUiSpecialSkill, ref allItems);
				
				itemSpecialSkill.textureIcon.mainTexture = characterMove.textureSkill;
				itemSpecialSkill.labelName.text = Localization.Get(characterMove.titleKey);


				// For moves with this flag, the localized description is used as a format string
				// and receives a name. That name is the custom name key when one is set, otherwise
				// the hero's display name.
				if (characterMove.overrideWithCharacterName)
				{
					string name;

					if (characterMove.customCharacterNameKey != string.Empty)
					{
						name = Localization.Get(characterMove.customCharacterNameKey);
					}
					else
					{
						name = Localization.Get(heroInfo.displayName);
					}

					itemSpecialSkill.labelDetails.text = string.Format(Localization.Get(characterMove.descriptionKey), name);
				}
				else
				{
					itemSpecialSkill.labelDetails.text = Localization.Get(characterMove.descriptionKey);
				}

				string attackType;
				// Moves of type Other carry their own localization key. Every other type builds
				// its key from "MV_" and the converted enum name.
				if (characterMove.attackType == BrawlerAttackType.Other)
				{
					attackType = Localization.Get(characterMove.otherAttackTypeKey);
				}
				else
				{
					attackType = Localization.Get("MV_" + TextUtils.ToUpperUnderscored(characterMove.attackType.ToString()));
				}
				itemSpecialSkill.labelInputType.text = attackType;
			}
		}

        // For example, four listed moves use gridSpacing5 (200 by default), six use gridSpacing6,
        // and nine use gridSpacing8 (92).
        if (moveCount <= 5)
            grid.cellHeight = gridSpacing5;
        else if (moveCount == 6)
            grid.cellHeight = gridSpacing6;
        else if (moveCount == 7)
            grid.cellHeight = gridSpacing7;
        else
            grid.cellHeight = gridSpacing8;


        grid.Reposition();

        StartCoroutine(RepositionGrid());
		
		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacterSide);
	}

	public override void Hide(System.Action onHideDelayed)
	{
		base.Hide(onHideDelayed);
	}

    /// <summary>
    /// Yielding null resumes on the next frame, so the grid is laid out a second time one frame
    /// after the items are created.
    /// </summary>
    protected IEnumerator RepositionGrid()
    {
        yield return null;

        grid.Reposition();
    }
}
