using UnityEngine;

// Token: 0x020004A1 RID: 1185
public class TauntEmoji : MonoBehaviour
{
	// Token: 0x06001B76 RID: 7030 RVA: 0x000CB979 File Offset: 0x000C9D79
	public void ShowEmoji(Transform CharacterCollider)
	{
	}

	// Token: 0x06001B77 RID: 7031 RVA: 0x000CB982 File Offset: 0x000C9D82
	private void LateUpdate()
	{
	}

	// Token: 0x040023A2 RID: 9122
	public Texture emojiTexture;

	// Token: 0x040023A3 RID: 9123
	private Transform characterColliderTransform;
}
