using UnityEngine;

/// <summary>
/// The main player's collection progress: store items unlocked out of all that can be unlocked
/// (skins, gear, taunts, win poses, emojis, avatars and effects; default and exclusive items
/// left out).
/// </summary>
public class UIStoreItemUnlockProgress : MonoBehaviour
{
	public ProgressBarHorseshoeAnimated progressUnlocks;
	public UILabel labelUnlocks;

	public void Refresh()
	{
		PlayerProgressInfo progress = Singleton<MenuSelections>.Instance.MainPlayerProgress;
		StoreManager store = Singleton<StoreManager>.Instance;
		if (progress == null || StoreManager.STORE == null)
		{
			return;
		}

		int unlocked;
		int total = store.CalculateTotalCharacterSkinColors(progress, out unlocked, false, true);
		int unlockedTotal = unlocked;

		StoreItem[][] collections =
		{
			StoreManager.STORE.gears,
			StoreManager.STORE.taunts,
			StoreManager.STORE.winPoses,
			StoreManager.STORE.tauntEmojis,
			StoreManager.STORE.avatarIcons,
			StoreManager.STORE.effectsKnockbackFlyTrails,
			StoreManager.STORE.effectsKO,
			StoreManager.STORE.effectsSuperKnockback
		};
		for (int i = 0; i < collections.Length; i++)
		{
			total += store.CalculateTotalItemsUnlocked(progress, collections[i], out unlocked, false, false, true);
			unlockedTotal += unlocked;
		}

		float percent = total > 0 ? (float)unlockedTotal / total : 0f;
		if (progressUnlocks)
		{
			progressUnlocks.Show(unlockedTotal, percent, 0.2f, total);
		}
		if (labelUnlocks)
		{
			labelUnlocks.text = unlockedTotal + "/" + total;
		}
	}
}
