/*
 * Login credentials, plus the address of the connecting client.
 */
namespace Qualero.LineGene.Models
{
	public class UserLoginToken
	{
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

		public string Address
		{
			get;
			set;
		}
	}
}
