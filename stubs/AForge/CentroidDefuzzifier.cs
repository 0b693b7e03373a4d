// Stands in for AForge.Fuzzy's CentroidDefuzzifier: the centre of gravity of the clipped output sets.
using System;

namespace AForge.Fuzzy
{
	public class CentroidDefuzzifier : IDefuzzifier
	{
		private readonly int _intervals;

		public CentroidDefuzzifier(int intervals)
		{
			if (intervals < 1)
			{
				throw new ArgumentOutOfRangeException("intervals");
			}
			_intervals = intervals;
		}

		/// <summary>
		/// Samples the output range; each label is clipped at its firing strength and the labels are joined by maximum.
		/// Throws when no rule fired, as there is no area to weigh.
		/// </summary>
		public float Defuzzify(FuzzyOutput fuzzyOutput)
		{
			LinguisticVariable variable = fuzzyOutput.OutputVariable;
			int count = fuzzyOutput.OutputList.Count;
			FuzzySet[] labels = new FuzzySet[count];
			for (int i = 0; i < count; i++)
			{
				labels[i] = variable.GetLabel(fuzzyOutput.OutputList[i].Label);
			}
			float step = (variable.End - variable.Start) / _intervals;
			double weightedSum = 0;
			double membershipSum = 0;
			for (int s = 0; s <= _intervals; s++)
			{
				float x = variable.Start + s * step;
				float membership = 0f;
				for (int i = 0; i < count; i++)
				{
					float clipped = Math.Min(labels[i].GetMembership(x), fuzzyOutput.OutputList[i].FiringStrength);
					if (clipped > membership)
					{
						membership = clipped;
					}
				}
				weightedSum += x * membership;
				membershipSum += membership;
			}
			if (membershipSum <= 0)
			{
				throw new InvalidOperationException("No rule fired for '" + variable.Name + "', so it has no numeric output.");
			}
			return (float)(weightedSum / membershipSum);
		}
	}
}
