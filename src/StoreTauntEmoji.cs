using System;
using UnityEngine;

// Token: 0x02000307 RID: 775
[Serializable]
public class StoreTauntEmoji : StoreItem
{
	// Token: 0x04001460 RID: 5216
	public Texture inGameEmojiTexture;

	// Token: 0x0200056F RID: 1391
	public enum EmojiPosition
	{
		// Token: 0x04002586 RID: 9606
		Left = 1,
		// Token: 0x04002587 RID: 9607
		Up,
		// Token: 0x04002588 RID: 9608
		Right
	}
}
