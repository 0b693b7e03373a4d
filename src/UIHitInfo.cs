/*
 * Debug readout of one hit: ShowHitInfo writes knockback, angle, damage, stun time and freeze
 * frames as prefixed label text, and Toggle shows or hides the whole panel. UIGameplayManager
 * keeps one per player index.
 */
using UnityEngine;

public class UIHitInfo : MonoBehaviour
{
    public UILabel baseKnockBackLabel;
    public UILabel trueKnockBackLabel;
    public UILabel knockBackAngleLabel;
    public UILabel damageLabel;
    public UILabel stunTimeLabel;
    public UILabel freeze;

    public void ShowHitInfo(float baseKnockBackF, float trueKnockBackF, float angle, float stuntimeF, int freezeFrames, float damage)
    {
        baseKnockBackLabel.text = "BK: " + baseKnockBackF;
        trueKnockBackLabel.text = "TK: " + trueKnockBackF;
        knockBackAngleLabel.text = "Angle: " + angle;
        damageLabel.text = "Damage: " + damage;
        stunTimeLabel.text = "StunT: " + stuntimeF;
        freeze.text = "Freeze: " + freezeFrames;
    }

    public void Toggle(bool value)
    {
        gameObject.SetActive(value);
    }
}
