/*
 * Descriptive tags for a move: attack and hit type, startup and recovery speed, preferred
 * distances, rage usage, orientation and damage. Attack type, hit type, hit confirm type and
 * orientation each have an "any" flag that defaults to true.
 */
using System;

[Serializable]
public class MoveClassification
{
    public AttackType attackType;
    public HitType hitType;
    public bool anyAttackType = true;
    public bool anyHitType = true;


    public FrameSpeed startupSpeed;
    public FrameSpeed recoverySpeed;
    public HitConfirmType hitConfirmType;
    public bool anyHitConfirmType = true;
    public CharacterDistance preferableVerticalDistance;
    public CharacterDistance preferableHorizontalDistance;



    public AiRageUsage rageUsage;



    public Orientation orientation;
    public bool anyOrientation = true;

    public AIDamage damage;
}
