/*
 * Tints every listed renderer with the configured team color at Start. Each frame it compares team
 * with the last value applied and repaints only when team has changed.
 */
using UnityEngine;

public class SetTeamColor : MonoBehaviour 
{
	public TeamIndex team;
	public Renderer[] meshes;
	private TeamIndex _lastTeam;
	public string shaderColorProperty = "_Color";

	// Use this for initialization
	void Start () 
	{
		_lastTeam = team;
		UpdateColors();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if ( team != _lastTeam)
		{
			_lastTeam = team;
			UpdateColors();
		}
	}

	void UpdateColors()
	{
		for (int i=0 , max = meshes.Length; i<max; i++)
		{
			meshes[i].material.SetColor(shaderColorProperty , EntryPoint.GLOBAL_CONFIG.uiOptions.GetTeamColor((int)team));
		}
	}
}
