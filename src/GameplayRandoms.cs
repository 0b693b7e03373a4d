/*
 * Supplies gameplay random values from fixed tables instead of drawing them at the point of use:
 * twenty clip indices in 0..3 and twenty floats in 0..1 rounded to four decimals. SetRandoms swaps
 * in another table and rewinds both read positions. Two instances that hold the same table and
 * read in the same order therefore return the same sequence. SyncedRandoms writes and reads the
 * two arrays in a fixed order to and from a byte buffer.
 */
using Newtonsoft.Json;
using UnityEngine;

public class GameplayRandoms
{
	public GameplayRandoms()
	{
		PopulateRandoms();
	}

	private SyncedRandoms _randoms;
	public SyncedRandoms Randoms
	{
		get { return _randoms; }
	}

	int _randomAnimationClipIndex;
	int _genericRandomIndex;

	void ResetIndexes()
	{
		_randomAnimationClipIndex = 0;
		_genericRandomIndex = 0;
	}

	public void SetRandoms(SyncedRandoms randoms)
	{
		_randoms = randoms;

		ResetIndexes();
	}
	
	private void PopulateRandoms()
	{
		_randoms = new SyncedRandoms();
		if (_randoms.randomAnimationClip == null)
		{
			_randoms.randomAnimationClip = new int[20];
		}
		if (_randoms.genericRandoms == null)
		{
			_randoms.genericRandoms = new float[20];
		}
		for (int i = 0; i < 20; i++)
		{
			_randoms.randomAnimationClip[i] = Random.Range(0, 4);

			// Rounds to four decimals: 0.123456 becomes 1235 * 0.0001 = 0.1235.
			_randoms.genericRandoms[i] = Mathf.RoundToInt(Random.Range(0f, 1f) * 10000f) * 0.0001f;
		}
		ResetIndexes();
	}

	/// <summary>
	/// Reads the next stored value and clamps it into the requested range, which is itself clamped
	/// to 0..3. For example, a stored 3 with maxValue 1 returns 1. The index wraps to 0 after the
	/// last entry.
	/// </summary>
	public int GetRandomAnimationClip(int minValue = 0, int maxValue = 3)
	{
		if (minValue < 0)
		{
			minValue = 0;
		}
		if (maxValue > 3)
		{
			maxValue = 3;
		}
		if (_randomAnimationClipIndex >= _randoms.randomAnimationClip.Length)
		{
			_randomAnimationClipIndex = 0;
		}
		int num = _randoms.randomAnimationClip[_randomAnimationClipIndex++];
		return Mathf.Clamp(num, minValue, maxValue);
	}

	public float GetGenericRandom()
	{
		if (_genericRandomIndex >= _randoms.genericRandoms.Length)
		{
			_genericRandomIndex = 0;
		}
		float num = _randoms.genericRandoms[_genericRandomIndex++];
		
		return num;
	}
}

public class SyncedRandoms : BinarySerializable
{
	/// <summary>
	/// Two types of randomness are supported
	/// 1. random animation clips
	/// 2. random generic number
	/// </summary>

	[JsonProperty(PropertyName = "a")]
	public int[] randomAnimationClip = null;

	// a random float value that is synced across the network. Use clamp to limit the range
	[JsonProperty(PropertyName = "g")]
	public float[] genericRandoms;

	/// <summary>
	/// Returns the number of bytes written. ReadFromBuffer must read the two arrays in this same
	/// order.
	/// </summary>
	public override int WriteToBuffer(byte[] buffer, int startIndex = 0)
	{
		int index = startIndex;

		index += BinarySerializable.Write(randomAnimationClip, buffer, index);
		index += BinarySerializable.Write(genericRandoms, buffer, index);

		return index - startIndex;
	}

	public override int ReadFromBuffer(byte[] buffer, int startIndex)
	{
		int index = startIndex;

		index += BinarySerializable.Read(ref randomAnimationClip, buffer, index);
		index += BinarySerializable.Read(ref genericRandoms, buffer, index);

		return index - startIndex;
	}
}
