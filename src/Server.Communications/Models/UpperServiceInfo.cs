/*
 * Service details returned for the 'B' request, here only the host address.
 */
namespace Qualero.LineGene.Models
{
	public class UpperServiceInfo
	{
		public string HostAddress
		{
			get;
			set;
		}
	}
}
