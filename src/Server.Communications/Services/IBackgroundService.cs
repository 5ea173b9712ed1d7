/*
 * Contract for a service that can be started and stopped and can report whether it is running.
 */
namespace Qualero.LineGene.Services
{
	public interface IBackgroundService
	{
		bool IsRunning
		{
			get;
		}

		void Start();

		void Stop();
	}
}
