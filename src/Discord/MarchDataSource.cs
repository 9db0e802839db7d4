/*
 * Default source whose virtual Get returns 1 at every point, while GetStartPos zeroes pos and
 * returns false.
 */
using UnityEngine;

namespace Discord
{
	public class MarchDataSource
	{

		public MarchDataSource()
		{
		}
		public virtual float Get(float x, float y, float z)
		{
			return 1;
		}
		public virtual bool GetStartPos(int i, out Vector3 pos)
		{
			pos = VectorUtils.zero3;
			return false;
		}
	}
}
