using UnityEngine;

namespace Discord
{
	// For use with chain reactions - when I break, what layer does the chunk/shard/etc that I'm left to
	// pick up switch to? What parent does it take?

	public class JointBreakHandler : MonoBehaviour
	{
		public LayerMask m_SwitchToLayer;

		private void Start ()
		{
		}

		private void OnJointBreak (float breakForce)
		{
			// Unity supports 32 layers, so the mask has at most 32 bits to check.
			int layerCount = 32;	// maximum supported layers
			int mask = m_SwitchToLayer.value;
			int switchToLayer;

			// get layer number from mask

			for (switchToLayer = 0; switchToLayer < layerCount; switchToLayer++)
			{
				// The lowest set bit wins; with an empty mask the loop reaches 32 and the layer is
				// left unchanged.
				if ((mask & (1 << switchToLayer)) != 0)
				{
					break;
				}
			}

			if (switchToLayer < layerCount)
			{
				// maskValueWithoutThatBit will be 0 if we have a valid switchToLayer mask (ie. not LayerMask.NameToLayer ("Nothing"), which
				// would have a mask value of zero, so we couldn't of determined the desired switchToLayer - see it as an error condition).

				int maskValueWithoutThatBit = mask & ~(1 << switchToLayer);

				if (maskValueWithoutThatBit != 0)
				{
					Debug.LogWarningFormat ("Attempting to switch to multiple layers ({0:X}), which isn't supported.", mask);
				}

				// Children are switched too, so the whole detached chunk moves to the new layer.
				SwitchLayerRecurse (transform, switchToLayer);
			}

			// go sort out the parent/child hierarchy afterwards

			Transform newParent = transform.parent;

			// Climbs past ancestors that are also breakable pieces, attaching to the first plain
			// ancestor, or to the scene root if there is none.
			while (newParent != null && newParent.GetComponent <JointBreakHandler> () != null)
			{
				newParent = newParent.transform.parent;
			}

			transform.SetParent (newParent);
		}

		private static void SwitchLayerRecurse (Transform transform, int switchToLayer)
		{
			transform.gameObject.layer = switchToLayer;

			foreach (Transform child in transform)
			{
				SwitchLayerRecurse (child, switchToLayer);
			}
		}
	}
}
