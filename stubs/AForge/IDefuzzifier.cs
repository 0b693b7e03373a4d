// Stands in for AForge.Fuzzy's IDefuzzifier: turns a fuzzy output into one number.
namespace AForge.Fuzzy
{
	public interface IDefuzzifier
	{
		float Defuzzify(FuzzyOutput fuzzyOutput);
	}
}
