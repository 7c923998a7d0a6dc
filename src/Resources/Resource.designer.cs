// Stands in for the Resource class that the Android build generates from src/Resources.
namespace LeanCoffeeTimer
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int timer_button_style = 0x7F020000;
		}

		public partial class Id
		{
			public const int main_toolbar = 0x7F070000;
			public const int top_button = 0x7F070001;
			public const int middle_button = 0x7F070002;
			public const int bottom_button = 0x7F070003;
			public const int menu_settings = 0x7F070004;
			public const int top_time = 0x7F070005;
			public const int middle_time = 0x7F070006;
			public const int bottom_time = 0x7F070007;
			public const int vibrate_switch = 0x7F070008;
			public const int finish_sound_switch = 0x7F070009;
			public const int save_button = 0x7F07000A;
		}

		public partial class Layout
		{
			public const int Main = 0x7F040000;
			public const int Settings = 0x7F040001;
		}

		public partial class Menu
		{
			public const int main_menu = 0x7F080000;
		}

		public partial class Raw
		{
			public const int success_bell = 0x7F050000;
		}

		public partial class String
		{
			public const int app_name = 0x7F060000;
			public const int minutes = 0x7F060001;
			public const int settings = 0x7F060002;
			public const int vibrate = 0x7F060006;
			public const int finish_sound = 0x7F060007;
			public const int save = 0x7F060008;
			public const int remote_store_url = 0x7F060009;
		}
	}
}
