/*
 * Creates and migrates the SQLite file that both Android repositories use. A fresh install builds
 * the early assignments table and then runs the same step-by-step Upgrade that existing installs
 * run, so both end at the same schema. Upgrades from before version 5 drop and rebuild the
 * assignments table. Later versions apply only the missing steps, inside one transaction.
 */
namespace PelmeRia.Data {
    using System;
    using Android.Content;
    using Android.Database.Sqlite;
    using CytaRix.Logging;

    public class DatabaseHelper : SQLiteOpenHelper {
        private static string DATABASE_NAME = "bm_assignment.db";
        /// <summary>
        /// Must equal the last step in Upgrade, which checks it and throws otherwise.
        /// </summary>
        private static int DATABASE_VERSION = 9;
        private ILogger logger;

        public DatabaseHelper(Context context, ILogger logger) : base(context, DATABASE_NAME, null, DATABASE_VERSION) {
            this.logger = logger;
        }

        public override void OnCreate(SQLiteDatabase db) {
            db.ExecSQL("CREATE TABLE assignments (" +
                        @"_id INTEGER PRIMARY KEY,
                            assignmentid INTEGER,
                            responsecode TEXT,
                            routename TEXT,
                            action TEXT,
                            note TEXT,
                            assigned INTEGER,
                            accepted INTEGER,
                            finished INTEGER,
                            status INTEGER,
                            active INTEGER,
                            simulation INTEGER
                        );");

            // Treating the new table as version 5 adds vehicles, scenarioname, selfcallout and
            // maintenanceobjects in one pass.
            Upgrade(db, 5);
        }

        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion) {
            logger.LogMessage(LogSeverity.Info, "Upgrading database from version " + oldVersion + " to " + newVersion + ", which will destroy all old data");

            if (oldVersion < 5) {
                // Stored assignments are lost on this path.
                db.ExecSQL("DROP TABLE IF EXISTS assignments");
                
                OnCreate(db);
            }
            else {
                Upgrade(db, oldVersion);
            }
        }

        private void Upgrade(SQLiteDatabase db, int oldVersion) {
            db.BeginTransaction();
            var finalVersion = oldVersion;
            try {
                // Each step runs when the old version is below its number, so starting from 7 runs
                // the steps for 8 and 9 and leaves finalVersion at 9.
                if (oldVersion < 6) {
                    db.ExecSQL("CREATE TABLE vehicles (" +
                        @"regNr TEXT PRIMARY KEY NOT NULL,
                        id INTEGER,
                        name TEXT,
                        number TEXT);");
                    finalVersion = 6;
                }
                if (oldVersion < 7) {
                    db.ExecSQL("ALTER TABLE assignments ADD COLUMN scenarioname TEXT;");
                    finalVersion = 7;
                }
                if (oldVersion < 8) {
                    db.ExecSQL("ALTER TABLE assignments ADD COLUMN selfcallout INTEGER NOT NULL DEFAULT 0;");
                    finalVersion = 8;
                }
                if (oldVersion < 9) {
                    db.ExecSQL("ALTER TABLE assignments ADD COLUMN maintenanceobjects INTEGER NOT NULL DEFAULT 0;");
                    finalVersion = 9;
                }

                // Catches a step added without raising DATABASE_VERSION, or the reverse.
                if (finalVersion != DATABASE_VERSION) {
                    throw new Exception("Internal error. Database version constant doesn't match database updates in the code.");
                }

                db.SetTransactionSuccessful();
            }
            catch (Exception ex) {
                // finalVersion holds the last step that ran before the error, so a failure in step
                // 8 when starting from 7 reports version 8. SetTransactionSuccessful was never
                // reached, so EndTransaction rolls every step back.
                throw new Exception(string.Format("Failed to update database to version {0}", finalVersion + 1), ex);
            }
            finally {
                db.EndTransaction();
            }
        }
    }
}
