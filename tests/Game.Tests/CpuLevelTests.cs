using AssetBundles;
using UnityEngine;
using Xunit;

/// <summary>
/// The CPU levels of the shipped gameplay config, as a CPU's AI reads them when it takes its fighter.
/// </summary>
public class CpuLevelTests
{
	[Fact]
	public void EachOfTheNineLevelsHasItsSettingsAndAHarderCpuDecidesSoonerAndKeepsToTheRulesMore()
	{
		GameplayInfo config = AssetBundleManager.LoadAssetAsync("_gameplay_config", "Gameplay_Config", typeof(GameplayInfo)).GetAsset<GameplayInfo>();
		AIInfo ai = ScriptableObject.CreateInstance<AIInfo>();
		AIDifficultySettings easier = null;
		for (int level = 0; level < 9; level++)
		{
			AIDifficultySettings settings = config.aiOptions.GetAiDifficulty(level);
			Assert.Equal((AIDifficultyLevel)level, settings.difficultyLevel);
			Assert.NotNull(ai.GenerateInferenceSystem(settings));
			if (easier != null)
			{
				Assert.True(settings.timeBetweenDecisions < easier.timeBetweenDecisions);
				Assert.True(settings.ruleCompliance > easier.ruleCompliance);
			}
			easier = settings;
		}
		Object.DestroyImmediate(ai);
	}
}
