namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// A user account: name, password, description, access level, and whether it is built in
	/// </summary>
	public class UserAccount
	{
		public string UserName { get; set; }

		/// <summary>
		/// The user name under its other name: one value under both
		/// </summary>
		public string Name
		{
			get { return UserName; }
			set { UserName = value; }
		}

		public string Password { get; set; }
		public string Description { get; set; }
		public int AccessLevel { get; set; }
		public bool BuiltIn { get; set; }
	}
}
