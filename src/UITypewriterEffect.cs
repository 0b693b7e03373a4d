/// <summary>
/// The typewriter effect of a character dialogue's label: NGUI's, under the game's own name.
/// </summary>
public class UITypewriterEffect : TypewriterEffect
{
}
