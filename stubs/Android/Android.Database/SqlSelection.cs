// Stands in for Android: SQLite's evaluation of a query's WHERE clause and ORDER BY over provider rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Android.Database
{
    internal sealed class SqlSelection
    {
        static readonly Regex token = new Regex(@"\s*('(?:[^']|'')*'|-?\d+(?:\.\d+)?|[A-Za-z_][A-Za-z0-9_.]*|<=|>=|<>|!=|==|[=<>()?,])", RegexOptions.Compiled);
        readonly List<string> tokens = new List<string>();
        readonly string[] args;
        int pos, argIndex;
        Func<string, object> column;

        SqlSelection(string where, string[] args)
        {
            this.args = args ?? new string[0];
            int i = 0;
            while (i < where.Length)
            {
                if (char.IsWhiteSpace(where[i])) { i++; continue; }
                Match m = token.Match(where, i);
                if (!m.Success || m.Index != i) throw new SQLException("near \"" + where.Substring(i) + "\": syntax error");
                tokens.Add(m.Groups[1].Value);
                i += m.Length;
            }
        }

        // The rows for which the selection holds (all rows when it is empty).
        internal static IEnumerable<Dictionary<string, object>> Where(IEnumerable<Dictionary<string, object>> rows, string where, string[] args)
        {
            if (string.IsNullOrWhiteSpace(where)) return rows;
            // The selection is parsed again for each row, so with no rows a malformed selection or
            // an unknown column raises nothing, whereas SQLite rejects it when the statement is
            // prepared; surplus bind arguments are ignored here, whereas Android throws.
            return rows.Where(r => new SqlSelection(where, args).Matches(r)).ToList();
        }

        // "col [ASC|DESC], ..." as SQLite orders.
        internal static IEnumerable<Dictionary<string, object>> OrderBy(IEnumerable<Dictionary<string, object>> rows, string sortOrder)
        {
            if (string.IsNullOrWhiteSpace(sortOrder)) return rows;
            IOrderedEnumerable<Dictionary<string, object>> sorted = null;
            foreach (string term in sortOrder.Split(','))
            {
                string[] parts = term.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool desc = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<Dictionary<string, object>, object> key = r => r.TryGetValue(parts[0], out object v) ? v : throw new SQLException("no such column: " + parts[0]);
                var cmp = Comparer<object>.Create(Compare);
                sorted = sorted == null ? (desc ? rows.OrderByDescending(key, cmp) : rows.OrderBy(key, cmp)) : (desc ? sorted.ThenByDescending(key, cmp) : sorted.ThenBy(key, cmp));
            }
            return sorted;
        }

        bool Matches(Dictionary<string, object> row)
        {
            column = name => row.TryGetValue(name, out object v) ? v : throw new SQLException("no such column: " + name);
            object result = Or();
            if (pos != tokens.Count) throw new SQLException("near \"" + tokens[pos] + "\": syntax error");
            return Truth(result);
        }

        string Peek => pos < tokens.Count ? tokens[pos] : null;
        bool Accept(string t) { if (Peek != null && Peek.Equals(t, StringComparison.OrdinalIgnoreCase)) { pos++; return true; } return false; }
        void Expect(string t) { if (!Accept(t)) throw new SQLException("near \"" + Peek + "\": syntax error"); }

        /// <summary>
        /// A NULL operand counts as false in AND, OR and NOT, so NOT (x = NULL) holds here, whereas
        /// SQLite's three-valued logic yields NULL and drops the row.
        /// </summary>
        object Or() { object l = And(); while (Accept("or")) { object r = And(); l = Truth(l) || Truth(r); } return l; }
        object And() { object l = Not(); while (Accept("and")) { object r = Not(); l = Truth(l) && Truth(r); } return l; }
        object Not() => Accept("not") ? !Truth(Not()) : Comparison();

        object Comparison()
        {
            object l = Primary();
            if (Accept("is"))
            {
                bool not = Accept("not");
                Expect("null");
                return (l == null) != not;
            }
            bool notLike = Accept("not");
            if (Accept("like"))
            {
                object p = Primary();
                if (l == null || p == null) return null;
                return Like(Convert.ToString(l, CultureInfo.InvariantCulture), Convert.ToString(p, CultureInfo.InvariantCulture)) != notLike;
            }
            if (notLike) throw new SQLException("near \"not\": syntax error");
            string op = Peek;
            if (op is "=" or "==" or "!=" or "<>" or "<" or "<=" or ">" or ">=")
            {
                pos++;
                object r = Primary();
                if (l == null || r == null) return null;
                int c = Compare(l, r);
                return op switch { "=" or "==" => c == 0, "!=" or "<>" => c != 0, "<" => c < 0, "<=" => c <= 0, ">" => c > 0, _ => c >= 0 };
            }
            return l;
        }

        object Primary()
        {
            string t = Peek ?? throw new SQLException("incomplete input");
            pos++;
            if (t == "(") { object v = Or(); Expect(")"); return v; }
            if (t == "?") return argIndex < args.Length ? args[argIndex++] : throw new Java.Lang.IllegalArgumentException("Too few bind arguments");
            if (t[0] == '\'') return t.Substring(1, t.Length - 2).Replace("''", "'");
            if (char.IsDigit(t[0]) || t[0] == '-') return double.Parse(t, CultureInfo.InvariantCulture);
            if (t.Equals("null", StringComparison.OrdinalIgnoreCase)) return null;
            return column(t);
        }

        /// <summary>
        /// Text must parse as a number in full, whereas SQLite reads its numeric prefix, so '12abc'
        /// is true there and false here.
        /// </summary>
        static bool Truth(object v) => v switch { null => false, bool b => b, string s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d != 0, _ => Convert.ToDouble(v) != 0 };

        static bool IsNumber(object v, out double d)
        {
            d = 0;
            if (v is string || v == null) return false;
            d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
            return true;
        }

        // SQLite: numbers sort before text; a number compared with numeric text compares as numbers (column affinity).
        static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            bool an = IsNumber(a, out double x), bn = IsNumber(b, out double y);
            // Any text compared with a number is tried as a number, even a quoted literal, so '5'
            // = 5 holds here but not in SQLite.
            if (an && !bn && double.TryParse((string)b, NumberStyles.Float, CultureInfo.InvariantCulture, out y)) bn = true;
            if (bn && !an && double.TryParse((string)a, NumberStyles.Float, CultureInfo.InvariantCulture, out x)) an = true;
            if (an && bn) return x.CompareTo(y);
            if (an != bn) return an ? -1 : 1;
            return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
        }

        // SQLite LIKE: % any run, _ one character, ASCII case-insensitive.
        static bool Like(string value, string pattern)
        {
            var re = new StringBuilder("^");
            foreach (char ch in pattern) re.Append(ch == '%' ? ".*" : ch == '_' ? "." : Regex.Escape(ch.ToString()));
            return Regex.IsMatch(value, re.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }
    }

    public class SQLException : Java.Lang.RuntimeException
    {
        public SQLException(string message) : base(message) { }
    }
}
