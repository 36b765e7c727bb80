/*
 * Stores Assignment objects in the SQLite assignments table and reads them back for the base
 * repository. Writes go through GetContentValues, which turns an assignment into column values for
 * Insert or Update. Reads go through three query helpers; each builds a SELECT of the same fifteen
 * columns and maps every row into a new Assignment by column index. The table shape comes from
 * DatabaseHelper, so column names here and there must stay in step. Each read opens its own cursor
 * and closes it before returning, and failures are logged and turned into null, false or an empty
 * list rather than thrown.
 */
namespace PelmeRia.Data {

    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Database;
    using Android.Database.Sqlite;
    using CytaRix.Logging;

    public class AndroidAssignmentRepository : AssignmentRepository {
        private SQLiteDatabase database;
        private ILogger logger;

        public AndroidAssignmentRepository(SQLiteDatabase database, ILogger logger) {
            this.database = database;
            this.logger = logger;
        }

        /// <summary>
        /// Picks one row: an active one, or else a finished or server-aborted one (status 4 or 5).
        /// Sorting active DESC puts active rows first, and finished DESC then picks the latest
        /// finish ticks. LIMIT 1 rides inside the order string because GetFirstInQuery appends that
        /// string after ORDER BY. With one active row and one finished row present, the active row
        /// is returned.
        /// </summary>
        public override Assignment GetCurrentAssignment() {
            return GetFirstInQuery(string.Format("active = 1 OR status = {0} OR status = {1}", (int)Assignment.AssignmentStatus.Finished, (int)Assignment.AssignmentStatus.AbortedByServer), "active DESC, finished DESC LIMIT 1");
        }

        /// <summary>
        /// Among active rows, returns the one with the largest assigned ticks, that is the most
        /// recently assigned; null when none is active.
        /// </summary>
        public override Assignment GetActiveAssignment() {
            return GetFirstInQuery("active = 1", "assigned DESC");
        }

        /// <summary>
        /// Values are spliced into the WHERE text, so single quotes in the response code are
        /// doubled: O'B becomes 'O''B'. A null code formats as an empty string, so it matches only
        /// rows whose responsecode is empty, not NULL ones. The flag is written as 1 or 0 to match
        /// how GetContentValues stores it.
        /// </summary>
        public override Assignment GetAssignment(int iAssignmentId, string strResponseCode, bool bActive) {
            return GetFirstInQuery(string.Format("assignmentid = {0} AND responsecode = '{1}' AND active = {2}", iAssignmentId.ToString(), strResponseCode?.Replace("'", "''"), bActive ? "1" : "0"));
        }

        /// <summary>
        /// Sorts on finished, which holds DateTime ticks, so the newest five finished or
        /// server-aborted rows come first; null on a query error.
        /// </summary>
        public override List<Assignment> GetFiveLatestAssignment() {
            return GetAllLatestInQuery("finished", 5);
        }

        /// <summary>
        /// Rows with status AcceptedEnqueued (6), in ascending _id order; never null.
        /// </summary>
        public override List<Assignment> GetQueuedAssignments() {
            return GetAllQueuedInQuery();
        }

        public override bool PerformAdd(Assignment assignment) {
            var contentValues = GetContentValues(assignment);

            try {
                // Insert returns the new row's _id, or -1 when the row could not be written.
                long internalId = database.Insert("assignments", null, contentValues);

                if (internalId >= 0) {
                    // Keeping the row id lets PerformUpdate later match this exact row by _id
                    // instead of by assignmentid.
                    assignment.InternalId = internalId;

                    return true;
                }
                else {
                    logger.LogMessage(LogSeverity.Error, "Could not add assignment " + assignment.AssignmentId + " to database");
                    return false;
                }
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Could not add assignment " + assignment.AssignmentId + " to database", ex);
                return false;
            }
        }

        public override bool PerformUpdate(Assignment assignment) {
            var contentValues = GetContentValues(assignment);
            try {
                // An InternalId above -1 selects the row by primary key. Otherwise the match is on
                // assignmentid, which the schema does not make unique, so several rows can change.
                // Success means at least one row was updated.
                string strWhere = assignment.InternalId > -1 ? "_id = " + assignment.InternalId : "assignmentid = " + assignment.AssignmentId;

                return database.Update("assignments", contentValues, strWhere, null) > 0;
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Could not update assignment " + assignment.AssignmentId + " in database", ex);

                return false;
            }
        }

        public override bool PerformDelete(List<int> assignmentIds) {
            bool bSucceeded = true;

            // An empty list returns true without touching the database.
            if (assignmentIds.Count > 0) {
                try {
                    // All deletes share one transaction, so an exception on any id rolls back the
                    // deletes before it.
                    database.BeginTransaction();

                    foreach (var assignmentId in assignmentIds) {
                        // The id is bound as a parameter; an id with no matching row is not an
                        // error.
                        database.Delete("assignments", "assignmentid = ?", new string[1] { assignmentId.ToString() });
                    }

                    // Only reached when every delete ran; without it EndTransaction rolls back.
                    database.SetTransactionSuccessful();
                }
                catch (Exception ex) {
                    logger.LogException(LogSeverity.Error, "Failed to delete batch of assignments", ex);

                    bSucceeded = false;
                }
                finally {
                    // Runs on success and failure alike, committing or rolling back and closing
                    // the transaction.
                    database.EndTransaction();
                }
            }

            return bSucceeded;
        }

        /// <summary>
        /// Column names must match the table built by DatabaseHelper. Dates are stored as DateTime
        /// ticks and booleans as 1 or 0.
        /// </summary>
        private ContentValues GetContentValues(Assignment assignment) {
            var contentValues = new ContentValues();
            contentValues.Put("assignmentid", assignment.AssignmentId);
            contentValues.Put("responsecode", assignment.ResponseCode);
            contentValues.Put("routename", assignment.RouteName);
            // A null or empty scenario name is left out, so on insert the column stays NULL and on
            // update the stored name is kept.
            if (!string.IsNullOrEmpty(assignment.ScenarioName)) {
                contentValues.Put("scenarioname", assignment.ScenarioName);
            }
            contentValues.Put("action", assignment.Action);
            contentValues.Put("note", assignment.Note);
            // The same holds for each date: a null date is skipped, so an update leaves that
            // column as it was.
            if (assignment.AssignedDate.HasValue) {
                contentValues.Put("assigned", assignment.AssignedDate.Value.Ticks);
            }
            if (assignment.AcceptedDate.HasValue) {
                contentValues.Put("accepted", assignment.AcceptedDate.Value.Ticks);
            }
            if (assignment.FinishedDate.HasValue) {
                contentValues.Put("finished", assignment.FinishedDate.Value.Ticks);
            }
            contentValues.Put("status", assignment.StatusValue);
            contentValues.Put("active", assignment.IsActive ? 1 : 0);
            contentValues.Put("simulation", assignment.IsSimulation ? 1 : 0);
            contentValues.Put("selfcallout", assignment.SelfCallout ? 1 : 0);
            contentValues.Put("maintenanceobjects", assignment.NumMaintenanceObjects);

            return contentValues;
        }

        /// <summary>
        /// Runs a SELECT whose column order fixes the indexes read below and maps only the first
        /// row. Returns null when there are no rows or the query throws.
        /// </summary>
        private Assignment GetFirstInQuery(string strWhere, string strOrderBy = null) {
            ICursor cursor = null;
            // strWhere is raw SQL, so callers must quote or escape any values themselves; trailing
            // spaces are trimmed.
            var strQuery = "SELECT assignmentid, responsecode, routename, scenarioname, action, note, assigned, accepted, finished, status, active, simulation, _id, selfcallout, maintenanceobjects FROM assignments WHERE " + strWhere.TrimEnd(' ');
            if (!string.IsNullOrEmpty(strOrderBy)) { 
                strQuery += " ORDER BY " + strOrderBy;
            }

            try {
                cursor = database.RawQuery(strQuery, null);
                if (cursor != null && cursor.MoveToFirst()) {
                    // Dates are always built from the stored ticks, so the returned assignment
                    // never has a null date.
                    return new Assignment {
                        AssignmentId = cursor.GetInt(0),
                        ResponseCode = cursor.GetString(1),
                        RouteName = cursor.GetString(2),
                        ScenarioName = cursor.GetString(3),
                        Action = cursor.GetString(4),
                        Note = cursor.GetString(5),
                        AssignedDate = new DateTime(cursor.GetLong(6)),
                        AcceptedDate = new DateTime(cursor.GetLong(7)),
                        FinishedDate = new DateTime(cursor.GetLong(8)),
                        StatusValue = cursor.GetInt(9),
                        IsActive = cursor.GetInt(10) == 1,
                        IsSimulation = cursor.GetInt(11) == 1,
                        InternalId = cursor.GetInt(12),
                        SelfCallout = cursor.GetInt(13) == 1,
                        NumMaintenanceObjects = cursor.GetInt(14)
                    };
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Errror performing query: " + strQuery, ex);
                return null;
            }
            finally {
                // Closing in finally releases the cursor on every path, including the returns
                // inside try.
                if (cursor != null) {
                    cursor.Close();
                    cursor.Dispose();
                }
            }
        }

        /// <summary>
        /// strOrderBy is inserted as a column name and sorted descending, with max as the LIMIT:
        /// ('finished', 5) gives ORDER BY finished desc limit 5. Only status 4 and 5 rows are
        /// included. Returns an empty list when nothing matches and null when the query fails.
        /// </summary>
        private List<Assignment> GetAllLatestInQuery(string strOrderBy, int max) {
            ICursor cursor = null;
            var strQuery = "SELECT assignmentid, responsecode, routename, scenarioname, action, note, assigned, accepted, finished, status, active, simulation, _id, selfcallout, maintenanceobjects FROM assignments WHERE status = " + (int)Assignment.AssignmentStatus.Finished + " OR status = " + (int)Assignment.AssignmentStatus.AbortedByServer + " ORDER BY " + strOrderBy + " desc limit " + max;
            var assignments = new List<Assignment>();

            try {
                cursor = database.RawQuery(strQuery, null);
                if (cursor != null && cursor.MoveToFirst()) {
                    // do/while because MoveToFirst has already placed the cursor on the first row.
                    do {
                        assignments.Add(new Assignment {
                            AssignmentId = cursor.GetInt(0),
                            ResponseCode = cursor.GetString(1),
                            RouteName = cursor.GetString(2),
                            ScenarioName = cursor.GetString(3),
                            Action = cursor.GetString(4),
                            Note = cursor.GetString(5),
                            AssignedDate = new DateTime(cursor.GetLong(6)),
                            AcceptedDate = new DateTime(cursor.GetLong(7)),
                            FinishedDate = new DateTime(cursor.GetLong(8)),
                            StatusValue = cursor.GetInt(9),
                            IsActive = cursor.GetInt(10) == 1,
                            IsSimulation = cursor.GetInt(11) == 1,
                            InternalId = cursor.GetInt(12),
                            SelfCallout = cursor.GetInt(13) == 1,
                            NumMaintenanceObjects = cursor.GetInt(14)
                        });
                    }
                    while (cursor.MoveToNext());
                }
                return assignments;
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Errror performing query: " + strQuery, ex);
                return null;
            }
            finally {
                if (cursor != null) {
                    cursor.Close();
                    cursor.Dispose();
                }
            }
        }

        /// <summary>
        /// Restricted to status 6 and ordered by _id ascending. A failed query gives an empty list,
        /// unlike GetAllLatestInQuery, so callers can iterate without a null check.
        /// </summary>
        private List<Assignment> GetAllQueuedInQuery() {
            ICursor cursor = null;
            var strQuery = "SELECT assignmentid, responsecode, routename, scenarioname, action, note, assigned, accepted, finished, status, active, simulation, _id, selfcallout, maintenanceobjects FROM assignments WHERE "
                           + "status = " + (int)Assignment.AssignmentStatus.AcceptedEnqueued + " ORDER BY _id";
            var assignments = new List<Assignment>();

            try {
                cursor = database.RawQuery(strQuery, null);
                if (cursor != null && cursor.MoveToFirst()) {
                    do {
                        assignments.Add(new Assignment {
                            AssignmentId = cursor.GetInt(0),
                            ResponseCode = cursor.GetString(1),
                            RouteName = cursor.GetString(2),
                            ScenarioName = cursor.GetString(3),
                            Action = cursor.GetString(4),
                            Note = cursor.GetString(5),
                            AssignedDate = new DateTime(cursor.GetLong(6)),
                            AcceptedDate = new DateTime(cursor.GetLong(7)),
                            FinishedDate = new DateTime(cursor.GetLong(8)),
                            StatusValue = cursor.GetInt(9),
                            IsActive = cursor.GetInt(10) == 1,
                            IsSimulation = cursor.GetInt(11) == 1,
                            InternalId = cursor.GetInt(12),
                            SelfCallout = cursor.GetInt(13) == 1,
                            NumMaintenanceObjects = cursor.GetInt(14)
                        });
                    }
                    while (cursor.MoveToNext());
                }
                return assignments;
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Errror performing query: " + strQuery, ex);
                return new List<Assignment>();
            }
            finally
            {
                if (cursor != null) {
                    cursor.Close();
                    cursor.Dispose();
                }
            }
        }
    }
}
