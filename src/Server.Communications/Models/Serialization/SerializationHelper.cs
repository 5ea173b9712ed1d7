/*
 * Converts objects to and from UTF-8 JSON bytes using the default System.Text.Json options.
 */
using System.Text.Json;

namespace Qualero.LineGene.Models.Serialization
{
	public static class SerializationHelper
	{
		public static byte[] Serialize<T>(T obj)
		{
			return JsonSerializer.SerializeToUtf8Bytes<T>(obj);
		}

		public static T Deserialize<T>(byte[] data)
		{
			return JsonSerializer.Deserialize<T>(data);
		}
	}
}
