/*
 * Shows an amount with a coin or gem icon at a given position, then destroys its own game object
 * totalAnimationTime seconds later. The four public methods only pick the texture and hand off to
 * ShowRelativeToUI or ShowRelativeTo3Dscene. Both of those start the destroy timer, set the label
 * and place the object at the given x and y with z 0.
 */
using System.Collections;
using UnityEngine;

public class UIFloatingCurrency : MonoBehaviour {
    public UILabel labelCurrencyCount;
    public UITexture textureCurrency;

    public Texture2D textureCoins;
    public Texture2D textureGems;

    public float totalAnimationTime = 2f;

    public void ShowCoinsRelativeToUI(int coins, Vector3 uiPosition) {
        textureCurrency.mainTexture = textureCoins;
        ShowRelativeToUI(coins, uiPosition);
    }

    public void ShowGemsRelativeToUI(int gems, Vector3 uiPosition) {
        textureCurrency.mainTexture = textureGems;
        ShowRelativeToUI(gems, uiPosition);
    }

    public void ShowCoinsRelativeTo3Dscene(int coins, Vector3 worldPosition) {
        textureCurrency.mainTexture = textureCoins;
        ShowRelativeTo3Dscene(coins, worldPosition);
    }

    public void ShowGemsRelativeTo3Dscene(int gems, Vector3 worldPosition) {
        textureCurrency.mainTexture = textureGems;
        ShowRelativeTo3Dscene(gems, worldPosition);
    }

    private void ShowRelativeToUI(int count, Vector3 uiPosition) {
        StartCoroutine(DestroyCR());
        // Assign values
        labelCurrencyCount.text = count.ToString();
        transform.position = new Vector3(uiPosition.x, uiPosition.y, 0);
    }
    private void ShowRelativeTo3Dscene(int count, Vector3 worldPosition) {
        StartCoroutine(DestroyCR());
        // Assign values
        labelCurrencyCount.text = count.ToString();
        transform.position = new Vector3(worldPosition.x, worldPosition.y, 0);
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so a lowered time scale delays the destroy.
    /// </summary>
    private IEnumerator DestroyCR() {
        yield return new WaitForSeconds(totalAnimationTime);
        Destroy(gameObject);

    }
}
