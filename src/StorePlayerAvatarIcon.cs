using System;
using UnityEngine;

// Token: 0x020002FD RID: 765
[Serializable]
public class StorePlayerAvatarIcon : StoreItem
{
	// Token: 0x04001428 RID: 5160
	public Texture avatarTexture;
}
