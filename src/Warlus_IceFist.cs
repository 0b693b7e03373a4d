/*
 * Grows an ice shell on the fist during a frame window of the move, shrinks it over time after the
 * move, and drives its look through a vertex-offset material value. AfterMoveUpdate shows the
 * renderer and sets the ice percent from the current frame. Update lowers the percent while the
 * shared shrink flag is set and hides the renderer at zero, and UpdateMaterial maps the percent
 * onto the material. Warlus_IceFist_Explode also sets and clears the shrink flag, and it can hide
 * the ice at once.
 */
using UnityEngine;
using System;

public class Warlus_IceFist : CustomMoveLogic
{
    /// <summary>
    /// Public so the explode component on the same object can start or stop shrinking.
    /// </summary>
    [HideInInspector]
    public bool _mustDecreaseIce;
    public SkinnedMeshRenderer iceFistRenderer;

    private MaterialPropertyBlock _mpb;
    private Warlus_IceFist_Explode _iceExplodeComponent;

    [Header("Editor")]
    [Range(0f, 1f)]
    public float icePercent;
    public string materialProperty = "_VertexOffset";
    public bool updateRealtime = false;

    private int _iceGrowStartFrame;
    private int _iceGrowEndFrame;
    private int _iceExplodeFrame;

    private float _iceGrowStartValue;
    private float _iceGrowEndValue;
    private float _iceShrinkSpeed;

    private void OnDrawGizmos()
    {
        // Lets the material preview in the editor while not playing when updateRealtime is on.
        if (!Application.isPlaying && updateRealtime)
        {
            if (iceFistRenderer)
            {
                UpdateMaterial();
            }
        }
    }

    private void Update()
    {
        if (iceFistRenderer && iceFistRenderer.gameObject.activeSelf)
        {
            if (_mustDecreaseIce && icePercent > 0f)
            {
                // Shrinking uses frame time: a speed of 2 takes a full fist from 1 to 0 in half a
                // second.
                icePercent -= _iceShrinkSpeed * Time.deltaTime;
                // Clamping to exactly 0 lets the equality test below catch the overshoot and hide
                // the renderer.
                if (icePercent < 0)
                {
                    icePercent = 0;
                }

                if (icePercent == 0)
                {
                    _mustDecreaseIce = false;
                    iceFistRenderer.gameObject.SetActive(false);
                }
            }

            if (iceFistRenderer.gameObject.activeSelf)
            {
                UpdateMaterial();
            }
        }
    }

    public override void Initialize(BrawlerCharacter bcc)
    {
        base.Initialize(bcc);
        _mustDecreaseIce = false;
        icePercent = 0;

        _iceExplodeComponent = GetComponent<Warlus_IceFist_Explode>();
    }

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);

        if (iceFistRenderer)
        {
            iceFistRenderer.gameObject.SetActive(false);
        }

        _mustDecreaseIce = false;
        icePercent = 0f;

        _iceGrowStartFrame = currentMove.Move.GetCustomParameterAsInt(0);
        _iceGrowEndFrame = currentMove.Move.GetCustomParameterAsInt(1);
        _iceGrowStartValue = currentMove.Move.GetCustomParameterAsFloat(2);
        _iceGrowEndValue = currentMove.Move.GetCustomParameterAsFloat(3);
        _iceShrinkSpeed = currentMove.Move.GetCustomParameterAsFloat(4);
        _iceExplodeFrame = currentMove.Move.GetCustomParameterAsInt(5);
    }

    public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
    {
        base.AfterMoveUpdate(currentMove);
        if (!iceFistRenderer)
            return;

        if (currentMove.currentFrame >= _iceGrowStartFrame && currentMove.currentFrame <= _iceGrowEndFrame)
        {
            if (!iceFistRenderer.gameObject.activeSelf)
            {
                // A missing property logs and returns before the renderer is shown, so the check
                // and the log repeat on each frame of the window.
                if (!iceFistRenderer.sharedMaterial.HasProperty(materialProperty))
                {
                    Debug.LogError("Can't find material property" + materialProperty + " on " + iceFistRenderer, iceFistRenderer);
                    return;
                }
                iceFistRenderer.gameObject.SetActive(true);
            }
            icePercent = (float)(currentMove.currentFrame - _iceGrowStartFrame) / (float)(_iceGrowEndFrame - _iceGrowStartFrame);
        }

        if (_iceExplodeComponent 
            && _iceExplodeFrame > _iceGrowStartFrame && currentMove.currentFrame >= _iceExplodeFrame
            && iceFistRenderer.gameObject.activeSelf)
        {
            _iceExplodeComponent.ExplodeIce(!_character.IsFacingRight, true);
        }
    }

    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        base.OnMoveEnd(oldMove, nextMove);
        _mustDecreaseIce = true;
    }

    [ContextMenu("Update Ice Material")]
    private void UpdateMaterial()
    {
        if (_mpb == null)
        {
            _mpb = new MaterialPropertyBlock();
        }
        // Reading the current block first keeps any other per-renderer overrides instead of
        // replacing them.
        iceFistRenderer.GetPropertyBlock(_mpb);
        float vertexOffsetVal = Mathf.Lerp(_iceGrowStartValue, _iceGrowEndValue, icePercent);
        _mpb.SetFloat(materialProperty, vertexOffsetVal);
        iceFistRenderer.SetPropertyBlock(_mpb);
    }
}
