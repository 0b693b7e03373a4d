using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Small helpers on engine types: vectors, colours, layer masks, audio sources and components.
/// Value types are returned changed, never changed in place.
/// </summary>
public static class UnityExtensions
{
	public static Vector3 SetX(this Vector3 vector, float x)
	{
		vector.x = x;
		return vector;
	}

	public static float SqrDistanceTo(this Vector3 from, Vector3 to)
	{
		return (to - from).sqrMagnitude;
	}

	/// <summary>
	/// Each component multiplied by its own factor.
	/// </summary>
	public static Vector3 MaskMultiply(this Vector3 vector, float x, float y, float z)
	{
		return new Vector3(vector.x * x, vector.y * y, vector.z * z);
	}

	/// <summary>
	/// Rotated counter-clockwise by the angle in radians.
	/// </summary>
	public static Vector2 Rotated(this Vector2 vector, float radians)
	{
		float cos = Mathf.Cos(radians);
		float sin = Mathf.Sin(radians);
		return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
	}

	public static Color SetA(this Color color, float a)
	{
		color.a = a;
		return color;
	}

	public static bool ContainsLayer(this LayerMask mask, int layer)
	{
		return (mask.value & (1 << layer)) != 0;
	}

	/// <summary>
	/// Plays the clip at the volume and a random pitch between the two given. Without an output
	/// group the source keeps its own.
	/// </summary>
	public static void PlayClip(this AudioSource source, AudioClip clip, AudioMixerGroup output = null, float volume = 1f, float minPitch = 1f, float maxPitch = 1f)
	{
		if (output != null)
		{
			source.outputAudioMixerGroup = output;
		}
		source.clip = clip;
		source.volume = volume;
		source.pitch = Random.Range(minPitch, maxPitch);
		source.Play();
	}

	/// <summary>
	/// The first T on a direct child of the component's object, or null; deeper children and
	/// the object itself are not searched.
	/// </summary>
	public static T GetComponentInFirstLevelChildren<T>(this Component component) where T : Component
	{
		Transform parent = component.transform;
		for (int i = 0; i < parent.childCount; i++)
		{
			T found = parent.GetChild(i).GetComponent<T>();
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
