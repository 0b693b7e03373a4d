/*
 * Charges an electric effect on the fist during a frame window of the move, then keeps the
 * character electrified after the move ends, for a time proportional to that charge.
 * AfterMoveUpdate sets the charge from the current frame, and OnMoveEnd converts it to seconds and
 * shows a cooldown icon. DoUpdate, called from outside, counts that time down and resets
 * everything at zero. IsElectrocuting reports whether time remains.
 */
using UnityEngine;

public class Warlus_ElectricFist : CustomMoveLogic
{
    public FxActivator electricityEffect;
    public Texture2D electricEffectTexture;

    /// <summary>
    /// Charge from 0 to 1 reached in the grow window; it keeps its last value after the window
    /// closes.
    /// </summary>
    private float electricityPercent;

    public float electricEffectLength;
    public float maxElectricityTimeGrounded = 3f;
    public float maxElectricityTimeAir = 1.5f;
    private float _electricirtyTimeLeft;
    private int _electricityGrowStartFrame;
    private int _electricityGrowEndFrame;
    private bool _shrinkElectricity;
    private UIGameplayPlayerInfo _playerUI;
    private bool _isAirMove;

    public void DoUpdate(float deltaTime, bool inputFrame)
    {
        if (_shrinkElectricity)
        {
            if (_electricirtyTimeLeft > 0)
            {
                if (inputFrame)
                {
                    // Time only drops on input frames, by the input step, while the UI bar
                    // advances by deltaTime on every call.
                    _electricirtyTimeLeft -= GameplayController.InputDeltaTime;
                }

                if (_playerUI != null)
                    _playerUI.moveOnCooldown.UpdateProgress(deltaTime);
                if (_electricirtyTimeLeft <= 0)
                {
                    ResetElectricFist();
                }
            }
            else
            {
                _shrinkElectricity = false;
            }
        }
    }

    public override void Initialize(BrawlerCharacter bcc)
    {
        base.Initialize(bcc);
        electricityPercent = 0f;
        int playerID = (int)bcc.Player.index;
        // Players without a UI slot keep _playerUI null; the UI calls are then skipped.
        if (playerID < BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos.Length)
            _playerUI = BaseMenuController<InGameMenuController>.Instance.uiGameplay.uiGameplayPlayerInfos[playerID];
    }

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);
        // Clears any lingering electrification from the previous use before the new charge starts.
        ResetElectricFist();
        electricityPercent = 0f;

        _electricityGrowStartFrame = currentMove.Move.GetCustomParameterAsInt(0);
        _electricityGrowEndFrame = currentMove.Move.GetCustomParameterAsInt(1);
        _isAirMove = currentMove.Move.GetCustomParameterAsBool(2);
    }

    public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.AfterMoveUpdate(currentMove);

        if (!electricityEffect)
            return;

        if (currentMove.currentFrame >= _electricityGrowStartFrame && currentMove.currentFrame <= _electricityGrowEndFrame)
        {
            if (!electricityEffect.gameObject.activeSelf)
            {
                electricityEffect.Activate();
            }
            // The charge is linear in frames: with start 4 and end 12, frame 8 gives 0.5 and frame
            // 12 gives 1.
            electricityPercent = (float)(currentMove.currentFrame - _electricityGrowStartFrame) / (float)(_electricityGrowEndFrame - _electricityGrowStartFrame);
        }
    }

    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        // Charge times the air or ground maximum: a 0.5 charge gives 1.5 seconds grounded or 0.75
        // in the air with the defaults.
        _electricirtyTimeLeft = this.electricityPercent * (_isAirMove ? maxElectricityTimeAir : maxElectricityTimeGrounded);
        if (_electricirtyTimeLeft > 0f)
        {
            if (_playerUI != null)
            {
                _playerUI.moveOnCooldown.gameObject.SetActive(true);
                _playerUI.moveOnCooldown.SetTexture(electricEffectTexture);
                _playerUI.moveOnCooldown.SetInitialProgress(_electricirtyTimeLeft, false);
            }
            _shrinkElectricity = true;
        }
        else
        {
            // No charge means no lingering effect, so the effect and the cooldown icon are cleared
            // right away.
            ResetElectricFist();
        }

        base.OnMoveEnd(oldMove, nextMove);
    }

    public void ResetElectricFist()
    {
        this._shrinkElectricity = false;
        this._electricirtyTimeLeft = 0f;
        this.electricityPercent = 0f;
        this.electricityEffect.Deactivate(true);
        this.electricityEffect.gameObject.SetActive(false);
        if (this._playerUI != null)
            this._playerUI.moveOnCooldown.gameObject.SetActive(false);
    }

    internal bool IsElectrocuting()
    {
        return _electricirtyTimeLeft > 0f;
    }
}
