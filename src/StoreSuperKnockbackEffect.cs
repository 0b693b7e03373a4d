using System;
using UnityEngine;

// Token: 0x02000306 RID: 774
[Serializable]
public class StoreSuperKnockbackEffect : StoreItem
{
	// Token: 0x0400145E RID: 5214
	public FxActivator superKnockbackEffect;

	// Token: 0x0400145F RID: 5215
	public SoundEffect soundSuperKnockback;
}
