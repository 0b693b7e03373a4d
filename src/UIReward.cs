using UnityEngine;

/// <summary>
/// One reward in a reward list (achievements, arcade towers, daily rewards): its icon and name.
/// </summary>
public class UIReward : MonoBehaviour
{
	public UITexture textureReward;
	public UILabel labelReward;

	public void Refresh(RewardItem reward)
	{
		if (reward == null)
		{
			return;
		}

		if (textureReward)
		{
			textureReward.mainTexture = GetIcon(reward);
		}
		if (labelReward)
		{
			labelReward.text = reward is RewardPinata ? Pinata.DisplayName(((RewardPinata)reward).pinataType) : reward.DisplayName();
		}
	}

	public static Texture GetIcon(RewardItem reward)
	{
		if (reward is RewardCoins)
		{
			return EntryPoint.GLOBAL_CONFIG.store.textureLootCoins;
		}
		if (reward is RewardGems)
		{
			return EntryPoint.GLOBAL_CONFIG.store.textureLootGems;
		}
		if (reward is RewardPinata)
		{
			return Pinata.IconTexture(((RewardPinata)reward).pinataType);
		}
		if (reward is RewardMasteryTitle)
		{
			return EntryPoint.GLOBAL_CONFIG.store.textureMasteryTitle;
		}
		if (reward is RewardStoreItem && ((RewardStoreItem)reward).storeItem != null)
		{
			return ((RewardStoreItem)reward).storeItem.storeIcon;
		}
		return null;
	}
}
