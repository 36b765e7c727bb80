// Stand-in for the Android device's screen as text: the top activity and its views, dialogs, toasts,
// snackbars, what the device opened, permission prompts, notifications and the other parts' state.
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;

namespace StandIn
{
    public static partial class Device
    {
        /// <summary>The screen as text: each shown view as "Type #id "text" [state]", indented by depth.</summary>
        public static string Describe()
        {
            return RunOnUi(() =>
            {
                var sb = new StringBuilder();
                Activity top = TopActivity;
                sb.AppendLine("activities: " + string.Join(" > ", Activities.Select(a => a.GetType().Name)));
                if (front != null)
                    sb.AppendLine("device screen (in front of the app): " + front.Intent);
                else if (top != null)
                {
                    sb.AppendLine("activity " + top.GetType().FullName + (top.Title != null ? " \"" + top.Title + "\"" : ""));
                    if (top.content != null)
                        foreach (var v in top.content.children)
                            DescribeView(sb, v, 1);
                    if (top.menu != null)
                        foreach (var i in top.menu.items.Where(i => i.Visible).OrderBy(i => i.Order))
                            sb.AppendLine("  menu " + i.ItemId + " \"" + i.Title + "\"" + (i.Enabled ? "" : " [disabled]"));
                }
                foreach (var d in Dialogs)
                {
                    sb.AppendLine("dialog " + d.GetType().Name + (d.title != null ? " \"" + d.title + "\"" : "") + (d.message != null ? ": " + d.message : ""));
                    var progress = d as ProgressDialog;
                    if (progress != null && !progress.Indeterminate)
                        sb.AppendLine("  progress " + progress.Progress + "/" + progress.Max);
                    if (d is DatePickerDialog)
                        sb.AppendLine("  date " + ((DatePickerDialog)d).year + "-" + (((DatePickerDialog)d).month + 1) + "-" + ((DatePickerDialog)d).day);
                    if (d is TimePickerDialog)
                        sb.AppendLine("  time " + ((TimePickerDialog)d).hour + ":" + ((TimePickerDialog)d).minute.ToString("00"));
                    if (d.items != null)
                        for (int i = 0; i < d.items.Length; i++)
                        {
                            bool check = d.choiceMode == ChoiceMode.Single ? d.checkedItem == i : d.choiceMode == ChoiceMode.Multiple && d.checkedItems[i];
                            sb.AppendLine("  item " + i + (d.choiceMode == ChoiceMode.List ? " " : check ? " [x] " : " [ ] ") + d.items[i]);
                        }
                    if (d.view != null)
                        DescribeView(sb, d.view, 1);
                    foreach (var b in d.buttons.Where(b => b.Value.Text != null))
                        sb.AppendLine("  button \"" + b.Value.Text + "\"");
                }
                foreach (var t in ToastsShowing)
                    sb.AppendLine("toast \"" + t + "\"");
                foreach (var s in Snackbars)
                    sb.AppendLine("snackbar \"" + s + "\"");
                foreach (var i in OpenedIntents)
                    sb.AppendLine("opened " + i);
                foreach (var p in PendingPermissions)
                    sb.AppendLine("permission asked: " + p);
                DescribeParts(sb);
                foreach (var c in Crashes)
                    sb.AppendLine("crashed: " + c.GetType().Name + ": " + c.Message);
                return sb.ToString();
            });
        }

        static void DescribeView(StringBuilder sb, View v, int depth)
        {
            var line = new StringBuilder(new string(' ', depth * 2)).Append(v.GetType().Name);
            if (v.idName != null)
                line.Append(" #").Append(v.idName);
            string state = v.DescribeState();
            if (state != null)
                line.Append(' ').Append(state);
            if (v.Visibility != ViewStates.Visible)
                line.Append(v.Visibility == ViewStates.Gone ? " [gone]" : " [invisible]");
            if (!v.Enabled)
                line.Append(" [disabled]");
            sb.AppendLine(line.ToString());
            var g = v as ViewGroup;
            if (g != null && v.Visibility == ViewStates.Visible)
                foreach (var c in g.children.ToList())
                    DescribeView(sb, c, depth + 1);
        }
    }
}
