/*
 * Checks that the decoder handles a frame split across two reads. The first 3 bytes yield nothing,
 * and the rest completes that frame and also carries two more whole frames.
 */
using System.Collections.Generic;
using System.Linq;
using Qualero.LineGene.Commons;
using Qualero.LineGene.Commons.Log;
using Qualero.LineGene.Communications;
using Xunit;

namespace Qualero.LineGene.Communications.Tests
{
	public class PacketDecoderTests
	{
		[Fact]
		public void SplitFrameAndTwoFramesInOneReadComeOutWhole()
		{
			PacketDecoder decoder = new PacketDecoder(LogManager.GetCurrentClassLogger(), 4);
			// Three frames: length 2 with command 0x30 ('0') and body 7,8; length 0 with command
			// 0x38 ('8'); length 1 with command 0x42 ('B') and body 9.
			byte[] data = new byte[] { 2, 0, 0, 0, 0x30, 7, 8, 0, 0, 0, 0, 0x38, 1, 0, 0, 0, 0x42, 9 };

			Assert.Empty(decoder.Decode(data, 3));
			List<Packet> packets = decoder.Decode(data.Skip(3).ToArray(), data.Length - 3);

			Assert.Equal(new char[] { '0', '8', 'B' }, packets.Select((Packet x) => x.Command));
			Assert.Equal(new byte[] { 7, 8 }, packets[0].Body);
			Assert.Empty(packets[1].Body);
			Assert.Equal(new byte[] { 9 }, packets[2].Body);
		}
	}
}
