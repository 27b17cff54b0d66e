namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// A user account: name, password, description, access level, and whether it is built in
	/// </summary>
	public class UserAccount
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Description { get; set; }
		public int AccessLevel { get; set; }
		public bool BuiltIn { get; set; }
	}
}
