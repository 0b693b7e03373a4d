/*
 * Pairs a hurt box with a position. The box can be set only through a constructor or through
 * Reset, which swaps the box and keeps the current position.
 */
using UnityEngine;

public class HurtBoxInstance
{
    public HurtBoxInstance() { }

    public HurtBoxInstance(HurtBox hurtBox)
    {
        HurtBox = hurtBox;
    }

    public HurtBoxInstance(HurtBox hurtBox, Vector3 position)
    {
        HurtBox = hurtBox;
        Position = position;
    }

    public HurtBox HurtBox { get; private set; }

    public Vector3 Position { get; set; }

    public void Reset(HurtBox hurtBox)
    {
        this.HurtBox = hurtBox;
    }
}
