using System;

namespace CydeRix
{
    static class Utilities
    {
        /// <summary>
        /// Quotes s as an XPath string literal for the catalogue's predicates: in single quotes,
        /// in double quotes when s holds a single quote, and as a concat() of quoted pieces when
        /// it holds both, since XPath 1.0 literals have no escapes.
        /// </summary>
        public static String GetXpathString(String s)
        {
            if (!s.Contains("'"))
            {
                return "'" + s + "'";
            }

            if (!s.Contains("\""))
            {
                return "\"" + s + "\"";
            }

            return "concat('" + s.Replace("'", "', \"'\", '") + "')";
        }
    }
}
