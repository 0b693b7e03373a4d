// Stands in for AForge.Fuzzy's IMembershipFunction: the degree to which a value belongs to a fuzzy set.
namespace AForge.Fuzzy
{
	public interface IMembershipFunction
	{
		float GetMembership(float x);
	}
}
