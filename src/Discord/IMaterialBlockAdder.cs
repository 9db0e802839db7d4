// A component that adds its values to a MaterialPropertyBlock before it is applied.
using UnityEngine;

namespace Discord
{
	public interface IMaterialBlockAdder
	{
		void UpdateMaterial(MaterialPropertyBlock block);
	}
}
