using UnityEngine;

// Token: 0x02000B70 RID: 2928
public class AddLocalizationString : MonoBehaviour
{
	// Token: 0x04004E64 RID: 20068
	public string localizationKey = "NONE";
}
