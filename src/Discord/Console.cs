// In-game developer console: its log lines go to the engine log, and typed lines run the
// [CommandLine] members.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Discord
{
	public static class Console
	{
		private static Dictionary<string, List<KeyValuePair<CommandLineAttribute, MemberInfo>>> s_Commands;

		public static void Log(string message)
		{
			Debug.Log(message);
		}

		/// <summary>
		/// A non-empty channel prefixes the line; context is the object the line is about.
		/// </summary>
		public static void Log(string message, string channel, Object context, bool show)
		{
			Debug.Log(string.IsNullOrEmpty(channel) ? message : "[" + channel + "] " + message, context);
		}

		public static void LogWarning(string message, Object context, bool show)
		{
			Debug.LogWarning(message, context);
		}

		/// <summary>
		/// Runs a typed line "Name arg ...": the static member marked [CommandLine("Name")] whose
		/// parameter count fits gets the attribute's static arguments, then the words converted to
		/// its other parameter types; a marked field is set from the word. A line that fits no
		/// member, or fails, is logged as a warning with the command's help text.
		/// </summary>
		public static void Execute(string line)
		{
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return;
			}
			if (s_Commands == null)
			{
				s_Commands = new Dictionary<string, List<KeyValuePair<CommandLineAttribute, MemberInfo>>>();
				foreach (Type type in typeof(Console).Assembly.GetTypes())
				{
					foreach (MemberInfo member in type.GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						foreach (CommandLineAttribute command in member.GetCustomAttributes<CommandLineAttribute>())
						{
							if (!s_Commands.ContainsKey(command.CommandLine))
							{
								s_Commands[command.CommandLine] = new List<KeyValuePair<CommandLineAttribute, MemberInfo>>();
							}
							s_Commands[command.CommandLine].Add(new KeyValuePair<CommandLineAttribute, MemberInfo>(command, member));
						}
					}
				}
			}
			List<KeyValuePair<CommandLineAttribute, MemberInfo>> members;
			if (!s_Commands.TryGetValue(words[0], out members))
			{
				LogWarning("Unknown command " + words[0], null, false);
				return;
			}
			string error = "wrong argument count";
			try
			{
				foreach (KeyValuePair<CommandLineAttribute, MemberInfo> pair in members)
				{
					object[] fixedArgs = pair.Key.m_Arguments ?? new object[0];
					FieldInfo field = pair.Value as FieldInfo;
					MethodInfo method = pair.Value as MethodInfo;
					if (field != null && words.Length == 2)
					{
						field.SetValue(null, Parse(words[1], field.FieldType));
						return;
					}
					if (method != null && method.GetParameters().Length == fixedArgs.Length + words.Length - 1)
					{
						ParameterInfo[] parameters = method.GetParameters();
						object[] args = new object[parameters.Length];
						fixedArgs.CopyTo(args, 0);
						for (int i = fixedArgs.Length; i < args.Length; ++i)
						{
							args[i] = Parse(words[i - fixedArgs.Length + 1], parameters[i].ParameterType);
						}
						method.Invoke(null, args);
						return;
					}
				}
			}
			catch (Exception e)
			{
				error = (e.InnerException ?? e).Message;
			}
			LogWarning(words[0] + ": " + members[0].Key.m_HelpText + " (" + error + ")", null, false);
		}

		private static object Parse(string word, Type type)
		{
			return type.IsEnum ? Enum.Parse(type, word, true) : System.Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
		}
	}
}
