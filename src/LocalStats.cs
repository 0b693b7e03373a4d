using System;
using Newtonsoft.Json;

/// <summary>
/// Counts of offline play. Every change raises Version, so that of a local and a server copy the
/// more recently changed one can be kept.
/// </summary>
[Serializable]
public class LocalStats
{
	[JsonProperty(PropertyName = "v")]
	private int _version;

	[JsonProperty(PropertyName = "cpCount")]
	private int _couchPlayCount;

	[JsonProperty(PropertyName = "cpAi")]
	private int _couchPlayAgainstAIs;

	[JsonProperty(PropertyName = "winAi")]
	private int _winAgainstAICount;

	[JsonProperty(PropertyName = "win1v1")]
	private int _win1v1less10percentCount;

	[JsonProperty(PropertyName = "towers")]
	private int _towersCompleted;

	[JsonIgnore]
	public int Version
	{
		get { return _version; }
	}

	[JsonIgnore]
	public int CouchPlayCount
	{
		get { return _couchPlayCount; }
		set { _couchPlayCount = value; _version++; }
	}

	[JsonIgnore]
	public int CouchPlayAgainstAIs
	{
		get { return _couchPlayAgainstAIs; }
		set { _couchPlayAgainstAIs = value; _version++; }
	}

	[JsonIgnore]
	public int WinAgainstAICount
	{
		get { return _winAgainstAICount; }
		set { _winAgainstAICount = value; _version++; }
	}

	/// <summary>
	/// 1v1 wins taking less than 10% damage.
	/// </summary>
	[JsonIgnore]
	public int Win1v1less10percentCount
	{
		get { return _win1v1less10percentCount; }
		set { _win1v1less10percentCount = value; _version++; }
	}

	[JsonIgnore]
	public int TowersCompleted
	{
		get { return _towersCompleted; }
		set { _towersCompleted = value; _version++; }
	}
}
