/*
 * Holds static helpers for debug-only checks and dialogs, and for detecting the emulator.
 * ShowMessage runs its dialog through the synchronization context captured when App is first
 * initialized.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace JalbeTor.Warraider
{
	public static class App
	{
		private static SynchronizationContext _syncContext = SynchronizationContext.Current;

		public static class Debug
		{
			/// <summary>
			/// Calls to these methods are removed from builds without the DEBUG symbol, so their
			/// arguments are not evaluated there.
			/// </summary>
			[Conditional("DEBUG")]
			public static void Assert(bool condition)
			{
				if (!condition)
				{
					System.Diagnostics.Debugger.Break();
				}
			}

			[Conditional("DEBUG")]
			public static void ShowMessage(string message, Context activityContext)
			{
				var alert = new AlertDialog.Builder(activityContext);
				alert.SetTitle(message);
				alert.SetPositiveButton("OK", (senderAlert, args) => { });
				// Send blocks the caller until the dialog has been shown on the captured context.
				_syncContext.Send(o => alert.Show(), null);
			}
		}

		public static class Environment
		{
			/// <summary>
			/// Determines whether the app is running in the emulator.
			/// </summary>
			/// <returns>True if running in the emulator.</returns>
			public static bool IsEmulator()
			{
				return string.Equals(Build.Hardware, "goldfish");
			}
		}
	}
}
