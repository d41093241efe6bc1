// Stand-in for Android (Xamarin's Mono.Android and support libraries): only the members that the app
// calls; not the real platform. Views draw nothing: Render writes the tree as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Graphics
{
	public struct Color
	{
		private readonly int _argb;
		public Color(int argb) => _argb = argb;
		public override string ToString() => $"#{_argb:X8}";
	}
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4 }

	public class View : Java.Lang.Object
	{
		private Color? _backgroundColor;

		public Context Context { get; internal set; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }

		public void SetBackgroundColor(Color color) => _backgroundColor = color;
		public T FindViewById<T>(int id) where T : View => (T) Find(id);
		internal virtual View Find(int id) => Id == id ? this : null;

		/// <summary>Stand-in only: this view and those below it, a line each: type, id, visibility and what it shows.</summary>
		public string Render()
		{
			var output = new StringBuilder();
			Render(output, 0);
			return output.ToString();
		}

		internal virtual void Render(StringBuilder output, int depth)
		{
			output.Append(' ', depth * 2).Append(GetType().Name)
				.Append(Id == 0 ? "" : " " + Context.Resources.GetResourceEntryName(Id))
				.Append(Visibility == ViewStates.Visible ? "" : " " + Visibility)
				.Append(_backgroundColor == null ? "" : " background=" + _backgroundColor)
				.Append(Shows).Append('\n');
		}

		internal virtual string Shows => "";
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

		internal override void Render(StringBuilder output, int depth)
		{
			base.Render(output, depth);
			Children.ForEach(child => child.Render(output, depth + 1));
		}
	}

	public class LayoutInflater
	{
		private static readonly XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";
		private readonly Context _context;

		internal LayoutInflater(Context context) => _context = context;

		/// <summary>
		/// The root argument is ignored here. On Android a non-null root gets the inflated view
		/// attached to it.
		/// </summary>
		public View Inflate(int resource, ViewGroup root)
		{
			string name = _context.Resources.GetResourceEntryName(resource);
			return Build(XElement.Load(_context.Resources.FindFile("layout", name) ?? throw new Resources.NotFoundException(name)));
		}

		private View Build(XElement element)
		{
			string tag = element.Name.LocalName;
			// A dotted tag names its class (android.support.v7.widget.Toolbar); an unknown layout is a plain container.
			string typeName = tag.Contains('.')
				? string.Join(".", tag.Split('.').Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)))
				: "Android.Widget." + tag;
			View view = tag == "include"
				? Inflate(Lookup((string) element.Attribute("layout")), null)
				: (View) Activator.CreateInstance(typeof(View).Assembly.GetType(typeName) ?? typeof(ViewGroup));
			view.Context = _context;
			if (element.Attribute(AndroidNamespace + "id") is XAttribute id)
				view.Id = Lookup(id.Value);
			if (view is Android.Widget.TextView textView && tag != "include")
				textView.Text = (string) element.Attribute(AndroidNamespace + "text");
			foreach (XElement child in element.Elements())
				((ViewGroup) view).Children.Add(Build(child));
			return view;
		}

		// An unknown name fails as aapt would.
		private int Lookup(string reference)
		{
			string[] parts = reference.TrimStart('@', '+').Split('/');
			int id = _context.Resources.GetIdentifier(parts[1], parts[0], _context.PackageName);
			return id != 0 ? id : throw new Resources.NotFoundException(reference);
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		private Color? _textColor;

		public string Text { get; set; }
		public void SetTextColor(Color color) => _textColor = color;
		internal override string Shows => (Text == null ? "" : $" \"{Text}\"") + (_textColor == null ? "" : " color=" + _textColor);
	}

	public class CompoundButton : TextView
	{
		private bool _checked;

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked == value)
					return;
				_checked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		internal override string Shows => base.Shows + (Checked ? " checked" : " unchecked");

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;
			public bool IsChecked { get; }
		}
	}

	public class Switch : CompoundButton { }

	public class ImageView : View
	{
		private int _imageResource;
		private Color? _colorFilter;

		public void SetImageResource(int resId) => _imageResource = resId;
		public void SetColorFilter(Color color) => _colorFilter = color;

		internal override string Shows => " image=" + (_imageResource == 0 ? "none" : Context.Resources.GetResourceEntryName(_imageResource))
			+ (_colorFilter == null ? "" : " tint=" + _colorFilter);
	}

	public abstract class BaseAdapter
	{
		internal event EventHandler DataSetChanged;

		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class ListView : ViewGroup
	{
		private BaseAdapter _adapter;

		public BaseAdapter Adapter
		{
			get => _adapter;
			set
			{
				_adapter = value;
				// A null adapter throws here, while Android's ListView accepts null.
				_adapter.DataSetChanged += (sender, e) => Refill();
				Refill();
			}
		}

		// Asks the adapter for every row, handing it the row that stood at that place for reuse.
		private void Refill()
		{
			// Every row is built at once whenever the adapter is set or calls
			// NotifyDataSetChanged. Android's ListView asks only for the visible rows, during
			// layout.
			List<View> rows = Enumerable.Range(0, _adapter.Count)
				.Select(i => _adapter.GetView(i, i < Children.Count ? Children[i] : null, this)).ToList();
			Children.Clear();
			Children.AddRange(rows);
		}
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : Android.Views.ViewGroup { }
}
