using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[CreateAssetMenu()]
public class InGameColorHolder : ScriptableObject {

	public InGameColorInfo[] inGameColorInfos;



}
