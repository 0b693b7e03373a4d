/*
 * Holds the renderers of one hitbox gizmo, built from two spheres and a body mesh, and recolours
 * its materials using HitBoxDrawerManager's colours.
 */
using UnityEngine;

public class HitBoxDrawerHelper : MonoBehaviour
{
	public MeshRenderer baseSphere;

	public MeshRenderer topSphere;

	public MeshRenderer body;

	public AnimateShader[] materialsToChangeColor;

	private MeshFilter _bodyMesh;

	public MeshFilter BodyMesh
	{
		get
		{
			if (!_bodyMesh)
			{
				_bodyMesh = body.GetComponent<MeshFilter>();
			}
			return _bodyMesh;
		}
	}

	public void SetColor(int state)
	{
		for (int i = 0; i < materialsToChangeColor.Length; i++)
		{
			if (state == 1)
			{
				materialsToChangeColor[i].colorValue = ManagerBase<HitBoxDrawerManager>.Instance.attackBoxColor;
				// State 1 gets the attack colour and render queue 3002, so it draws after hit
				// boxes at 3000. Any other state gets the hit-box colour.
				materialsToChangeColor[i].SetRenderQueue(3002);
			}
			else
			{
				materialsToChangeColor[i].colorValue = ManagerBase<HitBoxDrawerManager>.Instance.hitBoxColor;
				materialsToChangeColor[i].SetRenderQueue(3000);
			}
		}
	}
}
