// Stand-in for the DG.Tweening (DOTween) namespace: src only imports it (src/ExtraParams.cs), nothing is used.
namespace DG.Tweening
{
	internal static class Placeholder
	{
	}
}
