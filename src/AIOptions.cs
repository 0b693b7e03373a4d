using System;

/// <summary>
/// The CPU difficulty levels of the gameplay config.
/// </summary>
[Serializable]
public class AIOptions
{
	public AIDifficultySettings[] difficultySettings = new AIDifficultySettings[0];

	/// <summary>
	/// The settings of the given level (zero-based, as AIDifficultyLevel); a level with no entry
	/// gives the entry at that index, clamped to the array.
	/// </summary>
	public AIDifficultySettings GetAiDifficulty(int level)
	{
		for (int i = 0; i < difficultySettings.Length; i++)
		{
			if ((int)difficultySettings[i].difficultyLevel == level)
			{
				return difficultySettings[i];
			}
		}
		if (difficultySettings.Length == 0)
		{
			return null;
		}
		return difficultySettings[Math.Max(0, Math.Min(level, difficultySettings.Length - 1))];
	}
}
