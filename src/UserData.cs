namespace LeanCoffeeTimer
{
	/// <summary>
	/// One setting of one device in the remote store.
	/// </summary>
	public class UserData
	{
		public string userId { get; set; }
		public string itemName { get; set; }
		public string itemValue { get; set; }
	}
}
