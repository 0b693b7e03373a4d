namespace Brawlout.Multiplayer
{
	/// <summary>
	/// One condition of a session search: the attribute's value compared as filterType says.
	/// </summary>
	public struct SessionSearchFilter
	{
		public SessionAttribute attribute;
		public SessionComparison filterType;
	}
}
