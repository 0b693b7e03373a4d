/*
 * Tints spawn particle effects with a player colour and puts their gradients back on reset. Spawn
 * records each particle system's colour-over-lifetime gradient; SetPlayerColor replaces pure black
 * colour keys with the player colour; ResetFX writes the recorded gradients back. Spawn must
 * therefore run before ResetFX, which indexes the recorded array by the same positions.
 */
using UnityEngine;

public class CharacterSpawnEffect : FxActivator
{
	public void SetPlayerColor(Color playerColor)
	{
		if (this.ParticleSystems != null)
		{
			int i = 0;
			int count = this.ParticleSystems.Count;
			while (i < count)
			{
				ParticleSystem particleSystem = this.ParticleSystems[i];
				ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particleSystem.colorOverLifetime;
				if (colorOverLifetime.enabled)
				{
					Gradient gradient = particleSystem.colorOverLifetime.color.gradient;
					GradientColorKey[] colorKeys = gradient.colorKeys;
					GradientAlphaKey[] alphaKeys = gradient.alphaKeys;
					int num = 0;
					int num2 = colorKeys.Length;
					while (num < num2)
					{
						// Only keys that are exactly black are replaced; other colours and every
						// alpha key keep their values.
						if (colorKeys[num].color == Color.black)
						{
							colorKeys[num] = new GradientColorKey(playerColor, gradient.colorKeys[num].time);
						}
						num++;
					}
					// A new gradient is built and assigned back through the module so the system
					// takes up the edited keys.
					Gradient gradient2 = new Gradient();
					gradient2.SetKeys(colorKeys, alphaKeys);
					colorOverLifetime.color = gradient2;
				}
				i++;
			}
		}
	}

	public override void Spawn(Vector3 position, bool isMirrored = false, float angle = 0f)
	{
		base.Spawn(position, isMirrored, angle);
		// Gradients are stored by list index, so the particle system list must keep the same order
		// and count until ResetFX.
		this.gradients = new Gradient[this.ParticleSystems.Count];
		int i = 0;
		int count = this.ParticleSystems.Count;
		while (i < count)
		{
			this.gradients[i] = this.ParticleSystems[i].colorOverLifetime.color.gradient;
			i++;
		}
	}

	public override void ResetFX()
	{
		if (this.ParticleSystems != null)
		{
			int i = 0;
			int count = this.ParticleSystems.Count;
			while (i < count)
			{
				ParticleSystem.ColorOverLifetimeModule colorOverLifetime = this.ParticleSystems[i].colorOverLifetime;
				colorOverLifetime.color = this.gradients[i];
				i++;
			}
		}
		base.ResetFX();
	}

	private Gradient[] gradients;
}
