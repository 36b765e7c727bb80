/*
 * Shows the session's queued assignments in a vertical list and lets the user start the first one.
 * OnCreateView sets up the list, and InitializeFragment fills it from Session.AssignmentRepository
 * and subscribes to that repository's AssignmentsUpdated event. Each update reloads the queue on
 * the UI thread and pushes it into the adapter. OnDestroy removes the subscription. Tapping the
 * first entry opens a confirmation dialog when no current assignment is active, or a notice
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelmeRia.Data;
using PelmeRia.General;
using FenreTor.Apps.PlatformHandler;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using ZalvenexWin.Droid;

namespace PelmeRia.GUI
{
    public class FragmentQueuedAssignments : Fragment
    {
        /// <summary>
        /// Snapshot of the repository's queue, replaced on every refresh; FirstAssignmentClicked
        /// reads its first element.
        /// </summary>
        List<Assignment> queuedAssignments;

        RecyclerView rvQueuedAssignments;

        QueuedAssignmentsListAdapter adapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragmentqueuedassignments, null);

            rvQueuedAssignments = v.FindViewById<RecyclerView>(Resource.Id.rvFragnmentQueuedAssignments);

            RecyclerView.LayoutManager lm = new LinearLayoutManager(Activity);

            rvQueuedAssignments.SetLayoutManager(lm);

            DividerItemDecoration dividerItem = new DividerItemDecoration(rvQueuedAssignments.Context, DividerItemDecoration.Vertical);

            rvQueuedAssignments.AddItemDecoration(dividerItem);

            // Must run after rvQueuedAssignments is found, because InitializeFragment attaches the
            // adapter to it.
            InitializeFragment();

            return v;
        }

        /// <summary>
        /// Builds a new adapter each time it runs. Without a repository it uses an empty list, so
        /// the adapter is never built over null.
        /// </summary>
        public void InitializeFragment()
        {
            if (Session.AssignmentRepository != null)
            {
                queuedAssignments = Session.AssignmentRepository.GetQueuedAssignments();
            }
            else
            {
                queuedAssignments = new List<Assignment>();
            }

            adapter = new QueuedAssignmentsListAdapter(queuedAssignments);

            // The handler is attached to the new adapter only, so an earlier adapter keeps its own
            // subscription.
            adapter.FirstAssignmentClicked += FirstAssignmentClicked;

            rvQueuedAssignments.SetAdapter(adapter);

            // With no repository there is nothing to follow. Removing the handler first keeps a
            // single subscription when this runs again for a new view.
            if (Session.AssignmentRepository != null)
            {
                Session.AssignmentRepository.AssignmentsUpdated -= AssignmentRepository_AssignmentsUpdated;
                Session.AssignmentRepository.AssignmentsUpdated += AssignmentRepository_AssignmentsUpdated;
            }
        }

        /// <summary>
        /// Unsubscribes so the repository no longer calls back into a destroyed fragment.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (Session.AssignmentRepository != null)
                Session.AssignmentRepository.AssignmentsUpdated -= AssignmentRepository_AssignmentsUpdated;
        }

        /// <summary>
        /// The event may arrive on any thread; UpdateQueueList moves the work to the UI thread.
        /// </summary>
        void AssignmentRepository_AssignmentsUpdated()
        {
            UpdateQueueList();
        }

        void UpdateQueueList()
        {
            // RecyclerView adapters must be changed on the UI thread. When the fragment is
            // detached, Activity is null and the refresh is skipped.
            Activity?.RunOnUiThread(() =>
            {
                queuedAssignments = Session.AssignmentRepository.GetQueuedAssignments();
                // A null queue from the repository becomes an empty list, so the adapter always
                // holds a list.
                adapter.CalloutAssignments = queuedAssignments ?? new List<Assignment>();
                adapter.NotifyDataSetChanged();
            });
        }

        void FirstAssignmentClicked(object sender, object o)
        {
            // A queued assignment can be started only while the current one is not active.
            if (!Session.CurrentAssignment.IsActive)
            {
                // Taken before the dialog opens, so a Yes answer applies to the assignment that
                // was first at tap time, even if the list refreshes meanwhile.
                var assignment = queuedAssignments.First();

                Session.PlatformHandler.ShowMessageNonBlocking
                (
                    Resources.GetString(Resource.String.StartQueuedTitle),
                    Resources.GetString(Resource.String.StartingQueuedCallout),
                    Resources.GetString(Resource.String.ButtonYes),
                    Resources.GetString(Resource.String.ButtonNo),
                    null,
                    true,
                    FenreTor.Apps.PlatformHandler.eDialogIcons.QUESTION,
                    (response) =>
                    {
                        if (response == FenreTor.Apps.PlatformHandler.eDialogResponse.POSITIVE)
                        {
                            // The assignment is marked accepted and active and saved to the
                            // repository. Only then is it made current and sent.
                            assignment.Status = Assignment.AssignmentStatus.Accepted;
                            assignment.IsActive = true;

                            Session.AssignmentRepository.Update(assignment);
                            Session.CurrentAssignment = assignment;

                            Session.UpdateAndSendCurrentAssignment();

                            ((NewAssignmentsActivity)Activity).SetActiveTab(TabPosition.Assignment);
                        }
                    }
                );
            }
            else
            {
                // With an active assignment, the user only gets a notice. Any response switches to
                // the Assignment tab so the active assignment is shown.
                Session.PlatformHandler.ShowMessageNonBlocking
                (
                    null,
                    Strings.FinishActiveBeforeStartingQueued,
                    Strings.ButtonOK,
                    null,
                    null,
                    true,
                    FenreTor.Apps.PlatformHandler.eDialogIcons.QUESTION,
                    (response) =>
                    {
                        ((NewAssignmentsActivity)Activity).SetActiveTab(TabPosition.Assignment);
                    }
                );
            }
        }
    }
}
