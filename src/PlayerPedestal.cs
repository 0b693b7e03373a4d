/*
 * Marks a scene object with the player it belongs to.
 */
using UnityEngine;

public class PlayerPedestal : MonoBehaviour 
{
	public PlayerIndex player;
}
