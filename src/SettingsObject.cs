/*
 * Returns the T component on the singleton settings object, adding one when absent. When no
 * singleton exists it returns null.
 */
using UnityEngine;
using Discord;

public class SettingsObject : Singleton<SettingsObject> 
{
	public static T GetSettings<T>() where T : Component 
	{
		T settings = default(T);

		if (Singleton<SettingsObject>.Exists)
		{
			settings = Singleton<SettingsObject>.Instance.GetComponent<T>();
			if (settings == null)
			{
				settings = Singleton<SettingsObject>.Instance.gameObject.AddComponent<T>();
			}
		}

		return (settings);
	}
}
