// Stand-in for Android's preference framework (Android.Preferences): PreferenceManager's default shared preferences,
// PreferenceFragment building its preferences from the app's Resources/xml file, Preference, TwoStatePreference
// (CheckBoxPreference, SwitchPreference) and RingtonePreference. The fragment shows one row per preference (title,
// summary, check state); the device's user taps a row to click the preference: a two-state one toggles and stores its
// value, a ringtone one opens the device's ringtone list (a dialog; the choice is stored as the sound's uri).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
	public partial class PreferenceManager : Java.Lang.Object
	{
		PreferenceManager()
		{
		}

		/// <summary>The app's preferences file &lt;package&gt;_preferences, as Android names it.</summary>
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
		}
	}

	public partial class Preference : Java.Lang.Object
	{
		internal Context context;
		internal string Key;
		internal string Title;
		internal string DefaultValue;
		internal readonly List<Preference> Children = new List<Preference>();
		internal LinearLayout row;
		TextView titleView;
		TextView summaryView;
		TextView stateView;
		string summary;
		bool enabled = true;

		internal Preference()
		{
		}

		public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

		public virtual bool Enabled
		{
			get { return enabled; }
			set {
				enabled = value;
				Refresh();
			}
		}

		public string Summary
		{
			get { return summary; }
			set {
				summary = value;
				Refresh();
			}
		}

		internal ISharedPreferences Store
		{
			get { return PreferenceManager.GetDefaultSharedPreferences(context); }
		}

		/// <summary>A stored value is kept; without one the XML's default is stored, as when Android first shows it.</summary>
		internal virtual void InitialValue()
		{
		}

		/// <summary>A tap on the preference's row: its own action, then the click listeners.</summary>
		internal void PerformClick()
		{
			if (!Enabled)
				return;
			OnClick();
			// Handled is never read here. On Android, a handled click stops further processing of
			// the click, such as starting the preference's intent.
			PreferenceClick?.Invoke(this, new PreferenceClickEventArgs());
		}

		internal virtual void OnClick()
		{
		}

		internal virtual string State
		{
			get { return null; }
		}

		internal View MakeRow(Context rowContext)
		{
			row = new LinearLayout(rowContext);
			titleView = new TextView(rowContext);
			summaryView = new TextView(rowContext);
			stateView = new TextView(rowContext);
			row.AddView(titleView);
			row.AddView(summaryView);
			row.AddView(stateView);
			// Only leaf rows take taps. A group's children are added inline under its row, whereas
			// on Android a nested PreferenceScreen opens its children as a separate screen when
			// tapped.
			if (Children.Count == 0)
				row.Click += (s, e) => PerformClick();
			foreach (var child in Children)
				row.AddView(child.MakeRow(rowContext));
			Refresh();
			return row;
		}

		internal void Refresh()
		{
			if (row == null)
				return;
			titleView.Text = Title;
			summaryView.Text = summary;
			summaryView.Visibility = string.IsNullOrEmpty(summary) ? ViewStates.Gone : ViewStates.Visible;
			stateView.Text = State;
			stateView.Visibility = State == null ? ViewStates.Gone : ViewStates.Visible;
			row.Enabled = enabled;
		}

		internal IEnumerable<Preference> All()
		{
			yield return this;
			foreach (var child in Children)
				foreach (var p in child.All())
					yield return p;
		}

		public partial class PreferenceClickEventArgs : EventArgs
		{
			internal PreferenceClickEventArgs()
			{
			}

			public bool Handled { get; set; }
		}
	}

	/// <summary>PreferenceScreen and PreferenceCategory: a titled group of preferences.</summary>
	public partial class PreferenceGroup : Preference
	{
		internal PreferenceGroup()
		{
		}
	}

	public abstract partial class TwoStatePreference : Preference
	{
		bool isChecked;

		internal TwoStatePreference()
		{
		}

		public virtual bool Checked
		{
			get { return isChecked; }
			set {
				isChecked = value;
				if (Key != null)
					Store.Edit().PutBoolean(Key, value).Commit();
				Refresh();
			}
		}

		internal override void InitialValue()
		{
			if (Key == null)
				return;
			ISharedPreferences prefs = Store;
			bool stored = prefs.GetBoolean(Key, false) == prefs.GetBoolean(Key, true);
			if (stored)
				isChecked = prefs.GetBoolean(Key, false);
			else if (DefaultValue != null)
				Checked = DefaultValue == "true";
		}

		internal override void OnClick()
		{
			Checked = !Checked;
		}

		internal override string State
		{
			get { return isChecked ? "on" : "off"; }
		}
	}

	public partial class CheckBoxPreference : TwoStatePreference
	{
		internal CheckBoxPreference()
		{
		}
	}

	public partial class SwitchPreference : TwoStatePreference
	{
		internal SwitchPreference()
		{
		}
	}

	/// <summary>
	/// The device's ringtone picker: the default sound of the ringtone type (android:showDefault), silence
	/// (android:showSilent), then the device's sounds (device setting "ringtones": name=uri;name=uri).
	/// </summary>
	public partial class RingtonePreference : Preference
	{
		internal string RingtoneType = "ringtone";
		internal bool ShowDefault = true;
		internal bool ShowSilent = true;

		internal RingtonePreference()
		{
		}

		internal string Value
		{
			get { return Key == null ? null : Store.GetString(Key, DefaultValue); }
		}

		internal override string State
		{
			get {
				string value = Value;
				if (value == null)
					return null;
				var match = Ringtones().FirstOrDefault(r => r.Value == value);
				return match.Key ?? value;
			}
		}

		List<KeyValuePair<string, string>> Ringtones()
		{
			var list = new List<KeyValuePair<string, string>>();
			if (ShowDefault) {
				string sound = RingtoneType == "notification" ? "notification_sound" : RingtoneType == "alarm" ? "alarm_alert" : "ringtone";
				list.Add(new KeyValuePair<string, string>("Default " + RingtoneType + " sound", "content://settings/system/" + sound));
			}
			if (ShowSilent)
				list.Add(new KeyValuePair<string, string>("Silent", ""));
			foreach (var entry in StandIn.Device.Setting("ringtones", "Bell=content://media/internal/audio/media/1;Chime=content://media/internal/audio/media/2").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
				int eq = entry.IndexOf('=');
				if (eq > 0)
					list.Add(new KeyValuePair<string, string>(entry.Substring(0, eq).Trim(), entry.Substring(eq + 1).Trim()));
			}
			return list;
		}

		internal override void OnClick()
		{
			var ringtones = Ringtones();
			int current = ringtones.FindIndex(r => r.Value == Value);
			Dialog dialog = null;
			dialog = new AlertDialog.Builder(row?.Context ?? context)
				.SetTitle(Title)
				.SetSingleChoiceItems(ringtones.Select(r => r.Key).ToArray(), current, (s, e) => {
					Store.Edit().PutString(Key, ringtones[e.Which].Value).Commit();
					Refresh();
					dialog.Dismiss();
				})
				.Create();
			dialog.Show();
		}
	}

	/// <summary>Shows the app's preferences from an XML resource, one row each.</summary>
	public abstract partial class PreferenceFragment : Android.App.Fragment
	{
		PreferenceGroup root;

		protected PreferenceFragment()
		{
		}

		public virtual void AddPreferencesFromResource(int preferencesResId)
		{
			XmlElement xml = StandIn.ResourceTable.LoadXml(preferencesResId, "xml");
			if (root == null)
				root = new PreferenceGroup { context = Activity };
			foreach (XmlElement child in xml.ChildNodes.OfType<XmlElement>())
				root.Children.Add(Build(child));
			foreach (var p in root.All())
				p.InitialValue();
		}

		Preference Build(XmlElement e)
		{
			Preference p;
			switch (e.LocalName) {
				case "PreferenceScreen":
				case "PreferenceCategory":
					p = new PreferenceGroup();
					break;
				case "CheckBoxPreference":
					p = new CheckBoxPreference();
					break;
				case "SwitchPreference":
				case "SwitchPreferenceCompat":
					p = new SwitchPreference();
					break;
				case "RingtonePreference":
					p = new RingtonePreference {
						RingtoneType = Attribute(e, "ringtoneType") ?? "ringtone",
						ShowDefault = Attribute(e, "showDefault") != "false",
						ShowSilent = Attribute(e, "showSilent") != "false",
					};
					break;
				default:
					// Any other element, including a custom preference class, becomes a plain
					// Preference here, whereas Android instantiates the class the element names.
					p = new Preference();
					break;
			}
			p.context = Activity;
			p.Key = Attribute(e, "key");
			p.Title = Text(Attribute(e, "title"));
			p.DefaultValue = Attribute(e, "defaultValue");
			string summary = Attribute(e, "summary");
			if (summary != null)
				p.Summary = Text(summary);
			if (Attribute(e, "enabled") == "false")
				p.Enabled = false;
			if (p is PreferenceGroup)
				foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>())
					p.Children.Add(Build(child));
			return p;
		}

		static string Attribute(XmlElement e, string name)
		{
			XmlAttribute a = e.GetAttributeNode(name, StandIn.ResourceTable.AndroidNs);
			return a?.Value;
		}

		static string Text(string value)
		{
			return value == null ? null : StandIn.ResourceTable.Resolve(value);
		}

		public Preference FindPreference(string key)
		{
			return root?.All().FirstOrDefault(p => p.Key == key);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Rows go into a plain LinearLayout, whereas Android's PreferenceFragment shows them
			// in a ListView.
			var list = new LinearLayout(Activity);
			if (root != null)
				foreach (var p in root.Children)
					list.AddView(p.MakeRow(Activity));
			return list;
		}
	}
}
