/*
 * Holds a boot scene name hidden from the Inspector and a Changing flag; SetBootScene assigns the
 * name only when it differs.
 */
using UnityEngine;

namespace Discord
{
	public class QuickBootEnabler : MonoBehaviour
	{
		private bool m_Changing = false;
		public bool Changing { get { return m_Changing; } set { this.m_Changing = value; } }

		[HideInInspector] public string m_BootScene = string.Empty;
		
		public void OnValidate()
		{
		}

		public void SetBootScene( string scene )
		{
			if ( scene != m_BootScene )
			{
				m_BootScene = scene;
			}
		}
	}
}
