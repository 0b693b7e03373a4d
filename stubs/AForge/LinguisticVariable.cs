// Stands in for AForge.Fuzzy's LinguisticVariable: a numeric variable over a range, described by labelled fuzzy sets.
using System;
using System.Collections.Generic;

namespace AForge.Fuzzy
{
	public class LinguisticVariable
	{
		private readonly Dictionary<string, FuzzySet> _labels = new Dictionary<string, FuzzySet>();

		public LinguisticVariable(string name, float start, float end)
		{
			Name = name;
			Start = start;
			End = end;
		}

		public string Name { get; private set; }

		public float Start { get; private set; }

		public float End { get; private set; }

		public float NumericInput { get; set; }

		public void AddLabel(FuzzySet label)
		{
			if (_labels.ContainsKey(label.Name))
			{
				throw new ArgumentException("Variable '" + Name + "' already has the label '" + label.Name + "'.");
			}
			_labels.Add(label.Name, label);
		}

		public FuzzySet GetLabel(string labelName)
		{
			FuzzySet label;
			if (!_labels.TryGetValue(labelName, out label))
			{
				throw new KeyNotFoundException("Variable '" + Name + "' has no label '" + labelName + "'.");
			}
			return label;
		}

		public float GetLabelMembership(string labelName, float value)
		{
			return GetLabel(labelName).GetMembership(value);
		}
	}
}
