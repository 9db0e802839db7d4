using System;

namespace Discord
{
	/// <summary>
	/// AllowMultiple lets one method or field be bound to several command names.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = true)]
	public class CommandLineAttribute : Attribute
	{
		/// <summary>
		/// Help text for the command line
		/// </summary>
		public string m_HelpText;

		/// <summary>
		/// Static arguments that are passed to the functions on top of the ones from the console
		/// </summary>
		public object[] m_Arguments;

		private string m_CommandLine = string.Empty;

		public CommandLineAttribute(string commandLine, string helpText = "", object[] arguments = null)
		{
			m_CommandLine = commandLine;
			m_HelpText = helpText;
			// Null when the command passes no static arguments.
			m_Arguments = arguments;
		}

		public string CommandLine
		{
			get { return m_CommandLine; }
		}
	}
}
