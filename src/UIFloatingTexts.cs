/*
 * For every call, plays the coin or gem sound and spawns a new floating currency text as a child
 * of this object. The spawned texts destroy themselves after their animation time, so nothing here
 * tracks or removes them.
 */
using UnityEngine;

public class UIFloatingTexts : MonoBehaviour {
    public UIFloatingCurrency prefabFloatingCurrency;
    public SoundEffect soundNewCoins, soundNewGems;

    public void ShowCoinsRelativeToUI(int coins, Vector3 uiPosition) {
        Singleton<AudioManager>.Instance.PlaySound(this.soundNewCoins, null, 0);
        SpawnNewCurrencyText().ShowCoinsRelativeToUI(coins, uiPosition);
    }
    public void ShowGemsRelativeToUI(int gems, Vector3 uiPosition) {
        Singleton<AudioManager>.Instance.PlaySound(this.soundNewGems, null, 0);
        SpawnNewCurrencyText().ShowGemsRelativeToUI(gems, uiPosition);
    }
    public void ShowCoinsRelativeTo3Dscene(int coins, Vector3 worldPosition) {
        Singleton<AudioManager>.Instance.PlaySound(this.soundNewCoins, null, 0);
        SpawnNewCurrencyText().ShowCoinsRelativeTo3Dscene(coins, worldPosition);
    }
    public void ShowGemsRelativeTo3Dscene(int gems, Vector3 worldPosition) {
        Singleton<AudioManager>.Instance.PlaySound(this.soundNewGems, null, 0);
        SpawnNewCurrencyText().ShowGemsRelativeTo3Dscene(gems, worldPosition);
    }


    private UIFloatingCurrency SpawnNewCurrencyText() {
        // Instantiating under this transform parents the text here, and its local scale is then
        // forced to one whatever the prefab's scale.
        UIFloatingCurrency newCurrency = Instantiate(this.prefabFloatingCurrency, this.transform);
        newCurrency.transform.localScale = Vector3.one;
        return newCurrency;
    }
}
