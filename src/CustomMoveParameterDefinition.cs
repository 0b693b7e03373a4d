/*
 * Serializable record of one custom move parameter: its name, its CustomMoveParameterType, and one
 * default field for each kind of value.
 */
using UnityEngine;

[System.Serializable]
public struct CustomMoveParameterDefinition
{
    public string name;
    public CustomMoveParameterType type;

    public int defaultIntValue;
    public float defaultFloatValue;
    public bool defaultBoolValue;
    public BodyPart bodyPartDefaultValue;
    public string defaultStringValue;
    public UnityEngine.Object defaultObjectValue;
}
