/*
 * Passes this camera's image through an outline shader that samples a second render texture,
 * loading the shader and material lazily on first render.
 */
using UnityEngine;

public class HitBoxCameraRenderer : MonoBehaviour
{
	private Material mat2;

	public RenderTexture cameraRenderTexture;

	private Shader outlineShader;

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (enabled)
		{
			if (outlineShader == null)
			{
				outlineShader = Resources.Load<Shader>("OutlineShader");
			}
			if (mat2 == null)
			{
				mat2 = new Material(outlineShader);
				// The texture is bound only when the material is created, so a later reassignment
				// is not picked up.
				mat2.SetTexture("_OutlineSource", cameraRenderTexture);
			}
			if (mat2 != null)
			{
				Graphics.Blit(source, destination, mat2);
			}
		}
	}
}
