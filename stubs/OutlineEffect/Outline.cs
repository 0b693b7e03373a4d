// Stands in for cakeslice's Outline: marks a renderer to be outlined by the camera's OutlineEffect.
using UnityEngine;

public class Outline : MonoBehaviour
{
}
