using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Android.App;

namespace LeanCoffeeTimer
{
	/// <summary>
	/// Keeps items in the remote store at {remote_store_url}{userId}/{itemName}. Writes of all
	/// instances go out in order, and a read first waits for those sent, so it is never stale.
	/// </summary>
	public class ValuePersistorDAL
	{
		private static readonly HttpClient client = new HttpClient();
		private static readonly object writeLock = new object();
		private static Task lastWrite = Task.CompletedTask;
		private readonly string url = Application.Context.Resources.GetString(Resource.String.remote_store_url);

		/// <summary>
		/// Null when the store has no item for this user and name; any other failure throws.
		/// </summary>
		public UserData GetItem(string userId, string itemName)
		{
			lastWrite.ContinueWith(t => { }).Wait();
			var response = client.GetAsync(url + userId + "/" + itemName).Result;
			if(response.StatusCode == HttpStatusCode.NotFound)
			{
				return null;
			}
			return response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<UserData>().Result;
		}

		public Task PersistDataAsync(UserData item)
		{
			lock(writeLock)
			{
				var itemUrl = url + item.userId + "/" + item.itemName;
				return lastWrite = lastWrite.ContinueWith(t => client.PutAsJsonAsync(itemUrl, item)).Unwrap();
			}
		}
	}
}
