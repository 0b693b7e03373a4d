/*
 * Shows a snowball object with an optional animation during the move and hides it afterward,
 * skipping all of this when no snowball is assigned. When the character faces left, the snowball
 * is mirrored on x at start and mirrored back at end.
 */
using UnityEngine;

public class Walrus_SpecialSprint : CustomMoveLogic
{
    public Animation snowball;
    private string _snowballAnimationName;
    private bool _crossfade;
    private float _crossfadeDuration;

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        base.OnMoveStart(currentMove);

        if (!snowball) return;

        _snowballAnimationName = currentMove.Move.GetCustomParameterAsString(0);
        _crossfade = currentMove.Move.GetCustomParameterAsBool(1);
        _crossfadeDuration = currentMove.Move.GetCustomParameterAsFloat(2);

        snowball.gameObject.SetActive(true);

        if (!_character.IsFacingRight)
        {
            Vector3 scale = snowball.transform.localScale;
            scale.x *= -1;
            snowball.transform.localScale = scale;
        }

        // An empty animation name leaves the snowball's current animation untouched. Parameter 1
        // chooses crossfading over parameter 2's duration instead of an immediate play.
        if (!string.IsNullOrEmpty(_snowballAnimationName))
        {
            if (_crossfade)
                snowball.CrossFade(_snowballAnimationName, _crossfadeDuration);
            else
                snowball.Play(_snowballAnimationName);
        }
    }

    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        base.OnMoveEnd(oldMove, nextMove);
        if (!snowball) return;

        snowball.gameObject.SetActive(false);

        if (!_character.IsFacingRight)
        {
            Vector3 scale = snowball.transform.localScale;
            scale.x *= -1;
            snowball.transform.localScale = scale;
        }
        
    }
}
