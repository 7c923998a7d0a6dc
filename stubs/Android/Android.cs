// A stand-in of the Android platform (Mono.Android's API) so the app runs here; not the platform itself.
// Phone launches the app and takes typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }

	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public Type ParentActivity { get; set; }
	}

	public class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { }
		public string Value { get; set; }
	}

	public static class Application
	{
		public static Context Context { get; } = new Context();
	}

	public class ActionBar
	{
		public string Title { get; set; }
	}

	public class Activity : Context
	{
		internal List<View> views = new List<View>();
		internal Menu menu = new Menu();
		internal Action<Result> returned;
		private Result result = Result.Canceled;

		public ActionBar ActionBar { get; } = new ActionBar();
		public Window Window { get; } = new Window();
		public MenuInflater MenuInflater { get; } = new MenuInflater();
		public Media.Stream VolumeControlStream { get; set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		/// <summary>
		/// Empty here: on Android this request changes the window's features, such as removing the
		/// title bar, but here nothing changes.
		/// </summary>
		public void RequestWindowFeature(WindowFeatures featureId) { }
		public void SetActionBar(Toolbar toolbar) { }
		public T FindViewById<T>(int id) where T : View => (T)views.Find(v => v.Id == id);
		public void SetResult(Result resultCode) => result = resultCode;
		/// <summary>
		/// Unlike Android, which starts the new activity later from an Intent, this runs the new
		/// activity's OnCreate at once and later passes its result with null data.
		/// </summary>
		public void StartActivityForResult(Type activityType, int requestCode) => Phone.Start(activityType).returned = r => OnActivityResult(requestCode, r, null);

		public void SetContentView(int layoutResID)
		{
			views = Resources.Load("layout", layoutResID).DescendantsAndSelf().Select(e =>
			{
				var view = (View)Activator.CreateInstance(Type.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(View));
				view.Id = Resources.IdOf(e);
				if(view is TextView text)
					text.Text = Resources.TextOf(e, "text");
				return view;
			}).ToList();
		}

		public void RunOnUiThread(Action action)
		{
			// Runs the action at once on the calling thread, under the phone lock, unlike Android,
			// which queues the action to the UI thread when it is called from another thread.
			lock(Phone.ui)
				action();
		}

		public void Finish()
		{
			Phone.stack.Remove(this);
			returned?.Invoke(result);
		}

		internal void Create()
		{
			ActionBar.Title = GetType().GetCustomAttribute<ActivityAttribute>().Label;
			OnCreate(null);
			OnCreateOptionsMenu(menu);
		}
	}

	// Launches the MainLauncher activity, then takes commands one a line and prints the screen after each.
	public static class Phone
	{
		internal static readonly object ui = new object();
		internal static List<Activity> stack = new List<Activity>();

		private static void Main()
		{
			Launch();
			string line;
			while(stack.Count > 0 && (line = Console.ReadLine()) != null)
				Command(line);
		}

		public static void Launch()
		{
			lock(ui)
			{
				stack.Clear();
				Start(typeof(Phone).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
				Command("show");
			}
		}

		internal static Activity Start(Type activityType)
		{
			var activity = (Activity)Activator.CreateInstance(activityType);
			stack.Add(activity);
			activity.Create();
			return activity;
		}

		public static void Command(string line)
		{
			lock(ui)
			{
				var top = stack.Last();
				var words = line.Split(' ', 3);
				var id = words.ElementAtOrDefault(1);
				var view = top.views.Find(v => v.Id != 0 && Resources.NameOf(v.Id) == id);
				var item = top.menu.Find(i => Resources.NameOf(i.ItemId) == id);
				if(line == "menu")
					top.menu.ForEach(i => Console.WriteLine(Resources.NameOf(i.ItemId) + ": " + i.title));
				else if(words[0] == "menu" && item != null)
					top.OnOptionsItemSelected(item);
				else if(line == "back")
					top.Finish();
				else if(words[0] == "tap" && view != null)
					view.PerformClick();
				else if(words[0] == "hold" && view != null)
					view.PerformLongClick();
				else if(words[0] == "type" && view is EditText field)
					field.Text = words.ElementAtOrDefault(2) ?? "";
				else if(line != "show")
					Console.WriteLine("unknown command or id: " + line);
				if(stack.Count == 0)
					return;
				Console.WriteLine("== " + stack.Last().ActionBar.Title + " ==");
				foreach(var shown in stack.Last().views.Where(v => v.Id != 0))
					Console.WriteLine(Resources.NameOf(shown.Id) + ": " + (shown as TextView)?.Text
						+ (shown is Switch s ? (s.Checked ? " [on]" : " [off]") : "")
						+ (shown is TextView t && t.textColor == Color.Red ? " [red]" : ""));
			}
		}
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string VibratorService = "vibrator";
		public Resources Resources { get; } = new Resources();
		public ContentResolver ContentResolver { get; }
		/// <summary>
		/// Only the vibrator name gives a service here, and each call gives a new one; Android also
		/// returns services for other names.
		/// </summary>
		public object GetSystemService(string name) => name == VibratorService ? new Vibrator() : null;
	}

	public class ContentResolver { }

	public class Intent { }

	public interface ISharedPreferences
	{
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		void Apply();
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Content.Res
{
	// Reads src/Resources, copied beside the program; ids are found by name in the app's Resource class.
	public class Resources
	{
		private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		private static readonly Type resource = typeof(Resources).Assembly.GetTypes().First(t => t.Name == "Resource");

		public class Theme { }

		/// <summary>
		/// Rereads strings.xml on each call; a missing name throws InvalidOperationException here
		/// rather than Android's Resources.NotFoundException.
		/// </summary>
		public string GetString(int id) => XDocument.Load(Folder("values/strings.xml")).Root.Elements().First(e => (string)e.Attribute("name") == NameOf(id)).Value;
		public Drawable GetDrawable(int id, Theme theme) => Find("drawable", id) != null ? new Drawable() : throw new FileNotFoundException(NameOf(id));

		internal static string Folder(string name) => Path.Combine(AppContext.BaseDirectory, "Resources", name);
		internal static string Find(string folder, int id) => Directory.GetFiles(Folder(folder), NameOf(id) + ".*").FirstOrDefault();
		internal static XElement Load(string folder, int id) => XDocument.Load(Find(folder, id)).Root;
		internal static string NameOf(int id) => resource.GetNestedTypes().SelectMany(t => t.GetFields()).First(f => (int)f.GetValue(null) == id).Name;
		internal static int Resource(string kind, string name) => (int)resource.GetNestedType(kind).GetField(name).GetValue(null);

		internal static int IdOf(XElement element)
		{
			var reference = (string)element.Attribute(android + "id");
			return reference == null ? 0 : Resource("Id", reference.Split('/')[1]);
		}

		internal static string TextOf(XElement element, string attribute)
		{
			var text = (string)element.Attribute(android + attribute);
			return text != null && text.StartsWith("@string/") ? Application.Context.Resources.GetString(Resource("String", text.Substring(8))) : text;
		}
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.shared;
	}

	// Keeps each value in a file named by its key, in the device's data folder beside the program.
	internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		private static readonly string folder = Path.Combine(AppContext.BaseDirectory, "device");
		internal static readonly SharedPreferences shared = new SharedPreferences();

		public bool GetBoolean(string key, bool defValue) => bool.Parse(Get(key) ?? defValue.ToString());
		public int GetInt(string key, int defValue) => int.Parse(Get(key) ?? defValue.ToString());
		public ISharedPreferencesEditor Edit() => this;
		public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
		public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
		/// <summary>
		/// Does nothing here because each Put has already written its file, unlike Android, where
		/// edits are saved only when Apply or Commit is called.
		/// </summary>
		public void Apply() { }

		internal static string Get(string key) => File.Exists(Path.Combine(folder, key)) ? File.ReadAllText(Path.Combine(folder, key)) : null;

		internal static ISharedPreferencesEditor Put(string key, object value)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, key), value.ToString());
			return shared;
		}
	}
}

namespace Android.Provider
{
	public class Settings
	{
		public class Secure
		{
			public const string AndroidId = "android_id";

			// The android_id: a random 16-hex-digit id, made once and kept in the device's data folder.
			public static string GetString(ContentResolver resolver, string name)
			{
				if(Preferences.SharedPreferences.Get(name) == null)
					Preferences.SharedPreferences.Put(name, Random.Shared.NextInt64().ToString("x16"));
				return Preferences.SharedPreferences.Get(name);
			}
		}
	}
}

namespace Android.OS
{
	public class Bundle { }

	public static class SystemClock
	{
		public static long ElapsedRealtime() => Environment.TickCount64;
	}

	public class Vibrator : IDisposable
	{
		/// <summary>
		/// Prints the pattern instead of vibrating and ignores repeat, which on Android gives the
		/// index of the pattern to loop from.
		/// </summary>
		public void Vibrate(long[] pattern, int repeat) => Console.WriteLine("vibrate: " + string.Join(",", pattern));
		public void Dispose() { }
	}
}

namespace Android.Media
{
	public enum Stream { Music = 3 }

	public class MediaPlayer : IDisposable
	{
		private string name;
		private byte[] sound;
		private bool playing;

		public event EventHandler Completion;
		public static MediaPlayer Create(Context context, int resid) => Resources.Find("raw", resid) is string file ? new MediaPlayer { name = Resources.NameOf(resid), sound = File.ReadAllBytes(file) } : null;
		public void SetVolume(float leftVolume, float rightVolume) { }
		public void Release() => Dispose();

		// Plays for the WAV's data length over its byte rate, then completes.
		public void Start()
		{
			Console.WriteLine("play: " + name);
			playing = true;
			System.Threading.Tasks.Task.Delay((sound.Length - 44) * 1000 / BitConverter.ToInt32(sound, 28)).ContinueWith(t =>
			{
				playing = false;
				Completion?.Invoke(this, EventArgs.Empty);
			});
		}

		public void Dispose()
		{
			// Only prints; unlike Android's Release, this does not stop playback, so Completion
			// still fires when the delay runs out.
			if(playing)
				Console.WriteLine("cut off: " + name);
		}
	}
}

namespace Android.Graphics
{
	public enum Color { White, Red }
}

namespace Android.Graphics.Drawables
{
	public class Drawable { }
}

namespace Android.Runtime
{
	public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util { }

namespace Android.Views
{
	public enum WindowFeatures { NoTitle = 1 }

	[Flags]
	public enum WindowManagerFlags { KeepScreenOn = 128 }

	public class Window
	{
		/// <summary>
		/// Empty here, so KeepScreenOn has no effect, unlike on Android.
		/// </summary>
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
	}

	public interface IMenu { }

	public interface IMenuItem
	{
		int ItemId { get; }
	}

	internal class Menu : List<MenuItem>, IMenu { }

	internal class MenuItem : IMenuItem
	{
		public int ItemId { get; set; }
		internal string title;
	}

	public class MenuInflater
	{
		public void Inflate(int menuRes, IMenu menu) => ((Menu)menu).AddRange(Resources.Load("menu", menuRes).Elements().Select(e => new MenuItem { ItemId = Resources.IdOf(e), title = Resources.TextOf(e, "title") }));
	}

	public class View
	{
		public int Id { get; set; }
		public bool Pressed { get; set; }
		public Drawable Background { get; set; }
		public event EventHandler Click;
		public event EventHandler LongClick;

		// A tap toggles a Switch, as on Android.
		public bool PerformClick()
		{
			if(this is Switch s)
				s.Checked = !s.Checked;
			Click?.Invoke(this, EventArgs.Empty);
			return true;
		}

		public bool PerformLongClick()
		{
			LongClick?.Invoke(this, EventArgs.Empty);
			return true;
		}
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		internal Color textColor;
		public string Text { get; set; }
		public void SetTextColor(Color color) => textColor = color;
	}

	public class Button : TextView { }

	public class EditText : TextView { }

	public class Switch : Button
	{
		public bool Checked { get; set; }
	}

	public class Toolbar : View { }
}
