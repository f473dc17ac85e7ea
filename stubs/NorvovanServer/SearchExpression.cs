// Part of the Norvovan server stand-in (see NorvovanServer.cs): the SearchExpression and OrderBy
// of the selector pages, in the forms the selectors build.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace NorvovanServer
{
	/// <summary>
	/// Conditions "[Field]=value" or "Field &lt;&gt; value" (also &lt;, &gt;, &lt;=, &gt;=), where a value is a
	/// number, 'text' or N'text' ('' for a quote), joined by AND and OR, with parentheses; also
	/// "Field LIKE N'%text_'".
	/// Numbers compare as numbers, text ignoring case. An empty expression matches every row.
	/// </summary>
	public class SearchExpression
	{
		private static readonly Regex token = new Regex(@"\G\s*(\(|\)|<>|<=|>=|=|<|>|N?'(?:[^']|'')*'|\[[^\]]*\]|[\w.\-]+)\s*");
		private readonly List<string> tokens = new List<string>();
		private int pos;

		public SearchExpression(string text)
		{
			int at = 0;
			for (Match m = token.Match(text ?? ""); m.Success; m = m.NextMatch())
			{
				tokens.Add(m.Groups[1].Value);
				at = m.Index + m.Length;
			}
			if (at < (text ?? "").Length)
			{
				throw new FormatException("Invalid SearchExpression at: " + text.Substring(at));
			}
		}

		public bool Matches(Row row)
		{
			if (tokens.Count == 0)
			{
				return true;
			}
			pos = 0;
			bool match = Or(row);
			if (pos != tokens.Count)
			{
				throw new FormatException("Invalid SearchExpression near: " + tokens[pos]);
			}
			return match;
		}

		/// <summary>The rows ordered by "[Field] ASC, [Other] DESC".</summary>
		public static IEnumerable<Row> Order(IEnumerable<Row> rows, string orderBy)
		{
			IOrderedEnumerable<Row> ordered = null;
			foreach (string key in (orderBy ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] words = key.Trim().Split(' ');
				string field = words[0].Trim('[', ']');
				var comparer = Comparer<string>.Create(Compare);
				bool descending = words.Last().Equals("DESC", StringComparison.OrdinalIgnoreCase);
				if (ordered == null)
				{
					ordered = descending ? rows.OrderByDescending(r => r.Get(field), comparer) : rows.OrderBy(r => r.Get(field), comparer);
				}
				else
				{
					ordered = descending ? ordered.ThenByDescending(r => r.Get(field), comparer) : ordered.ThenBy(r => r.Get(field), comparer);
				}
			}
			return ordered ?? rows;
		}

		private bool Or(Row row)
		{
			bool match = And(row);
			while (Next("OR"))
			{
				match = And(row) | match;
			}
			return match;
		}

		private bool And(Row row)
		{
			bool match = Condition(row);
			while (Next("AND"))
			{
				match = Condition(row) & match;
			}
			return match;
		}

		private bool Condition(Row row)
		{
			if (Next("("))
			{
				bool match = Or(row);
				if (!Next(")"))
				{
					throw new FormatException("Missing ) in SearchExpression");
				}
				return match;
			}
			if (pos + 3 > tokens.Count)
			{
				throw new FormatException("Incomplete SearchExpression");
			}
			string field = tokens[pos++].Trim('[', ']');
			string op = tokens[pos++];
			string value = tokens[pos++];
			if (value.EndsWith("'"))
			{
				int quote = value.IndexOf('\'');
				value = value.Substring(quote + 1, value.Length - quote - 2).Replace("''", "'");
			}
			int c = Compare(row.Get(field), value);
			switch (op.ToUpperInvariant())
			{
				case "=": return c == 0;
				case "<>": return c != 0;
				case "<": return c < 0;
				case ">": return c > 0;
				case "<=": return c <= 0;
				case ">=": return c >= 0;
				case "LIKE": return Regex.IsMatch(row.Get(field), "^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				default: throw new FormatException("Unknown operator " + op);
			}
		}

		private bool Next(string word)
		{
			if (pos < tokens.Count && tokens[pos].Equals(word, StringComparison.OrdinalIgnoreCase))
			{
				pos++;
				return true;
			}
			return false;
		}

		private static int Compare(string a, string b)
		{
			double x, y;
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				return x.CompareTo(y);
			}
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
