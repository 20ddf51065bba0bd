// Stand-in for the WQL query engine of WMI: parses the data queries the product sends,
// "SELECT * | a, b FROM Class [WHERE p = 'x' [AND q = true ...]]", and filters instances with them.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal class Wql
    {
        private static readonly Regex SelectPattern = new Regex(
            @"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// In this stub a condition is one property compared with =, &lt;&gt; or != to a single
        /// literal, and conditions join only with AND, while WMI's WQL also accepts OR, NOT,
        /// parentheses, &lt;, &gt;, LIKE and IS NULL.
        /// </summary>
        private static readonly Regex ConditionPattern = new Regex(
            @"^\s*(?<name>\w+)\s*(?<op>=|<>|!=)\s*(?<value>'(?:[^'\\]|\\.)*'|""(?:[^""\\]|\\.)*""|[^\s'""]+)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private class Condition
        {
            public string Name;
            public bool Equal;
            public object Literal;
        }

        private readonly List<Condition> _conditions = new List<Condition>();

        /// <summary>The class named after FROM.</summary>
        public string ClassName { get; private set; }

        /// <summary>The selected property names, or null for "*".</summary>
        public HashSet<string> Selected { get; private set; }

        public Wql(string query)
        {
            Match m = SelectPattern.Match(query ?? string.Empty);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query: " + query);
            }

            ClassName = m.Groups["class"].Value;

            string props = m.Groups["props"].Value.Trim();
            if (props != "*")
            {
                Selected = new HashSet<string>(props.Split(',').Select(p => p.Trim()), StringComparer.OrdinalIgnoreCase);
                if (Selected.Any(p => !Regex.IsMatch(p, @"^\w+$")))
                {
                    throw new ManagementException("Invalid query: " + query);
                }
            }

            if (m.Groups["where"].Success)
            {
                foreach (string part in Regex.Split(m.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match c = ConditionPattern.Match(part);
                    if (!c.Success)
                    {
                        throw new ManagementException("Invalid query: " + query);
                    }
                    _conditions.Add(new Condition
                    {
                        Name = c.Groups["name"].Value,
                        Equal = c.Groups["op"].Value == "=",
                        Literal = ParseLiteral(c.Groups["value"].Value),
                    });
                }
            }
        }

        private static object ParseLiteral(string text)
        {
            if (text.Length >= 2 && (text[0] == '\'' || text[0] == '"'))
            {
                // WQL strings escape the backslash as "\\".
                return Regex.Replace(text.Substring(1, text.Length - 2), @"\\(.)", "$1");
            }
            bool b;
            if (bool.TryParse(text, out b))
            {
                return b;
            }
            return text;
        }

        /// <summary>True when the instance's properties meet every condition of the WHERE clause.</summary>
        public bool Matches(Dictionary<string, object> properties)
        {
            foreach (Condition c in _conditions)
            {
                object value;
                properties.TryGetValue(c.Name, out value);
                bool same;
                if (value == null)
                {
                    same = c.Literal is string && string.Equals((string)c.Literal, "null", StringComparison.OrdinalIgnoreCase);
                }
                else if (c.Literal is bool)
                {
                    same = value is bool && (bool)value == (bool)c.Literal;
                }
                else
                {
                    // This stub compares values as invariant text, ignoring case, so a number
                    // literal matches only when written exactly as the value prints (05 does not
                    // match 5), while WMI compares numbers by value.
                    same = string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), (string)c.Literal, StringComparison.OrdinalIgnoreCase);
                }
                if (same != c.Equal)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
