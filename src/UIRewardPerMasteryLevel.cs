/*
 * Shows one reward slot of a character's mastery track. Show first marks the slot reached or
 * locked by comparing the two levels, then picks the icon, name labels and caption by the reward's
 * runtime type. Reached later reads the reached state back from the checkmark instead of storing
 * it.
 */
using UnityEngine;

// Token: 0x02001330 RID: 4912
public class UIRewardPerMasteryLevel : MonoBehaviour
{
	// Token: 0x0600802D RID: 32813 RVA: 0x0008C1A4 File Offset: 0x0008A3A4
	public void Show(RewardItem rewardItem, int masteryLevelPerReward, int currentCharacterMasteryLevel)
	{
		// The slot is reached when the character's level is at or above the slot's level: level 5
		// against a slot of 5 shows the checkmark, while level 4 shows the lock and the label 5.
		if (currentCharacterMasteryLevel >= masteryLevelPerReward)
		{
			this.labelMasteryLevel.gameObject.SetActive(false);
			this.checkmarkCompleted.SetActive(true);
			this.lockTexture.SetActive(false);
		}
		else
		{
			this.labelMasteryLevel.gameObject.SetActive(true);
			this.labelMasteryLevel.text = masteryLevelPerReward.ToString();
			this.checkmarkCompleted.SetActive(false);
			this.lockTexture.SetActive(true);
		}
		// The character texture starts hidden, and only the hero and fallback store-item branches
		// turn it back on; a reward of none of the listed types changes nothing past this line.
		this.textureCharacterReward.gameObject.SetActive(false);
		// Coins and gems share the currency label and differ only in the icon taken from the
		// global config.
		if (rewardItem is RewardCoins || rewardItem is RewardGems)
		{
			this.labelRewardNameCurrency.gameObject.SetActive(true);
			this.labelRewardName.gameObject.SetActive(false);
			this.labelMasteryTitle.gameObject.SetActive(false);
			this.labelRewardNameCurrency.text = rewardItem.DisplayName();
			if (rewardItem is RewardCoins)
			{
				this.textureReward.mainTexture = EntryPoint.GLOBAL_CONFIG.store.textureLootCoins;
			}
			else if (rewardItem is RewardGems)
			{
				this.textureReward.mainTexture = EntryPoint.GLOBAL_CONFIG.store.textureLootGems;
			}
		}
		else if (rewardItem is RewardPinata)
		{
			// The pinata icon and name both come from the pinata type, not from
			// rewardItem.DisplayName.
			this.textureReward.mainTexture = Pinata.IconTexture(((RewardPinata)rewardItem).pinataType);
			this.labelRewardName.text = Pinata.DisplayName(((RewardPinata)rewardItem).pinataType);
			this.labelRewardNameCurrency.gameObject.SetActive(false);
			this.labelRewardName.gameObject.SetActive(true);
			this.labelMasteryTitle.gameObject.SetActive(false);
		}
		else if (rewardItem is RewardMasteryTitle)
		{
			this.textureReward.mainTexture = EntryPoint.GLOBAL_CONFIG.store.textureMasteryTitle;
			this.labelRewardName.text = rewardItem.DisplayName();
			this.labelMasteryTitle.text = Localization.Get("MASTERY_TITLE", true);
			this.labelRewardNameCurrency.gameObject.SetActive(false);
			this.labelRewardName.gameObject.SetActive(true);
			this.labelMasteryTitle.gameObject.SetActive(true);
		}
		else if (rewardItem is RewardStoreItem)
		{
			this.labelRewardName.text = rewardItem.DisplayName();
			// Store items split three ways: stages use textureReward, while heroes and every other
			// store item swap to textureCharacterReward and hide textureReward; only the caption
			// key differs between the last two.
			if (((RewardStoreItem)rewardItem).storeItem is StageInfo)
			{
				this.labelMasteryTitle.text = Localization.Get("STAGE", true);
				this.textureReward.mainTexture = ((RewardStoreItem)rewardItem).storeItem.storeIcon;
				this.textureCharacterReward.gameObject.SetActive(false);
			}
			else if (((RewardStoreItem)rewardItem).storeItem is HeroInfo)
			{
				this.labelMasteryTitle.text = Localization.Get("CHARACTER_VARIANT", true);
				this.textureReward.gameObject.SetActive(false);
				this.textureCharacterReward.gameObject.SetActive(true);
				this.textureCharacterReward.mainTexture = ((RewardStoreItem)rewardItem).storeItem.storeIcon;
			}
			else
			{
				this.labelMasteryTitle.text = Localization.Get("MASTERY_SKIN", true);
				this.textureReward.gameObject.SetActive(false);
				this.textureCharacterReward.gameObject.SetActive(true);
				this.textureCharacterReward.mainTexture = ((RewardStoreItem)rewardItem).storeItem.storeIcon;
			}
			this.labelRewardNameCurrency.gameObject.SetActive(false);
			this.labelRewardName.gameObject.SetActive(true);
			this.labelMasteryTitle.gameObject.SetActive(true);
		}
	}

	// Token: 0x0600802E RID: 32814 RVA: 0x0008C4D7 File Offset: 0x0008A6D7
	public bool Reached()
	{
		// activeInHierarchy is false whenever a parent is inactive, so this reports reached only
		// while the slot is shown.
		return this.checkmarkCompleted.activeInHierarchy;
	}

	// Token: 0x04006BC8 RID: 27592
	public UILabel labelMasteryLevel;

	// Token: 0x04006BC9 RID: 27593
	public GameObject checkmarkCompleted;

	// Token: 0x04006BCA RID: 27594
	public GameObject lockTexture;

	// Token: 0x04006BCB RID: 27595
	public UITexture textureReward;

	// Token: 0x04006BCC RID: 27596
	public UITexture textureCharacterReward;

	// Token: 0x04006BCD RID: 27597
	public UILabel labelMasteryTitle;

	// Token: 0x04006BCE RID: 27598
	public UILabel labelRewardName;

	// Token: 0x04006BCF RID: 27599
	public UILabel labelRewardNameCurrency;

	// Token: 0x04006BD1 RID: 27601
	public UISelectableWidget selectableWidget;
}
