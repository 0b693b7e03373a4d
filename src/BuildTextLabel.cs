using UnityEngine;

// Token: 0x02000B7B RID: 2939
public class BuildTextLabel : MonoBehaviour
{
	// Token: 0x06004E4B RID: 20043 RVA: 0x001813FA File Offset: 0x0017F7FA
	private void Awake()
	{
		// Setting the text in Awake shows the version before the first frame is drawn.
		this.labelBuildVersion.text = "V " + EntryPoint.PRELOADED_CONFIG.version;
	}

	// Token: 0x04004E85 RID: 20101
	public UILabel labelBuildVersion;
}
