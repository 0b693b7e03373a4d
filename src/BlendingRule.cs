/*
 * Describes one blend source together with a blend value. The source is "any state", a basic move,
 * or an attack move, and the constructor that was called decides which. The fields are private but
 * marked SerializeField, so Unity still saves them. The typed getters throw
 * InvalidOperationException when the rule lacks the requested kind of source.
 */
using System;
using UnityEngine;

[Serializable]
public class BlendingRule
{
    [SerializeField]
    private bool _isBasicMove;
    [SerializeField]
    private BasicMoveReference _basicMove;
    [SerializeField]
    private MoveInfo _move;
    [SerializeField]
    private float _blendValue;

    /// <summary>
    /// With no source given, both _isBasicMove and _move stay unset, so IsAnySource reports true.
    /// </summary>
    public BlendingRule(float blendValue = 0)
    {
        this._blendValue = blendValue;
    }

    public BlendingRule(BasicMoveReference basicMove, float blendValue)
    {
        this._isBasicMove = true;
        this._basicMove = basicMove;
        this._blendValue = blendValue;
    }

    /// <summary>
    /// Passing a null move leaves the rule with no source, so it then counts as an any-state rule.
    /// </summary>
    public BlendingRule(MoveInfo attackMove, float blendValue)
    {
        this._move = attackMove;
        this._blendValue = blendValue;
    }

    public float Value
    {
        get
        {
            return _blendValue;     
        }
        set
        {
            _blendValue = value;
        }
    }

    /// <summary>
    /// The any-state check comes first. After it, exactly one of the basic or attack sources must
    /// hold, because IsAnySource is the negation of both being absent.
    /// </summary>
    public override string ToString()
    {
        if (IsAnySource())
        {
            return "(Any State)";
        }
        else if (IsBasicMoveSource())
        {
            return _basicMove.ToString();
        }
        else if (IsAttackMoveSource())
        {
            return _move.moveName;
        }
        return null;
    }

    /// <summary>
    /// True only when neither a basic move flag nor a move reference is present.
    /// </summary>
    public bool IsAnySource()
    {
        return !_isBasicMove && _move == null;
    }

    public bool IsBasicMoveSource()
    {
        return _isBasicMove;
    }

    public bool IsAttackMoveSource()
    {
        return _move != null;
    }

    /// <summary>
    /// The exception message concatenates this, which calls ToString to name the rule.
    /// </summary>
    public BasicMoveReference GetBasicMoveSource()
    {
        if (!IsBasicMoveSource())
            throw new System.InvalidOperationException("Blending rule " + this + " doesn't have a basic move source!");
        return _basicMove;
    }

    public MoveInfo GetAttackMoveSource()
    {
        if (!IsAttackMoveSource())
            throw new System.InvalidOperationException("Blending rule " + this + " doesn't have an attack move source!");
        return _move;
    }

    /// <summary>
    /// Returns the same value as the Value getter.
    /// </summary>
    public float GetValue()
    {
        return _blendValue;
    }
}
