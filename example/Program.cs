// The device's part: gives the networks in the air and the uplink check address to the stand-in in
// stubs/, launches MainActivity through Instrumentation as Android would, and reads typed lines.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.Net.Wifi;
using Android.Widget;
using JalbeTor.Warraider;
using JalbeTor.Warraider.Activities.Main;

if (args.Length != 2)
{
	Console.Error.WriteLine("usage: dotnet run --project example -- NETWORKS_FILE UPLINK_CHECK_URL");
	return 2;
}

// Each line that is not blank and does not start with # is split on spaces into six fields: SSID,
// BSSID, level, capabilities, saved and answers-join. A shorter line throws.
foreach (string[] field in File.ReadLines(args[0])
	.Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
	.Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
{
	// Only the exact word yes sets either flag, and a level that is not a number throws.
	WifiManager.Air.Add(new Hotspot(field[0], field[1], int.Parse(field[2]), field[3], field[4] == "yes", field[5] == "yes"));
}
Resources.StringOverlay["UplinkCheckUrl"] = args[1];

var instrumentation = new Instrumentation();
var activity = new MainActivity();
instrumentation.CallActivityOnCreate(activity, null);

// The first pass runs as if open had been typed, so the activity is started and resumed after
// OnCreate. End of input gives null and stops the loop, as quit does.
for (string command = "open"; command != null && command != "quit"; command = Console.ReadLine()?.Trim())
{
	switch (command)
	{
		case "tap":
			instrumentation.RunOnMainSync(() =>
			{
				var startStopSwitch = activity.FindViewById<Switch>(Resource.Id.startStopSwitch);
				startStopSwitch.Checked = !startStopSwitch.Checked;
			});
			break;
		case "home":
			instrumentation.CallActivityOnPause(activity);
			instrumentation.CallActivityOnStop(activity);
			// Leaving for home skips the render below.
			continue;
		case "open":
			instrumentation.CallActivityOnStart(activity);
			instrumentation.CallActivityOnResume(activity);
			break;
		case "screen":
			break;
		default:
			Console.WriteLine("commands: tap, home, open, screen, quit");
			continue;
	}
	// After tap, open or screen, prints the view tree on the main thread.
	instrumentation.RunOnMainSync(() => Console.Write(activity.ContentView.Render()));
}
return 0;
