/*
 * Fills list rows and drop-down rows with assignments. Each row shows the finish date, plus the
 * scenario name or, when that is empty, the action. GetView and GetDropDownView reuse a passed-in
 * row view or inflate a new one from their own layouts, and both take the date from
 * FormatFinishedDate.
 */
using System.Collections.Generic;

using Android.App;
using Android.Widget;

using PelmeRia.Data;

using Android.Views;

namespace PelmeRia.GUI
{
    public class AssignmentArrayAdapter : ArrayAdapter<Assignment>
    {
        private LayoutInflater inflater;

        public AssignmentArrayAdapter(Android.Content.Context context, int resource, List<Assignment> assignmentList) : base(context, resource, assignmentList) 
        {
            // The inflater comes from the application context, not from the context passed in.
            inflater = (Application.Context.GetSystemService(Android.Content.Context.LayoutInflaterService) as LayoutInflater)!;
        }

        public override View GetView(int position, View? view, ViewGroup? parent)
        {
            if (view == null)
            {
                // Inflated without a parent. A recycled view is kept as it is, and only its texts
                // are set again.
                view = inflater.Inflate(Resource.Layout.assignment_row, null);
            }

            Assignment item = GetItem(position)!;

            (view.FindViewById<TextView>(Resource.Id.row_timestamp))!.Text = FormatFinishedDate(item);
            // The scenario name is used when present; null or empty falls back to Action.
            if (string.IsNullOrEmpty(item.ScenarioName))
            {
                (view.FindViewById<TextView>(Resource.Id.row_action)!).Text = item.Action;
            }
            else
            {
                (view.FindViewById<TextView>(Resource.Id.row_action)!).Text = item.ScenarioName;
            }

            return view;
        }

        public override View GetDropDownView(int position, View? convertView, ViewGroup? parent)
        {
            if (convertView == null)
            {
                // Drop-down rows use their own layout but look up the same view ids as list rows.
                convertView = inflater.Inflate(Resource.Layout.dropdownvalue, null);
            }

            Assignment item = GetItem(position)!;
            (convertView.FindViewById<TextView>(Resource.Id.row_timestamp)!).Text = FormatFinishedDate(item);
            if (string.IsNullOrEmpty(item.ScenarioName))
            {
                (convertView.FindViewById<TextView>(Resource.Id.row_action)!).Text = item.Action;
            }
            else
            {
                (convertView.FindViewById<TextView>(Resource.Id.row_action)!).Text = item.ScenarioName;
            }

            return convertView;
        }

        /// <summary>
        /// Returns the date in the current culture's short date pattern ("d"), or an empty string
        /// when FinishedDate has no value.
        /// </summary>
        private string FormatFinishedDate(Assignment viewAssignment)
        {
            string result = "";

            if (viewAssignment.FinishedDate.HasValue)
            {
                result += viewAssignment.FinishedDate.Value.ToString("d");
            }

            return result;
        }
    }
}
