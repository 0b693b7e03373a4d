public enum LinkType
{
	NoConditions = 0,
	Strike,
	DummyPointDistance,
	CustomScriptCondition
}
