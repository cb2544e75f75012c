/*
 * Runs pMSDIA with the audit parameter on and off and a table prefix set, then cuts the INSERT
 * apart to check that column and value counts agree and that every column carries the prefix; both
 * parameters live in the shared cDatabase.dtParameters, so each run restores them.
 */
using System.Data;
using System.Linq;
using LORREVEXDatabase;
using MSSDUtils;
using Xunit;

namespace BelriTor.Tests
{
    /// <summary>
    /// The INSERT that cDefinitions.Construct_INSERT_SQL builds, through cSageX3, for both values
    /// of the audit parameter and with a table prefix.
    /// </summary>
    public class cDefinitionsTests
    {
        private static void pSetParValue(string sParName, string sParValue)
        {
            // First throws when no row has the name, and the write stays in the shared table for
            // later tests.
            cDatabase.dtParameters.Select().First(drParameter => drParameter["PARName"].ToString() == sParName)["PARValue"] = sParValue;
        }

        /// <summary>
        /// Audit on gives two row columns, SYNCT, SYNCR and five audit columns, 9 in all; off gives
        /// 4.
        /// </summary>
        [Theory]
        [InlineData("1", 9)]
        [InlineData("0", 4)]
        public void TheInsert_ListsAsManyValuesAsPrefixedColumns(string sInsertTTIMFields, int iColumns)
        {
            DataTable dtDIA = new DataTable("DIA");
            dtDIA.Columns.Add("DIADTI");
            dtDIA.Columns.Add("DIAHRI");
            DataRow drDIA = dtDIA.Rows.Add("2026-12-01", "09:00");
            string sInsertBefore = cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3");
            pSetParValue("CFGFieldInsertTTIMFieldsX3", sInsertTTIMFields);
            pSetParValue("CFGTableFieldPrefix", "STG_");
            try
            {
                // Index 1 skips the DELETE that comes before the INSERT.
                string sInsert = cSageX3.pMSDIA(drDIA, null, out string sMsg).Split(cStrings.sMSSSEP)[1];

                Assert.Equal("", sMsg);
                Assert.StartsWith("INSERT INTO STG_MSDIA (", sInsert);
                // 23 is the length of "INSERT INTO STG_MSDIA (" and 10 that of ") VALUES (";
                // values split on a bare comma because the audit values are not all joined by ",
                // ".
                string[] aColumns = sInsert.Substring(23, sInsert.IndexOf(") VALUES (") - 23).Split(", ");
                string[] aValues = sInsert.Substring(sInsert.IndexOf(") VALUES (") + 10).TrimEnd(')').Split(',');
                Assert.Equal(iColumns, aColumns.Length);
                Assert.Equal(iColumns, aValues.Length);
                Assert.All(aColumns, sColumn => Assert.StartsWith("STG_", sColumn));
            }
            finally
            {
                pSetParValue("CFGFieldInsertTTIMFieldsX3", sInsertBefore);
                // Set back to empty, as the unprefixed statements expected in cSageX3Tests need.
                pSetParValue("CFGTableFieldPrefix", "");
            }
        }
    }
}
