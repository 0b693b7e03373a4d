/*
 * Six comparison kinds, numbered from Equal = 0 upward in order.
 */
namespace Brawlout.Multiplayer
{
	public enum SessionComparison
	{
		Equal = 0,
		NotEqual,
		GreaterThan,
		GreaterEqualThan,
		LessThan,
		LessEqualThan
	}
}
