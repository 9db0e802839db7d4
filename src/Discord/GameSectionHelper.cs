/*
 * Names the section that GameState components beneath this object belong to, filling an empty name
 * in the editor from the GameObject name.
 */
using System.Globalization;
using UnityEngine;

namespace Discord
{
	[AddComponentMenu("Discord/Framework/Game Section Helper")]
	public class GameSectionHelper : ExtendedMonoBehaviour
	{
		public string m_SectionName;

		// Functions

		private void OnValidate()
		{
			if ( string.IsNullOrEmpty( m_SectionName ) == true )
			{
				string name = gameObject.name;
				if ( name.StartsWith( "[Section]", false, CultureInfo.InvariantCulture ) == true )
				{
					// The prefix match is case-sensitive, and the substring skips the prefix plus
					// one more character, so "[Section] Intro" yields "Intro".
					m_SectionName = name.Substring( 10 );
				}
				else
				{
					m_SectionName = name;
				}
			}
		}
	}
}
