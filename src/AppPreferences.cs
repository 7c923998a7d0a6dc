/*
 * Keeps the timer settings (vibrate, finish sound and each button's start minutes) in two stores:
 * Android's default shared preferences and a ValuePersistorDAL keyed by the device's Android ID.
 * Every setter writes the value to both stores. Every getter reads both and returns the DAL value
 * when GetItem yields an item, otherwise the shared preference or its default. The static
 * androidId is set by the constructor, so an instance must exist before it serves as the user key.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using System;

namespace LeanCoffeeTimer
{
	public class AppPreferences
	{
		/// <summary>
		/// Static, so each new instance overwrites it; it is the userId for every DAL read and
		/// write.
		/// </summary>
		public static string androidId;
		
		private ISharedPreferences sharedPrefs;
		private ISharedPreferencesEditor prefsEditor;
		private ValuePersistorDAL dataPersistor;
		
		private static string VIBRATE = "Vibrate";
		private static string FINISH_SOUND = "FinishSound";
		/// <summary>
		/// Each *_START_TIME key pairs with the *_DEFAULT beside it; callers pass both, so an unset
		/// button starts at 8, 4 or 1 minutes.
		/// </summary>
		public static string TOP_BUTTON_START_TIME = "TopButtonStartTime";
		public static int TOP_BUTTON_START_TIME_DEFAULT = 8;
		public static string MIDDLE_BUTTON_START_TIME = "MiddleButtonStartTime";
		public static int MIDDLE_BUTTON_START_TIME_DEFAULT = 4;
		public static string BOTTOM_BUTTON_START_TIME = "BottomButtonStartTime";
		public static int BOTTOM_BUTTON_START_TIME_DEFAULT = 1;

		public AppPreferences()
		{
			sharedPrefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			prefsEditor = sharedPrefs.Edit();
			dataPersistor = new ValuePersistorDAL();
			androidId = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
			Console.Out.WriteLine("unique device id (android_id): " + androidId);
		}
		
		public bool Vibrate
		{
			get
			{
				var sharedPreference = sharedPrefs.GetBoolean(VIBRATE, true);
				var dataPersistorItem = dataPersistor.GetItem(androidId, VIBRATE);
				
				// A DAL item wins over the local preference: local false with a stored "True"
				// returns true.
				if(dataPersistorItem == null)
				{
				  return sharedPreference;		
				}
				else
				{
				  // bool.Parse accepts "True"/"False" in any case and throws FormatException on
				  // any other text.
				  return bool.Parse(dataPersistorItem.itemValue);
				}
		    }
			set
			{
			   	// Apply queues the local write; the DAL then gets value.ToString(), "True" or
			   	// "False", which the getter can parse back.
			   	prefsEditor.PutBoolean(VIBRATE, value);
			    prefsEditor.Apply();
			    dataPersistor.PersistDataAsync(new UserData() { userId = androidId, itemName = VIBRATE, itemValue = value.ToString() });
		    }
		}
		
		public bool FinishSound
		{
			get
			{
				var sharedPreference = sharedPrefs.GetBoolean(FINISH_SOUND, true);
				var dataPersistorItem = dataPersistor.GetItem(androidId, FINISH_SOUND);
				
				if(dataPersistorItem == null)
				{
				  return sharedPreference;		
				}
				else
				{
				  return bool.Parse(dataPersistorItem.itemValue);
				}
		    }
			set
			{
			   	prefsEditor.PutBoolean(FINISH_SOUND, value);
			    prefsEditor.Apply();
			    dataPersistor.PersistDataAsync(new UserData() { userId = androidId, itemName = FINISH_SOUND, itemValue = value.ToString() });
		    }
		}
		
		/// <summary>
		/// buttonID is the storage key itself, such as TOP_BUTTON_START_TIME; time is in minutes
		/// and reaches the DAL as its decimal string.
		/// </summary>
		public void SetButtonStartTime(string buttonID, int time)
		{
			prefsEditor.PutInt(buttonID, time);
			prefsEditor.Apply();
			dataPersistor.PersistDataAsync(new UserData() { userId = androidId, itemName = buttonID, itemValue = time.ToString() });
		}
		
		public int GetButtonStartTime(string buttonID, int defaultTime)
		{
			var sharedPreference = sharedPrefs.GetInt(buttonID, defaultTime);
			var dataPersistorItem = dataPersistor.GetItem(androidId, buttonID);
			
			if(dataPersistorItem == null)
			{
				return sharedPreference;
			}
			else
			{
				// int.Parse throws if the stored text is not a whole number.
				return int.Parse(dataPersistorItem.itemValue);
			}
		}
	}
	
	
}
