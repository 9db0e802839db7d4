/// <summary>
/// Bubble constants. A genus of 0 is a free bubble; Genus.Anything on an attractor takes bubbles
/// of any genus (as -1 does on BubbleHolderAttractor).
/// </summary>
public static class BubbleDefine
{
	public static class Genus
	{
		public const int Anything = -1;
	}
}
