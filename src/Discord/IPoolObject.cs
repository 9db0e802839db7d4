// An object told when ObjectPoolManager hands it out.
using UnityEngine;

namespace Discord
{
	public interface IPoolObject
	{
		void Popped(GameObject fromPrefab);
	}
}
