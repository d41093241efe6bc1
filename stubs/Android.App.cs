// Stand-in for Android (Xamarin's Mono.Android and support libraries): only the members that the app
// calls; not the real platform.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Label { get; set; }
	}

	public sealed class ServiceAttribute : Attribute { }

	public enum StartCommandResult { Sticky = 1 }

	[Flags]
	public enum StartCommandFlags { Redelivery = 1 }

	public class Activity : Context
	{
		/// <summary>Stand-in only: the view tree that SetContentView built.</summary>
		public View ContentView { get; private set; }

		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);
		public T FindViewById<T>(int id) where T : View => ContentView.FindViewById<T>(id);

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
	}

	public abstract class Service : Context
	{
		private string _notificationShown;

		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }

		public void StartForeground(int id, Notification notification)
		{
			// Here StartForeground only prints the title and text when they differ from the last
			// call. Android posts the notification and keeps the service in the foreground.
			if (_notificationShown != (_notificationShown = notification.ToString()))
				Console.WriteLine("[notification] " + notification);
		}
	}

	public class Notification
	{
		private string _title, _text;

		public override string ToString() => $"{_title}: {_text}";

		public class Builder
		{
			private readonly Notification _notification = new Notification();
			public Builder(Context context) { }
			public Builder SetContentTitle(string title) { _notification._title = title; return this; }
			public Builder SetContentText(string text) { _notification._text = text; return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Notification Build() => _notification;
		}
	}

	public class AlertDialog
	{
		public class Builder
		{
			private string _title, _button;
			public Builder(Context context) { }
			public Builder SetTitle(string title) { _title = title; return this; }
			/// <summary>
			/// The click handler is thrown away here, so the button never calls it. On Android,
			/// tapping the positive button runs it.
			/// </summary>
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _button = text; return this; }

			public AlertDialog Show()
			{
				Console.WriteLine($"[dialog] {_title} [{_button}]");
				return new AlertDialog();
			}
		}
	}

	public class Application : Context
	{
		// The main thread: one thread runs every callback posted to it in turn.
		public static SynchronizationContext SynchronizationContext { get; } = new MainLooper();

		private sealed class MainLooper : SynchronizationContext
		{
			private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
			private readonly Thread _thread;

			public MainLooper()
			{
				_thread = new Thread(() =>
				{
					SetSynchronizationContext(this);
					foreach (Action action in _queue.GetConsumingEnumerable())
						action();
				}) { IsBackground = true, Name = "main" };
				_thread.Start();
			}

			public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == _thread)
				{
					d(state);
					return;
				}
				var done = new TaskCompletionSource();
				_queue.Add(() =>
				{
					try { d(state); done.SetResult(); }
					catch (Exception e) { done.SetException(e); }
				});
				done.Task.GetAwaiter().GetResult();
			}
		}
	}

	public class Instrumentation
	{
		public void CallActivityOnCreate(Activity activity, Bundle icicle) => RunOnMainSync(() => activity.OnCreate(icicle));
		public void CallActivityOnStart(Activity activity) => RunOnMainSync(activity.OnStart);
		public void CallActivityOnResume(Activity activity) => RunOnMainSync(activity.OnResume);
		public void CallActivityOnPause(Activity activity) => RunOnMainSync(activity.OnPause);
		public void CallActivityOnStop(Activity activity) => RunOnMainSync(activity.OnStop);
		public void CallActivityOnDestroy(Activity activity) => RunOnMainSync(activity.OnDestroy);
		public void RunOnMainSync(Action runner) => Application.SynchronizationContext.Send(_ => runner(), null);
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Android.App.Activity
	{
		/// <summary>
		/// This does nothing here; on Android the toolbar becomes the activity's action bar.
		/// </summary>
		public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { }
	}
}
