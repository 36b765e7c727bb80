/*
 * Holds one assignment in the form the repositories store it, with Status as an enum view over the
 * stored StatusValue number.
 */
namespace PelmeRia.Data {
    using System;

    public class Assignment {
        /// <summary>
        /// Database row id; PerformUpdate matches on it when it is above -1.
        /// </summary>
        public long InternalId { get; set; }

        public int AssignmentId { get; set; }

        public string ResponseCode { get; set; }

        public string RouteName { get; set; }

        public string Action { get; set; }

        public string Note { get; set; }

        public string ScenarioName { get; set; }

        public DateTime? AssignedDate { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public DateTime? FinishedDate { get; set; }

        /// <summary>
        /// The number kept in the status column; setting Status writes here.
        /// </summary>
        public int StatusValue { get; set; }
        public AssignmentStatus Status {
            get {
                try {
                    return (AssignmentStatus)Enum.ToObject(typeof(AssignmentStatus), StatusValue);
                }
                catch {
                    return AssignmentStatus.Unknown;
                }
            }
            set {
                StatusValue = (int)value;
            }
        }

        public bool IsActive { get; set; }
        public bool IsSimulation { get; set; }
        public bool SelfCallout { get; set; }
        public int NumMaintenanceObjects { get; set; }

        /// <summary>
        /// These numbers are persisted, and the repository queries test for 4, 5 and 6 directly, so
        /// existing values must not change.
        /// </summary>
        public enum AssignmentStatus {
            Unknown = 0,
            Accepted = 1,
            Denied = 2,
            Started = 3,
            Finished = 4,
            AbortedByServer = 5,
            AcceptedEnqueued = 6,
        }
    }
}
