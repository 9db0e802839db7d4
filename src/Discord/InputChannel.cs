/*
 * Merges several input sources into one channel of a declared type. A button is pressed when any
 * source is, and a value takes the largest source value. An axis takes the strongest positive
 * reading minus the strongest negative one. Reads of a type the channel isn't declared as return
 * false or 0, and null sources are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
	[System.Serializable]
	public class InputChannel
	{
		public DInput.ChannelType	m_ChannelType;
		public List <InputChannelSource>	m_Sources = new List <InputChannelSource>();

		// Functions

		public int GetMappingHash (IntValueSet dest)
		{
			// Cleared first so the returned count covers only this channel's sources.
			dest.Clear ();

			int num = m_Sources.Count;

			for (int i = 0; i < num; i++)
			{
				if (m_Sources [i] != null)
				{
					m_Sources [i].GetMappingHash (dest);
				}
			}

			return dest.Count;
		}

		public bool AddSource (InputChannelSource source)
		{
			m_Sources.Add (source);
			return true;
		}

		public bool GetAsButton (int playerID)
		{
			if (m_ChannelType == DInput.ChannelType.Button)
			{
				int num = m_Sources.Count;

				for (int i = 0; i < num; i++)
				{
					if (m_Sources [i] != null && m_Sources [i].GetAsButton (playerID))
					{
						return true;
					}
				}
			}

			return false;
		}

		public float GetAsValue (int playerID)
		{
			float result = 0.0f;

			if (m_ChannelType == DInput.ChannelType.Value)
			{
				int num = m_Sources.Count;

				for (int i = 0; i < num; i++)
				{
					if (m_Sources [i] != null)
					{
						// Starting at 0 means negative source values never bring the result below
						// 0.
						result = Mathf.Max (result, m_Sources [i].GetAsValue (playerID));
					}
				}
			}

			return result;
		}

		public float GetAsAxis (int playerID)
		{
			float max = 0.0f;
			float min = 0.0f;

			if (m_ChannelType == DInput.ChannelType.Axis || m_ChannelType == DInput.ChannelType.Axis2D)
			{
				int num = m_Sources.Count;

				for (int i = 0; i < num; i++)
				{
					if (m_Sources [i] != null)
					{
						float axis = m_Sources [i].GetAsAxis (playerID);

						// get max value, whether pos or neg

						if (axis > 0.0f)
						{
							max = Mathf.Max (max, axis);
						}
						else if (axis < 0.0f)
						{
							min = Mathf.Max (min, -axis);
						}
					}
				}
			}

			// Sources reading 0.3, 0.8 and -0.5 give 0.8 - 0.5 = 0.3.
			return max - min;
		}
	}
}
