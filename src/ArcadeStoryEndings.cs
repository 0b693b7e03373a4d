using UnityEngine;

/// <summary>
/// The story slides shown after an arcade tower is won, one set per character.
/// </summary>
public class ArcadeStoryEndings : ScriptableObject
{
	public StoryEndingPerCharacter[] arcadeStoryEndings = new StoryEndingPerCharacter[0];
}
