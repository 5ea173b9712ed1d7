/*
 * A frame's content: a command character and its body bytes.
 */
namespace Qualero.LineGene.Communications
{
	public class Packet
	{
		public readonly char Command;

		public readonly byte[] Body;

		public Packet(char command, byte[] body)
		{
			this.Command = command;
			this.Body = body;
		}
	}
}
