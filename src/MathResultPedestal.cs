/*
 * Raises a character pedestal to a height set by the player's placement, and loads the character's
 * color variant before applying skin and gear. FlyIn computes the target position and duration and
 * starts FlyinPedestalCR. That coroutine waits half a second, raises moveRoot over the computed
 * time and then snaps it to the target. SetFinalPosition cancels the rise and snaps at once, while
 * ShowCharacter and the skin coroutine read the player's setup from MenuSelections.
 */
using System.Collections;
using Brawlout;
using UnityEngine;

public class MathResultPedestal : CharacterPedestal
{
    public Transform pos1stPlace;

    public Transform posLastPlace;

    public Transform posMin;

    public Transform moveRoot;

    public Transform multiplayerCharacterSpawnParent;

    private Vector3 finalPosition;

    private float timeToReach1stPlace = 1f;

    private float timeToReachLastPlace = 0.4f;

    private float timeToReachFinalPosition = 1f;

    private Coroutine slideInCR;

    private bool introAnimDone;

    private float raiseSpeed;

    private int characterPlacement;

    /// <summary>
    /// Placement 1 maps to pos1stPlace with the longest rise of 1 s, and the last placement maps to
    /// posLastPlace with 0.4 s. Places in between are linear: 2nd of 4 gives t = 1 - 1/3 ≈ 0.67, so
    /// the rise takes about 0.8 s. The pedestal restarts from posMin on every call.
    /// </summary>
    public void FlyIn(int placement, int totalPlayerNr)
    {
        finalPosition = Vector3.Lerp(posLastPlace.localPosition, pos1stPlace.localPosition, 1f - (float)(placement - 1) / (float)(totalPlayerNr - 1));
        timeToReachFinalPosition = Mathf.Lerp(timeToReachLastPlace, timeToReach1stPlace, 1f - (float)(placement - 1) / (float)(totalPlayerNr - 1));
        characterPlacement = placement;
        moveRoot.localPosition = posMin.localPosition;
        slideInCR = StartCoroutine(FlyinPedestalCR());
    }

    /// <summary>
    /// Only y is interpolated, and x and z are held at 0 during the rise. The timer counts down in
    /// scaled time, so the loop can end short of the target; the final snap sets the exact
    /// finalPosition and marks the intro as done.
    /// </summary>
    public IEnumerator FlyinPedestalCR()
    {
        yield return new WaitForSeconds(0.5f);
        float initialYPosition = moveRoot.localPosition.y;
        float timer = timeToReachFinalPosition;
        while (timer > 0f)
        {
            float y = Mathf.Lerp(initialYPosition, finalPosition.y, 1f - timer / timeToReachFinalPosition);
            moveRoot.localPosition = new Vector3(0f, y, 0f);
            timer -= Time.deltaTime;
            yield return null;
        }
        SetFinalRaisePosition();
    }

    private void SetFinalRaisePosition()
    {
        moveRoot.localPosition = finalPosition;
        introAnimDone = true;
    }

    public override void ShowCharacter()
    {
        HideCurrentCharacter();
        PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(player);
        if (!string.IsNullOrEmpty(playerSetup.CharacterId))
        {
            _showCharacterCoroutine = StartCoroutine(SpawnCharacterCR());
        }
    }

    protected override IEnumerator SetCharacterSkin_Color_Gear()
    {
        PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(player);
        if (!string.IsNullOrEmpty(pSetup.CharacterId) && (bool)_characterAnimator)
        {
            string characterId = pSetup.CharacterId;
            SpawnLoadingEffectIfNeeded();
            string colorName = pSetup.Hero.GetColorVariationName(pSetup.ColorIndex);
            string bundleName = pSetup.Hero.GetColorVariantAssetbundleName(pSetup.ColorIndex);
            AssetBundles.AssetBundleLoadAssetOperation loader = AssetBundles.AssetBundleManager.LoadAssetAsync(bundleName, colorName, typeof(InGameColorInfo), persistent: false, 2);
            while (!loader.IsDone())
            {
                yield return null;
            }
            // The player may have switched character while the asset loaded, and in that case the
            // loaded colors are not applied.
            if (pSetup.CharacterId != characterId)
            {
                yield break;
            }
            pSetup.InGameColorInfo = loader.GetAsset<InGameColorInfo>();
            if ((bool)pSetup.InGameColorInfo)
            {
                CharacterMaterialFX component = _characterAnimator.GetComponent<CharacterMaterialFX>();
                if ((bool)component)
                {
                    component.SetCharacterSkin(pSetup.InGameColorInfo, flipCharacterOnX);
                    component.SetGear(pSetup.Gear, pSetup.CharacterId);
                }
            }
            HideLoadingEffect();
        }
        settingSkinColorGearCoroutine = null;
        skinLoaded = true;
    }

    public void SetFinalPosition()
    {
        if (slideInCR != null)
        {
            StopCoroutine(slideInCR);
            slideInCR = null;
        }
        SetFinalRaisePosition();
    }

    /// <summary>
    /// Ready particles play on every call, and isReady only toggles the fxPlayerReady object.
    /// </summary>
    public override void SetCharacterReady(bool isReady)
    {
        ShowReadyParticles();
        fxPlayerReady.gameObject.SetActive(isReady);
    }
}
