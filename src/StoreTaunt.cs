using System;

// Token: 0x02000305 RID: 773
[Serializable]
public class StoreTaunt : StoreItem
{
	// Token: 0x0400145D RID: 5213
	public MoveInfo moveInfo;
}
