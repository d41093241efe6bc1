/*
 * Drives MainActivity end to end through the Device harness, which puts fake hotspots in
 * WifiManager.Air, serves the uplink check from a local HttpListener and captures console output.
 * The output holds sounds, notifications, dialogs and service messages. Each test flips the
 * start/stop switch, polls presenter state on the main thread, then compares rendered screen text
 * and output. Test parallelization is disabled because every Device replaces shared static state:
 * the air list, Console.Out and the UplinkCheckUrl overlay.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V4.Content;
using Android.Widget;
using JalbeTor.Warraider.Activities.Main;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalbeTor.Warraider.Tests
{
	public class SecurityTests
	{
		/// <summary>
		/// Strongest first, CoffeeShop (-45) ignores joins and Library (-62) answers them, which is
		/// why discovery tries CoffeeShop, times out and keeps Library; HomeNet and OldRouter carry
		/// WPA2 and WEP capabilities.
		/// </summary>
		private static readonly Hotspot[] Air =
		{
			OpenHotspot("CoffeeShop", -45, false),
			OpenHotspot("Library", -62),
			new Hotspot("HomeNet", "02:00:00:00:00:03", -55, "[WPA2-PSK-CCMP][ESS]", true, true),
			new Hotspot("OldRouter", "02:00:00:00:00:04", -80, "[WEP][ESS]", false, true)
		};

		/// <summary>
		/// Every open hotspot gets the same BSSID and a bare "[ESS]" capability; answersJoin
		/// defaults to true, so only an explicit false makes the join fail.
		/// </summary>
		private static Hotspot OpenHotspot(string ssid, int level, bool answersJoin = true) =>
			new Hotspot(ssid, "02:00:00:00:00:01", level, "[ESS]", false, answersJoin);

		/// <summary>
		/// Resolves a color resource into its string form, so expected tint and background text can
		/// be built the same way as the rendered screen.
		/// </summary>
		private static string Color(int colorId) => new Android.Graphics.Color(ContextCompat.GetColor(new MainActivity(), colorId)).ToString();

		[Fact]
		public void OpeningTheAppShowsDiscoveryOffAndTheStatusInTheNotification()
		{
			// The uplink answers 204, the status these tests treat as a working internet uplink; a
			// 200 stands for a captive portal.
			using var device = new Device(HttpStatusCode.NoContent, Air);
			string screen = device.Screen;

			Assert.Contains("Switch startStopSwitch \"Off\" unchecked", screen);
			Assert.Contains($"viewWifiNetwork background={Color(Resource.Color.stateDisconnected)}", screen);
			Assert.Contains("image=ic_signal_wifi_off_black_24dp", screen);
			Assert.Contains("TextView textStatus \"Disconnected\"", screen);
			// Ending on both list headers shows that neither list has rows before discovery
			// starts.
			Assert.EndsWith("  ListView scannedNetworks\n  ListView checkedNetworks\n", screen);
			Assert.Contains("[notification] Security: Disconnected", device.Output);
		}

		[Fact]
		public void DiscoveryChecksOpenNetworksStrongestFirstAndKeepsTheOneWithAnUplink()
		{
			using var device = new Device(HttpStatusCode.NoContent, Air);
			// Tap returns the screen rendered right after the switch flips, so it catches the
			// Scanning state before any check finishes.
			string scanning = device.Tap();
			device.WaitFor(() => device.Presenter.CurrentNetwork.StatusText == "Connected");
			string screen = device.Screen;

			Assert.Contains("scanningContainer\n", scanning);
			Assert.Contains("TextView textStatus \"Scanning\"", scanning);
			Assert.Equal(new[] { "CoffeeShop", "Library" }, device.Presenter.CheckedNetworks.Select(n => n.Ssid));
			Assert.Equal(NetworkConnectivityState.NetworkConnectionLost, device.Presenter.CheckedNetworks[0].ConnectivityState);
			// The CoffeeShop join times out before the Library join is verified and kept.
			Assert.Matches("(?s)Connecting.wav.*Disconnected.wav.*Timeout.*Connecting.wav.*Verifying.*InternetAvailable.wav.*Connected", device.Output);
			// The icon tint and the SSID text share one color, and bars gains a "_lock" suffix for
			// secured networks.
			string Row(string ssid, string bars, int color) => $"    ViewGroup\n      ImageView wifiLevelImageView image=ic_signal_wifi_{bars}_black_24dp"
				+ $" tint={Color(color)}\n      TextView ssidTextView \"{ssid}\" color={Color(color)}\n";
			// Rows follow signal strength: -45, -55, -62, -80 give 5, 5, 4 and 2 bars. Only the
			// two checked open networks get stateKnownRecently.
			Assert.Contains(Row("CoffeeShop", "5_bar", Resource.Color.stateKnownRecently) + Row("HomeNet", "5_bar_lock", Resource.Color.stateKnown)
				+ Row("Library", "4_bar", Resource.Color.stateKnownRecently) + Row("OldRouter", "2_bar_lock", Resource.Color.stateScanned), screen);
			Assert.Contains("  ListView checkedNetworks\n" + Row("CoffeeShop", "5_bar", Resource.Color.stateKnownRecently), screen);

			// A second tap stops discovery, and the kept network (Library, index 1) is marked
			// Disconnected.
			Assert.Contains("TextView textStatus \"Disconnected\"", device.Tap());
			Assert.Equal(NetworkConnectivityState.Disconnected, device.Presenter.CheckedNetworks[1].ConnectivityState);
			Assert.EndsWith("[sound] Disconnected.wav\n[notification] Security: Disconnected\n", device.Output);
		}

		[Fact]
		public void ANetworkBehindACaptivePortalIsLeft()
		{
			using var device = new Device(HttpStatusCode.OK, OpenHotspot("Library", -62));
			device.Tap();
			// The single network counts as left once it has been checked and CurrentNetwork holds
			// no network.
			device.WaitFor(() => device.Presenter.CheckedNetworks.Count == 1 && device.Presenter.CurrentNetwork.Network == null);

			Assert.Equal(NetworkConnectivityState.InternetUplinkUnavailable, device.Presenter.CheckedNetworks[0].ConnectivityState);
			Assert.Contains("[sound] InternetUnavailable.wav", device.Output);
			// Leaving the portal network also removes it from the configured networks.
			Assert.Empty(((WifiManager) device.Activity.GetSystemService("wifi")).ConfiguredNetworks);
		}

		[Fact]
		public void AKeptNetworkThatDropsReportsTimeoutAndIsLeft()
		{
			Hotspot library = OpenHotspot("Library", -62);
			using var device = new Device(HttpStatusCode.NoContent, library);
			device.Tap();
			device.WaitFor(() => device.Presenter.CurrentNetwork.StatusText == "Connected");
			// Refusing joins after the connection is made simulates a dropped network.
			library.AnswersJoin = false;
			device.WaitFor(() => device.Presenter.CurrentNetwork.Network == null);

			Assert.Equal(NetworkConnectivityState.NetworkConnectionLost, device.Presenter.CheckedNetworks[0].ConnectivityState);
			Assert.Matches("(?s)InternetAvailable.wav.*Disconnected.wav.*Timeout", device.Output);
		}

		[Fact]
		public void LeavingKeepsTheServiceOnlyWhileDiscoveryRunsAndUnboundItCannotStart()
		{
			using var device = new Device(HttpStatusCode.NoContent);
			device.Tap();
			// Going home while discovery runs must not destroy the service.
			device.Home();
			Assert.DoesNotContain("destroyed", device.Output);

			device.Open();
			Assert.Contains("Switch startStopSwitch \"On\" checked", device.Screen);
			device.Tap();
			// Once stopped and backgrounded, the service is destroyed, and the presenter refuses
			// to start without it.
			device.Home();
			Assert.Contains("[service] Service destroyed", device.Output);
			Assert.Throws<InvalidOperationException>(() => device.Presenter.IsRunning = true);
		}

		[Fact]
		public void ARowShowsOpenUntilCheckedWithinThePeriodAndRoundsItsBarsUp()
		{
			// A check exactly one period old counts as stale, so the row shows the open icon in
			// stateSecured; -79 becomes 3 bars where -80 gave 2.
			var network = new WifiNetwork("Library") { Level = -79, CheckTime = DateTime.Now - WifiNetwork.CheckObsolescencePeriod };
			var adapter = new ScannedNetworksListAdapter(new MainActivity());
			adapter.Items.Add(network);
			Assert.Contains($"image=ic_signal_wifi_3_bar_black_24dp tint={Color(Resource.Color.stateSecured)}", adapter.GetView(0, null, null).Render());

			network.CheckTime = DateTime.Now;
			Assert.Contains($"tint={Color(Resource.Color.stateKnownRecently)}", adapter.GetView(0, null, null).Render());
		}

		[Fact]
		public void LogListsEntriesNewestFirstWithTheirTime()
		{
			var log = new Log();
			int added = 0;
			log.EntryAdded += (sender, e) => added++;
			// Add returns the log, so calls chain, and each call raises EntryAdded once.
			log.Add("first").Add("second");

			Assert.Equal(2, added);
			// Entries have an HH:mm:ss stamp, newest first, joined by Environment.NewLine with no
			// trailing newline.
			Assert.Matches($@"^\[\d\d:\d\d:\d\d\] second{Environment.NewLine}\[\d\d:\d\d:\d\d\] first$", log.ToString());
		}

		[Fact]
		public void AppHelpersTellTheEmulatorAndShowAMessage()
		{
			// Per these asserts, "goldfish" hardware counts as an emulator and "ranchu" does not.
			Build.Hardware = "goldfish";
			Assert.True(App.Environment.IsEmulator());
			Build.Hardware = "ranchu";
			Assert.False(App.Environment.IsEmulator());

			using var device = new Device(HttpStatusCode.NoContent);
			App.Debug.ShowMessage("Hello", device.Activity);
			Assert.Contains("[dialog] Hello [OK]", device.Output);
		}
	}

	// Plays the device as the example does, with an uplink on 127.0.0.1 that answers with the given status.
	public sealed class Device : IDisposable
	{
		/// <summary>
		/// _console keeps the original Console.Out for Dispose; _open records whether the activity
		/// is started and resumed.
		/// </summary>
		private readonly HttpListener _uplink = new HttpListener();
		private readonly StringWriter _output = new StringWriter();
		private readonly TextWriter _console = Console.Out;
		private readonly Instrumentation _instrumentation = new Instrumentation();
		private bool _open;

		public Device(HttpStatusCode uplinkStatus, params Hotspot[] air)
		{
			WifiManager.Air.Clear();
			WifiManager.Air.AddRange(air);
			// Port 0 lets the OS pick a free loopback port; the probe is stopped so the
			// HttpListener can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			// The URL goes into the string overlay so the app's uplink check reaches this
			// listener.
			_uplink.Prefixes.Add(Resources.StringOverlay["UplinkCheckUrl"] = $"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/");
			probe.Stop();
			_uplink.Start();
			// Every request gets the fixed status and an empty body for as long as the listener
			// runs.
			Task.Run(async () =>
			{
				while (_uplink.IsListening)
				{
					HttpListenerResponse response = (await _uplink.GetContextAsync()).Response;
					response.StatusCode = (int) uplinkStatus;
					response.Close();
				}
			});
			// Synchronized, so writes from the main thread and background threads do not
			// interleave.
			Console.SetOut(TextWriter.Synchronized(_output));
			// OnCreate must run before Open issues OnStart and OnResume.
			_instrumentation.CallActivityOnCreate(Activity, null);
			Open();
		}

		public MainActivity Activity { get; } = new MainActivity();
		public MainActivityPresenter Presenter => Activity.Presenter;
		public string Output => OnMain(() => _output.ToString());
		public string Screen => OnMain(() => Activity.ContentView.Render());

		public T OnMain<T>(Func<T> read)
		{
			T result = default;
			// RunOnMainSync blocks until read has run on the main thread, so the captured result
			// is set before it is returned.
			_instrumentation.RunOnMainSync(() => result = read());
			return result;
		}

		public string Tap() => OnMain(() =>
		{
			var startStopSwitch = Activity.FindViewById<Switch>(Resource.Id.startStopSwitch);
			startStopSwitch.Checked = !startStopSwitch.Checked;
			return Activity.ContentView.Render();
		});

		public void WaitFor(Func<bool> condition)
		{
			// Polls every 50 ms for up to 20 seconds; on timeout the failure message carries the
			// output and the screen.
			for (DateTime deadline = DateTime.Now.AddSeconds(20); !OnMain(condition); Thread.Sleep(50))
				Assert.True(DateTime.Now < deadline, "timed out:\n" + Output + Screen);
		}

		public void Open()
		{
			_instrumentation.CallActivityOnStart(Activity);
			_instrumentation.CallActivityOnResume(Activity);
			_open = true;
		}

		public void Home()
		{
			_instrumentation.CallActivityOnPause(Activity);
			_instrumentation.CallActivityOnStop(Activity);
			_open = false;
		}

		// Leaves with discovery off, so the service is gone before the next test.
		public void Dispose()
		{
			// A backgrounded activity is reopened first so the switch can be tapped.
			if (!_open)
				Open();
			if (Presenter.IsRunning)
				Tap();
			// Going home with discovery off destroys the service, as the leaving test shows.
			Home();
			// The console is restored only after the final lifecycle calls, so their output is
			// still captured.
			Console.SetOut(_console);
			_uplink.Close();
		}
	}
}
