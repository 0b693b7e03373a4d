/*
 * Tracks which projectile this character has captured, and shows that state as a material glow and
 * as an icon with cooldown progress in the player's HUD entry. Setting CapturedProjectileType acts
 * only when the value changes: it switches the glow and calls UpdateCapturedProjectileUI, which
 * shows the icon picked by GetCapturedProjectileUI or hides it for none. Initialize must run
 * first, because it caches the material FX and the HUD entry that every later step checks.
 * DoUpdate advances the cooldown each frame, a successful projectile-singleton removal restarts
 * it, and respawn clears the capture.
 */
using UnityEngine;

public class CameoCharacter : BrawlerCharacter
{
    //Retriative data
    public CameoCapturedProjectileType debugCapturedProjectileType;
    /// <summary>
    /// Backing field compared in the setter, so assigning the current type again does nothing at
    /// all, not even a UI refresh.
    /// </summary>
    private CameoCapturedProjectileType capturedProjectileType;

    [Header("UI Icons")]
    public Texture2D uiSephiraSandSwarm;
    public Texture2D uiOlafIce;
    public Texture2D uiFeathersBomb;
    public Texture2D uiVoltSpike;
    public Texture2D uiCondorStickyBomb;
    public Texture2D uiCondorSideRocket;
    public Texture2D uiCondorBouncingGrenade;
    public Texture2D uiSenatorFireworks;
    public Texture2D uiYookaWater;
    public Texture2D uiDrifterLaser;
    public Texture2D mexCircularSaw;
    public Texture2D mexBoomerangHat;
    public Texture2D postRatPoisonBall;

    /// <summary>
    /// Cached in Initialize; the as-cast leaves it null when the material FX is some other type.
    /// </summary>
    private CharacterMaterialFXCameo _materialFx;

    /// <summary>
    /// Stays null when the player index has no HUD entry, which is why the UI methods test it
    /// first.
    /// </summary>
    private UIGameplayPlayerInfo _playerUI;

    public CameoCapturedProjectileType CapturedProjectileType
    {
        get { return capturedProjectileType; }
        set
        {
            // Only real changes go on, so re-capturing the same type does not restart the cooldown
            // progress.
            if (value != capturedProjectileType)
            {
                capturedProjectileType = value;

                //Update material rendering parameters
                if (_materialFx)
                {
                    // Glow is on for every type except none.
                    _materialFx.IsGlowing = capturedProjectileType != CameoCapturedProjectileType.none;
                }

                UpdateCapturedProjectileUI();
            }
        }
    }

    public override void Initialize(Player p)
    {
        base.Initialize(p);
        if (CharacterMaterialFX)
        {
            _materialFx = CharacterMaterialFX as CharacterMaterialFXCameo;
        }

        int playerId = (int)p.index;
        // The player index is used directly as an array index; a player beyond the array length
        // gets no HUD entry.
        if (playerId < InGameMenuController.Instance.uiGameplay.uiGameplayPlayerInfos.Length)
        {
            _playerUI = InGameMenuController.Instance.uiGameplay.uiGameplayPlayerInfos[playerId];
        }
    }

    public override void RespawnCharacter(Vector3 resetPosition, Quaternion resetRotation, bool useMeteor)
    {
        // Set directly because the setter below skips all work when the type is already none, and
        // the glow must still end up off.
        _materialFx.IsGlowing = false;
        // Runs through the setter, so when a type was held, the HUD icon is hidden as well.
        CapturedProjectileType = CameoCapturedProjectileType.none; //also clear UI

        base.RespawnCharacter(resetPosition, resetRotation, useMeteor);
    }

    public override void DoUpdate(float deltaTime, bool inputFrame)
    {
        base.DoUpdate(deltaTime, inputFrame);

        //Update charge
        if (_playerUI && _playerUI.moveOnCooldown.HasCooldownActive)
        {
            _playerUI.moveOnCooldown.UpdateProgress(deltaTime);
        }
    }

    protected override bool RemoveProjectileSingletonInternal(int singletonId)
    {
        // The base class decides whether anything was removed; the HUD progress is reset only on
        // success and only while the icon is shown.
        bool removed = base.RemoveProjectileSingletonInternal(singletonId);

        if (removed)
        {
            if (_playerUI && _playerUI.moveOnCooldown.gameObject.activeSelf)
            {
                _playerUI.moveOnCooldown.ResetProgress();
            }
        }
        return removed;
    }


    #region Projectile UI

    public Texture2D GetCapturedProjectileUI()
    {
        // The three sand-swarm types share one icon; none and any type without a case return null,
        // which is then passed to SetTexture.
        switch (capturedProjectileType)
        {
            case CameoCapturedProjectileType.SephiraSandSwarm:
            case CameoCapturedProjectileType.DruidSandSwarm:
            case CameoCapturedProjectileType.DemonSandSwarm:
                return uiSephiraSandSwarm;

            case CameoCapturedProjectileType.OlafIce:
                return uiOlafIce;

            case CameoCapturedProjectileType.FeathersBomb:
                return uiFeathersBomb;

            case CameoCapturedProjectileType.VoltSpike:
                return uiVoltSpike;

            case CameoCapturedProjectileType.CondorStickyBomb:
                return uiCondorStickyBomb;

            case CameoCapturedProjectileType.CondorSideRocket:
                return uiCondorSideRocket;

            case CameoCapturedProjectileType.CondorBouncingGrenade:
                return uiCondorBouncingGrenade;

            case CameoCapturedProjectileType.SenatorFireworks:
                return uiSenatorFireworks;

            case CameoCapturedProjectileType.YookaWater:
                return uiYookaWater;

            case CameoCapturedProjectileType.DrifterLaser:
                return uiDrifterLaser;

            case CameoCapturedProjectileType.MexBoomerangHat:
                return mexBoomerangHat;

            case CameoCapturedProjectileType.MexCircularSaw:
                return mexCircularSaw;

            case CameoCapturedProjectileType.PostRatPoisonBall:
                return postRatPoisonBall;

            default: return null;
        }
    }

    private void UpdateCapturedProjectileUI()
    {
        if (!_playerUI)
        {
            return;
        }

        // Showing the icon: activate it if hidden, swap in the texture for the new type, and
        // restart its progress.
        if (capturedProjectileType != CameoCapturedProjectileType.none)
        {
            if (!_playerUI.moveOnCooldown.gameObject.activeSelf)
            {
                _playerUI.moveOnCooldown.gameObject.SetActive(true);
            }

            _playerUI.moveOnCooldown.SetTexture(GetCapturedProjectileUI());
            _playerUI.moveOnCooldown.ResetProgress();
        }
        else
        {
            // The hide branch tests the activity of the player's info panel itself, not of the
            // icon.
            if (_playerUI.gameObject.activeSelf)
            {
                _playerUI.moveOnCooldown.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Has effect only while the icon is shown, so the captured type has to be set before this is
    /// called.
    /// </summary>
    public void SetProjectileCooldown(float seconds)
    {
        if(_playerUI && _playerUI.moveOnCooldown.gameObject.activeSelf)
        {
            _playerUI.moveOnCooldown.SetInitialProgress(seconds, true);
        }
    }
    #endregion
}
