/*
 * Plain data holder for one character's progress, serialized with short JSON names for the
 * equipped cosmetic fields.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class CharacterProgress
{
	public int xp;

	public int shards;

	public bool mastery;

	[JsonProperty(PropertyName = "eqColor")]
	public int equippedColor;

	[JsonProperty(PropertyName = "eqTaunt")]
	public int equippedTaunt;

	[JsonProperty(PropertyName = "eqWinPose")]
	public int equippedWinPose;
}
