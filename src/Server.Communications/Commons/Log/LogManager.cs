/*
 * Creates a console logger named after the full name of the caller's declaring type.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Qualero.LineGene.Commons.Log
{
	public static class LogManager
	{
		/// <summary>
		/// NoInlining keeps StackFrame(1) on the real caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ILogger GetCurrentClassLogger()
		{
			return new ConsoleLogger(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
		}
	}
}
