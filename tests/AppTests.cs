/*
 * Runs the whole app in one process. The constructor resets the stored start times to 8, 4 and 1
 * and turns both feedback switches on before relaunching the phone, so each test starts from the
 * same screen. Tests then compare slices of the captured console output against patterns. Parallel
 * runs are turned off because the activity stack, the console writer, the preference files and the
 * store are all shared.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Preferences;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LeanCoffeeTimer.Tests
{
	// Drives the app by the phone's typed commands, against the store stand-in at the app's URL.
	public class AppTests
	{
		/// <summary>
		/// Started by a static initializer, so one listener serves every test; the last test closes
		/// it and starts a new one, which is why this field is not readonly.
		/// </summary>
		private static readonly string storeUrl = Application.Context.Resources.GetString(Resource.String.remote_store_url);
		private static HttpListener store = RemoteStore.Server.Start(storeUrl);
		/// <summary>
		/// Collects all console output for the whole run; helpers read from an offset instead of
		/// clearing it.
		/// </summary>
		private static readonly StringWriter output = new StringWriter();
		private readonly AppPreferences preferences = new AppPreferences();

		public AppTests()
		{
			// UI actions run on pool threads here, and wait on the store.
			ThreadPool.SetMinThreads(64, 64);
			// After SetOut, Console.Out is a synchronized wrapper whose writes lock on itself;
			// Output locks the same object, so a read cannot overlap a write from a timer thread.
			Console.SetOut(output);
			preferences.SetButtonStartTime(AppPreferences.TOP_BUTTON_START_TIME, 8);
			preferences.SetButtonStartTime(AppPreferences.MIDDLE_BUTTON_START_TIME, 4);
			preferences.SetButtonStartTime(AppPreferences.BOTTOM_BUTTON_START_TIME, 1);
			preferences.Vibrate = true;
			preferences.FinishSound = true;
			// Relaunching clears the activity stack, so no activity left open by a previous test
			// remains, and the main screen shows the times just stored.
			Phone.Launch();
		}

		// Types the commands ("wait" waits past the next tick) and returns what was printed meanwhile.
		private static string Do(params string[] commands)
		{
			// The offset into the shared output makes the result hold only what these commands
			// printed, including timer callbacks during waits.
			var start = Output().Length;
			foreach(var command in commands)
			{
				if(command == "wait")
					Thread.Sleep(2000);
				else
					Phone.Command(command);
			}
			return Output().Substring(start);
		}

		private static string Output()
		{
			lock(Console.Out)
				return output.ToString();
		}

		/// <summary>
		/// Reprints the screen and returns the rest of the line after "id: ", or an empty string
		/// when that id is not shown.
		/// </summary>
		private static string Text(string id) => Regex.Match(Do("show"), id + ": (.*)").Groups[1].Value;

		[Fact]
		public void StartShowsTheAppNameAndStoredTimes()
		{
			Assert.Matches("== Lean Coffee Timer ==\\s+main_toolbar: \\s+top_button: 8 minutes\\s+middle_button: 4 minutes\\s+bottom_button: 1 minutes", Do("show"));
		}

		[Fact]
		public void TapCountsDownPausesResumesAndAnotherTapResets()
		{
			// The taps start, pause and resume the timer, and the fourth tap pauses it again;
			// after about two seconds of counting, the timer must show 7:5x and then stay there.
			Do("tap top_button", "tap top_button", "tap top_button", "wait", "tap top_button", "wait");
			var paused = Text("top_button");
			Assert.Matches("^7:5\\d$", paused);
			Do("wait");
			Assert.Equal(paused, Text("top_button"));
			Do("tap top_button", "wait");
			Assert.NotEqual(paused, Text("top_button"));
			Do("tap middle_button");
			Assert.Equal("8 minutes", Text("top_button"));
		}

		[Fact]
		public void HoldResetsOnlyThatTimer()
		{
			Do("tap top_button", "wait", "hold middle_button");
			Assert.Matches("^7:5\\d$", Text("top_button"));
			Do("hold top_button");
			Assert.Equal("8 minutes", Text("top_button"));
		}

		[Fact]
		public void TheEndBuzzesResetsAndGivesTheFeedbackThatIsOn()
		{
			// With a start time of 0, hold first reloads the top timer, and one wait is then
			// enough to reach its end.
			preferences.SetButtonStartTime(AppPreferences.TOP_BUTTON_START_TIME, 0);
			var end = Do("hold top_button", "tap top_button", "wait", "show");
			Assert.Contains("vibrate: 0,100\n", end);
			Assert.Contains("vibrate: 0,200,200,200,200,200,500,500,200,500,200,500,500,200,200,200,200,200,1000\nplay: success_bell", end);
			Assert.DoesNotContain("cut off:", end);
			Assert.Contains("top_button: 0 minutes\n", end);
			preferences.Vibrate = false;
			preferences.FinishSound = false;
			end = Do("tap top_button", "wait");
			Assert.Contains("Timer FINISHED", end);
			Assert.DoesNotContain("vibrate:", end);
			Assert.DoesNotContain("play:", end);
		}

		[Fact]
		public async System.Threading.Tasks.Task SettingsOpenWithTheStoredValuesAndSaveStoresThem()
		{
			Assert.Matches("== Settings ==\\s+top_time: 8\\s+middle_time: 4\\s+bottom_time: 1\\s+vibrate_switch: Vibrate \\[on\\]\\s+finish_sound_switch: Finish sound \\[on\\]", Do("menu menu_settings"));
			var saved = Do("type top_time 5", "type middle_time 3", "type bottom_time 2", "tap vibrate_switch", "tap save_button");
			Assert.Matches("top_button: 5 minutes\\s+middle_button: 3 minutes\\s+bottom_button: 2 minutes", saved);
			Assert.Equal("{\"userId\":\"" + AppPreferences.androidId + "\",\"itemName\":\"TopButtonStartTime\",\"itemValue\":\"5\"}",
				await new HttpClient().GetStringAsync(storeUrl + AppPreferences.androidId + "/TopButtonStartTime"));
			Assert.Matches("top_time: 5\\s+middle_time: 3\\s+bottom_time: 2\\s+vibrate_switch: Vibrate \\[off\\]", Do("menu menu_settings"));
		}

		[Fact]
		public void BackKeepsTheSettingsAndResetsTheTimers()
		{
			// Back finishes Settings with the default Canceled result, so the typed 5 and the
			// switch toggle are dropped, but the running top timer still shows 8 minutes
			// afterwards.
			Do("tap top_button", "wait", "menu menu_settings", "type top_time 5", "tap vibrate_switch", "back");
			Assert.Equal("8 minutes", Text("top_button"));
			Assert.True(preferences.Vibrate);
		}

		[Fact]
		public void ABlankOrNonPositiveFieldKeepsItsTime()
		{
			Do("menu menu_settings", "type top_time", "type middle_time 0", "type bottom_time 2", "tap save_button");
			Assert.Matches("top_button: 8 minutes\\s+middle_button: 4 minutes\\s+bottom_button: 2 minutes", Do("show"));
		}

		[Fact]
		public void RemoteValueWinsThenTheLocalOneThenTheDefaultAndAStoreDownThrows()
		{
			PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutInt("LocalOnly", 3).PutInt("Both", 3).Apply();
			var remote = new ValuePersistorDAL();
			// The returned task is not awaited; GetItem first waits for every write already
			// queued, so the reads below still see both items.
			remote.PersistDataAsync(new UserData() { userId = AppPreferences.androidId, itemName = "Both", itemValue = "5" });
			// Stored under another device's id, so this device's lookup of LocalOnly gets 404 and
			// falls back to the local 3.
			remote.PersistDataAsync(new UserData() { userId = "another device", itemName = "LocalOnly", itemValue = "5" });
			Assert.Equal(5, preferences.GetButtonStartTime("Both", 7));
			Assert.Equal(3, preferences.GetButtonStartTime("LocalOnly", 7));
			Assert.Equal(7, preferences.GetButtonStartTime("Unset", 7));
			// With the listener closed, the remote read fails and throws; a new store is started
			// afterwards for the remaining tests.
			store.Close();
			Assert.ThrowsAny<Exception>(() => preferences.GetButtonStartTime("Unset", 7));
			store = RemoteStore.Server.Start(storeUrl);
		}
	}
}
