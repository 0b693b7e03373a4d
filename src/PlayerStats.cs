/*
 * Holds per-player match statistics under short JSON keys and in a fixed binary layout. Counter
 * and score updates are ignored once GameModeHandler reports that gameplay has ended, which
 * freezes the final numbers; placement can still be set at any time. WriteToBuffer and
 * ReadFromBuffer walk the same eleven fields in the same order, and each returns the number of
 * bytes it handled, so the two must change together.
 */
using Newtonsoft.Json;

public class PlayerStats : BinarySerializable
{
	[JsonProperty(PropertyName = "p")]
	public byte placement;

	[JsonProperty(PropertyName = "a")]
	public int attackCount;

	[JsonProperty(PropertyName = "aH")]
	public int attackWithHitCount;

	[JsonProperty(PropertyName = "h")]
	public int totalHitCount;

	[JsonProperty(PropertyName = "k")]
	public ushort killCount;

	[JsonProperty(PropertyName = "f")]
	public ushort fallCount;

	[JsonProperty(PropertyName = "gS")]
	public int gameScore;

	[JsonProperty(PropertyName = "tS")]
	public int teamScore;

	[JsonProperty(PropertyName = "dC")]
	public ushort deadCount;

	[JsonProperty(PropertyName = "l")]
	public byte lives;

	[JsonProperty(PropertyName = "dmg")]
	public int totalDamageTaken;

	public PlayerStats()
	{
	}

	public void IncrementAttackCount()
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			attackCount++;
		}
	}

	public void IncrementAttackWithHitCount()
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			attackWithHitCount++;
		}
	}

	public void IncrementTotalHitCount()
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			totalHitCount++;
		}
	}

	public int IncrementKillCount()
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			// killCount is a ushort, so it wraps from 65535 to 0. The value returned is the count
			// after the call, unchanged if gameplay has ended.
			killCount = (ushort)(killCount + 1);
		}
		return killCount;
	}

	public int IncrementFallCount()
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			fallCount = (ushort)(fallCount + 1);
		}
		return fallCount;
	}

	public int IncrementDeadCount()
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			deadCount = (ushort)(deadCount + 1);
		}
		return deadCount;
	}

	public void SetScore(int gScore)
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			gameScore = gScore;
		}
	}

	public float GetAccuracy()
	{
		// Returns the share of attacks that hit. For example, 3 hits out of 12 attacks gives 0.25,
		// and zero attacks returns 0 instead of dividing.
		return (attackCount > 0) ? ((float)attackWithHitCount / (float)attackCount) : 0f;
	}

	public void AddDamage(int dmg)
	{
		if (!GameModeHandler.Instance.GameplayEnded)
		{
			totalDamageTaken += dmg;
		}
	}

	public void SetPlacement(byte place)
	{
		placement = place;
	}

	public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
	{
		int num = startIndex;
		num += Write(placement, buffer, num);
		num += Write(attackCount, buffer, num);
		num += Write(attackWithHitCount, buffer, num);
		num += Write(totalHitCount, buffer, num);
		num += Write(killCount, buffer, num);
		num += Write(fallCount, buffer, num);
		num += Write(gameScore, buffer, num);
		num += Write(teamScore, buffer, num);
		num += Write(deadCount, buffer, num);
		num += Write(lives, buffer, num);
		// Subtracting startIndex turns the end offset into the total number of bytes written.
		return num + Write(totalDamageTaken, buffer, num) - startIndex;
	}

	public override int ReadFromBuffer(byte[] buffer, int startIndex)
	{
		int num = startIndex;
		num += Read(out placement, buffer, num);
		num += Read(out attackCount, buffer, num);
		num += Read(out attackWithHitCount, buffer, num);
		num += Read(out totalHitCount, buffer, num);
		num += Read(out killCount, buffer, num);
		num += Read(out fallCount, buffer, num);
		num += Read(out gameScore, buffer, num);
		num += Read(out teamScore, buffer, num);
		num += Read(out deadCount, buffer, num);
		num += Read(out lives, buffer, num);
		return num + Read(out totalDamageTaken, buffer, num) - startIndex;
	}
}
