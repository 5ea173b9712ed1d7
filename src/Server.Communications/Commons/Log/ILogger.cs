/*
 * Logging contract: formatted informational messages and exceptions logged as errors.
 */
using System;

namespace Qualero.LineGene.Commons.Log
{
	public interface ILogger
	{
		void Info(string format, params object[] args);

		void Error(Exception e);
	}
}
