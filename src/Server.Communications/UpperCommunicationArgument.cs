/*
 * Bundles connection and packet event into one thread-pool state object.
 */
namespace Qualero.LineGene.Communications
{
	public class UpperCommunicationArgument
	{
		public PacketReceivedEventArgs e;

		public UpperConnection conn;
	}
}
