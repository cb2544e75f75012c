/*
 * Checks the scripts that cSageX3 builds with the shipped field definitions and parameters. The
 * five replace jobs give a DELETE by key and then an INSERT with sync flag 'N'. Documents and
 * receipts give inserts for the header, the lines and the child rows with an empty flag, closed by
 * an UPDATE that sets the header's flag to 'N'. Each statement is followed by the GO separator, so
 * tests compare whole strings or split on it. Later tests cover the category check, which child
 * rows reach a line, and numbers that do not parse.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using LORREVEXDatabase;
using MSSDUtils;
using Xunit;

// The tests set cDatabase.iSyncTerminal and change parameters, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelriTor.Tests
{
    /// <summary>
    /// The seven jobs of cSageX3 with the shipped field definitions and parameters, then the
    /// rules that they rest on.
    /// </summary>
    public class cSageX3Tests
    {
        /// <summary>
        /// The tail of every INSERT column list when the audit parameter is "1", which the expected
        /// statements here assume, ending in the opening of the value list.
        /// </summary>
        private const string sAuditColumns = ", CREDATTIM_0, UPDDATTIM_0, AUUID_0, CREUSR_0, UPDUSR_0) VALUES (";
        /// <summary>
        /// The matching tail of the value list; the comma before the first 'admin' has no space
        /// after it, so the text must match character for character.
        /// </summary>
        private const string sAuditValues = ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin')";
        private static readonly string sGO = cStrings.sMSSSEP;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with terminal 7, which
        /// shows up as '7' in the SYNCT value.
        /// </summary>
        public cSageX3Tests()
        {
            cDatabase.iSyncTerminal = 7;
        }

        /// <summary>
        /// A table named sTableID with a text column for each key, named sTableID + key.
        /// </summary>
        private static DataTable pTable(string sTableID, params string[] aKeys)
        {
            DataTable dtTable = new DataTable(sTableID);
            foreach (string sKey in aKeys)
                dtTable.Columns.Add(sTableID + sKey);
            return dtTable;
        }

        private static DataTable pHeaderTable(string sTableID)
        {
            return pTable(sTableID, "EXR", "TPD", "SER", "NDC");
        }

        private static DataTable pDocumentTable(string sTableID)
        {
            return pTable(sTableID, "EXR", "TPD", "SER", "NDC", "LIN");
        }

        /// <summary>
        /// The statements of a script, each cut to its first three words ("INSERT INTO MSDCL").
        /// </summary>
        private static string[] pHeads(string sScript)
        {
            // RemoveEmptyEntries drops the empty piece after the final GO, so "A GO B GO " gives
            // two heads; a statement shorter than three words keeps what it has.
            return sScript.Split(sGO, StringSplitOptions.RemoveEmptyEntries)
                          .Select(sStmt => string.Join(" ", sStmt.Split(' ').Take(3))).ToArray();
        }

        [Fact]
        public void pMSDIA_ReplacesTheDiaryEntry()
        {
            DataRow drDIA = pTable("DIA", "DTI", "HRI").Rows.Add("2026-12-01", "09:00");
            // The DELETE matches on each key column in definition order, so running the script
            // again replaces the row instead of adding a second one.
            Assert.Equal("DELETE FROM MSDIA WHERE DIADTI_0 = '2026-12-01' AND DIAHRI_0 = '09:00'" + sGO
                         + "INSERT INTO MSDIA (DIADTI_0, DIAHRI_0, DIASYNCT_0, DIASYNCR_0" + sAuditColumns
                         + "'2026-12-01', '09:00', '7', 'N'" + sAuditValues + sGO,
                         cSageX3.pMSDIA(drDIA, null, out string sMsg));
            Assert.Equal("", sMsg);
        }

        [Fact]
        public void pMSVisitas_ReplacesTheVisit()
        {
            DataRow drVIS = pTable("VIS", "DTI", "HRI").Rows.Add("2026-12-02", "10:30");
            Assert.Equal("DELETE FROM MSVIS WHERE VISDTI_0 = '2026-12-02' AND VISHRI_0 = '10:30'" + sGO
                         + "INSERT INTO MSVIS (VISDTI_0, VISHRI_0, VISSYNCT_0, VISSYNCR_0" + sAuditColumns
                         + "'2026-12-02', '10:30', '7', 'N'" + sAuditValues + sGO,
                         cSageX3.pMSVisitas(drVIS, null, out string sMsg));
            Assert.Equal("", sMsg);
        }

        /// <summary>
        /// The number key is written unquoted with a dot, though pt-PT writes 12,5.
        /// </summary>
        [Fact]
        public void pMSRELVisitas_ReplacesTheVisitReport_WithTheNumberInTheInvariantCulture()
        {
            DataTable dtRTV = pTable("RTV", "EXR", "SER");
            dtRTV.Columns.Add("RTVNDC", typeof(decimal));
            // A decimal value rather than text, so the literal depends on how pNumericLiteral
            // formats a number under the current culture.
            DataRow drRTV = dtRTV.Rows.Add("2026", "A", 12.5m);
            CultureInfo ciBefore = CultureInfo.CurrentCulture;
            // pt-PT uses a comma as the decimal separator, so a format that follows the culture
            // would give 12,5 and break both the DELETE and the value list.
            CultureInfo.CurrentCulture = new CultureInfo("pt-PT");
            try
            {
                Assert.Equal("DELETE FROM MSRTV WHERE RTVEXR_0 = '2026' AND RTVSER_0 = 'A' AND RTVNDC_0 = 12.5" + sGO
                             + "INSERT INTO MSRTV (RTVEXR_0, RTVSER_0, RTVNDC_0, RTVSYNCT_0, RTVSYNCR_0" + sAuditColumns
                             + "'2026', 'A', 12.5, '7', 'N'" + sAuditValues + sGO,
                             cSageX3.pMSRELVisitas(drRTV, null, out string sMsg));
                Assert.Equal("", sMsg);
            }
            finally
            {
                // Set back in finally, so a failed assertion does not leave pt-PT in place for
                // later tests on this thread.
                CultureInfo.CurrentCulture = ciBefore;
            }
        }

        [Fact]
        public void pMSAgenda_ReplacesTheAgendaEntry()
        {
            DataRow drAGD = pTable("AGD", "STP").Rows.Add("S1");
            Assert.Equal("DELETE FROM MSAGD WHERE AGDSTP_0 = 'S1'" + sGO
                         + "INSERT INTO MSAGD (AGDSTP_0, AGDSYNCT_0, AGDSYNCR_0" + sAuditColumns
                         + "'S1', '7', 'N'" + sAuditValues + sGO,
                         cSageX3.pMSAgenda(drAGD, null, out string sMsg));
            Assert.Equal("", sMsg);
        }

        /// <summary>
        /// A quote in the customer code is doubled in the DELETE and in the value list.
        /// </summary>
        [Fact]
        public void pCliente_ReplacesTheCustomer_WithQuotesDoubled()
        {
            // The quote inside O'B must come out doubled, as cStrings.sysQuotedStr does, both in
            // the WHERE and in the value list.
            DataRow drCLI = pTable("CLI", "COD").Rows.Add("O'B");
            Assert.Equal("DELETE FROM MSCLI WHERE CLICOD_0 = 'O''B'" + sGO
                         + "INSERT INTO MSCLI (CLICOD_0, CLISYNCT_0, CLISYNCR_0" + sAuditColumns
                         + "'O''B', '7', 'N'" + sAuditValues + sGO,
                         cSageX3.pCliente(drCLI, null, out string sMsg));
            Assert.Equal("", sMsg);
        }

        [Fact]
        public void pDocumento_WritesHeaderLineTaxesPaymentsAndTheUpdate()
        {
            // NDC is a text column here yet comes out as 15 unquoted, so quoting follows the field
            // type in the definitions, not the DataTable column type.
            DataRow drDCC = pHeaderTable("DCC").Rows.Add("2026", "FAC", "A", "15");
            DataRow drDCL = pDocumentTable("DCL").Rows.Add("2026", "FAC", "A", "15", "1");
            DataTable dtDCT = pDocumentTable("DCT");
            dtDCT.Rows.Add("2026", "FAC", "A", "15", "1");
            DataTable dtDCG = pDocumentTable("DCG");
            dtDCG.Rows.Add("2026", "FAC", "A", "15", "1");
            DataRow drDCP = pHeaderTable("DCP").Rows.Add("2026", "FAC", "A", "15");

            // One line with one DCT row, one DCG row and one payment is expected to give one
            // INSERT each, in the order header, line, DCT, DCG, payment, then the UPDATE.
            string sScript = cSageX3.pDocumento(drDCC, new[] { drDCL }, dtDCT, dtDCG, new[] { drDCP }, null, out string sMsg);

            Assert.Equal("", sMsg);
            Assert.Equal(new[] { "INSERT INTO MSDCC", "INSERT INTO MSDCL", "INSERT INTO MSDCT", "INSERT INTO MSDCG",
                                 "INSERT INTO MSDCP", "UPDATE MSDCC SET" }, pHeads(sScript));
            // The header goes in with an empty sync flag, unlike the 'N' of the replace jobs; only
            // the closing UPDATE sets 'N', keyed by the four header fields.
            Assert.Contains("DCCSYNCR_0" + sAuditColumns + "'2026', 'FAC', 'A', 15, '7', ''" + sAuditValues, sScript);
            Assert.EndsWith("UPDATE MSDCC SET DCCSYNCR_0 = 'N' WHERE DCCEXR_0 = '2026' AND DCCTPD_0 = 'FAC' AND "
                            + "DCCSER_0 = 'A' AND DCCNDC_0 = 15" + sGO, sScript);
        }

        [Fact]
        public void pRecibo_WritesHeaderLinePaymentsAndTheUpdate()
        {
            DataRow drRCC = pHeaderTable("RCC").Rows.Add("2026", "REC", "B", "3");
            DataRow drRCL = pDocumentTable("RCL").Rows.Add("2026", "REC", "B", "3", "1");
            DataTable dtRCI = pDocumentTable("RCI");
            dtRCI.Rows.Add("2026", "REC", "B", "3", "1");
            DataRow drRCP = pHeaderTable("RCP").Rows.Add("2026", "REC", "B", "3");

            // The argument order differs from pDocumento: the payments come before the RCI table.
            string sScript = cSageX3.pRecibo(drRCC, new[] { drRCL }, new[] { drRCP }, dtRCI, null, out string sMsg);

            Assert.Equal("", sMsg);
            Assert.Equal(new[] { "INSERT INTO MSRCC", "INSERT INTO MSRCL", "INSERT INTO MSRCI", "INSERT INTO MSRCP",
                                 "UPDATE MSRCC SET" }, pHeads(sScript));
            Assert.Contains("RCCSYNCR_0" + sAuditColumns + "'2026', 'REC', 'B', 3, '7', ''" + sAuditValues, sScript);
            Assert.EndsWith("UPDATE MSRCC SET RCCSYNCR_0 = 'N' WHERE RCCEXR_0 = '2026' AND RCCTPD_0 = 'REC' AND "
                            + "RCCSER_0 = 'B' AND RCCNDC_0 = 3" + sGO, sScript);
        }

        [Fact]
        public void HeadersOfTheOtherCategory_AreRejected()
        {
            DataRow drRCC = pHeaderTable("RCC").Rows.Add("2026", "REC", "B", "3");
            // A receipt header passed to pDocumento yields an empty script and a message rather
            // than an exception; pRecibo rejects a DCC header the same way.
            Assert.Equal("", cSageX3.pDocumento(drRCC, new DataRow[0], null, null, null, null, out string sMsg));
            Assert.StartsWith("Erro de conferência de categoria de documento. Existem recibos", sMsg);

            DataRow drDCC = pHeaderTable("DCC").Rows.Add("2026", "FAC", "A", "15");
            Assert.Equal("", cSageX3.pRecibo(drDCC, new DataRow[0], null, null, null, out sMsg));
            Assert.StartsWith("Erro de conferência de categoria de documento. Existem documentos", sMsg);
        }

        /// <summary>
        /// Two lines; each child row follows only the line whose five-part key it carries, and a
        /// row of another document follows none.
        /// </summary>
        [Fact]
        public void ChildRows_ReachOnlyTheLineWithTheirKey()
        {
            DataRow drDCC = pHeaderTable("DCC").Rows.Add("2026", "FAC", "A", "15");
            DataTable dtDCL = pDocumentTable("DCL");
            dtDCL.Rows.Add("2026", "FAC", "A", "15", "1");
            dtDCL.Rows.Add("2026", "FAC", "A", "15", "2");
            DataTable dtDCT = pDocumentTable("DCT");
            dtDCT.Rows.Add("2026", "FAC", "A", "15", "2");
            dtDCT.Rows.Add("2026", "FAC", "A", "16", "1");
            DataTable dtDCG = pDocumentTable("DCG");
            dtDCG.Rows.Add("2026", "FAC", "A", "15", "1");

            string sScript = cSageX3.pDocumento(drDCC, dtDCL.Select(), dtDCT, dtDCG, null, null, out string sMsg);

            Assert.Equal("", sMsg);
            Assert.Equal(new[] { "INSERT INTO MSDCC", "INSERT INTO MSDCL", "INSERT INTO MSDCG", "INSERT INTO MSDCL",
                                 "INSERT INTO MSDCT", "UPDATE MSDCC SET" }, pHeads(sScript));
            Assert.Contains("VALUES ('2026', 'FAC', 'A', 15, 2, '7', ''", sScript.Split(sGO)[4]);

            DataRow drRCC = pHeaderTable("RCC").Rows.Add("2026", "REC", "B", "3");
            DataTable dtRCL = pDocumentTable("RCL");
            dtRCL.Rows.Add("2026", "REC", "B", "3", "1");
            dtRCL.Rows.Add("2026", "REC", "B", "3", "2");
            DataTable dtRCI = pDocumentTable("RCI");
            dtRCI.Rows.Add("2026", "REC", "C", "3", "1");
            dtRCI.Rows.Add("2026", "REC", "B", "3", "2");

            sScript = cSageX3.pRecibo(drRCC, dtRCL.Select(), null, dtRCI, null, out sMsg);

            Assert.Equal("", sMsg);
            Assert.Equal(new[] { "INSERT INTO MSRCC", "INSERT INTO MSRCL", "INSERT INTO MSRCL", "INSERT INTO MSRCI",
                                 "UPDATE MSRCC SET" }, pHeads(sScript));
            // Index 3 is the RCI statement, after the header at 0 and the lines at 1 and 2.
            Assert.Contains("VALUES ('2026', 'REC', 'B', 3, 2, '7', ''", sScript.Split(sGO)[3]);
        }

        [Fact]
        public void ANumberThatDoesNotParse_GivesAnEmptyScriptAndTheMessage()
        {
            // NDC is a number field, so "15a" fails to parse; the job returns an empty script and
            // a message that names the raw value.
            DataRow drDCC = pHeaderTable("DCC").Rows.Add("2026", "FAC", "A", "15a");
            Assert.Equal("", cSageX3.pDocumento(drDCC, new DataRow[0], null, null, null, null, out string sMsg));
            Assert.Equal("Valor numérico inválido: 15a", sMsg);
        }
    }
}
