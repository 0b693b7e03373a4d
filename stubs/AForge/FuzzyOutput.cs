// Stands in for AForge.Fuzzy's FuzzyOutput: the firing strength each label of an output variable got from the rules.
using System.Collections.Generic;

namespace AForge.Fuzzy
{
	public class FuzzyOutput
	{
		public struct OutputConstraint
		{
			public string Label;

			public float FiringStrength;
		}

		private readonly List<OutputConstraint> _outputList = new List<OutputConstraint>();

		public FuzzyOutput(LinguisticVariable outputVariable)
		{
			OutputVariable = outputVariable;
		}

		public LinguisticVariable OutputVariable { get; private set; }

		public List<OutputConstraint> OutputList
		{
			get { return _outputList; }
		}

		/// <summary>
		/// Several rules concluding the same label combine by maximum.
		/// </summary>
		public void AddOutput(string label, float firingStrength)
		{
			for (int i = 0; i < _outputList.Count; i++)
			{
				if (_outputList[i].Label == label)
				{
					if (firingStrength > _outputList[i].FiringStrength)
					{
						_outputList[i] = new OutputConstraint { Label = label, FiringStrength = firingStrength };
					}
					return;
				}
			}
			_outputList.Add(new OutputConstraint { Label = label, FiringStrength = firingStrength });
		}
	}
}
