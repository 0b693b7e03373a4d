// Stands in for Klak's BrownianMotion: a component that jitters its transform; here it is switched on and off and keeps still.
using UnityEngine;

namespace Klak.Motion
{
	public class BrownianMotion : MonoBehaviour
	{
	}
}
