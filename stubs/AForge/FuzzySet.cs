// Stands in for AForge.Fuzzy's FuzzySet: a named label with its membership function.
namespace AForge.Fuzzy
{
	public class FuzzySet
	{
		private readonly IMembershipFunction _function;

		public FuzzySet(string name, IMembershipFunction function)
		{
			Name = name;
			_function = function;
		}

		public string Name { get; private set; }

		public float GetMembership(float x)
		{
			return _function.GetMembership(x);
		}
	}
}
