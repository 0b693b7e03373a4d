// Stands in for Klak's BrownianMotion: a component that jitters its transform; here it holds its settings and stays still.
using UnityEngine;

namespace Klak.Motion
{
	public class BrownianMotion : MonoBehaviour
	{
		public bool enablePositionNoise = true;

		public bool enableRotationNoise = true;

		public float positionFrequency = 0.2f;

		public float rotationFrequency = 0.2f;

		public float positionAmplitude = 0.5f;

		public float rotationAmplitude = 10f;
	}
}
