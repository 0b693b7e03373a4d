using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The blend times of a move for blending in (rules keyed by the state it comes from) or out (rules
/// keyed by the state it goes to). A rule with no source is the default for any other state.
/// </summary>
[Serializable]
public class BlendingRules
{
	public List<BlendingRule> rules = new List<BlendingRule>();

	/// <summary>
	/// The rule for any state, or null when there is none.
	/// </summary>
	public BlendingRule GetDefaultRule()
	{
		if (rules == null)
		{
			return null;
		}

		for (int i = 0; i < rules.Count; i++)
		{
			if (rules[i] != null && rules[i].IsAnySource())
			{
				return rules[i];
			}
		}

		return null;
	}

	public bool ContainsRule(BlendingRule rule)
	{
		return rule != null && rules != null && rules.Contains(rule);
	}

	public BlendingRule GetRuleFor(BasicMoveInfo basicMove)
	{
		if (rules == null || basicMove == null)
		{
			return null;
		}

		for (int i = 0; i < rules.Count; i++)
		{
			BlendingRule rule = rules[i];
			if (rule != null && rule.IsBasicMoveSource() && rule.GetBasicMoveSource() == basicMove.reference)
			{
				return rule;
			}
		}

		return null;
	}

	public BlendingRule GetRuleFor(MoveInfo move)
	{
		if (rules == null || move == null)
		{
			return null;
		}

		for (int i = 0; i < rules.Count; i++)
		{
			BlendingRule rule = rules[i];
			if (rule != null && rule.IsAttackMoveSource() && IsSameMove(rule.GetAttackMoveSource(), move))
			{
				return rule;
			}
		}

		return null;
	}

	public static BlendingRule FindBestRule(BasicMoveInfo from, BasicMoveInfo to)
	{
		return from == null || to == null ? null
			: Pick(Rules(to.blendInRules, r => r.GetRuleFor(from)), Rules(from.blendOutRules, r => r.GetRuleFor(to)), to.blendInRules, from.blendOutRules);
	}

	public static BlendingRule FindBestRule(BasicMoveInfo from, MoveInfo to)
	{
		return from == null || to == null ? null
			: Pick(Rules(to.blendInRules, r => r.GetRuleFor(from)), Rules(from.blendOutRules, r => r.GetRuleFor(to)), to.blendInRules, from.blendOutRules);
	}

	public static BlendingRule FindBestRule(MoveInfo from, BasicMoveInfo to)
	{
		return from == null || to == null ? null
			: Pick(Rules(to.blendInRules, r => r.GetRuleFor(from)), Rules(from.blendOutRules, r => r.GetRuleFor(to)), to.blendInRules, from.blendOutRules);
	}

	public static BlendingRule FindBestRule(MoveInfo from, MoveInfo to)
	{
		return from == null || to == null ? null
			: Pick(Rules(to.blendInRules, r => r.GetRuleFor(from)), Rules(from.blendOutRules, r => r.GetRuleFor(to)), to.blendInRules, from.blendOutRules);
	}

	/// <summary>
	/// A rule naming the other state wins over a default: first the target's blend-in rule, then the
	/// source's blend-out rule, then the target's default blend-in, then the source's default blend-out.
	/// </summary>
	static BlendingRule Pick(BlendingRule specificIn, BlendingRule specificOut, BlendingRules toIn, BlendingRules fromOut)
	{
		if (specificIn != null) return specificIn;
		if (specificOut != null) return specificOut;

		BlendingRule rule = toIn != null ? toIn.GetDefaultRule() : null;
		if (rule != null) return rule;

		return fromOut != null ? fromOut.GetDefaultRule() : null;
	}

	static BlendingRule Rules(BlendingRules rules, Func<BlendingRules, BlendingRule> find)
	{
		return rules != null ? find(rules) : null;
	}

	/// <summary>
	/// Moves play as instantiated copies of their assets, so a copy matches the asset it came from.
	/// </summary>
	static bool IsSameMove(MoveInfo ruleMove, MoveInfo move)
	{
		if (ruleMove == move)
		{
			return true;
		}

		return ruleMove.name.Replace("(Clone)", string.Empty) == move.name.Replace("(Clone)", string.Empty);
	}
}
