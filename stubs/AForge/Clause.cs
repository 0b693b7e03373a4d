// Stands in for AForge.Fuzzy's Clause: "variable IS label", true to the degree the variable's input belongs to the label.
namespace AForge.Fuzzy
{
	public class Clause
	{
		public Clause(LinguisticVariable variable, FuzzySet label)
		{
			Variable = variable;
			Label = label;
		}

		public LinguisticVariable Variable { get; private set; }

		public FuzzySet Label { get; private set; }

		public float Evaluate()
		{
			return Label.GetMembership(Variable.NumericInput);
		}
	}
}
