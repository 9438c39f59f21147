// Stands in for Android: android.database.Cursor and MatrixCursor (rows held in memory).
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int GetColumnIndex(string columnName);
        bool MoveToFirst();
        bool MoveToNext();
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new List<object[]>();

        public MatrixCursor(string[] columnNames) { columns = columnNames; }

        public int Count => rows.Count;
        public int Position { get; private set; } = -1;
        public bool IsClosed { get; private set; }

        public void AddRow(object[] columnValues)
        {
            if (columnValues.Length != columns.Length) throw new ArgumentException("columnNames.length = " + columns.Length + ", columnValues.length = " + columnValues.Length);
            rows.Add(columnValues);
        }

        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        public bool MoveToPosition(int position)
        {
            Position = Math.Max(-1, Math.Min(position, rows.Count));
            return Position >= 0 && Position < rows.Count;
        }

        public bool MoveToFirst() => MoveToPosition(0);
        public bool MoveToNext() => MoveToPosition(Position + 1);

        object Get(int column)
        {
            if (IsClosed) throw new Java.Lang.IllegalStateException("Cursor is closed");
            if (Position < 0 || Position >= rows.Count) throw new CursorIndexOutOfBoundsException("Index " + Position + " requested, with a size of " + rows.Count);
            if (column < 0 || column >= columns.Length) throw new CursorIndexOutOfBoundsException("Requested column: " + column + ", # of columns: " + columns.Length);
            return rows[Position][column];
        }

        public string GetString(int columnIndex) => Get(columnIndex)?.ToString();
        /// <summary>
        /// A double is rounded to the nearest integer by Convert.ToInt64, with ties going to even,
        /// whereas Android's getLong truncates the fraction.
        /// </summary>
        public long GetLong(int columnIndex) => Get(columnIndex) is object v ? Convert.ToInt64(v) : 0;

        public void Close() => IsClosed = true;
        protected override void Dispose(bool disposing) => Close();
    }

    public class CursorIndexOutOfBoundsException : Java.Lang.RuntimeException
    {
        public CursorIndexOutOfBoundsException(string message) : base(message) { }
    }

    public static class DatabaseUtils
    {
        public static string SqlEscapeString(string value) => "'" + value.Replace("'", "''") + "'";
    }
}
