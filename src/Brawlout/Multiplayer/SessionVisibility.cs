/*
 * Three visibility levels, numbered 0 to 2 in the order listed.
 */
namespace Brawlout.Multiplayer
{
	public enum SessionVisibility
	{
		Public,
		Friends,
		Private
	}
}
