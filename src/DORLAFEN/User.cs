namespace DORLAFEN
{
	/// <summary>
	/// The signed-in user. The calling program sets Current when its user signs in.
	/// </summary>
	public class User
	{
		public static User Current;

		public string Name { get; set; }
	}
}
