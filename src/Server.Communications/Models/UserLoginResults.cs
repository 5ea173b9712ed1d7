/*
 * Login outcome codes, serialized by default JSON settings as 0, 1 and 2.
 */
namespace Qualero.LineGene.Models
{
	public enum UserLoginResults
	{
		Success,
		Failed,
		Exception
	}
}
