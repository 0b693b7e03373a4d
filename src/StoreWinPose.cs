using System;

// Token: 0x020002FB RID: 763
[Serializable]
public class StoreWinPose : StoreTaunt
{
}
