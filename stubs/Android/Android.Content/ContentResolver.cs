// Stands in for Android: android.content.ContentResolver over the device's providers (MediaStore files, contacts' e-mails).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Database;
using Android.OS;
using Android.Provider;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        public const string QueryArgSqlSelection = "android:query-arg-sql-selection";
        public const string QueryArgSqlSelectionArgs = "android:query-arg-sql-selection-args";
        public const string QueryArgSortColumns = "android:query-arg-sort-columns";
        public const string QueryArgSortDirection = "android:query-arg-sort-direction";
        public const string QueryArgLimit = "android:query-arg-limit";

        internal static readonly ContentResolver Instance = new ContentResolver();

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Query(uri, projection, selection, selectionArgs, sortOrder, -1);

        public ICursor Query(Android.Net.Uri uri, string[] projection, Bundle queryArgs, CancellationSignal cancellationSignal)
        {
            // Cancellation is checked only once, before the query starts; Android can also cancel
            // a query that is already running.
            cancellationSignal?.ThrowIfCanceled();
            queryArgs ??= new Bundle();
            string[] sortColumns = queryArgs.GetStringArray(QueryArgSortColumns);
            string sort = sortColumns == null ? null : string.Join(",", sortColumns.Select(c => c + (queryArgs.GetInt(QueryArgSortDirection) == 1 ? " DESC" : " ASC")));
            int limit = queryArgs.ContainsKey(QueryArgLimit) ? queryArgs.GetInt(QueryArgLimit) : -1;
            return Query(uri, projection, queryArgs.GetString(QueryArgSqlSelection), queryArgs.GetStringArray(QueryArgSqlSelectionArgs), sort, limit);
        }

        ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder, int limit)
        {
            string[] columns;
            IEnumerable<Dictionary<string, object>> rows;
            string u = uri.ToString();
            // An unknown URI throws here, whereas Android's query returns null when no provider
            // serves the URI.
            if (u == MediaStore.Files.GetContentUri("external").ToString()) (columns, rows) = MediaStore.Files.Rows();
            else if (u == ContactsContract.CommonDataKinds.Email.ContentUri.ToString()) (columns, rows) = ContactsContract.CommonDataKinds.Email.Rows();
            else throw new Java.Lang.IllegalArgumentException("Unknown URI " + uri);
            projection ??= columns;
            foreach (string c in projection)
                if (!columns.Contains(c)) throw new Java.Lang.IllegalArgumentException("Invalid column " + c);
            rows = SqlSelection.OrderBy(SqlSelection.Where(rows, selection, selectionArgs), sortOrder);
            if (limit >= 0) rows = rows.Take(limit);
            var cursor = new MatrixCursor(projection);
            foreach (var row in rows) cursor.AddRow(projection.Select(c => row[c]).ToArray());
            return cursor;
        }
    }
}
