// Stand-in for Android (Xamarin's Mono.Android and support libraries): only the members that the app
// calls; not the real platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.Net.Wifi;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum Bind { AutoCreate = 1 }

	public class ComponentName { }
	public class DialogClickEventArgs : EventArgs { }

	public class Intent
	{
		public Intent(Context packageContext, Type type) => Component = type;
		internal Type Component { get; }
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	// Also the system's service bookkeeping: one instance a service class, destroyed once stopped and unbound.
	public abstract class Context : Java.Lang.Object
	{
		public const string WifiService = "wifi";

		private static readonly Dictionary<Type, ServiceRecord> Services = new Dictionary<Type, ServiceRecord>();

		private class ServiceRecord
		{
			public Service Service;
			public IBinder Binder;
			public bool Started;
			public int StartId;
			public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
		}

		public Resources Resources => Resources.For(GetType().Assembly);
		public string PackageName => Resources.PackageName;
		public string GetString(int resId) => Resources.GetString(resId);
		public Java.Lang.Object GetSystemService(string name) => name == WifiService ? WifiManager.Radio : null;

		public ComponentName StartService(Intent service)
		{
			// The service is created and OnStartCommand is called before StartService returns.
			// Android schedules both on the main thread afterwards.
			ServiceRecord record = Record(service.Component, true);
			record.Started = true;
			// Flags are always 0 here.
			record.Service.OnStartCommand(service, 0, ++record.StartId);
			return new ComponentName();
		}

		public bool StopService(Intent service)
		{
			ServiceRecord record = Record(service.Component, false);
			if (record != null)
			{
				record.Started = false;
				DestroyIfIdle(service.Component, record);
			}
			return record != null;
		}

		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			ServiceRecord record = Record(service.Component, flags.HasFlag(Bind.AutoCreate));
			if (record == null)
				return false;
			// OnBind runs only for the first binding, and later clients get the same binder.
			record.Binder = record.Binder ?? record.Service.OnBind(service);
			record.Connections.Add(conn);
			// OnServiceConnected runs inside BindService, before it returns. Android delivers it
			// later on the main thread.
			conn.OnServiceConnected(new ComponentName(), record.Binder);
			return true;
		}

		public void UnbindService(IServiceConnection conn)
		{
			var bound = Services.FirstOrDefault(s => s.Value.Connections.Remove(conn));
			DestroyIfIdle(bound.Key, bound.Value ?? throw new ArgumentException("Service not registered"));
		}

		private static ServiceRecord Record(Type type, bool create)
		{
			if (!Services.TryGetValue(type, out ServiceRecord record) && create)
			{
				Services.Add(type, record = new ServiceRecord { Service = (Service) Activator.CreateInstance(type) });
				Console.WriteLine($"[service] {type.Name} created");
				record.Service.OnCreate();
			}
			return record;
		}

		private static void DestroyIfIdle(Type type, ServiceRecord record)
		{
			if (record.Started || record.Connections.Count > 0)
				return;
			Services.Remove(type);
			record.Service.OnDestroy();
			Console.WriteLine($"[service] {type.Name} destroyed");
		}
	}
}

namespace Android.Content.Res
{
	// Ids from the app's Resource class; values and files from Resources/ in the output folder.
	public class Resources
	{
		private static readonly Dictionary<Assembly, Resources> Loaded = new Dictionary<Assembly, Resources>();
		private static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Stand-in for a resource overlay: string values by name, set by the host or a test.</summary>
		public static readonly Dictionary<string, string> StringOverlay = new Dictionary<string, string>();

		private readonly Dictionary<int, (string Type, string Name)> _entries = new Dictionary<int, (string, string)>();
		private readonly Dictionary<(string, string), string> _values = new Dictionary<(string, string), string>();

		private Resources(Assembly app)
		{
			Type resource = app.GetTypes().Single(t => t.Name == "Resource" && !t.IsNested);
			foreach (Type type in resource.GetNestedTypes())
				foreach (FieldInfo field in type.GetFields())
					_entries.Add((int) field.GetValue(null), (type.Name.ToLowerInvariant(), field.Name));
			foreach (string file in Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml"))
				foreach (XElement value in XElement.Load(file).Elements())
					_values[(value.Name.LocalName, (string) value.Attribute("name"))] = value.Value;
			PackageName = (string) XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Attribute("package");
		}

		internal string PackageName { get; }

		internal static Resources For(Assembly app)
		{
			lock (Loaded)
			{
				if (!Loaded.TryGetValue(app, out Resources resources))
					Loaded.Add(app, resources = new Resources(app));
				return resources;
			}
		}

		public string GetResourcePackageName(int resid) => Entry(resid).Type == null ? null : PackageName;
		public string GetResourceTypeName(int resid) => Entry(resid).Type;
		public string GetResourceEntryName(int resid) => Entry(resid).Name;

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			int id = _entries.FirstOrDefault(e => e.Value == (defType, name)).Key;
			bool needsFile = defType is "drawable" or "mipmap" or "raw";
			// Unlike Android, a drawable, mipmap or raw name with no file under Resources gives 0
			// even when its id exists.
			return defPackage != PackageName || (needsFile && id != 0 && FindFile(defType, name) == null) ? 0 : id;
		}

		public string GetString(int id) =>
			StringOverlay.TryGetValue(Entry(id).Name, out string value) ? value : Value("string", Entry(id).Name);

		internal int GetColor(int id)
		{
			string value = Value("color", Entry(id).Name);
			uint argb = Convert.ToUInt32(value.TrimStart('#'), 16);
			return unchecked((int) (value.Length == 7 ? argb | 0xFF000000 : argb));
		}

		internal string FindFile(string type, string name) =>
			Directory.GetFiles(Path.Combine(Folder, type), name + ".*").FirstOrDefault();

		private (string Type, string Name) Entry(int id) =>
			_entries.TryGetValue(id, out var entry) ? entry : throw new NotFoundException($"Resource ID #0x{id:x}");

		private string Value(string type, string name) =>
			_values.TryGetValue((type, name), out string value) ? value : throw new NotFoundException(type + "/" + name);

		public class NotFoundException : Exception
		{
			public NotFoundException(string name) : base(name) { }
		}
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		public static int GetColor(Android.Content.Context context, int id) => context.Resources.GetColor(id);
	}
}
