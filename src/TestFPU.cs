using UnityEngine;

// Token: 0x02000506 RID: 1286
public class TestFPU : MonoBehaviour
{
	// Token: 0x06001C1F RID: 7199 RVA: 0x000D3A88 File Offset: 0x000D1E88
	private void Start()
	{
		// The FPU is set before the loop, so the logged sum reflects that setting.
		NORDEVEX_PLUGIN.SetFpu();
		float num = 0f;
		for (int i = 1; i < 100000; i++)
		{
			num += 1 / i + i;
		}
		Debug.Log("sum: " + num);
	}
}
