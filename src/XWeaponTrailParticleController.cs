/*
 * Attaches pooled FxActivator particle effects to a weapon trail each time this component is
 * enabled and stops them when it is disabled. With spawnFXatWhipPoints set, one activator is
 * parented to each whip point. Otherwise it waits for the trail's mesh renderers and makes each
 * activator's particle systems emit from one trail mesh's triangles. Old particles are cleared
 * before Activate is called on every activator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class XWeaponTrailParticleController : MonoBehaviour
{
    public XWeaponTrailAdvanced xtrailAdvanced;

    public FxActivator fxActivatorPrefab;

    public SkinnedMeshRenderer tongueRenderer;

    public List<Transform> whipPoints;

    /// <summary>
    /// Null until the first activation, then replaced with a new list on each one.
    /// </summary>
    private List<FxActivator> fxActivators;

    public bool spawnFXatWhipPoints = true;

    private Transform xForm;

    private void Awake()
    {
        this.xForm = base.transform;
    }

    /// <summary>
    /// Starts a fresh activation coroutine every time the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        base.StartCoroutine(this.Activate());
    }

    private void OnDisable()
    {
        this.Deactivate();
    }

    private void Deactivate()
    {
        // Nothing to stop if Activate has not yet filled the list, as when disabled before the
        // first Activate finishes.
        if (this.fxActivators == null)
        {
            return;
        }
        for (int i = 0; i < this.fxActivators.Count; i++)
        {
            this.fxActivators[i].StopEmission(true, false);
        }
        this.fxActivators.Clear();
    }

    /// <summary>
    /// In the mesh branch, it polls once per frame until the trail's MeshRenderers is non-null,
    /// which happens once the trail's InitMeshObj has run.
    /// </summary>
    protected IEnumerator Activate()
    {
        if (!this.spawnFXatWhipPoints)
        {
            MeshRenderer[] meshRenderers = this.xtrailAdvanced.MeshRenderers;
            while (meshRenderers == null)
            {
                meshRenderers = this.xtrailAdvanced.MeshRenderers;
                yield return null;
            }
            this.InstantiateFxActivators(meshRenderers);
        }
        else
        {
            this.InstantiateFxActivators(this.whipPoints);
        }
        // Clears any particles the activators already hold before they start emitting.
        this.ClearParticles();
        for (int i = 0; i < this.fxActivators.Count; i++)
        {
            this.fxActivators[i].Activate();
        }
        yield return null;
    }

    private void InstantiateFxActivators(List<Transform> parentTransformPoints)
    {
        this.fxActivators = new List<FxActivator>();
        for (int i = 0; i < parentTransformPoints.Count; i++)
        {
            FxActivator @object = ObjectPool.GetObject<FxActivator>(this.fxActivatorPrefab);
            // Placed at zero local offset, so the effect follows its whip point.
            @object.transform.parent = parentTransformPoints[i];
            @object.transform.localPosition = Vector3.zero;
            this.fxActivators.Add(@object);
        }
    }

    private void InstantiateFxActivators(MeshRenderer[] meshRenderers)
    {
        this.fxActivators = new List<FxActivator>();
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            FxActivator @object = ObjectPool.GetObject<FxActivator>(this.fxActivatorPrefab);
            List<ParticleSystem> particleSystems = @object.ParticleSystems;
            int j = 0;
            int count = particleSystems.Count;
            while (j < count)
            {
                // ShapeModule is a struct that refers to the particle system, so setting fields on
                // this local copy still changes the system.
                ParticleSystem.ShapeModule shapeModule = particleSystems[j].shape;
                shapeModule.shapeType = ParticleSystemShapeType.MeshRenderer;
                shapeModule.meshRenderer = meshRenderers[i];
                shapeModule.useMeshColors = false;
                shapeModule.meshShapeType = ParticleSystemMeshShapeType.Triangle;
                j++;
            }
            this.fxActivators.Add(@object);
        }
    }

    /// <summary>
    /// Activators whose ParticleSystems list is null are skipped.
    /// </summary>
    private void ClearParticles()
    {
        int i = 0;
        int count = this.fxActivators.Count;
        while (i < count)
        {
            if (this.fxActivators[i].ParticleSystems != null)
            {
                int j = 0;
                int count2 = this.fxActivators[i].ParticleSystems.Count;
                while (j < count2)
                {
                    this.fxActivators[i].ParticleSystems[j].Clear();
                    j++;
                }
            }
            i++;
        }
    }
}
