using System;

namespace MSSDUtils
{
    /// <summary>
    /// Text helpers for the SQL Server scripts.
    /// </summary>
    public static class cStrings
    {
        /// <summary>
        /// Stands between the statements of a script: the T-SQL batch separator GO on a line of
        /// its own, so that a script runs as it stands in SQL Server's tools.
        /// </summary>
        public static readonly string sMSSSEP = Environment.NewLine + "GO" + Environment.NewLine;

        /// <summary>
        /// Returns the text as a T-SQL string literal: in single quotes, each quote inside doubled.
        /// </summary>
        public static string sysQuotedStr(string sText)
        {
            return "'" + sText.Replace("'", "''") + "'";
        }
    }
}
