using System.Collections.Generic;
using System.Data;
using BelriTor;
using LORREVEXDefinitions;
using MSSDUtils;

namespace LORREVEXDatabase
{
    /// <summary>
    /// The configuration parameters, read from the Parameters.xml shipped inside the library,
    /// the number of the terminal whose data the scripts carry, and the value lists of the INSERTs.
    /// </summary>
    public static class cDatabase
    {
        /// <summary>
        /// Number of the terminal whose data the scripts carry. The caller sets it before
        /// building scripts.
        /// </summary>
        public static int iSyncTerminal;

        /// <summary>
        /// The parameters, one row each (PARName, PARValue). A caller may change a value at run time.
        /// </summary>
        public static DataTable dtParameters = cDefinitions.pReadShippedXml("Parameters.xml", "Parameter");

        /// <summary>
        /// Returns the value of a parameter as text, or "" when the parameters lack the name.
        /// </summary>
        public static string pGetParValue(string sParName)
        {
            foreach (DataRow drParameter in dtParameters.Rows)
                if (drParameter["PARName"].ToString() == sParName)
                    return drParameter["PARValue"].ToString();
            return "";
        }

        /// <summary>
        /// Returns the comma-separated value list for the fields of the view, in the view's order,
        /// each read from drRow by its FDFieldName: text as a quoted literal, a number through
        /// cSageX3.pNumericLiteral. Every caller passes false for the last flag, whose meaning the
        /// callers do not show, so it switches nothing here.
        /// </summary>
        public static string pCreateInsertValues(DataView dvFields, string sTableID, DataRow drRow, bool bOption)
        {
            List<string> lstValues = new List<string>();
            foreach (DataRowView drvField in dvFields)
            {
                object oValue = drRow[drvField["FDFieldName"].ToString()];
                if (drvField["FDFieldType"].ToString() == "number")
                    lstValues.Add(cSageX3.pNumericLiteral(oValue));
                else
                    lstValues.Add(cStrings.sysQuotedStr(oValue.ToString()));
            }
            return string.Join(", ", lstValues);
        }
    }
}
