/*
 * Turns DataRows into batches of T-SQL text that write those records into target tables named with
 * the CFGTableFieldPrefix parameter, appending cStrings.sMSSSEP after every statement. The
 * single-record methods emit a DELETE keyed on the record's identifying fields and then an INSERT,
 * so sending the same record twice replaces it rather than duplicating it. The document and
 * receipt methods insert a header, then each line followed by its child rows, then trailer rows,
 * and finish with an UPDATE of the header's sync flag. Statement templates come from
 * cDefinitions.Construct_INSERT_SQL and value lists from cDatabase.pCreateInsertValues, both
 * driven by the rows of cDefinitions.dtFieldsDefs whose FDTableID matches the table id. None of
 * these methods executes the batch: each public method returns the text, or an empty string with
 * the exception message in sMsg when any step throws.
 */
using System;
using System.Data;
using System.Globalization;
using LORREVEXDatabase;
using MSSDUtils;
using LORREVEXDefinitions;

namespace BelriTor
{
    public class cSageX3
    {
        /// <summary>
        /// Converts a value into a numeric SQL literal by parsing it with the current culture and
        /// printing it with the invariant culture, so the decimal separator is always a dot. For
        /// example, under a culture that uses a comma, "12,50" parses to 12.50 and is written as
        /// "12.50", with the scale kept. NumberStyles.Float accepts a sign, a decimal point and an
        /// exponent but no thousands separators, so "1E3" becomes "1000" while "1.234,5" is
        /// rejected. A DBNull value prints as an empty string and fails to parse, and a null
        /// reference throws on ToString.
        /// </summary>
        internal static string pNumericLiteral(object oValue)
        {
            decimal dValue;
            // Unparseable input throws instead of returning a default, so a bad key can never
            // reach the WHERE clause; the calling methods catch this and report it through sMsg.
            if (!decimal.TryParse(oValue.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out dValue))
                throw new FormatException("Valor numérico inválido: " + oValue.ToString());
            return dValue.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the replace batch for one DIA record: a DELETE of any existing row with the same
        /// DIADTI and DIAHRI values, then an INSERT of this row.
        /// </summary>
        public static string pMSDIA(DataRow dtDIA, DataRow drCurrentSalesman, out string sMsg)
        {            
            sMsg = "";
            string sStmt; string sValues; int iCount;
            string sSQL = ""; 
            try
            {                
                // Both table and column names carry this prefix, and every key column in the WHERE
                // clauses is the field name with a _0 suffix added.
                string sTableFieldPrefix = cDatabase.pGetParValue("CFGTableFieldPrefix");

                // The key values are quoted by cStrings.sysQuotedStr and compared as text; a
                // missing DIADTI or DIAHRI column in the row throws and ends in the catch below.
                sSQL = "DELETE FROM " + sTableFieldPrefix + "MSDIA " +
                     "WHERE " + sTableFieldPrefix + "DIADTI_0 = " + cStrings.sysQuotedStr(dtDIA["DIADTI"].ToString()) +                                             
                     " AND " + sTableFieldPrefix + "DIAHRI_0 = " + cStrings.sysQuotedStr(dtDIA["DIAHRI"].ToString());
                // The separator follows every statement, including the last, so callers can
                // concatenate the batches returned by several of these methods.
                sSQL += cStrings.sMSSSEP;

                // Selects only the field definitions for table id DIA; the order and content of
                // these rows decide both the column list and the value list, so the two calls
                // below must share this view.
                DataView dvFields = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DIA'", "", DataViewRowState.CurrentRows);
                // The result is used as a format string whose placeholder receives the value list;
                // the same CFGFieldInsertTTIMFieldsX3 setting decides which extra columns this
                // template lists.
                sStmt = cDefinitions.Construct_INSERT_SQL(dvFields, "DIA", out iCount, false, false, true, cDatabase.pGetParValue("CFGTableFieldPrefix"), cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                // After the row's own values come the sync terminal number and the literal 'N';
                // these trailing values must match, in count and order, the columns the template
                // lists after the defined fields.
                sValues = cDatabase.pCreateInsertValues(dvFields, "DIA", dtDIA, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', 'N'";
                // With the setting at "1", five more values follow: two GETDATE() timestamps, a
                // NEWID() identifier and 'admin' twice. Any other value, including an empty one,
                // adds nothing.
                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                // The DELETE is placed before the INSERT so that, when the batch runs in order,
                // the new row does not clash with an older copy of the same key.
                sSQL += string.Format(sStmt, sValues);
                sSQL += cStrings.sMSSSEP;
                
                return sSQL;
            }
            catch (Exception e)
            {
                // Any failure discards the whole partial batch: the caller gets an empty string
                // and must read sMsg to tell failure from success.
                sMsg = e.Message;
                return "";
            }
        }

        /// <summary>
        /// Same replace pattern as pMSDIA for a VIS record, with the DELETE keyed on VISDTI and
        /// VISHRI.
        /// </summary>
        public static string pMSVisitas(DataRow dtVIS, DataRow drCurrentSalesman, out string sMsg)
        {
            sMsg = "";
            string sStmt; string sValues; int iCount;
            string sSQL = "";
            try
            {

                string sTableFieldPrefix = cDatabase.pGetParValue("CFGTableFieldPrefix");

                // Both keys are quoted as text; if either is missing from the row the exception
                // ends in the catch and an empty batch is returned.
                sSQL = "DELETE FROM " + sTableFieldPrefix + "MSVIS " +
                     "WHERE " + sTableFieldPrefix + "VISDTI_0 = " + cStrings.sysQuotedStr(dtVIS["VISDTI"].ToString()) +
                     " AND " + sTableFieldPrefix + "VISHRI_0 = " + cStrings.sysQuotedStr(dtVIS["VISHRI"].ToString());
                sSQL += cStrings.sMSSSEP;

                DataView dvFields = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'VIS'", "", DataViewRowState.CurrentRows);
                sStmt = cDefinitions.Construct_INSERT_SQL(dvFields, "VIS", out iCount, false, false, true, cDatabase.pGetParValue("CFGTableFieldPrefix"), cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                sValues = cDatabase.pCreateInsertValues(dvFields, "VIS", dtVIS, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', 'N'";
                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                sSQL += string.Format(sStmt, sValues);
                sSQL += cStrings.sMSSSEP;

                return sSQL;
            }
            catch (Exception e)
            {
                sMsg = e.Message;
                return "";
            }
        }

        /// <summary>
        /// Same replace pattern for an RTV record, keyed on three fields: RTVEXR and RTVSER as
        /// quoted text and RTVNDC as a number.
        /// </summary>
        public static string pMSRELVisitas(DataRow dtRTV, DataRow drCurrentSalesman, out string sMsg)
        {
            sMsg = "";
            string sStmt; string sValues; int iCount;
            string sSQL = "";
            try
            {

                string sTableFieldPrefix = cDatabase.pGetParValue("CFGTableFieldPrefix");

                // RTVNDC is written through pNumericLiteral without quotes, so a value such as
                // 15,0 under a comma culture becomes 15.0; an empty or non-numeric RTVNDC aborts
                // the whole batch.
                sSQL = "DELETE FROM " + sTableFieldPrefix + "MSRTV " + 
                       "WHERE " + sTableFieldPrefix + "RTVEXR_0 = " + cStrings.sysQuotedStr(dtRTV["RTVEXR"].ToString()) + 
                       " AND " + sTableFieldPrefix + "RTVSER_0 = " + cStrings.sysQuotedStr(dtRTV["RTVSER"].ToString()) +
                       " AND " + sTableFieldPrefix + "RTVNDC_0 = " + pNumericLiteral(dtRTV["RTVNDC"]);       
                sSQL += cStrings.sMSSSEP;

                DataView dvFields = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RTV'", "", DataViewRowState.CurrentRows);
                sStmt = cDefinitions.Construct_INSERT_SQL(dvFields, "RTV", out iCount, false, false, true, cDatabase.pGetParValue("CFGTableFieldPrefix"), cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                sValues = cDatabase.pCreateInsertValues(dvFields, "RTV", dtRTV, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', 'N'";
                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                sSQL += string.Format(sStmt, sValues);
                sSQL += cStrings.sMSSSEP;

                return sSQL;
            }
            catch (Exception e)
            {
                sMsg = e.Message;
                return "";
            }
        }

        /// <summary>
        /// Same replace pattern for an AGD record, where AGDSTP alone identifies the row to delete.
        /// </summary>
        public static string pMSAgenda(DataRow dtAGD, DataRow drCurrentSalesman, out string sMsg)
        {
            sMsg = "";
            string sStmt; string sValues; int iCount;
            string sSQL = "";
            try
            {

                string sTableFieldPrefix = cDatabase.pGetParValue("CFGTableFieldPrefix");

                // Only one key field is used, so every existing row that shares this AGDSTP value
                // is removed before the insert.
                sSQL = "DELETE FROM " + sTableFieldPrefix + "MSAGD " +
                       "WHERE " + sTableFieldPrefix + "AGDSTP_0 = " + cStrings.sysQuotedStr(dtAGD["AGDSTP"].ToString());
                sSQL += cStrings.sMSSSEP;

                DataView dvFields = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'AGD'", "", DataViewRowState.CurrentRows);
                sStmt = cDefinitions.Construct_INSERT_SQL(dvFields, "AGD", out iCount, false, false, true, cDatabase.pGetParValue("CFGTableFieldPrefix"), cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                sValues = cDatabase.pCreateInsertValues(dvFields, "AGD", dtAGD, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', 'N'";
                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                sSQL += string.Format(sStmt, sValues);
                sSQL += cStrings.sMSSSEP;

                return sSQL;
            }
            catch (Exception e)
            {
                sMsg = e.Message;
                return "";
            }
        }

        /// <summary>
        /// Same replace pattern for a CLI record, where CLICOD alone identifies the row to delete.
        /// </summary>
        public static string pCliente(DataRow dtCLI, DataRow drCurrentSalesman, out string sMsg)
        {
            sMsg = "";
            string sStmt; string sValues; int iCount;
            string sSQL = "";
            try
            {

                string sTableFieldPrefix = cDatabase.pGetParValue("CFGTableFieldPrefix");

                // Every existing row with this CLICOD is removed, then the row is inserted again
                // with all its current values.
                sSQL = "DELETE FROM " + sTableFieldPrefix + "MSCLI " +
                       "WHERE " + sTableFieldPrefix + "CLICOD_0 = " + cStrings.sysQuotedStr(dtCLI["CLICOD"].ToString());
                sSQL += cStrings.sMSSSEP;

                DataView dvFields = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'CLI'", "", DataViewRowState.CurrentRows);
                sStmt = cDefinitions.Construct_INSERT_SQL(dvFields, "CLI", out iCount, false, false, true, cDatabase.pGetParValue("CFGTableFieldPrefix"), cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                sValues = cDatabase.pCreateInsertValues(dvFields, "CLI", dtCLI, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', 'N'";
                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                sSQL += string.Format(sStmt, sValues);
                sSQL += cStrings.sMSSSEP;

                return sSQL;
            }
            catch (Exception e)
            {
                sMsg = e.Message;
                return "";
            }
        }

        /// <summary>
        /// Builds the batch for one document: the DCC header, each DCL line with its DCT and DCG
        /// child rows, the DCP rows, and finally an UPDATE that sets the header's DCCSYNCR_0 flag
        /// to 'N'. Unlike the single-record methods it emits no DELETE, so the same document sent
        /// twice yields a second set of inserts.
        /// </summary>
        public static string pDocumento(DataRow dtDCC, DataRow[] dtDCL,
                                        DataTable dtDCT, DataTable dtDCG, 
                                        DataRow[] dtDCP, 
                                        DataRow drCurrentSalesman, out string sMsg)
        {
            sMsg = "";
            string sStmt; string sValues; int iCount;
            string sSQL = "";
            try
            {
                // A header row taken from a table named RCC is a receipt, not a document, and is
                // rejected here before any SQL is built; the message reaches the caller through
                // sMsg.
                if (dtDCC.Table.TableName == "RCC")
                    throw new Exception("Erro de conferência de categoria de documento. Existem recibos configurados com categoria diferente de Recibo");

                string sTableFieldPrefix = cDatabase.pGetParValue("CFGTableFieldPrefix");

                // One field-definition view per table id, built once and reused for every row of
                // that table inside the loops.
                DataView dvFieldsDCC = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DCC'", "", DataViewRowState.CurrentRows);
                DataView dvFieldsDCL = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DCL'", "", DataViewRowState.CurrentRows);                
                DataView dvFieldsDCT = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DCT'", "", DataViewRowState.CurrentRows);
                DataView dvFieldsDCG = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DCG'", "", DataViewRowState.CurrentRows);
                DataView dvFieldsDCP = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'DCP'", "", DataViewRowState.CurrentRows);

                sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsDCC, "DCC", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                // Here the value after the terminal number is an empty string rather than the 'N'
                // used by the single-record methods.
                sValues = cDatabase.pCreateInsertValues(dvFieldsDCC, "DCC", dtDCC, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                // Plain assignment rather than +=, since the header insert is the first statement
                // of the batch.
                sSQL = string.Format(sStmt, sValues);
                sSQL += cStrings.sMSSSEP;

                // A null line array throws here and the whole call returns an empty batch; an
                // empty array still yields the header insert and the closing UPDATE.
                foreach(DataRow row in dtDCL)
                {                    
                    sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsDCL, "DCL", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                    sValues = cDatabase.pCreateInsertValues(dvFieldsDCL, "DCL", row, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                    if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                        sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                    sSQL += string.Format(sStmt, sValues);
                    sSQL += cStrings.sMSSSEP;

                    // Child rows are matched to the line on five fields: EXR, TPD, SER, NDC and
                    // LIN. NDC and LIN are compared through quoted strings in the filter
                    // expression as well.
                    string sFilterDCT = "DCTEXR = '{0}' AND DCTTPD = '{1}' AND DCTSER = '{2}' AND DCTNDC = '{3}' AND DCTLIN = '{4}'";
                    DataRow[] DCTRows = null;
                    if (dtDCT != null)
                    {
                        // Single quotes are doubled because the values sit inside quoted literals
                        // of a DataTable.Select expression; a series of A'1 becomes 'A''1' in the
                        // filter.
                        DCTRows = dtDCT.Select(
                            string.Format(sFilterDCT,
                                          row["DCLEXR"].ToString().Replace("'", "''"), 
                                          row["DCLTPD"].ToString().Replace("'", "''"), 
                                          row["DCLSER"].ToString().Replace("'", "''"), 
                                          row["DCLNDC"].ToString().Replace("'", "''"), 
                                          row["DCLLIN"].ToString().Replace("'", "''")
                                         )
                        );
                        if (DCTRows != null)
                        {
                            foreach (DataRow DCTrow in DCTRows)
                            {
                                sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsDCT, "DCT", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                                sValues = cDatabase.pCreateInsertValues(dvFieldsDCT, "DCT", DCTrow, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                                sSQL += string.Format(sStmt, sValues);
                                sSQL += cStrings.sMSSSEP;
                            }
                        }
                    }

                    // DCG rows are matched on the same five line fields as DCT. A DCT or DCG row
                    // that matches no line in dtDCL is never written.
                    string sFilterDCG = "DCGEXR = '{0}' AND DCGTPD = '{1}' AND DCGSER = '{2}' AND DCGNDC = '{3}' AND DCGLIN = '{4}'";
                    DataRow[] DCGRows = null;
                    if (dtDCG != null)
                    {
                        DCGRows = dtDCG.Select(
                            string.Format(sFilterDCG,
                                          row["DCLEXR"].ToString().Replace("'", "''"), 
                                          row["DCLTPD"].ToString().Replace("'", "''"), 
                                          row["DCLSER"].ToString().Replace("'", "''"), 
                                          row["DCLNDC"].ToString().Replace("'", "''"), 
                                          row["DCLLIN"].ToString().Replace("'", "''")
                                         )
                        );
                        if (DCGRows != null)
                        {
                            foreach (DataRow DCGrow in DCGRows)
                            {
                                sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsDCG, "DCG", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                                sValues = cDatabase.pCreateInsertValues(dvFieldsDCG, "DCG", DCGrow, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                                sSQL += string.Format(sStmt, sValues);
                                sSQL += cStrings.sMSSSEP;
                            }
                        }
                    }
                }

                // DCP rows are not tied to any line and are written once after all lines; a null
                // or empty array adds nothing.
                if (dtDCP != null)
                {
                    if (dtDCP.Length > 0)
                    {
                        foreach (DataRow row in dtDCP)
                        {
                            sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsDCP, "DCP", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                            sValues = cDatabase.pCreateInsertValues(dvFieldsDCP, "DCP", row, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                            if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                                sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                            sSQL += string.Format(sStmt, sValues);
                            sSQL += cStrings.sMSSSEP;

                        }
                    }
                }

                // The closing UPDATE touches the header of this document only, matched on EXR, TPD
                // and SER as quoted text and NDC as an unquoted number.
                sStmt = "UPDATE " + sTableFieldPrefix + "MSDCC "
                        + "SET " + sTableFieldPrefix + "DCCSYNCR_0 = 'N' " 
                        + "WHERE " 
                        + sTableFieldPrefix + "DCCEXR_0 = '{0}' AND "
                        + sTableFieldPrefix + "DCCTPD_0 = '{1}' AND " 
                        + sTableFieldPrefix + "DCCSER_0 = '{2}' AND " 
                        + sTableFieldPrefix + "DCCNDC_0 = {3}";
                
                // Text keys have their quotes doubled by hand here instead of going through
                // sysQuotedStr, and DCCNDC passes through pNumericLiteral, so a header with a
                // non-numeric DCCNDC fails the whole batch.
                sSQL += string.Format(sStmt, 
                                      dtDCC["DCCEXR"].ToString().Replace("'", "''"),
                                      dtDCC["DCCTPD"].ToString().Replace("'", "''"),
                                      dtDCC["DCCSER"].ToString().Replace("'", "''"),
                                      pNumericLiteral(dtDCC["DCCNDC"]));
                // Placed after every insert, so the flag is set only by the last statement of the
                // batch.
                sSQL += cStrings.sMSSSEP;

                return sSQL;
            }
            catch (Exception e)
            {
                // A failure at any point, including the category check above, returns an empty
                // string rather than the statements built so far.
                sMsg = e.Message;
                return "";
            }
        }

        /// <summary>
        /// Builds the batch for one receipt in the same order as pDocumento: the RCC header, each
        /// RCL line with its matching RCI rows, the RCP rows, and a closing UPDATE that sets
        /// RCCSYNCR_0 to 'N'. It emits no DELETE, so each call adds new rows.
        /// </summary>
        public static string pRecibo(DataRow dtRCC, DataRow[] dtRCL,
                                     DataRow[] dtRCP, DataTable dtRCI,
                                     DataRow drCurrentSalesman, out string sMsg)
        {
            sMsg = "";
            string sStmt; string sValues; int iCount;
            string sSQL = "";
            try
            {
                string sTableFieldPrefix = cDatabase.pGetParValue("CFGTableFieldPrefix");

                // The mirror of the check in pDocumento: a header row from a table named DCC is a
                // document and is rejected before any SQL is built.
                if (dtRCC.Table.TableName == "DCC")
                    throw new Exception("Erro de conferência de categoria de documento. Existem documentos configurados com categoria de Recibo");

                DataView dvFieldsRCC = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RCC'", "", DataViewRowState.CurrentRows);
                DataView dvFieldsRCL = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RCL'", "", DataViewRowState.CurrentRows);
                DataView dvFieldsRCI = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RCI'", "", DataViewRowState.CurrentRows);
                DataView dvFieldsRCP = new DataView(cDefinitions.dtFieldsDefs, "FDTableID = 'RCP'", "", DataViewRowState.CurrentRows);

                // The header insert starts the batch, with the terminal number and an empty string
                // appended after the row's own values.
                sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsRCC, "RCC", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                sValues = cDatabase.pCreateInsertValues(dvFieldsRCC, "RCC", dtRCC, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                sSQL = string.Format(sStmt, sValues);
                sSQL += cStrings.sMSSSEP;

                // A null line array throws and returns an empty batch; an empty one still yields
                // the header insert and the closing UPDATE.
                foreach (DataRow row in dtRCL)
                {
                    sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsRCL, "RCL", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                    sValues = cDatabase.pCreateInsertValues(dvFieldsRCL, "RCL", row, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                    if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                        sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                    sSQL += string.Format(sStmt, sValues);
                    sSQL += cStrings.sMSSSEP;

                    // RCI rows are linked to a receipt line on the same five fields used for
                    // document lines: EXR, TPD, SER, NDC and LIN.
                    string sFilterRCI = "RCIEXR = '{0}' AND RCITPD = '{1}' AND RCISER = '{2}' AND RCINDC = '{3}' AND RCILIN = '{4}'";
                    DataRow[] RCIRows = null;
                    if (dtRCI != null)
                    {
                        // Quotes in the key values are doubled so they stay inside the filter's
                        // string literals; with dtRCI null, no item rows are written for any line.
                        RCIRows = dtRCI.Select(string.Format(sFilterRCI,
                                                             row["RCLEXR"].ToString().Replace("'", "''"), 
                                                             row["RCLTPD"].ToString().Replace("'", "''"),
                                                             row["RCLSER"].ToString().Replace("'", "''"),
                                                             row["RCLNDC"].ToString().Replace("'", "''"),
                                                             row["RCLLIN"].ToString().Replace("'", "''")));
                        if (RCIRows != null)
                        {
                            foreach (DataRow RCIrow in RCIRows)
                            {
                                sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsRCI, "RCI", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                                sValues = cDatabase.pCreateInsertValues(dvFieldsRCI, "RCI", RCIrow, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                                if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                                    sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                                sSQL += string.Format(sStmt, sValues);
                                sSQL += cStrings.sMSSSEP;
                            }
                        }
                    }
                }

                // RCP rows come after every line and its items; a null or empty array adds nothing
                // to the batch.
                if (dtRCP != null)
                {
                    if (dtRCP.Length > 0)
                    {
                        foreach (DataRow row in dtRCP)
                        {
                            sStmt = cDefinitions.Construct_INSERT_SQL(dvFieldsRCP, "RCP", out iCount, false, false, true, sTableFieldPrefix, cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3"));
                            sValues = cDatabase.pCreateInsertValues(dvFieldsRCP, "RCP", row, false) + ", '" + cDatabase.iSyncTerminal.ToString() + "', ''";
                            if (cDatabase.pGetParValue("CFGFieldInsertTTIMFieldsX3") == "1")
                                sValues += ",GETDATE(), GETDATE(), NEWID(),'admin', 'admin'";

                            sSQL += string.Format(sStmt, sValues);
                            sSQL += cStrings.sMSSSEP;

                        }
                    }
                }

                // The closing UPDATE targets this receipt's header only, matched on three quoted
                // text keys and a numeric RCCNDC.
                sStmt = "UPDATE " + sTableFieldPrefix + "MSRCC "                        
                        + "SET " + sTableFieldPrefix + "RCCSYNCR_0 = 'N' "
                        + "WHERE "
                        + sTableFieldPrefix + "RCCEXR_0 = '{0}' AND "
                        + sTableFieldPrefix + "RCCTPD_0 = '{1}' AND "
                        + sTableFieldPrefix + "RCCSER_0 = '{2}' AND "
                        + sTableFieldPrefix + "RCCNDC_0 = {3}";

                // RCCNDC goes through pNumericLiteral so it is written with a dot as the decimal
                // separator whatever the current culture, for example 7,0 as 7.0.
                sSQL += string.Format(sStmt, 
                                      dtRCC["RCCEXR"].ToString().Replace("'", "''"),
                                      dtRCC["RCCTPD"].ToString().Replace("'", "''"),
                                      dtRCC["RCCSER"].ToString().Replace("'", "''"),
                                      pNumericLiteral(dtRCC["RCCNDC"]));
                sSQL += cStrings.sMSSSEP;                

                return sSQL;
            }
            catch (Exception e)
            {
                // As in the other methods, the caller receives an empty batch and must check sMsg
                // to detect the failure.
                sMsg = e.Message;
                return "";
            }

        }

    }
}
