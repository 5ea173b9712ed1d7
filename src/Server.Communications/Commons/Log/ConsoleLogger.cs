/*
 * Writes log lines to the console, with info on standard output and errors on standard error. Each
 * line starts with a local timestamp to milliseconds, then the level and the logger name.
 */
using System;

namespace Qualero.LineGene.Commons.Log
{
	public class ConsoleLogger : ILogger
	{
		public readonly string Name;

		public ConsoleLogger(string name)
		{
			this.Name = name;
		}

		public void Info(string format, params object[] args)
		{
			Console.WriteLine(this.FormatLine("INFO", string.Format(format, args)));
		}

		public void Error(Exception e)
		{
			Console.Error.WriteLine(this.FormatLine("ERROR", e.ToString()));
		}

		private string FormatLine(string level, string message)
		{
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + this.Name + " " + message;
		}
	}
}
