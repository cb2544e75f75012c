using System;
using System.Data;
using BelriTor;
using LORREVEXDatabase;

namespace BelriTorExample
{
    /// <summary>
    /// A caller's part: sets the terminal number, builds a customer and a sales document as the
    /// DataTables that cSageX3 expects, and prints the script of each, or the message.
    /// </summary>
    public static class cProgram
    {
        public static void Main()
        {
            string sMsg;
            cDatabase.iSyncTerminal = 7;

            DataTable dtCLI = new DataTable("CLI");
            dtCLI.Columns.Add("CLICOD");
            DataRow drCustomer = dtCLI.Rows.Add("C0001");
            pPrint(cSageX3.pCliente(drCustomer, null, out sMsg), sMsg);

            DataTable dtDCC = pDocumentTable("DCC", false);
            DataTable dtDCL = pDocumentTable("DCL", true);
            DataTable dtDCT = pDocumentTable("DCT", true);
            DataTable dtDCP = pDocumentTable("DCP", false);
            DataRow drHeader = dtDCC.Rows.Add("2026", "FAC", "A", 15);
            DataRow drLine = dtDCL.Rows.Add("2026", "FAC", "A", 15, 1);
            dtDCT.Rows.Add("2026", "FAC", "A", 15, 1);
            DataRow drPayment = dtDCP.Rows.Add("2026", "FAC", "A", 15);
            pPrint(cSageX3.pDocumento(drHeader, new DataRow[] { drLine }, dtDCT, null,
                                      new DataRow[] { drPayment }, null, out sMsg), sMsg);
        }

        /// <summary>
        /// A table named sTableID with the key columns of the shipped field definitions:
        /// exercise, document type, series, number and, for lines, the line number.
        /// </summary>
        private static DataTable pDocumentTable(string sTableID, bool bWithLine)
        {
            DataTable dtTable = new DataTable(sTableID);
            dtTable.Columns.Add(sTableID + "EXR");
            dtTable.Columns.Add(sTableID + "TPD");
            dtTable.Columns.Add(sTableID + "SER");
            dtTable.Columns.Add(sTableID + "NDC", typeof(int));
            if (bWithLine)
                dtTable.Columns.Add(sTableID + "LIN", typeof(int));
            return dtTable;
        }

        private static void pPrint(string sScript, string sMsg)
        {
            Console.WriteLine(sScript == "" ? "Erro: " + sMsg : sScript);
        }
    }
}
