/*
 * Turns an effect root on and plays its particle systems, optionally retargeting any that emit
 * from a skinned mesh onto a character's mesh; Stop only hides the root again.
 */
using UnityEngine;

/// <summary>
/// Used to create particle systems with modifiable properties good for creating very powerful projectiles
/// </summary>
public class CustomParticleSystem : MonoBehaviour
{
    public ParticleSystem[] particles;
    public Transform XForm;

    public void StartEmitting(BrawlerCharacter newTarget)
    {
        XForm.gameObject.SetActive(true);

        if (newTarget != null)
        {
            // Uses the target's first ready-FX mesh, so that array must hold at least one entry
            // whenever a target is passed.
            var newMaterial = newTarget.CharacterMaterialFX.characterReadyFxMeshes[0];

            for (int i = 0; i < particles.Length; ++i)
            {
                if (particles[i].shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
                {
                    var shape = particles[i].shape;
                    // ShapeModule is a handle onto the particle system, so setting a property
                    // through this local copy changes the system itself.
                    shape.skinnedMeshRenderer = newMaterial;
                }

                // Play(false) starts only this system and not its children, so every system that
                // should play must be listed in the array itself.
                particles[i].Play(false);
            }
        }
        else
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                particles[i].Play(false);
            }
        }
    }
    
       public void Stop()
       {
           XForm.gameObject.SetActive(false);
       }    
}
