/*
 * Holds the user info returned with a successful login.
 */
namespace Qualero.LineGene.Models
{
	public class UserSet
	{
		public UserInfo UserInfo
		{
			get;
			set;
		}
	}
}
