/*
 * Runs a countdown on one button, starting from a minute count read from AppPreferences. Clicks
 * cycle through start, pause and resume by click parity. A one-second System.Timers.Timer raises
 * ticks off the UI thread; each tick is posted to mainActivity's UI thread, recomputes the time
 * left from SystemClock.ElapsedRealtime and redraws the button as minutes:seconds. Under ten
 * seconds the text turns red and every tick buzzes; at zero the timer resets, then vibrates an SOS
 * pattern and plays a bell if the preferences allow. ResetTimer reloads the start time and clears
 * the countdown state.
 */
using System;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Widget;

namespace LeanCoffeeTimer
{
	class ButtonTimer
	{
		public Button button { get; set; }
		private int startTimeDefault { get; set; }
		/// <summary>
		/// Absolute deadline in ElapsedRealtime milliseconds; remaining time is derived from it on
		/// each tick rather than decremented.
		/// </summary>
		private long systemTimeLimitInMS;
		private long remainingTime;
		private string preferenceId { get; set; }
		private readonly long TURN_RED_TIME_MS = 10000; // 10 seconds
	    private int clickCount;
	    private Timer timer;
	    private AppPreferences preferences;
	    private Vibrator vibrator;
	    public Activity mainActivity { get; set; }
	    MediaPlayer mediaPlayer;
        private int startTime { get; set; }

		public ButtonTimer(Button button, string preferenceId, int startTimeDefault, Activity mainActivity)
        {
        	this.mainActivity = mainActivity;
        	preferences = new AppPreferences();
        	this.preferenceId = preferenceId;
        	this.startTimeDefault = startTimeDefault;
        	startTime = preferences.GetButtonStartTime(preferenceId, startTimeDefault);
        	this.button = button;
            this.button.Text = GetButtonText();
        }
		
        public void ButtonClicked()
        {
        	// Click 1 starts; even counts pause; odd counts of 3 or more resume. Clicks 1 to 4
        	// give start, pause, resume, pause.
        	if(++clickCount == 1)
        	{
        		var message = string.Format("Timer STARTED for: {0}", GetButtonText());
        		Console.WriteLine(message);
        		// Minutes to milliseconds: a start time of 8 gives 480000 ms after now.
        		systemTimeLimitInMS = SystemClock.ElapsedRealtime() + (startTime * 60 * 1000);
        		remainingTime = startTime * 60 * 1000;
				timer = new Timer();
				timer.Interval = 1000;
				timer.Elapsed += (s, a) => OnTimedEvent(s, a);
				timer.Enabled = true;
        	}
        	else
        	{
        		if(clickCount % 2 == 0) // on second click
        		{
        			var message = string.Format("Timer PAUSED for: {0}", GetButtonText());
	        		Console.WriteLine(message);
					timer.Stop();
        		} 
        		else if(clickCount % 2 == 1) // on third+ click
        		{
        			var message = string.Format("Timer UNPAUSED for: {0}", GetButtonText());
	        		Console.WriteLine(message);
					// Resuming rebuilds the deadline from the remainingTime saved by the last
					// tick, so time spent paused is not counted.
					systemTimeLimitInMS = SystemClock.ElapsedRealtime() + remainingTime;
					timer.Start();
        		}
        	}
        }
        
        public string GetButtonText()
        {
	        return string.Format("{0} {1}", startTime, Application.Context.Resources.GetString(Resource.String.minutes));        	
        }

		private void OnTimedEvent(object source, ElapsedEventArgs e)
    	{
    		mainActivity.RunOnUiThread(() => 
    		{
    			if(clickCount == 0) // reset while this tick was queued
    				return;
    			Console.WriteLine(string.Format("{0} - tick", GetButtonText()));
    			// Deadline 500000 at now 495500 leaves 4500 ms, drawn as 0:04.
    			remainingTime = systemTimeLimitInMS - SystemClock.ElapsedRealtime();
      	    	SetCountdownTime(remainingTime);
				button.Pressed = true;
    			
    			if(remainingTime <= 0)
	      	    {
	      	    	FinishTimer();
					
	       	    }
    		});
		}

		private void FinishTimer()
		{
			var message = string.Format("Timer FINISHED for: {0}", GetButtonText());
    		Console.WriteLine(message);
  	    	// Reset runs before the alerts, so clickCount is already zero and any tick still
  	    	// queued returns early.
  	    	ResetTimer();
  	    	Vibrate(SOSVibrationPattern());
  	    	PlayFinishSound();
  	    }

	    private void PlayFinishSound()
	    {
		    if(preferences.FinishSound)
		    {
	    		mediaPlayer = MediaPlayer.Create(Application.Context, Resource.Raw.success_bell);
				// The player releases itself once playback completes.
				mediaPlayer.Completion += (s, a) => ((MediaPlayer) s).Release();
				mediaPlayer.SetVolume(1.0f, 1.0f);
				mediaPlayer.Start();
		    }
	    }

		private void Vibrate(long[] pattern)
        {
	        if(preferences.Vibrate)
	        {
		    	// The using block disposes the Vibrator wrapper after each call; a repeat index of
		    	// -1 plays the pattern once.
		    	using(vibrator = (Vibrator) mainActivity.GetSystemService(Context.VibratorService))
		    	{
					if (vibrator != null)
					    vibrator.Vibrate(pattern, -1);
				}
	        }
        }
		
		/// <summary>
		/// Values alternate delay and buzz lengths starting with a 0 ms delay: three 200 ms buzzes,
		/// three 500 ms buzzes, then three 200 ms buzzes, the Morse SOS.
		/// </summary>
		private long[] SOSVibrationPattern()
		{
			var shortPauseTime = 200;
			var shortVibrateTime = 200;
			var longPauseTime = 500;
			var longVibrateTime = 500;
			var longerPauseTime = 1000;
			
			return new long[] { 
								0, 
								shortVibrateTime, shortPauseTime, 
								shortVibrateTime, shortPauseTime,
							 	shortVibrateTime, longPauseTime,
								longVibrateTime, shortPauseTime,
								longVibrateTime, shortPauseTime,
							 	longVibrateTime, longPauseTime,
								shortVibrateTime, shortPauseTime,
								shortVibrateTime, shortPauseTime,
							 	shortVibrateTime, longerPauseTime
			};
		}
		
		private long[] CountdownVibrationPattern()
        {
        	return new long[] { 
										0,
										100 
			};
        }
        
        private void SetCountdownTime(long remainingTime)
        {
        	// 75000 ms gives minutes 1 and seconds "15", shown as "1:15"; D2 pads 5 seconds to
        	// "05".
        	var minutes = (int) ((remainingTime / 1000) / 60);
            var seconds = ((remainingTime / 1000) % 60).ToString("D2");
            
            // Every tick below 10000 ms sets red text and buzzes for 100 ms.
            if(remainingTime < TURN_RED_TIME_MS)
      		{
      			button.SetTextColor(Color.Red);
      			Vibrate(CountdownVibrationPattern());
      		}
            
            button.Text = string.Format(@"{0}:{1}", minutes, seconds);
        }
        
        public void ResetTimer()
		{
  			startTime = preferences.GetButtonStartTime(preferenceId, startTimeDefault);
        	button.Text = GetButtonText();
			var message = string.Format("Timer RESET for: {0}", GetButtonText());
    		Console.WriteLine(message);
			// timer stays null until the first click, so a reset before any start only refreshes
			// the text and leaves the counters alone.
			if(timer != null)
        	{
        		timer.Stop();
	        	timer.Dispose();
  	    		remainingTime = 0;
    			systemTimeLimitInMS = 0;
    			clickCount = 0;
      			button.SetTextColor(Color.White);
      			SetUnpressedButton();
      		}
        }
        
        private void SetUnpressedButton()
        {
        	button.Pressed = false;
        	button.Background =  Application.Context.Resources.GetDrawable(Resource.Drawable.timer_button_style, null);
        }

	}
}
