using System;
using UnityEngine;

/// <summary>
/// A character's arcade ending: slides of an image and a line said by one of the actors (or by
/// no one, shown in the plain box).
/// </summary>
[Serializable]
public class StoryEndingPerCharacter
{
	public enum StoryDialogueActor
	{
		None = 0,
		Yooka,
		Laylee
	}

	[Serializable]
	public class StoryPart
	{
		public Texture storyImage;
		public StoryDialogueActor dialogueActor;
		public string localizationKey;
	}

	public CharacterID baseCharacter;
	public StoryPart[] storyParts = new StoryPart[0];
}
