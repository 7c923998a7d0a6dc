/*
 * Launcher activity that shows three timer buttons, each wrapped in a ButtonTimer with its own
 * preference key and default minutes. Clicking any button resets the other two before forwarding
 * the click, so at most one countdown runs. A long click resets that button. The menu opens
 * SettingsActivity, and on return all timers reset so they reload their start times from
 * preferences.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace LeanCoffeeTimer
{
  [Activity(Label = "Lean Coffee Timer", MainLauncher = true, Icon = "@mipmap/ic_launcher", 
  			ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ParentActivity = typeof(MainActivity))]
	[MetaData("android.max_aspect", Value = "2.1")]
  public class MainActivity : Activity
  {
  	private const int REQUEST_CODE_OPEN_SETTINGS_SCREEN = 1;
  	
  	private ButtonTimer topButtonTimer;
  	private ButtonTimer middleButtonTimer;
  	private ButtonTimer bottomButtonTimer;
  	private List<ButtonTimer> timers;
  	
    protected override void OnCreate(Bundle bundle)
    {
			// Window features must be requested before content is added, so this precedes
			// SetContentView.
			this.HideTitleBar();
      base.OnCreate(bundle);
      SetContentView(Resource.Layout.Main);
	
	    var mainToolbar = FindViewById<Toolbar>(Resource.Id.main_toolbar);
      SetActionBar(mainToolbar);
      ActionBar.Title = Application.Context.Resources.GetString(Resource.String.app_name);
      
      // Keeps the display awake while a countdown runs on screen.
      this.KeepScreenOn();
      // Hardware volume keys then adjust the music stream rather than the ringer.
      this.VolumeControlStream = Android.Media.Stream.Music;
    
    	var topButton = FindViewById<Button>(Resource.Id.top_button);
    	var middleButton = FindViewById<Button>(Resource.Id.middle_button);
    	var bottomButton = FindViewById<Button>(Resource.Id.bottom_button);
      		
    	topButtonTimer = new ButtonTimer(topButton, AppPreferences.TOP_BUTTON_START_TIME, AppPreferences.TOP_BUTTON_START_TIME_DEFAULT, this);
		middleButtonTimer = new ButtonTimer(middleButton, AppPreferences.MIDDLE_BUTTON_START_TIME, AppPreferences.MIDDLE_BUTTON_START_TIME_DEFAULT, this);
		bottomButtonTimer = new ButtonTimer(bottomButton, AppPreferences.BOTTOM_BUTTON_START_TIME, AppPreferences.BOTTOM_BUTTON_START_TIME_DEFAULT, this);
		
		// The list lets the click handlers and OnActivityResult act on all three timers together.
		timers = new List<ButtonTimer>();
		timers.Add(topButtonTimer);
		timers.Add(middleButtonTimer);
		timers.Add(bottomButtonTimer);
		
    	SetupTimerClickHandlers(timers);		
    }

	private void SetupTimerClickHandlers(List<ButtonTimer> timers)
	{
		timers.ForEach(t =>
    	{
			t.button.Click += (source, args) =>
			{
			  timers.ForEach(t1 => 
			  {
			  	// Reference comparison skips the clicked timer so its own click count is kept.
			  	if(t1 != t)
			  	{
			  		t1.ResetTimer();	
			  	}
			  });
			  
			  // Resets happen first, so a paused timer elsewhere is cleared before this one
			  // changes state.
			  t.ButtonClicked();
			};
			
			t.button.LongClick += (source, args) => 
			{
				t.ResetTimer();
			};
    	}); 
	}

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
	    var inflater = MenuInflater;
	    inflater.Inflate(Resource.Menu.main_menu, menu);
	     
	    return base.OnCreateOptionsMenu(menu);
    }
    
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
    	// Every menu item opens settings; the chosen item is not inspected.
    	StartActivityForResult(typeof(SettingsActivity), REQUEST_CODE_OPEN_SETTINGS_SCREEN);
    		
    	return base.OnOptionsItemSelected(item); // default action
    }
    
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
		// requestCode, resultCode and data are ignored, so timers reset even when settings were
		// left unchanged; ResetTimer rereads the start minutes.
		timers.ForEach(t =>
    	{
    		t.ResetTimer();
    	});
    }
    
    private void HideTitleBar()
    {
		this.RequestWindowFeature(WindowFeatures.NoTitle);    	
    }
    
    private void KeepScreenOn()
    {
    	Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
    }
  }
}
