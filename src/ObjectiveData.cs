using System;

/// <summary>
/// A player's state of one daily objective; id is the ObjectiveBase ID.
/// </summary>
[Serializable]
public class ObjectiveData
{
	public string id;
	public int progress;
	public bool completed;
	public bool claimed;
}
