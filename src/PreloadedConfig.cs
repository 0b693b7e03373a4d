using UnityEngine;

/// <summary>
/// Settings the boot scene holds before any bundle is loaded: the build's version, the input
/// frame rate, the party modes this build implements and the server options.
/// </summary>
public class PreloadedConfig : ScriptableObject
{
	/// <summary>
	/// Dotted version, e.g. "1.1.0"; replays and saves are stamped with it.
	/// </summary>
	public string version;
	/// <summary>
	/// Gameplay (input) frames per second.
	/// </summary>
	public int fps = 60;
	public bool runInBackground = true;
	public PartyGameMode implementedPartyModes;
	public ServerOptions serverOptions = new ServerOptions();
}
