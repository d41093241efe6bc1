// Stand-in for Android (Xamarin's Mono.Android): only the members that the app calls; not the real platform.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Java.Lang
{
	public class Object { }
}

namespace Java.Util
{
	public class BitSet
	{
		private readonly HashSet<int> _bits = new HashSet<int>();
		public void Set(int bitIndex) => _bits.Add(bitIndex);
		public bool Get(int bitIndex) => _bits.Contains(bitIndex);
	}
}

namespace Android.OS
{
	public class Bundle { }
	public interface IBinder { }
	public class Binder : Java.Lang.Object, IBinder { }
	public enum BuildVersionCodes { Lollipop = 21, NMr1 = 25 }

	public static class Build
	{
		/// <summary>Stand-in only: a host or test may set it.</summary>
		public static string Hardware { get; set; } = "stand-in";

		public static class VERSION
		{
			/// <summary>
			/// Fixed here at NMr1, whatever version a device runs.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.NMr1;
		}
	}
}

namespace Android.Net
{
	public class Uri
	{
		private readonly string _text;
		private Uri(string text) => _text = text;
		public static Uri Parse(string uriString) => new Uri(uriString);
		public override string ToString() => _text;
	}
}

namespace Android.Media
{
	public class MediaPlayer
	{
		private string _file;

		public void SetDataSource(Context context, Android.Net.Uri uri)
		{
			string[] parts = uri.ToString().Split('/');
			_file = (parts[0] == "android.resource:" && parts[2] == context.PackageName ? context.Resources.FindFile(parts[3], parts[4]) : null)
				?? throw new IOException("no such clip: " + uri);
		}

		public void Prepare() => _ = _file ?? throw new InvalidOperationException("no data source");
		/// <summary>
		/// Only prints the clip's file name and plays nothing.
		/// </summary>
		public void Start() => Console.WriteLine("[sound] " + Path.GetFileName(_file));
		public void Reset() => _file = null;
		public void Release() => _file = null;
	}
}
