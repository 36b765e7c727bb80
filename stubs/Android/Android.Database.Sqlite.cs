// Stand-in for the Android platform's SQLite API (Android.Database.ICursor, Android.Database.Sqlite.SQLiteOpenHelper,
// SQLiteDatabase, Android.Content.ContentValues). Every call hands on to Mono.Data.Sqlite (Debian's libsqlite3 below it);
// databases live as files in the device folder's "databases" directory, beside the files dir, as on a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;

namespace Android.Database
{
	public partial interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		void Close();
		int GetColumnIndex(string columnName);
		int GetInt(int columnIndex);
		long GetLong(int columnIndex);
		string GetString(int columnIndex);
		bool MoveToFirst();
		bool MoveToNext();
	}
}

namespace Android.Database.Sqlite
{
	using Android.Content;
	using Android.Database;

	/// <summary>Rows of a query, read whole when the query runs (as a CursorWindow would hold them).</summary>
	internal sealed class SQLiteCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows;
		int position = -1;
		bool closed;

		internal SQLiteCursor(string[] columns, List<object[]> rows)
		{
			this.columns = columns;
			this.rows = rows;
		}

		public int Count { get { return rows.Count; } }

		public void Close() { closed = true; }

		public int GetColumnIndex(string columnName)
		{
			// Unlike Android, whose cursors drop a table prefix such as "t.id" before matching, a
			// prefixed name here gives -1 unless a column has that exact name.
			return Array.FindIndex(columns, c => string.Equals(c, columnName, StringComparison.OrdinalIgnoreCase));
		}

		object Value(int columnIndex)
		{
			if (closed)
				throw new InvalidOperationException("Cursor is closed");
			if (position < 0 || position >= rows.Count)
				throw new IndexOutOfRangeException("Index " + position + " requested, with a size of " + rows.Count);
			object value = rows[position][columnIndex];
			return value is DBNull ? null : value;
		}

		// SQLite's own conversions: NULL reads as 0, text as its leading number.
		public long GetLong(int columnIndex)
		{
			object value = Value(columnIndex);
			if (value == null)
				return 0;
			// Text that is not wholly a number reads as 0 here ("12abc" gives 0), while Android's
			// CursorWindow reads its leading digits ("12abc" gives 12).
			if (value is string s) {
				double d;
				return double.TryParse(s.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (long)d : 0;
			}
			// Android throws a SQLiteException when a BLOB is read as a number; this stub returns
			// 0.
			if (value is byte[])
				return 0;
			return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public int GetInt(int columnIndex) { return unchecked((int)GetLong(columnIndex)); }

		public string GetString(int columnIndex)
		{
			object value = Value(columnIndex);
			if (value == null)
				return null;
			// Android throws a SQLiteException when a BLOB is read as a string; this stub decodes
			// the bytes as UTF-8.
			if (value is byte[] bytes)
				return System.Text.Encoding.UTF8.GetString(bytes);
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public bool MoveToFirst() { return MoveTo(0); }

		public bool MoveToNext() { return MoveTo(position + 1); }

		bool MoveTo(int newPosition)
		{
			if (newPosition >= rows.Count) {
				position = rows.Count;
				return false;
			}
			position = newPosition;
			return newPosition >= 0;
		}
	}

	public partial class SQLiteDatabase : Java.Lang.Object
	{
		public partial interface ICursorFactory { }

		readonly SqliteConnection connection;
		/// <summary>Held by a thread for the whole of its transaction, as Android's primary connection is.</summary>
		readonly object gate = new object();
		SqliteTransaction transaction;
		readonly Stack<bool> levels = new Stack<bool>();
		bool anyLevelFailed;

		internal SQLiteDatabase(string path)
		{
			connection = new SqliteConnection("Data Source=" + path + ";Version=3");
			connection.Open();
		}

		internal string Path { get; private set; }

		internal static SQLiteDatabase Open(string path)
		{
			return new SQLiteDatabase(path) { Path = path };
		}

		internal int Version
		{
			get { return (int)(long)Scalar("PRAGMA user_version", null); }
			set { Run("PRAGMA user_version = " + value, null); }
		}

		SqliteCommand Command(string sql, object[] args)
		{
			var command = connection.CreateCommand();
			command.CommandText = sql;
			if (transaction != null)
				command.Transaction = transaction;
			if (args != null) {
				foreach (object arg in args)
					command.Parameters.Add(new SqliteParameter { Value = arg ?? DBNull.Value });
			}
			return command;
		}

		int Run(string sql, object[] args)
		{
			lock (gate) {
				using (var command = Command(sql, args))
					return command.ExecuteNonQuery();
			}
		}

		object Scalar(string sql, object[] args)
		{
			lock (gate) {
				using (var command = Command(sql, args))
					return command.ExecuteScalar();
			}
		}

		public void ExecSQL(string sql)
		{
			Run(sql, null);
		}

		public ICursor RawQuery(string sql, string[] selectionArgs)
		{
			lock (gate) {
				using (var command = Command(sql, selectionArgs))
				using (var reader = command.ExecuteReader()) {
					var columns = new string[reader.FieldCount];
					for (int i = 0; i < columns.Length; i++)
						columns[i] = reader.GetName(i);
					var rows = new List<object[]>();
					while (reader.Read()) {
						var row = new object[columns.Length];
						reader.GetValues(row);
						rows.Add(row);
					}
					return new SQLiteCursor(columns, rows);
				}
			}
		}

		/// <summary>Returns the new row id, or -1 when the row could not be inserted (the error is logged, not thrown).</summary>
		public long Insert(string table, string nullColumnHack, ContentValues values)
		{
			try {
				string sql;
				object[] args;
				if (values == null || values.Size == 0) {
					sql = "INSERT INTO " + table + " (" + nullColumnHack + ") VALUES (NULL)";
					args = null;
				}
				else {
					sql = "INSERT INTO " + table + " (" + string.Join(",", values.Keys) + ") VALUES (" + string.Join(",", Array.ConvertAll(values.Keys, k => "?")) + ")";
					args = values.Values;
				}
				lock (gate) {
					Run(sql, args);
					return (long)Scalar("SELECT last_insert_rowid()", null);
				}
			}
			catch (SqliteException ex) {
				StandIn.Device.Log('E', "SQLiteDatabase", "Error inserting " + values + ": " + ex.Message);
				return -1;
			}
		}

		public int Update(string table, ContentValues values, string whereClause, string[] whereArgs)
		{
			if (values == null || values.Size == 0)
				throw new ArgumentException("Empty values");
			var args = new List<object>(values.Values);
			if (whereArgs != null)
				args.AddRange(whereArgs);
			string sql = "UPDATE " + table + " SET " + string.Join(",", Array.ConvertAll(values.Keys, k => k + "=?"))
				+ (string.IsNullOrEmpty(whereClause) ? "" : " WHERE " + whereClause);
			return Run(sql, args.ToArray());
		}

		public int Delete(string table, string whereClause, string[] whereArgs)
		{
			return Run("DELETE FROM " + table + (string.IsNullOrEmpty(whereClause) ? "" : " WHERE " + whereClause), whereArgs);
		}

		/// <summary>
		/// Transactions nest; the whole is committed at the outermost EndTransaction only if every level was marked
		/// successful. The calling thread holds the database until then.
		/// </summary>
		public void BeginTransaction()
		{
			Monitor.Enter(gate);
			if (levels.Count == 0) {
				transaction = connection.BeginTransaction();
				anyLevelFailed = false;
			}
			levels.Push(false);
		}

		public void SetTransactionSuccessful()
		{
			// Marking the same level successful twice is accepted here, while Android throws
			// IllegalStateException on the second call.
			lock (gate) {
				if (levels.Count == 0)
					throw new InvalidOperationException("no transaction pending");
				levels.Pop();
				levels.Push(true);
			}
		}

		public void EndTransaction()
		{
			if (levels.Count == 0 || !Monitor.IsEntered(gate))
				throw new InvalidOperationException("no transaction pending");
			try {
				if (!levels.Pop())
					anyLevelFailed = true;
				if (levels.Count == 0) {
					var finished = transaction;
					transaction = null;
					if (anyLevelFailed)
						finished.Rollback();
					else
						finished.Commit();
					finished.Dispose();
				}
			}
			finally {
				Monitor.Exit(gate);
			}
		}
	}

	public abstract partial class SQLiteOpenHelper : Java.Lang.Object
	{
		readonly Context context;
		readonly string name;
		readonly int version;
		SQLiteDatabase database;

		protected SQLiteOpenHelper(Context context, string name, SQLiteDatabase.ICursorFactory factory, int version)
		{
			this.context = context;
			this.name = name;
			this.version = version;
		}

		public abstract void OnCreate(SQLiteDatabase db);

		public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);

		/// <summary>
		/// Opens (creating if need be) the database file and brings it to this helper's version: OnCreate for a new
		/// file, OnUpgrade for an older one, inside one transaction.
		/// </summary>
		public virtual SQLiteDatabase WritableDatabase
		{
			get {
				lock (this) {
					if (database != null)
						return database;
					// A null name throws here, while Android opens an in-memory database for it.
					string directory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(context.FilesDir.AbsolutePath.TrimEnd('/')), "databases");
					Directory.CreateDirectory(directory);
					var db = SQLiteDatabase.Open(System.IO.Path.Combine(directory, name));
					int current = db.Version;
					if (current != version) {
						// Android sends a downgrade to an overridable OnDowngrade, which throws
						// SQLiteException by default; this stub has no such hook and always throws
						// InvalidOperationException.
						if (current > version)
							throw new InvalidOperationException("Can't downgrade database from version " + current + " to " + version);
						db.BeginTransaction();
						try {
							if (current == 0)
								OnCreate(db);
							else
								OnUpgrade(db, current, version);
							db.Version = version;
							db.SetTransactionSuccessful();
						}
						finally {
							db.EndTransaction();
						}
					}
					database = db;
					return db;
				}
			}
		}
	}
}

namespace Android.Content
{
	public partial class ContentValues : Java.Lang.Object
	{
		/// <summary>
		/// Keys keep the order of their first Put here, while Android's ContentValues is a HashMap
		/// with no set order, so the column order in Insert and Update and the text of ToString can
		/// differ.
		/// </summary>
		readonly List<string> keys = new List<string>();
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		void Set(string key, object value)
		{
			if (!values.ContainsKey(key))
				keys.Add(key);
			values[key] = value;
		}

		public void Put(string key, int value) { Set(key, value); }

		public void Put(string key, long value) { Set(key, value); }

		public void Put(string key, string value) { Set(key, value); }

		internal int Size { get { return keys.Count; } }

		internal string[] Keys { get { return keys.ToArray(); } }

		internal object[] Values { get { return keys.ConvertAll(k => values[k]).ToArray(); } }

		public override string ToString()
		{
			return string.Join(" ", keys.ConvertAll(k => k + "=" + values[k]));
		}
	}
}
