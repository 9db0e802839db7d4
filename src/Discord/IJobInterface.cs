// A nested-prefab build job as its build callback sees it.
namespace Discord
{
	public interface IJobInterface
	{
		void Finish();
		bool IsFinished();
		int CallCount();
		NestedPrefabBuilder Builder { get; }
	}
}
