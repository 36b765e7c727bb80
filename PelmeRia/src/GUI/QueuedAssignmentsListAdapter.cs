/*
 * Binds a list of assignments to RecyclerView rows that show route, accepted time and action. Only
 * the row at position 0 is highlighted and shows its activate control. Each view holder reports
 * clicks back through OnItemClick, which raises FirstAssignmentClicked only for that first row.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using PelmeRia.Data;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace PelmeRia.GUI
{
    public class QueuedAssignmentsListAdapter : RecyclerView.Adapter
    {
        #region Events

        public event EventHandler FirstAssignmentClicked;

        #endregion

        #region Properties

        public List<Assignment> CalloutAssignments { get; set; }

        public override int ItemCount => CalloutAssignments.Count;

        #endregion

        public QueuedAssignmentsListAdapter(List<Assignment> calloutAssignments)
        {
            CalloutAssignments = calloutAssignments;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            QueuedAssignmentViewHolder queuedAssignmentViewHolder = holder as QueuedAssignmentViewHolder;

            bool isFirstRow = position == 0;
            // Holders are recycled, so every row sets Selected and Visibility explicitly;
            // otherwise a reused first-row holder would keep its highlight elsewhere.
            queuedAssignmentViewHolder.Background.Selected = isFirstRow;

            queuedAssignmentViewHolder.ActivateAssignment.Visibility = isFirstRow ? ViewStates.Visible : ViewStates.Gone;

            Assignment assignment = CalloutAssignments[position];

            queuedAssignmentViewHolder.Route.Text = assignment.RouteName;
            // A null AcceptedDate shows "-"; "g" is the culture's short date plus short time.
            queuedAssignmentViewHolder.Time.Text = assignment.AcceptedDate?.ToString("g") ?? "-";
            queuedAssignmentViewHolder.Action.Text = assignment.Action;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Queued_Assignment_ViewHolder, parent, false);

            // The holder gets OnItemClick as a callback so it can report which position was
            // clicked.
            return new QueuedAssignmentViewHolder(itemView, OnItemClick);
        }

        private void OnItemClick(int position)
        {
            // Clicks on any other row are ignored.
            if (position == 0)
            {
                FirstAssignmentClicked?.Invoke(this, null);
            }
        }
    }
}
