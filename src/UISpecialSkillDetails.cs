using UnityEngine;

// Token: 0x02001351 RID: 4945
public class UISpecialSkillDetails : MonoBehaviour
{
	// Token: 0x04006CE4 RID: 27876
	public UILabel labelName;

	// Token: 0x04006CE5 RID: 27877
	public UILabel labelDetails;

	// Token: 0x04006CE6 RID: 27878
	public UILabel labelInputType;

	// Token: 0x04006CE7 RID: 27879
	public UITexture textureIcon;
}
