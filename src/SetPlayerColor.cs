/*
 * Tints every listed renderer with the configured player color at Start. Each frame it compares
 * player with the last value applied and repaints only when player has changed.
 */
using UnityEngine;

public class SetPlayerColor : MonoBehaviour 
{
	public PlayerIndex player;
	public Renderer[] meshes;
	private PlayerIndex _lastPlayer;
	public string shaderColorProperty = "_Color";

	// Use this for initialization
	void Start () 
	{
		_lastPlayer = player;
		UpdateColors();

	}
	
	// Update is called once per frame
	void Update () 
	{

		if ( player != _lastPlayer)
		{
			_lastPlayer = player;
			UpdateColors();
		}
	}

	void UpdateColors()
	{
		for (int i=0 , max = meshes.Length; i<max; i++)
		{
			meshes[i].material.SetColor(shaderColorProperty , EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)player));
		}
	}
}
