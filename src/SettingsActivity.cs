/*
 * Fills each field from AppPreferences when the screen opens, and writes the fields back only from
 * the save button's handler. OnCreate must run first, because Save and SaveStartTime read the
 * fields that OnCreate assigns. Save checks each time field on its own, stores both switch states,
 * and then returns to the caller.
 */
using Android.App;
using Android.OS;
using Android.Widget;

namespace LeanCoffeeTimer
{
	/// <summary>
	/// Save stores the start minutes, vibrate and finish sound and returns Ok; back doesn't save.
	/// </summary>
	[Activity(Label = "Settings")]
	public class SettingsActivity : Activity
	{
		private AppPreferences preferences;
		private EditText topTime;
		private EditText middleTime;
		private EditText bottomTime;
		private Switch vibrateSwitch;
		private Switch finishSoundSwitch;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Settings);
			preferences = new AppPreferences();

			topTime = FindViewById<EditText>(Resource.Id.top_time);
			middleTime = FindViewById<EditText>(Resource.Id.middle_time);
			bottomTime = FindViewById<EditText>(Resource.Id.bottom_time);
			vibrateSwitch = FindViewById<Switch>(Resource.Id.vibrate_switch);
			finishSoundSwitch = FindViewById<Switch>(Resource.Id.finish_sound_switch);

			// Each field shows the stored minutes, or that button's default when none is stored,
			// converted to text so that SaveStartTime can parse it back.
			topTime.Text = preferences.GetButtonStartTime(AppPreferences.TOP_BUTTON_START_TIME, AppPreferences.TOP_BUTTON_START_TIME_DEFAULT).ToString();
			middleTime.Text = preferences.GetButtonStartTime(AppPreferences.MIDDLE_BUTTON_START_TIME, AppPreferences.MIDDLE_BUTTON_START_TIME_DEFAULT).ToString();
			bottomTime.Text = preferences.GetButtonStartTime(AppPreferences.BOTTOM_BUTTON_START_TIME, AppPreferences.BOTTOM_BUTTON_START_TIME_DEFAULT).ToString();
			vibrateSwitch.Checked = preferences.Vibrate;
			finishSoundSwitch.Checked = preferences.FinishSound;

			FindViewById<Button>(Resource.Id.save_button).Click += (source, args) => Save();
		}

		private void Save()
		{
			SaveStartTime(topTime, AppPreferences.TOP_BUTTON_START_TIME);
			SaveStartTime(middleTime, AppPreferences.MIDDLE_BUTTON_START_TIME);
			SaveStartTime(bottomTime, AppPreferences.BOTTOM_BUTTON_START_TIME);
			preferences.Vibrate = vibrateSwitch.Checked;
			preferences.FinishSound = finishSoundSwitch.Checked;
			// SetResult has to come before Finish, because the result is handed back as the
			// activity finishes; without it the caller gets Canceled, as it does after back.
			SetResult(Result.Ok);
			Finish();
		}

		/// <summary>
		/// A blank field, or one holding no whole number above 0, keeps the stored time.
		/// </summary>
		private void SaveStartTime(EditText field, string buttonID)
		{
			int time;
			// For example, "5" stores 5, "0" or "-2" parse but fail the check, and "abc" or
			// "99999999999" (beyond int range) fail TryParse, so the stored time stays.
			if(int.TryParse(field.Text, out time) && time > 0)
			{
				preferences.SetButtonStartTime(buttonID, time);
			}
		}
	}
}
