/*
 * Defines the assignment store as a template. Public Add, Update and Delete call the matching
 * Perform method in a subclass and raise AssignmentsUpdated only when it reports success, so
 * listeners are not told about failed writes.
 */
namespace PelmeRia.Data {
    using System.Collections.Generic;
    using System.Linq;

    public abstract class AssignmentRepository {
        public delegate void AssignmentsUpdatedHandler();
        /// <summary>
        /// Raised synchronously on the calling thread; nothing happens when there are no
        /// subscribers.
        /// </summary>
        public event AssignmentsUpdatedHandler AssignmentsUpdated;

        public abstract Assignment GetCurrentAssignment();

        public abstract Assignment GetActiveAssignment();

        public abstract Assignment GetAssignment(int iAssignmentId, string strResponseCode, bool bActive);

        public abstract List<Assignment> GetFiveLatestAssignment();

        public abstract List<Assignment> GetQueuedAssignments();

        public bool Add(Assignment assignment) {
            if (PerformAdd(assignment)) {
                TriggerAssignmentsUpdated();

                return true;
            }
            return false;
        }

        public bool Update(Assignment assignment) {
            if (PerformUpdate(assignment)) {
                TriggerAssignmentsUpdated();

                return true;
            }
            return false;
        }

        public bool Delete(List<int> assignmentIds) {
            if (PerformDelete(assignmentIds)) {
                TriggerAssignmentsUpdated();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Convenience form, for example Delete(3, 7), that wraps the ids in a list. With the
        /// Android repository an empty call returns true and still raises the event.
        /// </summary>
        public bool Delete(params int[] assignmentIds) {
            return Delete(assignmentIds.ToList());
        }

        public abstract bool PerformAdd(Assignment assignment);

        public abstract bool PerformUpdate(Assignment assignment);

        public abstract bool PerformDelete(List<int> assignmentIds);

        public void TriggerAssignmentsUpdated() {
            AssignmentsUpdated?.Invoke();
        }
    }
}
