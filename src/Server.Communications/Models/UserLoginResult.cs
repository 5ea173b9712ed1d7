/*
 * The outcome of a login attempt, fixed at construction. The constructor's parameters match the
 * property names, which lets System.Text.Json build the object when deserializing.
 */
namespace Qualero.LineGene.Models
{
	public class UserLoginResult
	{
		public UserLoginResults Result
		{
			get;
			private set;
		}

		public UserSet CurrentUserSet
		{
			get;
			private set;
		}

		public UserLoginResult(UserLoginResults result, UserSet currentUserSet)
		{
			this.Result = result;
			this.CurrentUserSet = currentUserSet;
		}
	}
}
