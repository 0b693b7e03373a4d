/*
 * Each time the object is about to render, even in edit mode, uploads to one of its materials a
 * matrix built from sourceTransform, its parent and an inverse scale. Awake caches the shader
 * property ID and the renderer, and Start then builds the scale matrix and picks the material.
 * Changes to scale or materialIndex after Start take effect only if InitProperties runs again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UpdateTextureMatrix : MonoBehaviour
{
    private int eye_matrix = -1;

    public int materialIndex = 0;
    public Transform sourceTransform;

    public float scale = 0.01f; //eye scale

    private Matrix4x4 scaleMatrix;

    Renderer eyeRenderer;
    Material targetMaterial;

    /// <summary>
    /// Calculated properties for eyes. Can be optimized more but no need
    /// </summary>
    void InitProperties()
    {
        // Example: scale 0.01 gives a factor of 100; scale 0 gives an infinite factor by float
        // division.
        float scaler = 1f / scale;
        scaleMatrix = Matrix4x4.Scale(new Vector3(scaler, scaler, scaler));

        // An index past the renderer's material count throws here.
        targetMaterial = eyeRenderer.materials[materialIndex]; //can do program based selection
    }

    void Awake()
    {
        eye_matrix = Shader.PropertyToID("eye_matrix");
        eyeRenderer = this.GetComponent<Renderer>();
    }

    // Use this for initialization
    void Start()
    {
        InitProperties();
    }

    void OnWillRenderObject()
    {
        // Skipped until Start has picked a material and a source is assigned.
        if (sourceTransform && targetMaterial)
        {
            Matrix4x4 localToWorldMatrix = sourceTransform.worldToLocalMatrix;

            Transform sourceParent = sourceTransform.parent;
            if (sourceParent)
            {
                localToWorldMatrix = localToWorldMatrix * sourceParent.localToWorldMatrix;
            }

            // Order matters for matrices: the result is scaleMatrix × source worldToLocal × parent
            // localToWorld × parent worldToLocal.
            localToWorldMatrix = scaleMatrix * localToWorldMatrix;

            if (sourceParent)
            {
                localToWorldMatrix = localToWorldMatrix * sourceParent.worldToLocalMatrix;
            }
            targetMaterial.SetMatrix(eye_matrix, localToWorldMatrix);
        }
    }
}
