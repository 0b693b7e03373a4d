using System;
using Random = UnityEngine.Random;

/// <summary>
/// All relevant information about a player when loaded, instantiate a new PlayerData. 
/// What is saved is in PlayerSetup (selections in menus etc.).
/// </summary>
public class PlayerData : BinarySerializable 
{
	public string characterId;
	public bool randomCharacter;
	public byte characterLevel;
	public int gearId;
	public int colorIndex;

	/// <summary>
	/// Field order must match ReadFromBuffer exactly. The return value is the byte count written,
	/// not the end index.
	/// </summary>
	public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
	{
		var index = startIndex;
		index += Write(characterId, buffer, index);
		index += Write(randomCharacter, buffer, index);
		index += Write(characterLevel, buffer, index);
		index += Write(gearId, buffer, index);
		index += Write(colorIndex, buffer, index);
		return index - startIndex;
	}

	public override int ReadFromBuffer(byte[] buffer, int startIndex)
	{
		var index = startIndex;
		// The character id is read with a limit of 100 characters.
		index += Read(out characterId, buffer, index, 100);
		index += Read(out randomCharacter, buffer, index);
		index += Read(out characterLevel, buffer, index);
		index += Read(out gearId, buffer, index);
		index += Read(out colorIndex, buffer, index);
		return index - startIndex;
	}
}
