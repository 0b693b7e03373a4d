/*
 * A Unity component whose Start and Update hooks are both empty.
 */
using UnityEngine;

public class BrawloutMultiplayer : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
