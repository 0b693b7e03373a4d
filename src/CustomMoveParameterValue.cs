/*
 * Serializable holder with one field per value kind, plus a SoundEffect field.
 */
using UnityEngine;

[System.Serializable]
public struct CustomMoveParameterValue
{
	public int intValue;
	public float floatValue;
	public bool boolValue;
	public BodyPart bodyPartValue;
	public string stringValue;
	public UnityEngine.Object objectValue;
	public SoundEffect soundEffect;
}
