/*
 * Holds the ids of a player's equipped cosmetics: avatar, mastery-title character, effects, three
 * taunt emojis and gear. It is stored both as JSON with short property names and as a compact
 * binary record through BinarySerializable's Write and Read helpers. Both binary methods walk the
 * fields in the same fixed order and return the number of bytes they cover.
 */
using Newtonsoft.Json;
using System;
using Random = UnityEngine.Random;

/// <summary>
/// Item ids matching the one on the webserver.
/// </summary>
public class PlayerEquippedItems : BinarySerializable
{
    /// <summary>
    /// The short JSON keys are the stored and exchanged field names; renaming one stops existing
    /// JSON from mapping onto this field.
    /// </summary>
    [JsonProperty(PropertyName = "a")]
    public ushort avatar;
    
    //These are related to unlocks. They hold what character is the currently set character to slect a mastery title from. 
    [JsonProperty(PropertyName = "m")]
    public string masteryTitleCharacterId;
    
    [JsonProperty(PropertyName = "eKO")]
    public ushort effectKO;
    
    [JsonProperty(PropertyName = "eKT")]
    public ushort effectKnockbackTrail;
    [JsonProperty(PropertyName = "eSK")]
    public ushort effectSuperKnockback;

    [JsonProperty(PropertyName = "teL")]
    public ushort tauntEmojiL;
    [JsonProperty(PropertyName = "teU")]
    public ushort tauntEmojiU;
    [JsonProperty(PropertyName = "teR")]
    public ushort tauntEmojiR;
    [JsonProperty(PropertyName = "g")]
    public ushort gear;

	/// <summary>
	/// The field order must match ReadFromBuffer exactly; adding a field means adding it at the
	/// same position in both methods.
	/// </summary>
	public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
    {
        int index = startIndex;
        index += Write(avatar, buffer, index);
        index += Write(masteryTitleCharacterId, buffer, index);
        index += Write(effectKO, buffer, index);
        index += Write(effectKnockbackTrail, buffer, index);
        index += Write(effectSuperKnockback, buffer, index);
        index += Write(tauntEmojiL, buffer, index);
        index += Write(tauntEmojiU, buffer, index);
        index += Write(tauntEmojiR, buffer, index);
        index += Write(gear, buffer, index);
        return index - startIndex;
    }

	/// <summary>
	/// Returns the bytes consumed, so a caller reading several records can advance startIndex by
	/// the result.
	/// </summary>
	public override int ReadFromBuffer(byte[] buffer, int startIndex)
    {
        int index = startIndex;
        index += Read(out avatar, buffer, index);
        index += Read(out masteryTitleCharacterId, buffer, index, 100);
        index += Read(out effectKO, buffer, index);
        index += Read(out effectKnockbackTrail, buffer, index);
        index += Read(out effectSuperKnockback, buffer, index);
        index += Read(out tauntEmojiL, buffer, index);
        index += Read(out tauntEmojiU, buffer, index);
        index += Read(out tauntEmojiR, buffer, index);
        index += Read(out gear, buffer, index);
        return index - startIndex;
    }
}
