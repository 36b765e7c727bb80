/*
 * Keeps Vehicle records in the SQLite vehicles table, keyed by registration number. Reads go
 * through GetVehiclesInQuery, which builds a SELECT of four columns and maps each row with
 * VehicleFromCursor. Writes build their column values with GetContentValues. Values are passed as
 * bound parameters rather than spliced into the SQL, and errors are logged and reported as null or
 * false.
 */
namespace PelmeRia.Data {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using Android.Database;
    using Android.Database.Sqlite;
    using CytaRix.Logging;

    public class AndroidVehicleRepository : VehicleRepository {
        private SQLiteDatabase database;
        private ILogger logger;

        public AndroidVehicleRepository(SQLiteDatabase database, ILogger logger) {
            this.database = database;
            this.logger = logger;
        }

        public override Vehicle GetVehicleByRegNr(string regNr) {
            // FirstOrDefault yields null when no vehicle has this registration number.
            return GetVehiclesInQuery("regNr = ?", new string[] { regNr }).FirstOrDefault();
        }

        public override List<Vehicle> GetAllVehicles() {
            // An empty filter skips the WHERE clause, so every row is returned.
            return GetVehiclesInQuery(string.Empty, new string[0]);
        }

        public override bool DoAddVehicle(Vehicle vehicle) {
            try {
                var contentValues = GetContentValues(vehicle);

                // Insert returns -1 instead of throwing when the row cannot be written, for
                // example a second vehicle with the same regNr, which is the primary key.
                var id = database.Insert("vehicles", null, contentValues);

                if (id >= 0) {
                    return true;
                }
                else {
                    logger.LogMessage(LogSeverity.Error, "Could not add vehicle " + vehicle.RegNr + " to database");
                    return false;
                }
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Could not add vehicle " + vehicle.RegNr + " to database", ex);
                return false;
            }
        }

        /// <summary>
        /// Column names must match the vehicles table created by DatabaseHelper.
        /// </summary>
        private ContentValues GetContentValues(Vehicle vehicle) {
            var contentValues = new ContentValues();
            contentValues.Put("regNr", vehicle.RegNr);
            contentValues.Put("id", vehicle.Id);
            contentValues.Put("name", vehicle.Name);
            contentValues.Put("number", vehicle.Number);

            return contentValues;
        }

        /// <summary>
        /// strWhere may use ? placeholders, which are filled from selectionArgs in order. An iTake
        /// above 0 adds a LIMIT. Returns an empty list when no rows match and null when the query
        /// throws.
        /// </summary>
        private List<Vehicle> GetVehiclesInQuery(string strWhere, string[] selectionArgs, string strOrderBy = null, int iTake = -1) {
            ICursor cursor = null;
            var strQuery = "SELECT regNr, id, name, number FROM vehicles";
            if (!string.IsNullOrEmpty(strWhere)) {
                strQuery += " WHERE " + strWhere.TrimEnd(' ');
            }
            if (iTake > 0) {
                strQuery += " LIMIT " + iTake;
            }
            if (!string.IsNullOrEmpty(strOrderBy)) {
                strQuery += " ORDER BY " + strOrderBy;
            }

            try {
                cursor = database.RawQuery(strQuery, selectionArgs);

                var vehicles = new List<Vehicle>();

                if (cursor != null && cursor.MoveToFirst()) {
                    do {
                        // do/while because MoveToFirst already sits on the first row.
                        vehicles.Add(VehicleFromCursor(cursor));
                    }
                    while (cursor.MoveToNext());
                }

                cursor.Close();

                return vehicles;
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
        /// Indexes follow the SELECT order: regNr, id, name, number.
        /// </summary>
        private Vehicle VehicleFromCursor(ICursor cursor) {
            return new Vehicle {
                RegNr = cursor.GetString(0),
                Id = cursor.GetInt(1),
                Name = cursor.GetString(2),
                Number = cursor.GetString(3)
            };
        }

        /// <summary>
        /// Counts the matching rows. False is also returned when the lookup fails, so false does
        /// not prove the vehicle is absent.
        /// </summary>
        public override bool VehicleExists(string regNr) {
            ICursor cursor = null;

            try {
                cursor = database.RawQuery("SELECT * FROM vehicles WHERE regNr = ?", new string[] { regNr });
                var existsInDb = cursor.Count > 0;
                cursor.Close();

                return existsInDb;
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Errror looking up Vehicle by reg nr: " + regNr, ex);
                return false;
            }
            finally {
                if (cursor != null) {
                    cursor.Close();
                    cursor.Dispose();
                }
            }
        }

        public override bool UpdateVehicle(Vehicle vehicle) {
            try {
                var contentValues = GetContentValues(vehicle);

                // The row is found by regNr, and regNr is written again with the same value, so
                // the key itself cannot change here. No matching row returns false.
                if (database.Update("vehicles", contentValues, "regNr = ?", new string[] { vehicle.RegNr }) > 0) {
                    return true;
                }
                else {
                    logger.LogMessage(LogSeverity.Error, "Could not update vehicle " + vehicle.RegNr + " in database");
                    return false;
                }
            }
            catch (Exception) {
                logger.LogMessage(LogSeverity.Error, "Could not update vehicle " + vehicle.RegNr + " in database");
                return false;
            }
        }

        /// <summary>
        /// Deleting a regNr that is not stored still returns true. The result is false only when
        /// the delete throws, and then the transaction is rolled back.
        /// </summary>
        public override bool DeleteVehicle(string regNr) {
            bool bSucceeded = true;

            try {
                database.BeginTransaction();

                database.Delete("vehicles", "regNr = ?", new string[] { regNr });

                database.SetTransactionSuccessful();
            }
            catch (Exception ex) {
                logger.LogException(LogSeverity.Error, "Failed to delete vehicle", ex);

                bSucceeded = false;
            }
            finally {
                database.EndTransaction();
            }

            return bSucceeded;
        }
    }
}
