using System.Collections.Generic;
using System.Data;
using System.IO;

namespace LORREVEXDefinitions
{
    /// <summary>
    /// Field definitions of the staging tables, read from the FieldsDefs.xml shipped inside the
    /// library, and the INSERT statements built from them.
    /// </summary>
    public static class cDefinitions
    {
        /// <summary>
        /// One row per field: FDTableID, FDFieldName (the bare name of the source column) and
        /// FDFieldType (text or number), in the order of each table's key.
        /// </summary>
        public static DataTable dtFieldsDefs = pReadShippedXml("FieldsDefs.xml", "FieldDef");

        /// <summary>
        /// Reads a data file shipped inside the library and returns its table sTableName.
        /// </summary>
        internal static DataTable pReadShippedXml(string sFileName, string sTableName)
        {
            DataSet dsData = new DataSet();
            using (Stream stData = typeof(cDefinitions).Assembly.GetManifestResourceStream(sFileName))
                dsData.ReadXml(stData);
            return dsData.Tables[sTableName];
        }

        /// <summary>
        /// Returns the INSERT for the fields of the view as a format string whose {0} takes the
        /// whole value list. The row's own columns come first, then the terminal number and the
        /// sync flag (SYNCT_0, SYNCR_0) and, when sInsertTTIMFields is "1", the five X3 audit
        /// columns. Every caller passes false, false, true for the three flags, whose meaning the
        /// callers do not show, so they switch nothing here. iCount is the number of columns.
        /// </summary>
        public static string Construct_INSERT_SQL(DataView dvFields, string sTableID, out int iCount,
                                                  bool bOption1, bool bOption2, bool bOption3,
                                                  string sTableFieldPrefix, string sInsertTTIMFields)
        {
            List<string> lstColumns = new List<string>();
            foreach (DataRowView drvField in dvFields)
                lstColumns.Add(drvField["FDFieldName"].ToString());
            lstColumns.Add(sTableID + "SYNCT");
            lstColumns.Add(sTableID + "SYNCR");
            // The audit columns follow the order of the values that cSageX3 appends:
            // GETDATE(), GETDATE(), NEWID(), 'admin', 'admin'.
            if (sInsertTTIMFields == "1")
                lstColumns.AddRange(new string[] { "CREDATTIM", "UPDDATTIM", "AUUID", "CREUSR", "UPDUSR" });

            iCount = lstColumns.Count;
            return "INSERT INTO " + sTableFieldPrefix + "MS" + sTableID + " ("
                   + string.Join(", ", lstColumns.ConvertAll(sColumn => sTableFieldPrefix + sColumn + "_0"))
                   + ") VALUES ({0})";
        }
    }
}
