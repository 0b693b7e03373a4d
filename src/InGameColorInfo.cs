using UnityEngine;

[CreateAssetMenu()]
public class InGameColorInfo : ScriptableObject {

	public Material[] materialsPerMeshes;
	// some times the loaded assetbundle has correct material assets but linked on the wrong mesh
	public bool[] forceHiddenMesh;
	public Material[] materialsPerMeshesFliped;

	public void UnloadAllTextures(){
	}

}
