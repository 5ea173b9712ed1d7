/*
 * A user's identity: a numeric ID, a name and a password.
 */
namespace Qualero.LineGene.Models
{
	public class UserInfo
	{
		public int UserID
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}

		public string Password
		{
			get;
			set;
		}
	}
}
