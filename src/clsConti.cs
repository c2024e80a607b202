/*
 * Closes, restores, shows and prints table bills kept in an OLE DB database, and writes receipt
 * and invoice files into spool folders whose paths and switches come from the Cassa.exe
 * configuration. chiusuraConto takes the next document number from leggiProssimoNumConto, moves
 * the open lines through inserisciMovimentiEconti, frees the table in
 * termineScritturaContoAggiornamentoTbl and then hands the closed bill to one writer, chosen by
 * document type and register type. Each writer reads the order counter through trovaNumeroComanda
 * before it writes and advances the counter after the file is done. ripristinaConto reopens a
 * closed bill under a new time-based code, while getBillView and getBillViewHTML only read.
 * ripristinaConto, getBillView, getBillViewHTML and chiusuraConto reply with '|'-separated text
 * whose first field is 0 on success and 1 on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using zalbeVo;
using System.Threading;
using System.IO;
using System.Configuration;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using garlalinClassLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace zalbeVo
{
    /// <summary>
    /// Besides its constants, the only shared state is the static lock object. Each method creates
    /// its own clsFunc for logging and its own OleDbConnection, opens it and closes it on both the
    /// normal and the catch path. Because of that, one method can call another (for example
    /// trovaNumeroComanda from the writers) without the two sharing a connection or a reader.
    /// </summary>
    public class clsConti
    {
        /// <summary>
        /// These printer control strings are written verbatim into the text print file. chrInit and
        /// chrAlignCenter open each copy before the shop header, and chrAlignLeft follows the
        /// header. chrChangeFontModeOlivetti prefixes ordinary body lines, while
        /// chrChangeFontModeIdemia prefixes the headline lines: the type line, the totals, the
        /// unpaid notice, the order number and the signature caption.
        /// </summary>
        private const string chrInit = "\u001B@";
        private const string chrAlignCenter = "\u001Ba\u0001";
        private const string chrAlignLeft = "\u001Ba\0";
        private const string chrChangeFontModeOlivetti = "\u001B!\0";
        private const string chrChangeFontModeIdemia = "\u001B!";
        /// <summary>
        /// This string is written after the last line of every copy. An invoice printed in n copies
        /// therefore contains n of these strings, one per copy.
        /// </summary>
        private const string chrCutPaper = "\u001DVB1";

        /// <summary>
        /// Reopens the closed bill numConto from the database chosen by db, where "1" selects
        /// connection string 1 and "2" selects connection string 2. The reopened bill gets a new
        /// code taken from the current time. A bill bound to a table is copied back into
        /// TABCONTITEMP on that table. A bill without a table is instead returned to the caller as
        /// text lines. Either way the old rows stay in place, flagged as restored.
        /// </summary>
        public string ripristinaConto(string numConto,string db)
        {
            string prodDaSt = String.Empty;
            decimal totVuoto;
            totVuoto = 0;
            String ripristinaNumeroConto = String.Empty;
            string Command = string.Empty;
            string Tavolo = string.Empty;

            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try
            {
                string Result = string.Empty;

                int nRecord = 0;
                string risultato = string.Empty;
                string numvariante = "0";
                string prezzovariante = "0";

                // NC has seventeen digits: day, month, four-digit year, hours, minutes, seconds
                // and milliseconds. It replaces the old code on the restored lines, on their
                // variants and on the table.
                string NC = DateTime.Now.ToString("ddMMyyyyHHmmssfff");
                functionLibrary.logger(2, "Avvio Ripristino Conto " + numConto);
                // A db value other than "1" or "2" leaves the connection string empty. Open then
                // throws, and the catch replies with code 1 and the error text.
                if (db == "1")
                {
                    oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                }
                if (db == "2")
                {
                    oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[2].ToString();
                }
                // One connection serves every statement below. Each statement commits on its own,
                // so updates that ran before a failure stay applied.
                oConn.Open();
                OleDbCommand comm = new OleDbCommand();
                comm.Connection = oConn;
                OleDbCommand cmd;
                OleDbDataReader rdr=null;
                // OLE DB binds '?' placeholders by position. The names passed to AddWithValue are
                // only labels, so throughout this class the order of the AddWithValue calls must
                // match the order of the '?' marks in the SQL text.
                cmd = new OleDbCommand("SELECT * FROM TABMOVIMENTI WHERE CODCONTO=?", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", numConto);
                rdr = cmd.ExecuteReader();

                // Only the last row read is kept. If the bill has several movement rows, Tavolo,
                // risultato, numvariante and prezzovariante come from whichever row the provider
                // returns last. If there is no row, Tavolo stays empty; empty is not "0", so the
                // table branch below runs with an empty table number.
                while (rdr.Read())
                {
                    Tavolo = rdr[13].ToString();
                    risultato = rdr[17].ToString();
                    numvariante = rdr[16].ToString();
                    prezzovariante = rdr[3].ToString();
                }
                rdr.Close();
                // Tavolo "0" marks a bill that is not bound to a table. Its movement and lines are
                // flagged, and the lines are handed back in the reply; no table is occupied.
                if (Tavolo == "0")
                {
                    functionLibrary.logger(3, "Aggiornamento movimento conto " + numConto + " a RIPRISTINATO");
                    comm.Parameters.Clear();
                    // The log line above names this TIPO value RIPRISTINATO. The table branch sets
                    // the same value, but only after the table has been claimed.
                    comm.CommandText = "UPDATE TABMOVIMENTI SET TIPO ='6' WHERE CODCONTO=?";
                    comm.Parameters.AddWithValue("@CODCONTO", numConto);
                    functionLibrary.logger(4, comm.CommandText);
                    nRecord = comm.ExecuteNonQuery();
                    functionLibrary.logger(2, "Ripristino conto " + numConto + " terminato");

                    // This read runs after the movement update, but the line rows themselves are
                    // still unchanged at this point.
                    cmd = new OleDbCommand("SELECT * FROM TABCONTI WHERE CODCONTO=?", oConn);
                    cmd.Parameters.AddWithValue("@CODCONTO", numConto);
                    rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        functionLibrary.logger(3, "Nuova Riga");
                        // Each TABCONTI row becomes one §-separated record. It holds columns 1 to
                        // 7, then NC and the current time in place of the old code and date, then
                        // columns 10 and 11, a literal 0, columns 15 and 16 and a trailing space.
                        // Records are joined with ';', so a '§' or ';' inside a value would shift
                        // the fields for whoever splits the reply.
                        String Result_tabConti = rdr[1].ToString() + "§" + rdr[2].ToString() + "§" + rdr[3].ToString() + "§" + rdr[4].ToString() + "§" + rdr[5].ToString() + "§" + rdr[6].ToString() + "§" + rdr[7].ToString() + "§" + NC + "§" + DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss") + "§" + rdr[10].ToString() + "§" + rdr[11].ToString() + "§0§" + rdr[15].ToString() + "§" + rdr[16].ToString() + "§ ";
                        prodDaSt = prodDaSt + Result_tabConti + ";";
                        // Column 6 is parsed as a decimal in the current culture and added to the
                        // running total. For example, rows of 4,50 and 3,00 give totVuoto 7,50. A
                        // non-numeric value throws and ends in the catch.
                        totVuoto = totVuoto + decimal.Parse(rdr[6].ToString());
                        ripristinaNumeroConto = NC;
                        functionLibrary.logger(3, "Riga Completa:" + Result_tabConti);
                    }
                    rdr.Close();
                    functionLibrary.logger(3, "Fine Creazione Righe da Ripristinare");

                    functionLibrary.logger(3, "Aggiornamento conti a ripristinato per conto: " + numConto);
                    comm.Parameters.Clear();
                    // The old lines stay in TABCONTI under the old code and are only marked
                    // RIPRISTINATO. In this branch the restored copy exists only in the returned
                    // text.
                    comm.CommandText = "UPDATE TABCONTI SET STATOTAVOLO ='RIPRISTINATO' WHERE CODCONTO=?";
                    comm.Parameters.AddWithValue("@CODCONTO", numConto);
                    functionLibrary.logger(4, comm.CommandText);
                    nRecord = comm.ExecuteNonQuery();
                    functionLibrary.logger(4, "Record Aggiornati: " + nRecord);

                    comm.Parameters.Clear();
                    // The variants move to NC. The new code is spliced into the SQL text, while
                    // the old code stays a positional parameter.
                    comm.CommandText = "UPDATE TAB_CONTI_VARIANTI SET CODCONTO='" + NC + "' WHERE CODCONTO=?";
                    comm.Parameters.AddWithValue("@CODCONTO", numConto);
                    nRecord = comm.ExecuteNonQuery();

                    // When risultato is "-1" and numvariante is not "0", the amount is taken back
                    // off TABCLIENTI.VALORE for customer numvariante. The comma in prezzovariante
                    // is turned into a point so that the SQL number parses; for example, 12,50 is
                    // subtracted as 12.50.
                    if (risultato == "-1" && numvariante != "0")
                    {
                        functionLibrary.logger(3, "Aggiorno Valore Debito Cliente " + numvariante + " eliminando importo " + prezzovariante);
                        comm.Parameters.Clear();
                        comm.CommandText = "UPDATE TABCLIENTI SET VALORE =VALORE-" + prezzovariante.Replace(',', '.') + " WHERE CODCLI=" + numvariante;
                        functionLibrary.logger(4, comm.CommandText);
                        nRecord = comm.ExecuteNonQuery();
                        functionLibrary.logger(4, "Record Aggiornati: " + nRecord);
                    }

                    Result = "0" + "|" + "Conto Ripristinato";

                }
                // A bill that had a table can be restored only onto that same table number, and
                // only while the table is free.
                if (Tavolo != "0")
                {

                    // SUM over no rows gives NULL, whose text is empty. decimal.Parse then throws,
                    // and the reply carries code 1 before any table is touched.
                    cmd = new OleDbCommand("SELECT SUM(prezzoTotale) FROM TABCONTI WHERE CODCONTO=?", oConn);
                    cmd.Parameters.AddWithValue("@CODCONTO", numConto);
                    rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        totVuoto = decimal.Parse(rdr[0].ToString());
                    }
                    rdr.Close();

                    // Column 4 of the TABTAVOLI row holds the state tested below.
                    cmd = new OleDbCommand("SELECT * FROM TABTAVOLI WHERE NUMERO=?", oConn);
                    cmd.Parameters.AddWithValue("@NUMERO", Tavolo);
                    rdr = cmd.ExecuteReader();

                    // This loop runs once per TABTAVOLI row with that number. If the table does
                    // not exist, the loop never runs and Result stays empty, so the reply starts
                    // with '|' and nothing is written.
                    while (rdr.Read())
                    {

                        // '|' on two bools evaluates both sides. The state is compared after Trim,
                        // so a state that is LIBERATO padded with spaces, or one that is blank,
                        // lets the restore go ahead.
                        if (rdr[4].ToString().Trim() == "LIBERATO" | rdr[4].ToString().Trim() == "")
                        {
                            functionLibrary.logger(3, "Ripristino Conto su Tavolo " + Tavolo);
                            functionLibrary.logger(3, "Aggiorno stato tavolo " + Tavolo + " a valore: " + totVuoto.ToString("N02") + " con conto: " + NC);
                            comm.Parameters.Clear();
                            // The table takes the new code NC and the summed total in N02 form,
                            // stored as text. For example, 1234.5 is written as 1.234,50 under a
                            // comma-decimal culture.
                            comm.CommandText = "UPDATE TABTAVOLI SET STATO='OCCUPATO', CODICECONTO='" + NC + "',VALORE='" + totVuoto.ToString("N02") + "' WHERE NUMERO=?";
                            comm.Parameters.AddWithValue("@NUMERO", Tavolo);
                            functionLibrary.logger(4, comm.CommandText);
                            nRecord = comm.ExecuteNonQuery();
                            functionLibrary.logger(4, "Record Aggiornati: " + nRecord);

                            functionLibrary.logger(3, "Aggiorno Movimento a RIPRISTINATO conto: " + numConto);
                            comm.Parameters.Clear();
                            comm.CommandText = "UPDATE TABMOVIMENTI SET TIPO ='6' WHERE CODCONTO=?";
                            comm.Parameters.AddWithValue("@CODCONTO", numConto);
                            functionLibrary.logger(4, comm.CommandText);
                            nRecord = comm.ExecuteNonQuery();
                            functionLibrary.logger(4, "Record Aggiornati: " + nRecord);

                            functionLibrary.logger(3, "Aggiorno CONTI a RIPRISTINATO conto: " + numConto);
                            comm.Parameters.Clear();
                            comm.CommandText = "UPDATE TABCONTI SET STATOTAVOLO ='RIPRISTINATO' WHERE CODCONTO=?";
                            comm.Parameters.AddWithValue("@CODCONTO", numConto);
                            functionLibrary.logger(4, comm.CommandText);
                            nRecord = comm.ExecuteNonQuery();
                            functionLibrary.logger(4, "Record Aggiornati: " + nRecord);

                            functionLibrary.logger(3, "Inserisco articoli su nuovo conto: " + NC+" in tabella temporanea");
                            comm.Parameters.Clear();
                            // Every line of the old bill is copied into TABCONTITEMP under NC,
                            // with the current time, an empty TIPO and state APERTO. This is the
                            // table inserisciMovimentiEconti reads from when the bill is closed
                            // again. The date is spliced as text in day/month/year order.
                            comm.CommandText = "INSERT INTO TABCONTITEMP (QTA,CODART,ART,DESCRIZIONE,PREZZO,PREZZOTOTALE,IVA,CODCONTO,DATA,NTAVOLO,CODCAM,TIPO,STATOTAVOLO,CODCASSA,IDMOVIMENTO,VARIANTI) SELECT QTA,CODART,ART,DESCRIZIONE,PREZZO,PREZZOTOTALE,IVA,'" + NC + "','" + DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss") + "',NTAVOLO,CODCAM,'','APERTO',CODCASSA,IDMOVIMENTO,VARIANTI FROM TABCONTI WHERE CODCONTO=?";
                            comm.Parameters.AddWithValue("@CODCONTO", numConto);
                            functionLibrary.logger(4, comm.CommandText);
                            nRecord = comm.ExecuteNonQuery();
                            functionLibrary.logger(4, "Record Aggiornati: " + nRecord);

                            functionLibrary.logger(3, "Aggiorno varianti del conto " + numConto + " associandole al conto " + NC  );
                            comm.Parameters.Clear();
                            // The variants must follow the copied lines to NC. Writers and views
                            // look variants up by IDMOVIMENTO together with the bill code, and the
                            // copied lines keep their IDMOVIMENTO.
                            comm.CommandText = "UPDATE TAB_CONTI_VARIANTI SET CODCONTO='" + NC + "' WHERE CODCONTO=?";
                            comm.Parameters.AddWithValue("@CODCONTO", numConto);
                            functionLibrary.logger(4, comm.CommandText);
                            nRecord = comm.ExecuteNonQuery();
                            functionLibrary.logger(4, "Record Aggiornati: " + nRecord);

                            if (risultato == "-1" && numvariante != "0")
                            {
                                functionLibrary.logger(3, "Aggiorno Valore Debito Cliente " + numvariante + " eliminando importo " + prezzovariante);
                                comm.Parameters.Clear();
                                comm.CommandText = "UPDATE TABCLIENTI SET VALORE =VALORE-" + prezzovariante.Replace(',', '.') + " WHERE CODCLI=" + numvariante;
                                functionLibrary.logger(4, comm.CommandText);
                                nRecord = comm.ExecuteNonQuery();
                                functionLibrary.logger(4, "Record Aggiornati: " + nRecord);
                            }

                            functionLibrary.logger(2, "Ripristino conto " + numConto + " terminato");
                            // Success leaves prodDaSt and the new code empty in the reply. Only
                            // Tavolo and the summed total describe the restored table bill.
                            Result = "0" + "|" + "Conto Ripristinato";

                        }
                        else
                        {
                            // Another bill occupies the table, so nothing is written. Code 1
                            // carries a message asking for the table to be freed first.
                            functionLibrary.logger(1, "Ripristino conto " + numConto + " NON EFFETTUATO perchè il tavolo di destinazione risulta OCCUPATO");
                            Result = "1" + "|" + "Il Tavolo " + Tavolo + " Risulta Occupato" + "\n" + "Liberare il tavolo prima e poi eseguire il ripristino";
                        }

                        // This line is logged for every table row read, whether or not the restore
                        // took place.
                        functionLibrary.logger(2, "Funzione di Ripristino conto " + numConto + " terminato");
                        
                    }

                    rdr.Close();

                }

                // Result already holds "code|message", so the reply has six '|'-separated fields:
                // code, message, Tavolo, prodDaSt, totVuoto and the new code. The last field is
                // empty for table bills.
                Command = Command + Result + "|" + Tavolo + "|" + prodDaSt + "|" + totVuoto + "|" + ripristinaNumeroConto;
                oConn.Close();
                functionLibrary.logger(4, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();

                return Command;

            } catch (Exception ex) {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                // The failure reply keeps the same six-field layout with whatever values had been
                // gathered. Updates executed before the exception are not undone here.
                return "1" + "|" + ex.Message + "|" + Tavolo + "|" + prodDaSt + "|" + totVuoto + "|" + ripristinaNumeroConto;
            }
        }

        /// <summary>
        /// This lock is static, so it is shared by every instance of the class within the process.
        /// Two bills closed together in this process therefore cannot read the same counter value;
        /// processes outside this one are not held by it.
        /// </summary>
        private static readonly object syncContatore = new object();

        /// <summary>
        /// Returns the document number for the bill being closed and stores that number plus one
        /// for the next closure. The counter row is chosen by the remapped type code and the
        /// register code from Cassa.exe.
        /// </summary>
        private string leggiProssimoNumConto(string descTipoConto, string idTipoConto)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();
            // cnt stays 0 until a row is read. It is also what the catch returns.
            int cnt = 0;

            // Reading and raising the counter is one step for the bills closed at the same time.
            Monitor.Enter(syncContatore);
            try
            {
                functionLibrary.logger(3, "Decodifica ID Tipo Chiusura da: " + idTipoConto);
                // The incoming type code is remapped before use: "1" reads counter 2, "2" reads
                // counter 3 and "3" reads counter 1. Any other value is used unchanged, but it
                // must parse as an integer below or the method returns "0". The caller's string is
                // not affected by this remapping.
                if (idTipoConto == "1")
                {
                    idTipoConto = "2";
                }
                else if (idTipoConto == "2")
                {
                    idTipoConto = "3";
                }
                else if (idTipoConto == "3")
                {
                    idTipoConto = "1";
                }
                functionLibrary.logger(3, "Decodificato in ID Tipo Chiusura: " + idTipoConto);

                functionLibrary.logger(4, "Get parametri da Cassa");
                // Cassa.exe sits in the folder named by pathGarlalinCashLight in this
                // application's own settings. Its codiceCassa setting picks the register row; if
                // that key is missing, .Value throws and "0" is returned.
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                functionLibrary.logger(3, "Lettura contatore " + descTipoConto);
                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();
                // CODSCONTRINI is bound as an int and CODCASSA as a string, in the order of the
                // placeholders.
                OleDbCommand cmd = new OleDbCommand("SELECT NCONTO FROM TABCONTSCONTRINI WHERE CODSCONTRINI = ? AND CODCASSA=?", oConn);
                cmd.Parameters.AddWithValue("@CODSCONTRINI", int.Parse(idTipoConto));
                cmd.Parameters.AddWithValue("@CODCASSA", fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                functionLibrary.logger(4, cmd.CommandText);
                OleDbDataReader rdr = cmd.ExecuteReader();

                // If several rows match, the last one wins. If none matches, cnt stays 0, the
                // update below touches no row, and every call returns "0".
                while (rdr.Read())
                {
                    cnt = int.Parse(rdr[0].ToString());
                }
                rdr.Close();
                functionLibrary.logger(2, "Contatore " + descTipoConto + ": " + cnt + " rilevato");
                // Example: a stored NCONTO of 41 gives this bill the number 41, and 42 is written
                // back for the next closure.
                int cntNext = cnt + 1;
                functionLibrary.logger(3, "Nuovo Contatore " + descTipoConto + ": " + cntNext);
                functionLibrary.logger(3, "Aggiorno Contatori in DB");
                // cntNext is spliced into the text as an integer. The two filters stay positional
                // parameters in the same order as in the select.
                cmd = new OleDbCommand("UPDATE TABCONTSCONTRINI SET NCONTO = " + cntNext + " WHERE CODSCONTRINI = ? AND CODCASSA=?", oConn);
                cmd.Parameters.AddWithValue("@CODSCONTRINI", int.Parse(idTipoConto));
                cmd.Parameters.AddWithValue("@CODCASSA", fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                functionLibrary.logger(4, cmd.CommandText);
                int res = cmd.ExecuteNonQuery();
                functionLibrary.logger(3, "Aggiornato " + res.ToString() + " Record");

                //Ritorno il valore letto in incremento prima di chiudere la connessione a DB. In questo modo se ci sono errori nella lettura in chiusura manterò comunque il valore preso dal DB e lo incrementerò all'invocazione successiva
                return cnt.ToString();

            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                // On failure the method returns the value read so far. That is 0 if the read
                // itself failed, or the read value if only the update failed; in that case the
                // stored counter was not advanced, so the next call gets the same number.
                return cnt.ToString();
            }
            finally
            {
                // The connection closes before the lock is released. The next caller therefore
                // reads only after this update has run or failed.
                oConn.Close();
                Monitor.Exit(syncContatore);
            }

        }

        /// <summary>
        /// Reads or advances the order counter stored as text in TABEXTRA under TIPO 'COD_COMANDE'.
        /// "R" or "leggi" returns the stored value. "W" or "aggiorna" writes value plus one and
        /// returns it. "B" does the same through a query that yields 0 for a NULL value. Nothing
        /// happens, and "0" is returned, unless the viewCodContoComande switch is "1".
        /// </summary>
        public string trovaNumeroComanda(string tipo,string statoParametro,string codStampante=null)
        {
            if (tipo == "R")
            {
                tipo = "leggi";
            }
            if (tipo == "W")
            {
                tipo = "aggiorna";
            }

            // The returned text stays "0" for an unknown tipo, when the switch is off, or when a
            // failure occurs before any value is set.
            string cnt = "0";

            int cntint = 0;
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try
            {
                // This filter is appended to every query below. With a printer code it becomes a
                // '?' placeholder, so each command binds exactly one parameter in that case.
                // Without a code it selects the row whose valore1 is '0'.
                string filtroStampante = "and valore1 = '0'";

                if (!string.IsNullOrEmpty(codStampante))
                {
                    filtroStampante = "and valore1 = ?";
                }

                // A blank statoParametro means the switch is read from Cassa.exe. A non-blank
                // value is used as given and must be exactly "1" for any database access to
                // happen.
                if (statoParametro.Trim() == String.Empty)
                {
                    functionLibrary.logger(4, "Get parametri da Cassa Server");
                    // The Cassa.exe settings are opened on every call. A missing
                    // viewCodContoComande key throws, and the catch returns "0".
                    Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                    functionLibrary.logger(3, "Stato parametro viewCodContoComande letto da server: " + fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString());
                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                    {
                        oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                        oConn.Open();
                        // In this branch the plain read runs for every tipo, including "B". A
                        // non-numeric VALORE therefore throws here before the "B" block is
                        // reached.
                        OleDbCommand cmd = new OleDbCommand("SELECT VALORE FROM TABEXTRA WHERE TIPO='COD_COMANDE' " + filtroStampante, oConn);
                        if (!string.IsNullOrEmpty(codStampante))
                        {
                            cmd.Parameters.AddWithValue("@valore1", codStampante.Trim());
                        }
                        OleDbDataReader rdr = cmd.ExecuteReader();

                        // The last matching row wins. With no matching row cntint stays 0, so
                        // "aggiorna" writes 1.
                        while (rdr.Read())
                        {
                            cntint = int.Parse(rdr[0].ToString());
                        }

                        rdr.Close();

                        functionLibrary.logger(3, "Lettura Contatore: " + cntint.ToString());

                        if (tipo == "leggi")
                        {
                            cnt = cntint.ToString();
                        }
                        if (tipo == "aggiorna")
                        {
                        
                            cntint = cntint + 1 ;
                            functionLibrary.logger(3, "Aggiorno Contatore Conti Comande setto [" + cntint + "]");
                            // The new value is written as quoted text, so VALORE keeps its text
                            // form. Example: a stored '17' becomes '18', and 18 is returned.
                            OleDbCommand cmdupd = new OleDbCommand(String.Format("UPDATE TABEXTRA SET VALORE='{0}' WHERE TIPO='COD_COMANDE' {1}", cntint, filtroStampante), oConn);
                            if (!string.IsNullOrEmpty(codStampante))
                            {
                                cmdupd.Parameters.AddWithValue("@valore1", codStampante.Trim());
                            }
                            functionLibrary.logger(4, cmdupd.CommandText);
                            cmdupd.ExecuteNonQuery();

                            cnt = cntint.ToString();
                        }

                        // The "B" block repeats the read through iif and VAL and then updates once
                        // for each row read. All those updates hit the same filtered row.
                        if (tipo == "B")
                        {
                            functionLibrary.logger(3, "Lettura e Aggiornamento Contatore Comande");
                            OleDbCommand cmdint = new OleDbCommand("SELECT iif( val(VALORE) IS NULL, 0, VAL(VALORE)) FROM TABEXTRA WHERE TIPO='COD_COMANDE' " + filtroStampante, oConn);
                            if (!string.IsNullOrEmpty(codStampante))
                            {
                                cmdint.Parameters.AddWithValue("@valore1", codStampante.Trim());
                            }
                            functionLibrary.logger(4, cmdint.CommandText);
                            OleDbDataReader rdrint = cmdint.ExecuteReader();

                            while (rdrint.Read())
                            {
                                functionLibrary.logger(3, "Contatore Comanda Letto: " + rdrint[0].ToString());
                                // Example: a VALORE of '9' becomes '10'. cnt holds the written
                                // value, so it is the value returned.
                                int cntInscrementato = int.Parse(rdrint[0].ToString()) + 1;
                                cnt = cntInscrementato.ToString();
                                functionLibrary.logger(4, "Aggiornamento contatore a: " + cnt);
                                OleDbCommand cmdupd = new OleDbCommand("update tabExtra set valore ='" + cnt + "' where TIPO='COD_COMANDE' " + filtroStampante, oConn);
                                if (!string.IsNullOrEmpty(codStampante))
                                {
                                    cmdupd.Parameters.AddWithValue("@valore1", codStampante.Trim());
                                }
                                functionLibrary.logger(4, cmdupd.CommandText);
                                cmdupd.ExecuteNonQuery();
                                functionLibrary.logger(3, "Nuovo Contatore Comanda: " + cnt.ToString());
                            }
                            rdrint.Close();
                        }

                        // Chiudo la connessione
                        if (oConn.State != System.Data.ConnectionState.Closed)
                        {
                            oConn.Close();
                        }
                    }

                }
                else {
                    functionLibrary.logger(3, "parametro viewCodContoComande ricevuto in input con valore: " + statoParametro);
                    // Any value other than "1" returns "0" without opening the database.
                    if (statoParametro == "1")
                    {
                        oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                        oConn.Open();
                        // Unlike the branch above, the plain read runs here only for "leggi" and
                        // "aggiorna". "B" gets its own read below.
                        if (tipo == "leggi" || tipo == "aggiorna")
                        {

                            OleDbCommand cmd = new OleDbCommand("SELECT VALORE FROM TABEXTRA WHERE TIPO='COD_COMANDE' " + filtroStampante, oConn);
                            if (!string.IsNullOrEmpty(codStampante))
                            {
                                cmd.Parameters.AddWithValue("@valore1", codStampante.Trim());
                            }
                            OleDbDataReader rdr = cmd.ExecuteReader();

                            while (rdr.Read())
                            {
                                cntint = int.Parse(rdr[0].ToString());
                            }

                            rdr.Close();

                            functionLibrary.logger(3, "Lettura Contatore: " + cntint.ToString());

                            if (tipo == "leggi")
                            {
                                cnt = cntint.ToString();
                            }
                            if (tipo == "aggiorna")
                            {

                                cntint = cntint + 1;
                                functionLibrary.logger(3, "Aggiorno Contatore Conti Comande setto [" + cntint + "]");
                                OleDbCommand cmdupd = new OleDbCommand(String.Format("UPDATE TABEXTRA SET VALORE='{0}' WHERE TIPO='COD_COMANDE' {1}", cntint, filtroStampante), oConn);
                                if (!string.IsNullOrEmpty(codStampante))
                                {
                                    cmdupd.Parameters.AddWithValue("@valore1", codStampante.Trim());
                                }
                                functionLibrary.logger(4, cmdupd.CommandText);
                                cmdupd.ExecuteNonQuery();

                                cnt = cntint.ToString();
                            }
                        }

                        // With the switch passed in, "B" is handled only by this block, so a
                        // non-numeric VALORE is read as whatever VAL returns for it.
                        if (tipo == "B")
                        {
                            functionLibrary.logger(3, "Lettura e Aggiornamento Contatore Comande");
                            OleDbCommand cmdint = new OleDbCommand("SELECT iif( val(VALORE) IS NULL, 0, VAL(VALORE)) FROM TABEXTRA WHERE TIPO='COD_COMANDE' " + filtroStampante, oConn);
                            if (!string.IsNullOrEmpty(codStampante))
                            {
                                cmdint.Parameters.AddWithValue("@valore1", codStampante.Trim());
                            }
                            functionLibrary.logger(4, cmdint.CommandText);
                            OleDbDataReader rdrint = cmdint.ExecuteReader();

                            while (rdrint.Read())
                            {
                                functionLibrary.logger(3, "Contatore Comanda Letto: " + rdrint[0].ToString());
                                int cntInscrementato = int.Parse(rdrint[0].ToString()) + 1;
                                cnt = cntInscrementato.ToString();
                                functionLibrary.logger(4, "Aggiornamento contatore a: " + cnt);
                                OleDbCommand cmdupd = new OleDbCommand("update tabExtra set valore ='" + cnt + "' where TIPO='COD_COMANDE' " + filtroStampante, oConn);
                                if (!string.IsNullOrEmpty(codStampante))
                                {
                                    cmdupd.Parameters.AddWithValue("@valore1", codStampante.Trim());
                                }
                                functionLibrary.logger(4, cmdupd.CommandText);
                                cmdupd.ExecuteNonQuery();
                                functionLibrary.logger(3, "Nuovo Contatore Comanda: " + cnt.ToString());
                            }
                            rdrint.Close();

                        }

                        // Chiudo la connessione
                        if (oConn.State != System.Data.ConnectionState.Closed)
                        {
                            oConn.Close();
                        }
                    }
                }

                // On success this is the value read or written. When "aggiorna" or "B" succeeds,
                // it is already the new stored value.
                return cnt;

            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                // If a failure comes after an update, cnt may already hold the value written.
                // Otherwise it is still "0".
                return cnt;

            }
        }

        /// <summary>
        /// Writes the bill numeroConto at table nTavolo as a text print file in the pathExtra
        /// folder, framed by the printer control constants. Data comes from the movement row joined
        /// with its type, the lines in tabConti and their variants. For invoice types "3" and "4"
        /// with stampaScorporoIva "1" it also adds a VAT breakdown. The file is written under a
        /// .tmpP01 name and then renamed to .P01. Errors are logged and swallowed, so the caller
        /// cannot tell that a print failed.
        /// </summary>
        private void scriviContoDaNumConto(string numeroConto,string nTavolo, string intestazioneCliente, string nomeOperatoreIn)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try {
                functionLibrary.logger(4, "Get parametri da Cassa");
                // The Cassa.exe settings are opened on every call, so an edited setting takes
                // effect with the next bill.
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();

                string conto = "";
                string tavolo = "";
                string prodotto = "";
                string totaleConto = "";
                string nonPagato = "";
                string sconto = "0";
                string ticket = "0";
                string bancomat = "0";
                string nonRiscosso = "0";
                string resto = "0";
                string totaleContoVero = "0";
                string percSconto = "0";
                string contanti = "0";
                string IDConto = "";
                string rimanente = "0";
                string dettagliAlqIVA = "";
                string nomeTipoConto = "";
                string emettDatiFiscali = "0";
                int nRecord = 0;

                // There is room for up to ten VAT rate groups. aliquote holds the padded rate
                // text, ivaAliquote the gross after the shared discount, percAliquote the net,
                // impAliquote the tax, and vettRigheAliquote the printed row. nRecord counts the
                // groups. An eleventh group raises IndexOutOfRangeException, which lands in the
                // catch, and no file is written.
                string[] aliquote = new string[10];
                decimal[] percAliquote = new decimal[10];
                decimal[] impAliquote = new decimal[10];
                decimal[] ivaAliquote = new decimal[10];
                string[] vettRigheAliquote = new string[10];
                functionLibrary.logger(3, "Creazione File Stampa Conto " + numeroConto);

                // The order number is read before writing and advanced only after the rename at
                // the end. The number printed is therefore the one still stored, and a failed
                // print leaves it for the next bill.
                string NrC = trovaNumeroComanda("leggi","",null);

                // The join requires TIPO to match a CODICE in TABTIPOCONTI. A movement whose type
                // is missing there yields no row, and the header fields stay empty. Rows come in
                // DATA order.
                OleDbCommand cmd = new OleDbCommand("SELECT c.CODCONTO,c.DATA,b.TIPO,c.NUMEROCONTO,c.IMPORTO, c.NONPAGATO,c.PERCSCONTO,c.TOTSCONTO,c.TOTARROTONDAMENTO,c.TOTALEINIZIALE,c.VALTICKET,c.VALCARTA,c.VALBANCOMAT,c.CODCLI,c.TOTRESTO,c.VALCONTANTI,c.ALIQUOTA,c.TIPO,c.VALCARD,c.SALDOCARD FROM TABTIPOCONTI b, TABMOVIMENTI c WHERE c.CODCONTO=? AND c.TIPO = b.CODICE ORDER BY c.DATA", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", numeroConto);
                functionLibrary.logger(4, cmd.CommandText);
                OleDbDataReader rdr = cmd.ExecuteReader();

                // Fields are overwritten on each row, so the last movement row decides the header
                // and payment figures. The VAT rows, however, build up across rows, because
                // nRecord is never reset.
                while (rdr.Read())
                {
                    IDConto = rdr[0].ToString();
                    conto = "DATA " + DateTime.Parse(rdr[1].ToString()).ToString("dd/MM/yyyy HH.mm");
                    // With hideNconto "1", type "2" bills show only the type name. Every other
                    // case appends ' N: ' and the document number.
                    if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "1" && rdr[17].ToString() == "2")
                    {
                        tavolo = rdr[2].ToString();
                    }
                    else
                    {
                        tavolo = rdr[2].ToString() + " N: " + rdr[3].ToString();
                    }

                    nomeTipoConto = rdr[2].ToString();
                    emettDatiFiscali = rdr[17].ToString();

                    // Type "12" replaces the type line with the type name plus room and
                    // description from tab_Movimenti_camere. If several rows match, the last one
                    // wins.
                    if (emettDatiFiscali.Trim() == "12")
                    {
                        OleDbCommand cmdNoPagato = new OleDbCommand("select camera,descrizione from tab_Movimenti_camere where codconto =?", oConn);
                        cmdNoPagato.Parameters.AddWithValue("@codconto", IDConto);
                        functionLibrary.logger(4, cmdNoPagato.CommandText);
                        OleDbDataReader rdrNoPagato = cmdNoPagato.ExecuteReader();

                        while (rdrNoPagato.Read())
                        {
                            tavolo = rdr[2].ToString() + "\n" + "\n-CAMERA: " + rdrNoPagato[0].ToString() + "\n" + "-  TIPO: " + rdrNoPagato[1].ToString();
                        }
                        rdrNoPagato.Close();

                    }

                    // Each figure keeps the text "0" unless its column text differs from "0". The
                    // text decides, not the value: a column reading "0,00" is formatted and
                    // printed.
                    if (rdr[6].ToString() != "0")
                    {
                        // Example: PERCSCONTO 10 and TOTSCONTO 2,5 give "10% 2,50" under a
                        // comma-decimal culture.
                        percSconto = rdr[6].ToString() + "% " + decimal.Parse(rdr[7].ToString()).ToString("N02");
                    }

                    if (rdr[8].ToString() != "0")
                    {
                        sconto = decimal.Parse(rdr[8].ToString()).ToString("N02");
                    }

                    if (rdr[9].ToString() != "0")
                    {
                        totaleContoVero = decimal.Parse(rdr[9].ToString()).ToString("N02");
                    }

                    if (rdr[10].ToString() != "0")
                    {
                        ticket = decimal.Parse(rdr[10].ToString()).ToString("N02");
                    }

                    if (rdr[11].ToString() != "0")
                    {
                        bancomat = decimal.Parse(rdr[11].ToString()).ToString("N02");
                    }

                    if (rdr[18].ToString() != "0")
                    {
                        decimal.Parse(rdr[18].ToString()).ToString("N02");
                    }

                    if (rdr[19].ToString() != "0")
                    {                                                
                        decimal.Parse(rdr[19].ToString()).ToString("N02");
                    }

                    if (rdr[12].ToString() != "0")
                    {
                        nonRiscosso = decimal.Parse(rdr[12].ToString()).ToString("N02");
                    }

                    if (rdr[5].ToString() == "-1")
                    {
                        nonPagato = "CONTO NON PAGATO";
                    }

                    if (rdr[14].ToString() != "0")
                    {
                        resto = decimal.Parse(rdr[14].ToString()).ToString("N02");
                    }

                    if (rdr[15].ToString() != "0")
                    {
                        contanti = decimal.Parse(rdr[15].ToString()).ToString("N02");
                    }

                    // The total is always formatted with N02, whatever its value, and a
                    // non-numeric value throws.
                    totaleConto = decimal.Parse(rdr[4].ToString()).ToString("N02");

                    // The client header is replaced by two rules around five blank lines in two
                    // cases: invoices when spaziVuotiFattura is true, and type "4" always.
                    // bool.Parse runs on every row, so spaziVuotiFattura must read "True" or
                    // "False" or the print is dropped.
                    if ((bool.Parse(fileConfig.AppSettings.Settings["spaziVuotiFattura"].Value.ToString()) && emettDatiFiscali == "3") | (emettDatiFiscali == "4"))
                    {
                        functionLibrary.logger(4, "Imposto righe Bianche per intestazione Cliente");
                        intestazioneCliente = "----------------------------------------" + "\n" + "\n" + "\n" + "\n" + "\n" + "\n" + "----------------------------------------";
                    }

                    if ((rdr[17].ToString() == "3") && fileConfig.AppSettings.Settings["stampaScorporoIva"].Value.ToString() == "1")
                    {
                        functionLibrary.logger(3, "Calcolo Quantità Castelletti IVA da utilizzare per Fattura");

                        int QTACastIVA = 0;
                        // The two castelletto queries are identical. This first pass only counts
                        // the rate groups, so that the rounding can be split evenly among them in
                        // the second pass.
                        OleDbCommand cmdQTACastellettoIVA = new OleDbCommand("SELECT SUM(a.qta) as QUANTITA,SUM(a.prezzoTotale) as TOTALE  ,a.iva,SUM(a.prezzoTotale  * b.percsconto /100) as TOTALE_SCONTO, b.TOTARROTONDAMENTO FROM tabConti a, TABMOVIMENTI b WHERE a.codConto = ? AND a.CODCONTO = b.CODCONTO AND a.NTAVOLO = ? AND b.numeroConto =? group by a.iva,b.TOTARROTONDAMENTO", oConn);
                        cmdQTACastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto);
                        cmdQTACastellettoIVA.Parameters.AddWithValue("@NTAVOLO", nTavolo);
                        cmdQTACastellettoIVA.Parameters.AddWithValue("@numeroConto", rdr[3].ToString());
                        functionLibrary.logger(4, cmdQTACastellettoIVA.CommandText);
                        OleDbDataReader rdrQTACastellettoIVA = cmdQTACastellettoIVA.ExecuteReader();

                        while (rdrQTACastellettoIVA.Read())
                        {
                            QTACastIVA = QTACastIVA + 1;
                        }
                        rdrQTACastellettoIVA.Close();

                        functionLibrary.logger(4, "Presenza di " + QTACastIVA.ToString() + " da inserire in fattura");

                        functionLibrary.logger(3, "Estraggo Dettagli Castelletti IVA");
                        OleDbCommand cmdCastellettoIVA = new OleDbCommand("SELECT SUM(a.qta) as QUANTITA,SUM(a.prezzoTotale) as TOTALE  ,a.iva,SUM(a.prezzoTotale  * b.percsconto /100) as TOTALE_SCONTO, b.TOTARROTONDAMENTO FROM tabConti a, TABMOVIMENTI b WHERE a.codConto = ? AND a.CODCONTO = b.CODCONTO AND a.NTAVOLO = ? AND b.numeroConto =? group by a.iva,b.TOTARROTONDAMENTO", oConn);
                        cmdCastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto);
                        cmdCastellettoIVA.Parameters.AddWithValue("@NTAVOLO", nTavolo);
                        cmdCastellettoIVA.Parameters.AddWithValue("@numeroConto", rdr[3].ToString());
                        functionLibrary.logger(4, cmdCastellettoIVA.CommandText);
                        OleDbDataReader rdrCastellettoIVA = cmdCastellettoIVA.ExecuteReader();

                        while (rdrCastellettoIVA.Read())
                        {
                            // This is the discount share for one rate group: the total rounding
                            // divided by the number of groups, plus this group's percentage
                            // discount. Example: rounding 0,30 over 3 groups, with 10% off a 50,00
                            // group, gives 0,10 + 5,00 = 5,10. With no groups this loop does not
                            // run.
                            decimal scontoCondiviso = decimal.Parse(rdrCastellettoIVA[4].ToString()) / QTACastIVA + decimal.Parse(rdrCastellettoIVA[3].ToString());

                            string alqCastIVA = rdrCastellettoIVA[2].ToString();
                            aliquote[nRecord] = rdrCastellettoIVA[2].ToString();
                            // Single-digit rates, and rates with a decimal mark, get a leading
                            // zero so that prefixing "1" below forms the divisor. For example, "4"
                            // becomes "04" and then "104", while "22" stays and becomes "122". The
                            // printed rate gets a leading space instead.
                            if (aliquote[nRecord].ToString().Length < 2 || aliquote[nRecord].ToString().Contains(".") || aliquote[nRecord].ToString().Contains(","))
                            {
                                aliquote[nRecord] = "0" + aliquote[nRecord];
                                alqCastIVA = " " + rdrCastellettoIVA[2].ToString();
                            }

                            // bse is built by string concatenation, not addition: 1 + "22" gives
                            // "122". Example: gross 122,00 at 22 gives net 100*122/122 = 100,00
                            // and tax 22,00. Gross 52,00 at 4 gives net 50,00 and tax 2,00.
                            string bse = 1 + aliquote[nRecord];
                            ivaAliquote[nRecord] = decimal.Parse(rdrCastellettoIVA[1].ToString()) - scontoCondiviso;
                            percAliquote[nRecord] = 100 * ivaAliquote[nRecord] / decimal.Parse(bse);
                            impAliquote[nRecord] = ivaAliquote[nRecord] - percAliquote[nRecord];
                            // The columns are net padded to 10, tax padded to 8, the rate, '%'
                            // padded to 5, then gross. PadLeft(1) never adds anything to text that
                            // is already longer.
                            vettRigheAliquote[nRecord] = percAliquote[nRecord].ToString("N02").PadRight(10).PadLeft(1) + " " + impAliquote[nRecord].ToString("N02").PadRight(8) + " " + alqCastIVA + " %".PadRight(5) + ivaAliquote[nRecord].ToString("N02");

                            nRecord = nRecord + 1;

                            functionLibrary.logger(4, "Aliquota: " + alqCastIVA + " Importo: " + ivaAliquote[nRecord - 1].ToString("N02"));
                        }

                        rdrCastellettoIVA.Close();
                        // Here the column title is fixed text. getBillView builds it from language
                        // strings instead.
                        dettagliAlqIVA = "Imponibile Imposta Aliquota Totale";
                    }

                    if ((rdr[17].ToString() == "4") && fileConfig.AppSettings.Settings["stampaScorporoIva"].Value.ToString() == "1")
                    {
                        int QTACastIVA = 0;
                        // Type "4" takes its rates and amounts from TAB_BUFFER_FTT rather than
                        // from the bill lines. The count query again gives the divisor for the
                        // shared rounding.
                        OleDbCommand cmdQTACastellettoIVA = new OleDbCommand("SELECT a.ALIQUOTA_IVA FROM TAB_BUFFER_FTT  a WHERE  a.codConto = ?  group by a.ALIQUOTA_IVA,a.CODCONTO", oConn);
                        cmdQTACastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto);
                        functionLibrary.logger(4, cmdQTACastellettoIVA.CommandText);
                        OleDbDataReader rdrQTACastellettoIVA = cmdQTACastellettoIVA.ExecuteReader();

                        while (rdrQTACastellettoIVA.Read())
                        {
                            QTACastIVA = QTACastIVA + 1;
                        }
                        rdrQTACastellettoIVA.Close();

                        OleDbCommand cmdCastellettoIVA = new OleDbCommand("SELECT a.CODCONTO,a.ALIQUOTA_IVA,a.TOTALE_IVA,SUM(a.TOTALE_IVA  * b.percsconto /100) as TOTALE_SCONTO, b.TOTARROTONDAMENTO  FROM TAB_BUFFER_FTT  a, TABMOVIMENTI b WHERE  a.codConto = ? AND a.CODCONTO = b.CODCONTO group by a.ALIQUOTA_IVA,a.CODCONTO,a.TOTALE_IVA,b.TOTARROTONDAMENTO", oConn);
                        cmdCastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto);
                        functionLibrary.logger(4, cmdCastellettoIVA.CommandText);
                        OleDbDataReader rdrCastellettoIVA = cmdCastellettoIVA.ExecuteReader();

                        while (rdrCastellettoIVA.Read())
                        {
                            decimal scontoCondiviso = decimal.Parse(rdrCastellettoIVA[4].ToString()) / QTACastIVA + decimal.Parse(rdrCastellettoIVA[3].ToString());

                            string alqCastIVA = rdrCastellettoIVA[1].ToString();
                            aliquote[nRecord] = rdrCastellettoIVA[1].ToString();
                            if (aliquote[nRecord].ToString().Length < 2 || aliquote[nRecord].ToString().Contains(".") || aliquote[nRecord].ToString().Contains(","))
                            {
                                aliquote[nRecord] = "0" + aliquote[nRecord];
                                alqCastIVA = " " + rdrCastellettoIVA[1].ToString();
                            }

                            string bse = 1 + aliquote[nRecord];
                            ivaAliquote[nRecord] = decimal.Parse(rdrCastellettoIVA[2].ToString()) - scontoCondiviso;
                            percAliquote[nRecord] = 100 * ivaAliquote[nRecord] / decimal.Parse(bse);
                            impAliquote[nRecord] = ivaAliquote[nRecord] - percAliquote[nRecord];
                            vettRigheAliquote[nRecord] = percAliquote[nRecord].ToString("N02").PadRight(10).PadLeft(1) + " " + impAliquote[nRecord].ToString("N02").PadRight(8) + " " + alqCastIVA + " %".PadRight(5) + ivaAliquote[nRecord].ToString("N02");

                            nRecord = nRecord + 1;

                            functionLibrary.logger(4, "Aliquota: " + alqCastIVA + " Importo: " + ivaAliquote[nRecord - 1].ToString("N02"));
                        }

                        rdrCastellettoIVA.Close();
                        dettagliAlqIVA = "Imponibile Imposta Aliquota Totale";
                    }

                    // When a voucher covers only part of the total and no cash was recorded, the
                    // rest is shown as cash. Example: total 25,00 with a 20,00 voucher gives
                    // Contante 5,00.
                    if (decimal.Parse(rdr[10].ToString()) < decimal.Parse(rdr[4].ToString()) & contanti == "0" & rdr[10].ToString() != "0")
                    {
                        contanti = (decimal.Parse(rdr[4].ToString()) - decimal.Parse(rdr[10].ToString())).ToString("N02");
                    }
                }
                rdr.Close();

                int nRecordConti = 0;
                functionLibrary.logger(3, "Controllo Articoli Conto da inserire.");

                string SQLconti = "";

                // raggruppaConti "0" lists each line by ID. "1" merges lines with equal
                // description, rate, price and variant id, ordered by the first ID, which is
                // result column 6. Any other value leaves the query empty, the reader throws, and
                // no file is written.
                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "0")
                {
                    SQLconti = "SELECT SUM(qta),descrizione,SUM(prezzoTotale),iva,IDMOVIMENTO FROM tabConti WHERE codConto = ? AND NTAVOLO = ? group by descrizione,iva,prezzo,id,IDMOVIMENTO order by ID";
                }
                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "1")
                {
                    SQLconti = "SELECT SUM(qta),descrizione,SUM(prezzoTotale),iva,IDMOVIMENTO,MIN(ID) FROM tabConti WHERE codConto = ? AND NTAVOLO = ? group by descrizione,iva,prezzo,IDMOVIMENTO ORDER BY 6";
                }

                // There are two placeholders, code then table, so only this table's lines are
                // printed.
                OleDbCommand cmdConti = new OleDbCommand(SQLconti, oConn);
                cmdConti.Parameters.AddWithValue("@codConto", numeroConto);
                cmdConti.Parameters.AddWithValue("@NTAVOLO", nTavolo);

                functionLibrary.logger(4, cmdConti.CommandText);
                OleDbDataReader rdrConti = cmdConti.ExecuteReader();

                while (rdrConti.Read())
                {
                    string idMov = rdrConti[4].ToString();// valore conto abbinato alle righe (id)
                    string varianti = "";
                    
                    // SUM(qta) must parse as an int, so a fractional total quantity throws.
                    int qta = int.Parse(rdrConti[0].ToString());
                    string descrizione = rdrConti[1].ToString();
                    decimal prezzo = decimal.Parse(rdrConti[2].ToString());
                    // Here the unit price equals the whole line amount. The exclusion test
                    // therefore looks at the line total, whereas the fiscal writers divide by
                    // quantity first.
                    decimal pu_Article = prezzo;
                    string iva = rdrConti[3].ToString();
                    string xReparto = fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString();

                    // ExludeZeroItemPriceAddition "1" skips lines at or below zero, "2" skips only
                    // exact zeros, and any other value prints every line. A skipped line also
                    // skips its variants and is not counted.
                    if ((prezzo <= decimal.Zero) && (xReparto == "1"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + prezzo.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    } else
                    if ((prezzo == decimal.Zero) && (xReparto == "2"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + prezzo.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    }
                    else
                    {

                        functionLibrary.logger(4, "Inserisco " + qta.ToString() + " " + descrizione + " a prezzo unitario: " + pu_Article.ToString("N02"));
                        // The line is quantity, a space and the description, then the amount
                        // right-aligned so the line fills 40 characters. Example: "2", "Acqua" and
                        // 3,00 pad the price to 40-1-1-5 = 33, giving 40 characters. If quantity
                        // plus description exceed 39 characters, the width goes negative, PadLeft
                        // throws, and the print is dropped.
                        prodotto = prodotto + chrChangeFontModeOlivetti + rdrConti[0].ToString() + " " + rdrConti[1].ToString() + decimal.Parse(rdrConti[2].ToString()).ToString("N02").PadLeft(40 - rdrConti[0].ToString().Length - 1 - rdrConti[1].ToString().Length) + "\n";

                        // A variant id of "0" means the line has no variants to look up.
                        if (idMov != "0")
                        {
                            functionLibrary.logger(3, "Presenti Varianti su articolo. Verifico Stato Inserimento Varianti in Conto impostato a: " + fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString());

                            // && binds tighter than ||. Variants print in two cases:
                            // viewVarInConti is "1" and the exclusion switch is "0", or the switch
                            // is "1" and the line amount is above zero, whatever viewVarInConti
                            // says. With the switch at "2" they never print.
                            if ((fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString() == "1") && (fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "0") || fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "1" && pu_Article > decimal.Zero)
                            {
                                functionLibrary.logger(3, "Controllo e inserisco Varianti");
                                // Variants are matched by the line's IDMOVIMENTO together with the
                                // bill code.
                                OleDbCommand cmdVar = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", oConn);
                                cmdVar.Parameters.AddWithValue("@IDMOVIMENTO", rdrConti[4].ToString());
                                cmdVar.Parameters.AddWithValue("@CODCONTO", numeroConto);
                                functionLibrary.logger(4, cmdVar.CommandText);
                                OleDbDataReader rdrVar = cmdVar.ExecuteReader();

                                while (rdrVar.Read())
                                {
                                    functionLibrary.logger(4, "Inserisco Variante: " + rdrVar[0].ToString().PadRight(31, ' ').Remove(30) + " a Prezzo: " + decimal.Parse(rdrVar[1].ToString()).ToString("N02"));
                                    string piecevar = "   " + rdrVar[0].ToString();
                                    string prezzovar = "(" + decimal.Parse(rdrVar[1].ToString()).ToString("N02") + ")";
                                    int checkLng = piecevar.Length + prezzovar.Length;
                                    int paddcheck = 0;
                                    // Variant lines are 38 characters wide: indent, name, gap,
                                    // then the price in brackets. Example: "   Extra" (8
                                    // characters) and "(1,50)" (6) get a 24-space gap. Longer
                                    // names move the price to the next line, where "\n" padded to
                                    // 33 yields 32 spaces, so the price again ends at column 38.
                                    if (checkLng < (38))
                                    {
                                        paddcheck = (38) - checkLng;
                                        varianti = varianti + chrChangeFontModeOlivetti + piecevar + "".PadRight(paddcheck) + prezzovar + "\n";
                                    }
                                    else {

                                        varianti = varianti + chrChangeFontModeOlivetti + piecevar + "\n".PadRight((39) - prezzovar.Length) + prezzovar + "\n";
                                    }

                                }

                                rdrVar.Close();

                                prodotto = prodotto + varianti;
                            }
                        }

                        nRecordConti = nRecordConti + 1;

                    }

                }

                rdrConti.Close();

                functionLibrary.logger(4, "Numero Articoli Inseriti: " + nRecordConti.ToString());

                functionLibrary.logger(4, "Chiudo Connessione al DB");

                // The connection is closed before any file output, so writing the file does not
                // depend on the database.
                oConn.Close();

                // Invoice headings gain '/' and the current year after the document number.
                if (tavolo.Contains("FATTURA"))
                {
                    tavolo = tavolo + "/" + DateTime.Now.Year.ToString();
                }

                // The file name is made from the type name and the bill code and checked by
                // verificaNomeFileStampa, which throws on any character not allowed in a file
                // name. Replacing ".tmp" with "." turns the .tmpP01 suffix into .P01.
                string fileNameTmp = fileConfig.AppSettings.Settings["pathExtra"].Value.ToString() + Path.DirectorySeparatorChar + verificaNomeFileStampa("TABLET_" + nomeTipoConto + "_" + numeroConto + ".tmpP01");
                string fileName = fileNameTmp.Replace(".tmp", ".");

                functionLibrary.logger(3, "Creo File di Stampa " + fileNameTmp);
                // The writer appends, so a leftover temporary file with the same name keeps its
                // earlier content ahead of this bill.
                StreamWriter file = new StreamWriter(fileNameTmp, true);

                // The header text from intestazioneStampe("1") is written after the centring
                // string and is reused for every extra copy.
                string header = functionLibrary.intestazioneStampe("1");

                file.WriteLine(chrInit);
                file.WriteLine(chrAlignCenter);
                // For type "2" with intestaConto "0", the shop header is left out of this copy and
                // of any later copy.
                if (emettDatiFiscali == "2" && fileConfig.AppSettings.Settings["intestaConto"].Value.ToString() == "0")
                {
                    header = String.Empty;
                }
                file.WriteLine(header);

                file.WriteLine(chrAlignLeft);
                file.WriteLine(chrChangeFontModeOlivetti + conto);
                file.WriteLine(chrChangeFontModeIdemia + " " + tavolo);

                // The third '|'-separated field of printNomeOperatore turns the operator line on.
                // A value with fewer than three fields throws, and the print is dropped.
                if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[2].ToString() == "1")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "Operatore " + nomeOperatoreIn);
                }

                // nTavolo "0" means a bill without a table, so no table line is printed.
                if (nTavolo != "0")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "TAVOLO " + nTavolo);
                }

                functionLibrary.logger(4, "Controllo intestazione cliente");

                // The client header arrives '|'-separated from chiusuraConto. Each part is printed
                // on its own line between two rules.
                if (intestazioneCliente.Trim() != String.Empty)
                {
                    file.WriteLine(chrChangeFontModeOlivetti);
                    file.WriteLine(chrChangeFontModeOlivetti + "--------------------------------");
                    for (int iIn = 0; iIn < intestazioneCliente.Split('|').Length; iIn++)
                    {
                        file.WriteLine(chrChangeFontModeOlivetti + intestazioneCliente.Split('|')[iIn].ToString());
                    }
                    file.WriteLine(chrChangeFontModeOlivetti + "--------------------------------");
                    file.WriteLine(chrChangeFontModeOlivetti);
                }

                file.WriteLine(chrChangeFontModeOlivetti + "".PadLeft(40, char.Parse("-")));
                file.WriteLine(prodotto);
                file.WriteLine(chrChangeFontModeOlivetti + "".PadLeft(40, char.Parse("-")));

                if (totaleContoVero != "0")
                {
                    // The width is 15 minus 'Totale ' minus one, which gives a 7-character field.
                    // For example, '12,00' gets two leading spaces.
                    file.WriteLine(chrChangeFontModeIdemia + " Totale " + decimal.Parse(totaleContoVero).ToString("N02").PadLeft(15 - "Totale ".Length - 1));
                }

                if (percSconto != "0")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "Sconto " + percSconto.PadLeft(40 - "Sconto ".Length));
                }

                if (sconto != "0")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "Arrot. " + sconto.PadLeft(40 - "Arrot. ".Length));
                }

                file.WriteLine(chrChangeFontModeIdemia + " Totale " + decimal.Parse(totaleConto).ToString("N02").PadLeft(15 - "Totale ".Length - 1));

                if (ticket != "0")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "Buoni " + ticket.PadLeft(40 - "Buoni ".Length));
                }

                if (bancomat != "0")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "Carte " + bancomat.PadLeft(40 - "Carte ".Length));
                }
                if (nonRiscosso != "0")
                {
                    // The label of this payment line comes from descFormaPagamento, and the amount
                    // is padded to 40 minus that label's length.
                    file.WriteLine(chrChangeFontModeOlivetti + fileConfig.AppSettings.Settings["descFormaPagamento"].Value.ToString() + " " + nonRiscosso.PadLeft(40 - fileConfig.AppSettings.Settings["descFormaPagamento"].Value.ToString().Length));
                }

                if (contanti != "0")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "Contante " + contanti.PadLeft(40 - "Contante ".Length));
                }

                if (rimanente != "0")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + "Rimanente " + rimanente);
                }

                if (resto != "0")
                {
                    // Resto pads to 40 minus its own length and the label length. For example,
                    // '2,50' is padded to 30.
                    file.WriteLine(chrChangeFontModeOlivetti + "Resto " + resto.PadLeft(40 - resto.Length - "Resto ".Length));
                }

                // Only invoices print the VAT block: the column title followed by the nRecord rows
                // built above. With stampaScorporoIva off, nRecord is 0 and the title is blank, so
                // only an empty prefixed line is printed.
                if (emettDatiFiscali == "3" | emettDatiFiscali == "4")
                {
                    file.WriteLine(chrChangeFontModeOlivetti + dettagliAlqIVA);
                    for (int xUIn = 0; xUIn < nRecord; xUIn++)
                    {
                        file.WriteLine(chrChangeFontModeOlivetti + vettRigheAliquote[xUIn]);
                    }
                }

                if (nonPagato != "")
                {
                    file.WriteLine(chrChangeFontModeIdemia + " " + nonPagato);
                }

                //Gestione dati Conversione euro
                if (fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[0].ToString().Trim() == "1")
                {
                    // cambioValuta has the form 'flag|source|target|rate'. For document types "1"
                    // to "4" the total is multiplied by the rate, parsed in the current culture.
                    // Example: 20,00 at rate 1,10 gives 22,00.
                    if (emettDatiFiscali.Trim() == "1" || emettDatiFiscali.Trim() == "2" || emettDatiFiscali.Trim() == "3" || emettDatiFiscali.Trim() == "4")
                    {
                        string prefValuta = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[1].ToString();
                        string prefValutaTarget = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[2].ToString();
                        string cambio = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[3].ToString();

                        decimal totCambio = (decimal.Parse(totaleConto) *  decimal.Parse(cambio));

                        file.WriteLine(chrChangeFontModeOlivetti);
                        file.WriteLine(chrChangeFontModeOlivetti + "Cambio Valuta " + prefValuta + " " + prefValutaTarget);
                        file.WriteLine(chrChangeFontModeOlivetti + "Cambio " + cambio);
                        file.WriteLine(chrChangeFontModeOlivetti + "Totale " + prefValutaTarget + " " + totCambio.ToString("N02"));

                    }
                }

                if (emettDatiFiscali == "4" | emettDatiFiscali == "3")
                {

                    string intestazioneSecondaria = string.Empty;

                    // The secondary header is the fourth '|'-separated field of
                    // confCustomParameter. A value with fewer fields throws, and the whole print
                    // is dropped.
                    if (String.IsNullOrWhiteSpace(intestazioneSecondaria) && !String.IsNullOrWhiteSpace(fileConfig.AppSettings.Settings["confCustomParameter"].Value.ToString().Split('|')[3].ToString()))
                    {
                        intestazioneSecondaria = fileConfig.AppSettings.Settings["confCustomParameter"].Value.ToString().Split('|')[3].ToString();
                    }
                    
                    if (intestazioneSecondaria.Trim() != String.Empty)
                    {
                        file.WriteLine(chrChangeFontModeOlivetti);
                        file.WriteLine(chrChangeFontModeOlivetti + intestazioneSecondaria);
                    }
                }

                //Inserimento codice Conto

                if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "0")
                {
                    // hideNconto "0" adds the bill code at the foot.
                    file.WriteLine(chrChangeFontModeOlivetti);
                    file.WriteLine(chrChangeFontModeOlivetti + "ID CONTO " + IDConto);
                }

                //Inserimento numero comanda
                if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1" && nTavolo == "0")
                {

                    file.WriteLine(chrChangeFontModeOlivetti);
                    // The order number read at the start is printed only when viewCodContoComande
                    // is "1" and the bill has no table.
                    file.WriteLine(chrChangeFontModeIdemia + " NUMERO. " + NrC);

                }

                //Inserimento dicitura firma
                if (emettDatiFiscali.Trim() == "12")
                {

                    // Type "12" bills end with a signature caption and a line to sign on.
                    file.WriteLine(chrChangeFontModeOlivetti);
                    file.WriteLine(chrChangeFontModeIdemia + " FIRMA CLIENTE");
                    file.WriteLine(chrChangeFontModeOlivetti);
                    file.WriteLine(chrChangeFontModeOlivetti + "----------------------------------");

                }

                // This ends the first copy. The invoice copies below repeat the body, and each
                // ends with its own cut.
                file.WriteLine(chrCutPaper);

                if (emettDatiFiscali == "3" || emettDatiFiscali == "4")
                {
                    if (int.Parse(fileConfig.AppSettings.Settings["nCopieFattura"].Value.ToString()) > 1)
                    {
                        functionLibrary.logger(3, "Numero Copie Fattura da stampare: " + fileConfig.AppSettings.Settings["nCopieFattura"].Value.ToString());

                        // nCopieFattura counts all copies, so the loop adds n-1 more; for example,
                        // 3 writes two extra copies. The extra copies differ from the first one:
                        // the client header goes out as a single line with its '|' separators,
                        // there is no operator line, and the discount is padded four columns
                        // wider.
                        for (int iInv = 1; iInv < (int.Parse(fileConfig.AppSettings.Settings["nCopieFattura"].Value.ToString())); iInv++)
                        {

                            functionLibrary.logger(3, "Preparazione copia Fattura " + iInv.ToString());
                            file.WriteLine(chrInit);
                            file.WriteLine(chrAlignCenter);
                            file.WriteLine(header);
                            file.WriteLine(chrAlignLeft);

                            file.WriteLine(chrChangeFontModeOlivetti + conto);
                            file.WriteLine(chrChangeFontModeIdemia + " " + tavolo);
                            if (nTavolo != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "TAVOLO " + nTavolo);
                            }
                            file.WriteLine(chrChangeFontModeOlivetti + intestazioneCliente);
                            file.WriteLine(chrChangeFontModeOlivetti + "".PadLeft(40, char.Parse("-")));
                            file.WriteLine(prodotto);
                            file.WriteLine(chrChangeFontModeOlivetti + "".PadLeft(40, char.Parse("-")));

                            if (totaleContoVero != "0")
                            {
                                file.WriteLine(chrChangeFontModeIdemia + " Totale " + decimal.Parse(totaleContoVero).ToString("N02").PadLeft(15 - "Totale ".Length - 1));
                            }

                            if (percSconto != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "Sconto " + percSconto.PadLeft(40 - "Sconto ".Length + 4));
                            }
                            if (sconto != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "Arrot. " + sconto.PadLeft(40 - "Arrot. ".Length));
                            }

                            file.WriteLine(chrChangeFontModeIdemia + " Totale " + decimal.Parse(totaleConto).ToString("N02").PadLeft(15 - "Totale ".Length - 1));
                            if (ticket != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "Buoni " + ticket.PadLeft(40 - "Buoni ".Length));
                            }
                            if (bancomat != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "Carte " + bancomat.PadLeft(40 - "Carte ".Length));
                            }

                            if (nonRiscosso != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + fileConfig.AppSettings.Settings["descFormaPagamento"].Value.ToString() + " " + nonRiscosso.PadLeft(40 - fileConfig.AppSettings.Settings["descFormaPagamento"].Value.ToString().Length));
                            }

                            if (contanti != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "Contante " + contanti.PadLeft(40 - "Contante ".Length));
                            }
                            if (rimanente != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "Rimanente " + rimanente);
                            }
                            if (resto != "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + "Resto " + resto.PadLeft(40 - resto.Length - "Resto ".Length));
                            }

                            if (emettDatiFiscali == "3" | emettDatiFiscali == "4")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti + dettagliAlqIVA);
                                for (int xUIn = 0; xUIn < nRecord; xUIn++)
                                {
                                    file.WriteLine(chrChangeFontModeOlivetti + vettRigheAliquote[xUIn]);
                                }
                            }

                            if (nonPagato != "")
                            {
                                file.WriteLine(chrChangeFontModeIdemia + " " + nonPagato);
                            }

                            //Gestione dati Conversione euro
                            if (fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[0].ToString().Trim() == "1")
                            {
                                if (emettDatiFiscali.Trim() == "1" || emettDatiFiscali.Trim() == "2" || emettDatiFiscali.Trim() == "3" || emettDatiFiscali.Trim() == "4")
                                {
                                    string prefValuta = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[1].ToString();
                                    string prefValutaTarget = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[2].ToString();
                                    string cambio = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[3].ToString();

                                    decimal totCambio = (decimal.Parse(totaleConto) * decimal.Parse(cambio));

                                    file.WriteLine(chrChangeFontModeOlivetti);
                                    file.WriteLine(chrChangeFontModeOlivetti + "Cambio Valuta " + prefValuta + " " + prefValutaTarget);
                                    file.WriteLine(chrChangeFontModeOlivetti + "Cambio " + cambio);
                                    file.WriteLine(chrChangeFontModeOlivetti + "Totale " + prefValutaTarget + " " + totCambio.ToString("N02"));

                                }
                            }

                            if (emettDatiFiscali == "4" | emettDatiFiscali == "3")
                            {

                                string intestazioneSecondaria = string.Empty;

                                if (String.IsNullOrWhiteSpace(intestazioneSecondaria) && !String.IsNullOrWhiteSpace(fileConfig.AppSettings.Settings["confCustomParameter"].Value.ToString().Split('|')[3].ToString()))
                                {
                                    intestazioneSecondaria = fileConfig.AppSettings.Settings["confCustomParameter"].Value.ToString().Split('|')[3].ToString();
                                }

                                if (intestazioneSecondaria.Trim() != String.Empty)
                                {
                                    file.WriteLine(chrChangeFontModeOlivetti);
                                    file.WriteLine(chrChangeFontModeOlivetti + intestazioneSecondaria);
                                }
                            }

                            //Inserimento codice Conto

                            if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "0")
                            {
                                file.WriteLine(chrChangeFontModeOlivetti);
                                file.WriteLine(chrChangeFontModeOlivetti + "ID CONTO " + IDConto);
                            }

                            //Inserimento numero comanda
                            if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1" && nTavolo == "0")
                            {

                                file.WriteLine(chrChangeFontModeOlivetti);
                                file.WriteLine(chrChangeFontModeIdemia + " NUMERO. " + NrC);

                            }

                            file.WriteLine(chrCutPaper);

                        }

                    }
                }

                // Closing flushes the writer before the rename to .P01.
                file.Close();

                functionLibrary.logger(4, "Rinomino File TMP per emissione Stampa da " + fileNameTmp + " in " + fileName);
                // File.Move throws if a file with the .P01 name already exists. In that case the
                // catch runs and the order counter is not advanced.
                File.Move(fileNameTmp, fileName);

                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }

                // The order counter is advanced last, so any failure above leaves the same number
                // for the next bill.
                trovaNumeroComanda("aggiorna", "",null);
            }
            catch (Exception ex) {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
            }
        }

        /// <summary>
        /// Writes the bill as a command script for tipoReg "ZIP". The script goes into a temporary
        /// file named by the current tick count in pathScontrini and is then copied to
        /// scontrino.txt. Items are sold under the VAT code from TABIVA, variants and notes become
        /// PRMSG message lines, discounts apply to the subtotal, and the closing command depends on
        /// metodoPagamento. Errors are logged and swallowed.
        /// </summary>
        private void scriviScontrinoZIP(string numeroConto, string nTavolo, string intestazioneCliente, string nomeOperatoreIn,string metodoPagamento=null)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();
            try
            {
                functionLibrary.logger(3, "Preparazione File Scontrino");
                functionLibrary.logger(4, "Get parametri da Cassa");
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();

                string con = "";
                string sconto = "0";
                string percSconto = "0";
                string contante = "0";
                string tavolo = "";
                string totaleConto = "";
                string dataConto = "";
                string emettDatiFiscali = "";
                string conto = "";
                decimal ivaEsente = 0;
                int ivaEsenteQTA = 0;
                string notaIvaEsente = "";
                string[] aliquote = new string[10];
                decimal[] percAliquote = new decimal[10];
                decimal[] impAliquote = new decimal[10];
                decimal[] ivaAliquote = new decimal[10];
                string[] vettRigheAliquote = new string[10];

                functionLibrary.logger(3, "Creazione File Stampa Scontrino ZIP " + numeroConto);

                // The order number is read here and advanced only after the script has been handed
                // to scontrino.txt, or left behind.
                string NrC = trovaNumeroComanda("leggi","",null);

                // This is the same movement query as the other writers use. Here only the code,
                // type, discount percentage, rounding, cash and total are kept.
                OleDbCommand cmd = new OleDbCommand("SELECT c.CODCONTO,c.DATA,b.TIPO,c.NUMEROCONTO,c.IMPORTO, c.NONPAGATO,c.PERCSCONTO,c.TOTSCONTO,c.TOTARROTONDAMENTO,c.TOTALEINIZIALE,c.VALTICKET,c.VALCARTA,c.VALBANCOMAT,c.CODCLI,c.TOTRESTO,c.VALCONTANTI,c.ALIQUOTA,c.TIPO,c.VALCARD,c.SALDOCARD FROM TABTIPOCONTI b, TABMOVIMENTI c WHERE c.CODCONTO=? AND c.TIPO = b.CODICE ORDER BY c.DATA", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", numeroConto);
                functionLibrary.logger(4, cmd.CommandText);
                OleDbDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    con = rdr[0].ToString();
                    dataConto = "DATA " + DateTime.Parse(rdr[1].ToString()).ToString("dd/MM/yyyy HH.mm");
                    if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "1" && rdr[17].ToString() == "2")
                    {
                        conto = rdr[2].ToString();
                    }
                    else
                    {
                        conto = rdr[2].ToString() + " N: " + rdr[3].ToString();
                    }

                    tavolo = rdr[2].ToString();
                    emettDatiFiscali = rdr[17].ToString();

                    if (rdr[6].ToString() != "0")
                    {
                        percSconto = rdr[6].ToString();
                    }

                    // In this writer sconto holds the rounding column TOTARROTONDAMENTO. It is
                    // sent later as an amount discount labelled ARROT.
                    if (rdr[8].ToString() != "0")
                    {
                        sconto = rdr[8].ToString();
                    }

                    if (rdr[9].ToString() != "0")
                    {
                        decimal.Parse(rdr[9].ToString()).ToString("N02");
                    }

                    if (rdr[10].ToString() != "0")
                    {
                        decimal.Parse(rdr[10].ToString()).ToString("N02");
                    }

                    if (rdr[11].ToString() != "0")
                    {
                        decimal.Parse(rdr[11].ToString()).ToString("N02");
                    }

                    if (rdr[18].ToString() != "0")
                    {
                        decimal.Parse(rdr[18].ToString()).ToString("N02");
                    }

                    if (rdr[19].ToString() != "0")
                    {
                        decimal.Parse(rdr[19].ToString()).ToString("N02");
                    }

                    if (rdr[12].ToString() != "0")
                    {
                        decimal.Parse(rdr[12].ToString()).ToString("N02");
                    }

                    if (rdr[14].ToString() != "0")
                    {
                        decimal.Parse(rdr[14].ToString()).ToString("N02");
                    }

                    if (rdr[15].ToString() != "0")
                    {
                        contante = decimal.Parse(rdr[15].ToString()).ToString("N02");
                    }

                    decimal.Parse(rdr[4].ToString()).ToString("N02");
                    totaleConto = decimal.Parse(rdr[4].ToString()).ToString("N02");

                    // When a voucher covers only part of the total and no cash was recorded, the
                    // cash figure becomes the remainder, for example 25,00 minus 20,00 gives 5,00.
                    if (decimal.Parse(rdr[10].ToString()) < decimal.Parse(rdr[4].ToString()) & contante == "0" & rdr[10].ToString() != "0")
                    {
                        contante = (decimal.Parse(rdr[4].ToString()) - decimal.Parse(rdr[10].ToString())).ToString("N02");
                    }
                }
                rdr.Close();

                // DateTime.Now.Ticks counts 100-nanosecond units, so receipts written in different
                // ticks get different temporary names.
                string codFileTmp = DateTime.Now.Ticks.ToString();

                functionLibrary.logger(3, "Creo File di Stampa " + Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), codFileTmp + ".tmp"));

                // The file is opened in append mode. Every script starts with CLEAR and CHIAVE REG
                // before the sales.
                StreamWriter file = new StreamWriter(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), codFileTmp + ".tmp"), true);
                file.WriteLine("CLEAR");
                file.WriteLine("CHIAVE REG");

                int REPARTO = 0;
                string SQLconti = "";

                // REPARTO is the index of the CODIVA column. It is 5 when lines are listed one by
                // one, and 6 when grouping puts MIN(ID) at index 5. The LEFT OUTER JOIN leaves
                // CODIVA empty for rates missing from TABIVA. Any other raggruppaConti value
                // leaves the query empty, so the reader throws.
                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "0")
                {
                    REPARTO = 5;
                    SQLconti = "SELECT SUM(a.qta),a.descrizione,SUM(a.prezzoTotale),a.iva,a.IDMOVIMENTO,b.CODIVA FROM tabConti a LEFT OUTER JOIN TABIVA b on a.IVA = b.ALIQUOTA WHERE a.codConto = ?  AND a.NTAVOLO = ? group by a.descrizione,a.iva,a.prezzo,a.id,a.IDMOVIMENTO,b.CODIVA order by a.ID";
                }
                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "1")
                {
                    REPARTO = 6;
                    SQLconti = "SELECT SUM(a.qta),descrizione,SUM(a.prezzoTotale),a.iva,a.IDMOVIMENTO,MIN(a.ID),b.CODIVA FROM tabConti a LEFT OUTER JOIN TABIVA b on a.IVA = b.ALIQUOTA WHERE a.codConto = ? AND a.NTAVOLO = ? group by a.descrizione,a.iva,a.prezzo,a.IDMOVIMENTO,b.CODIVA ORDER BY 6";
                }

                OleDbCommand cmdConti = new OleDbCommand(SQLconti, oConn);
                cmdConti.Parameters.AddWithValue("@codConto", numeroConto);
                cmdConti.Parameters.AddWithValue("@NTAVOLO", nTavolo);

                functionLibrary.logger(4, cmdConti.CommandText);
                OleDbDataReader rdrConti = cmdConti.ExecuteReader();

                while (rdrConti.Read())
                {
                    // The VAT code from TABIVA is written as the department of each sale.
                    string CODIVA = rdrConti[REPARTO].ToString();
                    string idMov = rdrConti[4].ToString();// valore conto abbinato alle righe (id)
                    string varianti = "";
                    
                    int qta = int.Parse(rdrConti[0].ToString());
                    string descrizione = rdrConti[1].ToString();
                    decimal prezzo = decimal.Parse(rdrConti[2].ToString());
                    // The unit price is the line total divided by the summed quantity. For
                    // example, 3 pieces totalling 10,50 give 3,50.
                    decimal pu_Article = prezzo / qta;
                    string iva = rdrConti[3].ToString();
                    string xReparto = fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString();

                    // Here the exclusion switch tests the unit price: "1" skips prices at or below
                    // zero and "2" only exact zeros. A skipped line sends neither sale nor
                    // variants.
                    if ((pu_Article <= decimal.Zero) && (xReparto == "1"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + pu_Article.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    }
                    else
                    if ((pu_Article == decimal.Zero) && (xReparto == "2"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + pu_Article.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    }
                    else
                    {

                        functionLibrary.logger(4, "Inserisco " + qta.ToString() + " " + descrizione + " a prezzo unitario: " + pu_Article.ToString("N02").Replace(',', '.'));
                        // Several pieces are sent with QTY and the unit price. A single piece is
                        // sent with the line total. Amounts use N02 with the comma turned into a
                        // point, so 3,50 is sent as 3.50.
                        if (qta > 1)
                        {
                            // The description is padded to 21, single quotes are doubled, and the
                            // result is cut to 20 characters. For example, 'Pizza' is sent as
                            // 'Pizza' followed by 15 spaces inside the quotes.
                            file.WriteLine("VEND REP=" + CODIVA + ",QTY=" + qta + ",PREZZO=" + pu_Article.ToString("N02").Replace(',', '.') + ",DES='" + descrizione.PadRight(21).Replace("'", "''").Remove(20) + "'");
                        }

                        if (qta < 2)
                        {
                            file.WriteLine("VEND REP=" + CODIVA + ",PREZZO=" + prezzo.ToString("N02").Replace(',', '.') + ",DES='" + descrizione.PadRight(21).Replace("'", "''").Remove(20) + "'");
                        }

                        if (idMov != "0")
                        {
                            functionLibrary.logger(3, "Presenti Varianti su articolo. Verifico Stato Inserimento Varianti in Conto impostato a: " + fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString());

                            // The condition has the same form as in scriviContoDaNumConto. With
                            // the exclusion switch at "1", variants follow any line whose total is
                            // above zero.
                            if ((fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString() == "1") && (fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "0") || fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "1" && prezzo > decimal.Zero)
                            {
                                functionLibrary.logger(3, "Controllo e inserisco Varianti");
                                OleDbCommand cmdVar = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", oConn);
                                cmdVar.Parameters.AddWithValue("@IDMOVIMENTO", rdrConti[4].ToString());
                                cmdVar.Parameters.AddWithValue("@CODCONTO", numeroConto);
                                functionLibrary.logger(4, cmdVar.CommandText);
                                OleDbDataReader rdrVar = cmdVar.ExecuteReader();

                                while (rdrVar.Read())
                                {
                                    functionLibrary.logger(4, "Inserisco Variante: " + rdrVar[0].ToString().PadRight(31, ' ').Remove(30) + " a Prezzo: " + decimal.Parse(rdrVar[1].ToString()).ToString("N02").Replace(",","."));
                                    // Variant names are cut to 14 characters and sent with the
                                    // bracketed price as a message line, not as a sale, so they
                                    // add nothing to the total.
                                    file.WriteLine("PRMSG RIGA='" + "  " + rdrVar[0].ToString().PadRight(16).Replace("'", "''").Remove(14) + " " + "(" + decimal.Parse(rdrVar[1].ToString()).ToString("N02").Replace(",",".") + ")" + "'");
                                }

                                rdrVar.Close();

                            }
                        }
                    }
                }

                rdrConti.Close();

                // The connection closes once the lines are written; the rest of the script needs
                // no database access.
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }

                if (ivaEsenteQTA > 0)
                {
                    file.WriteLine("PRMSG RIGA='--------------------------------'");
                    file.WriteLine("PRMSG RIGA='" + ivaEsenteQTA + "  ARTICOLI ESENTI IVA  " + ivaEsente.ToString("N02") + "'");
                    file.WriteLine("PRMSG RIGA='--------------------------------'");
                }

                // percSconto is sent unchanged from PERCSCONTO as a percentage off the subtotal.
                // The rounding follows as an amount with a point as the decimal mark.
                if (percSconto.Trim() != "0")
                {
                    functionLibrary.logger(2, "Inserisco sconto percentuale su scontrino: " + numeroConto + " di " + percSconto + "%");
                    file.WriteLine("PERCA ALI=" + percSconto + ",SUBTOT");
                }
                if (sconto.Trim() != "0")
                {
                    functionLibrary.logger(2, "Inserisco sconto in euro su scontrino: " + numeroConto + " di " + sconto + "");
                    file.WriteLine("SCONTO VAL=" + sconto.Replace(",",".") + ",DESCR='" + "ARROT." + "'" + ",SUBTOT");
                }
                // The operator, table and client lines go after the discounts, as messages before
                // the subtotal.
                if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[2].ToString()=="1")
                {
                    file.WriteLine("PRMSG RIGA=''");
                    file.WriteLine("PRMSG RIGA='Operatore: " + nomeOperatoreIn + "'");
                }

                if (nTavolo.Trim() != "0")
                {
                    file.WriteLine("PRMSG RIGA=''");
                    file.WriteLine("PRMSG RIGA='Tavolo: " + nTavolo + "'");
                    file.WriteLine("PRMSG RIGA=''");
                }

                functionLibrary.logger(4, "Controllo intestazione cliente");

                if (intestazioneCliente.Trim() != String.Empty)
                {
                    file.WriteLine("PRMSG RIGA=''");
                    file.WriteLine("PRMSG RIGA='--------------------------------'");
                    for (int iIn = 0; iIn < intestazioneCliente.Split('|').Length; iIn++)
                    {
                        file.WriteLine("PRMSG RIGA='" + intestazioneCliente.Split('|')[iIn].ToString() + "'");
                    }
                    file.WriteLine("PRMSG RIGA='--------------------------------'");
                    file.WriteLine("PRMSG RIGA=''");
                }

                //Gestione dati Conversione euro
                if (fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[0].ToString().Trim() == "1")
                {
                    // The conversion lines appear only for document types "1" to "4". They use the
                    // N02 total, multiplied by the rate given in cambioValuta.
                    if (emettDatiFiscali.Trim() == "1" || emettDatiFiscali.Trim() == "2" || emettDatiFiscali.Trim() == "3" || emettDatiFiscali.Trim() == "4")
                    {
                        string prefValuta = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[1].ToString();
                        string prefValutaTarget = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[2].ToString();
                        string cambio = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[3].ToString();

                        decimal totCambio = (decimal.Parse(totaleConto) *  decimal.Parse(cambio));

                        file.WriteLine("PRMSG RIGA=''");
                        file.WriteLine("PRMSG RIGA='Cambio Valuta " + prefValuta + " " + prefValutaTarget + "'");
                        file.WriteLine("PRMSG RIGA='Cambio " + cambio + "'");
                        file.WriteLine("PRMSG RIGA='Totale " + prefValutaTarget + " " + totCambio.ToString("N02") + "'");

                    }
                }

                // With hideNconto "0" the bill code is added as a message.
                if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "0")
                {
                    file.WriteLine("PRMSG RIGA=''");
                    file.WriteLine("PRMSG RIGA='ID CONTO " + con + "'");
                }
                //Inserimento numero comanda

                if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1" && nTavolo == "0")
                {

                    file.WriteLine("PRMSG RIGA=''");
                    file.WriteLine("PRMSG RIGA='NUMERO. " + NrC + "'");

                }

                // SUBT comes before the closing command. For metodoPagamento, "3" and "4" share
                // one closing code, and null or unknown values close the same way as "1".
                file.WriteLine("SUBT");

                if (metodoPagamento == "1")
                {
                    file.WriteLine("CHIUS T=1");
                }
                else
                if (metodoPagamento == "2")
                {
                    file.WriteLine("CHIUS T=4");
                }
                else
                if (metodoPagamento == "3")
                {
                    file.WriteLine("CHIUS T=5");
                }
                else
                if (metodoPagamento == "4")
                {
                    file.WriteLine("CHIUS T=5");
                }
                else
                {
                    file.WriteLine("CHIUS T=1");
                }

                file.Close();

                // This switch is read from this application's own settings, not from Cassa.exe.
                if (ConfigurationManager.AppSettings["verificaStatoStampaZIP"].ToString() == "1")
                {
                    // The printer takes scontrino.txt away once printed: wait up to 10 seconds for the previous receipt.
                    for (int attesa = 0; attesa < 20 && File.Exists(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), "scontrino.txt")); attesa++)
                    {
                        Thread.Sleep(500);
                    }
                    // If scontrino.txt is still present after the wait, this receipt is not sent
                    // and its temporary file stays in pathScontrini. The order counter is still
                    // advanced below.
                    if (!File.Exists(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), "scontrino.txt")))
                    {
                        functionLibrary.logger(3, "Copio " + codFileTmp + ".tmp in scointrino.txt in cartella di spool scontrini " + fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString());
                        File.Copy(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), codFileTmp + ".tmp"), fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "scontrino.txt", true);
                        functionLibrary.logger(3, "Elimino " + codFileTmp + ".tmp");
                        File.Delete(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), codFileTmp + ".tmp"));

                    }
                    else
                    {
                        functionLibrary.logger(1, "Scontrino precedente ancora in stampa: " + codFileTmp + ".tmp non inviato");
                    }
                }
                else
                {

                    // Without the wait switch, the copy overwrites scontrino.txt whether or not
                    // the previous receipt has been printed.
                    functionLibrary.logger(3, "Copio " + codFileTmp + ".tmp in scointrino.txt in cartella di spool scontrini " + fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString());
                    File.Copy(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), codFileTmp + ".tmp"), fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "scontrino.txt", true);
                    functionLibrary.logger(3, "Elimino " + codFileTmp + ".tmp");
                    File.Delete(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), codFileTmp + ".tmp"));

                }

                // The counter moves on once the script has been handed over or left behind; only
                // an exception stops it.
                trovaNumeroComanda("aggiorna", "",null);
            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
            }
        }

        /// <summary>
        /// Writes the bill as a file of numbered commands for tipoReg "OLIVETTI", named from the
        /// type and bill code with a .txt extension, directly in pathScontrini. Free-text lines
        /// carry the prefix '112 ;'. Items use one of two command forms, chosen by
        /// usaTotalizzatoreOlivetti. The file ends with a payment line picked by metodoPagamento.
        /// Errors are logged and swallowed.
        /// </summary>
        private void scriviScontrinoOLIVETTI(string numeroConto, string nTavolo, string intestazioneCliente, string nomeOperatoreIn, string metodoPagamento=null)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try
            {
                functionLibrary.logger(3, "Preparazione File Scontrino");
                functionLibrary.logger(4, "Get parametri da Cassa");
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();

                string con = "";
                string sconto = "0";
                string arrot = "0";
                string percSconto = "0";
                string contante = "0";
                string tavolo = "";
                string totaleConto = "";
                string dataConto = "";
                string emettDatiFiscali = "";
                string conto = "";
                decimal ivaEsente = 0;
                int ivaEsenteQTA = 0;
                string notaIvaEsente = "";
                string[] aliquote = new string[10];
                decimal[] percAliquote = new decimal[10];
                decimal[] impAliquote = new decimal[10];
                decimal[] ivaAliquote = new decimal[10];
                string[] vettRigheAliquote = new string[10];

                functionLibrary.logger(3, "Creazione File Stampa Scontrino OLIVETTI " + numeroConto);

                // The order number read here is printed only for bills without a table, and it is
                // advanced after the file is closed.
                string NrC = trovaNumeroComanda("leggi","",null);

                OleDbCommand cmd = new OleDbCommand("SELECT c.CODCONTO,c.DATA,b.TIPO,c.NUMEROCONTO,c.IMPORTO, c.NONPAGATO,c.PERCSCONTO,c.TOTSCONTO,c.TOTARROTONDAMENTO,c.TOTALEINIZIALE,c.VALTICKET,c.VALCARTA,c.VALBANCOMAT,c.CODCLI,c.TOTRESTO,c.VALCONTANTI,c.ALIQUOTA,c.TIPO,c.VALCARD,c.SALDOCARD FROM TABTIPOCONTI b, TABMOVIMENTI c WHERE c.CODCONTO=? AND c.TIPO = b.CODICE ORDER BY c.DATA", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", numeroConto);
                functionLibrary.logger(4, cmd.CommandText);
                OleDbDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    con = rdr[0].ToString();
                    dataConto = "DATA " + DateTime.Parse(rdr[1].ToString()).ToString("dd/MM/yyyy HH.mm");
                    if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "1" && rdr[17].ToString() == "2")
                    {
                        conto = rdr[2].ToString();
                    }
                    else
                    {
                        conto = rdr[2].ToString() + " N: " + rdr[3].ToString();
                    }

                    tavolo = rdr[2].ToString();
                    emettDatiFiscali = rdr[17].ToString();

                    if (rdr[6].ToString() != "0")
                    {
                        percSconto = rdr[6].ToString();
                        // With a percentage discount, this writer keeps the amount TOTSCONTO in
                        // sconto and the rounding separately in arrot, both in N02 form.
                        sconto = decimal.Parse(rdr[7].ToString()).ToString("N02");
                    }

                    if (rdr[8].ToString() != "0")
                    {
                        arrot = decimal.Parse(rdr[8].ToString()).ToString("N02");
                    }

                    if (rdr[9].ToString() != "0")
                    {
                        decimal.Parse(rdr[9].ToString()).ToString("N02");
                    }

                    if (rdr[10].ToString() != "0")
                    {
                        decimal.Parse(rdr[10].ToString()).ToString("N02");
                    }

                    if (rdr[11].ToString() != "0")
                    {
                        decimal.Parse(rdr[11].ToString()).ToString("N02");
                    }

                    if (rdr[18].ToString() != "0")
                    {                        
                        decimal.Parse(rdr[18].ToString()).ToString("N02");
                    }

                    if (rdr[19].ToString() != "0")
                    {                        
                        decimal.Parse(rdr[19].ToString()).ToString("N02");
                    }

                    if (rdr[12].ToString() != "0")
                    {
                        decimal.Parse(rdr[12].ToString()).ToString("N02");
                    }

                    if (rdr[14].ToString() != "0")
                    {
                        decimal.Parse(rdr[14].ToString()).ToString("N02");
                    }

                    if (rdr[15].ToString() != "0")
                    {
                        contante = decimal.Parse(rdr[15].ToString()).ToString("N02");
                    }

                    decimal.Parse(rdr[4].ToString()).ToString("N02");
                    // The total is kept as the raw column text rather than N02. The payment line
                    // later shows the stored value with its comma turned into a point; for
                    // example, 12,5 becomes 12.5.
                    totaleConto = rdr[4].ToString();

                    // When a voucher covers only part of the total and no cash was recorded, the
                    // cash figure is the remainder after the voucher.
                    if (decimal.Parse(rdr[10].ToString()) < decimal.Parse(rdr[4].ToString()) & contante == "0" & rdr[10].ToString() != "0")
                    {
                        contante = (decimal.Parse(rdr[4].ToString()) - decimal.Parse(rdr[10].ToString())).ToString("N02");
                    }
                }
                rdr.Close();

                // There is no temporary stage and no rename here. Append mode adds to any existing
                // file with the same name.
                string nomeFileOlivetti = verificaNomeFileStampa("TABLET_" + tavolo + "_" + numeroConto + ".txt");
                functionLibrary.logger(3, "Creo File di Stampa " + fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString() + "\\" + nomeFileOlivetti);
                StreamWriter file = new StreamWriter(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString() + "\\" + nomeFileOlivetti, true);

                // The file opens with the '1322' line and ends with the '1323' line written after
                // the payment.
                file.WriteLine("1322");

                // The operator, table and client lines are written before any sale.
                if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[2].ToString() == "1")
                {
                    file.WriteLine("112 ;");
                    file.WriteLine("112 ;Operatore: " + nomeOperatoreIn);
                }

                if (nTavolo.Trim() != "0")
                {
                    file.WriteLine("112 ;");
                    file.WriteLine("112 ;Tavolo: " + nTavolo);
                    file.WriteLine("112 ;");
                }

                functionLibrary.logger(4, "Controllo intestazione cliente");

                // Each '|'-separated part of the client header becomes its own free-text line
                // between two dashed rules.
                if (intestazioneCliente.Trim() != String.Empty)
                {

                    file.WriteLine("112 ; ");
                    file.WriteLine("112 ;----------------------------------");
                    for (int iIn = 0; iIn < intestazioneCliente.Split('|').Length; iIn++)
                    {
                        file.WriteLine("112 ; " + intestazioneCliente.Split('|')[iIn].ToString());
                    }
                    file.WriteLine("112 ;----------------------------------");
                    file.WriteLine("112 ; ");
                }

                string SQLconti = "";

                // The grouping choice works as in scriviContoDaNumConto; there is no VAT code
                // column in this query.
                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "0")
                {
                    SQLconti = "SELECT SUM(qta),descrizione,SUM(prezzoTotale),iva,IDMOVIMENTO FROM tabConti WHERE codConto = ? AND NTAVOLO = ? group by descrizione,iva,prezzo,id,IDMOVIMENTO order by ID";
                }
                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "1")
                {
                    SQLconti = "SELECT SUM(qta),descrizione,SUM(prezzoTotale),iva,IDMOVIMENTO,MIN(ID) FROM tabConti WHERE codConto = ? AND NTAVOLO = ? group by descrizione,iva,prezzo,IDMOVIMENTO ORDER BY 6";
                }

                OleDbCommand cmdConti = new OleDbCommand(SQLconti, oConn);
                cmdConti.Parameters.AddWithValue("@codConto", numeroConto);
                cmdConti.Parameters.AddWithValue("@NTAVOLO", nTavolo);

                functionLibrary.logger(4, cmdConti.CommandText);
                OleDbDataReader rdrConti = cmdConti.ExecuteReader();

                while (rdrConti.Read())
                {
                    string idMov = rdrConti[4].ToString();// valore conto abbinato alle righe (id)
                    
                    int qta = int.Parse(rdrConti[0].ToString());
                    string descrizione = rdrConti[1].ToString();
                    decimal prezzo = decimal.Parse(rdrConti[2].ToString());
                    // The unit price is the line total divided by the summed quantity; a zero
                    // total quantity throws, and the file is left unfinished.
                    decimal pu_Article = prezzo / qta;
                    string iva = rdrConti[3].ToString();
                    // nColonne sets the description width. Descriptions are padded to nColonne+1
                    // and cut to nColonne. For example, with 20, 'Acqua' becomes 'Acqua' followed
                    // by 15 spaces. The value is parsed again for every line and must be an
                    // integer.
                    int nColonne = int.Parse(fileConfig.AppSettings.Settings["nColonneScontrino"].Value.ToString());
                    string xReparto = fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString();

                    if ((pu_Article <= decimal.Zero) && (xReparto == "1"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + pu_Article.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    }
                    else
                    if ((pu_Article == decimal.Zero) && (xReparto == "2"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + pu_Article.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    }
                    else
                    {

                        functionLibrary.logger(4, "Inserisco " + qta.ToString() + " " + descrizione + " a prezzo unitario: " + pu_Article.ToString("N02"));

                        if (qta > 1)
                        {
                            // usaTotalizzatoreOlivetti "1" adds the nTotalizzatoreOlivetti value
                            // and, for several pieces, a 'qty x unit' note. "0" uses the other
                            // command with the note only. Any other value writes no sale line, but
                            // the item's variants still follow.
                            if (fileConfig.AppSettings.Settings["usaTotalizzatoreOlivetti"].Value.ToString() == "1")
                            {
                                // The amount is the line total, written by decimal.ToString in the
                                // current culture, so it carries that culture's decimal mark.
                                file.WriteLine("1341 ;" +
                                   prezzo + ";" +
                                   descrizione.PadRight(nColonne + 1).Remove(nColonne) + ";" + ";" +
                                   fileConfig.AppSettings.Settings["nTotalizzatoreOlivetti"].Value.ToString() + " ; " + qta.ToString() + " x " + pu_Article.ToString("N02") + " ; " + "0");
                            }

                            if (fileConfig.AppSettings.Settings["usaTotalizzatoreOlivetti"].Value.ToString() == "0")
                            {
                                file.WriteLine("5325 ;" +
                                    prezzo + ";" +
                                    descrizione.PadRight(nColonne + 1).Remove(nColonne) + ";" + ";" +
                                    " " + qta.ToString() + " x " + pu_Article.ToString("N02") + " ; " + "0");
                            }
                        }

                        // A single piece gets the same command without the quantity note.
                        if (qta < 2)
                        {
                            if (fileConfig.AppSettings.Settings["usaTotalizzatoreOlivetti"].Value.ToString() == "1")
                            {
                                file.WriteLine("1341 ;" +
                                   prezzo + ";" +
                                   descrizione.PadRight(nColonne + 1).Remove(nColonne) + ";" + ";" +
                                   fileConfig.AppSettings.Settings["nTotalizzatoreOlivetti"].Value.ToString() + " ;    ; " + "0");
                            }

                            if (fileConfig.AppSettings.Settings["usaTotalizzatoreOlivetti"].Value.ToString() == "0")
                            {
                                file.WriteLine("5325 ;" +
                                    prezzo + ";" +
                                    descrizione.PadRight(nColonne + 1).Remove(nColonne) + ";" + ";" +
                                    "; " + "0");
                            }
                        }

                        if (idMov != "0")
                        {
                            functionLibrary.logger(3, "Presenti Varianti su articolo. Verifico Stato Inserimento Varianti in Conto impostato a: " + fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString());

                            // The variant condition has the same form as in the other writers;
                            // here the test uses the line total.
                            if ((fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString() == "1") && (fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "0") || fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "1" && prezzo > decimal.Zero)
                            {

                                functionLibrary.logger(3, "Controllo e inserisco Varianti");
                                OleDbCommand cmdVar = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", oConn);
                                cmdVar.Parameters.AddWithValue("@IDMOVIMENTO", rdrConti[4].ToString());
                                cmdVar.Parameters.AddWithValue("@CODCONTO", numeroConto);
                                functionLibrary.logger(4, cmdVar.CommandText);
                                OleDbDataReader rdrVar = cmdVar.ExecuteReader();

                                while (rdrVar.Read())
                                {
                                    functionLibrary.logger(4, "Inserisco Variante: " + rdrVar[0].ToString().PadRight(31, ' ').Remove(30) + " a Prezzo: " + decimal.Parse(rdrVar[1].ToString()).ToString("N02"));
                                    // Each variant is a free-text line with its name cut to 14
                                    // characters and the price in brackets with a point as the
                                    // decimal mark.
                                    file.WriteLine("112 ;" + "  " + rdrVar[0].ToString().PadRight(16).Replace("'", "''").Remove(14) + " " + "(" + decimal.Parse(rdrVar[1].ToString()).ToString("N02").Replace(",", ".") + ")");
                                }

                                rdrVar.Close();

                            }
                        }
                    }

                }

                rdrConti.Close();

                // The connection closes once the lines are done.
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }

                if (ivaEsenteQTA > 0)
                {
                    file.WriteLine("112 ;" + "--------------------------------");
                    file.WriteLine("112 ;" + ivaEsenteQTA + "  " + "ARTICOLI ESENTI IVA" + "  " + ivaEsente.ToString("N02"));
                    file.WriteLine("112 ;" + "--------------------------------");
                }

                if (percSconto.Trim() != "0")
                {
                    functionLibrary.logger(2, "Inserisco sconto percentuale su scontrino: " + numeroConto + " di " + percSconto + "%");
                    file.WriteLine("1332");
                    // A percentage discount writes the amount and the percent, after a '1332'
                    // line; the same '1332' line also comes before the payment.
                    file.WriteLine("1327 ; " + sconto + " ; " + percSconto + "%");
                }
                if (arrot.Trim() != "0")
                {
                    functionLibrary.logger(2, "Inserisco sconto in euro su scontrino: " + numeroConto + " di " + arrot + "");
                    file.WriteLine("1332");
                    // The rounding is written with the same command as the percentage discount,
                    // but carries only the amount.
                    file.WriteLine("1327 ; " + arrot + " ;");
                }

                //Gestione dati Conversione euro
                if (fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[0].ToString().Trim() == "1")
                {
                    if (emettDatiFiscali.Trim() == "1" || emettDatiFiscali.Trim() == "2" || emettDatiFiscali.Trim() == "3" || emettDatiFiscali.Trim() == "4")
                    {
                        string prefValuta = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[1].ToString();
                        string prefValutaTarget = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[2].ToString();
                        string cambio = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[3].ToString();

                        decimal totCambio = (decimal.Parse(totaleConto) * decimal.Parse(cambio));

                        file.WriteLine("112 ;");
                        file.WriteLine("112 ;Cambio Valuta " + prefValuta + " " + prefValutaTarget);
                        file.WriteLine("112 ;Cambio " + cambio);
                        file.WriteLine("112 ;Totale " + prefValutaTarget + " " + totCambio.ToString("N02"));

                    }
                }

                // hideNconto "0" adds the bill code as a free-text line.
                if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "0")
                {
                    file.WriteLine("112 ;");
                    file.WriteLine("112 ;ID CONTO " + con);
                }

                if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1" && nTavolo == "0")
                {

                    file.WriteLine("112 ;");
                    file.WriteLine("112 ;NUMERO. " + NrC);

                }

                file.WriteLine("1332");

                // Only "1" and the default put the total on the payment line. "2" names BUONI, and
                // "3" and "4" write the same line.
                if (metodoPagamento == "1")
                {
                    file.WriteLine("5329 ; " + totaleConto.Replace(',', '.'));
                    
                }
                else
                if (metodoPagamento == "2")
                {
                    file.WriteLine("5329 ; " + "" + ";" + "61" + "; " + "BUONI");

                }
                else
                if (metodoPagamento == "3")
                {
                    file.WriteLine("5329 ; " + "" + ";" + " 45");

                }
                else
                if (metodoPagamento == "4")
                {
                    file.WriteLine("5329 ; " + "" + ";" + " 45");

                }
                else
                {
                    file.WriteLine("5329 ; " + totaleConto.Replace(',','.'));

                }

                file.WriteLine("112 ; ");
                file.WriteLine("1323");
                file.Close();

                // The counter advances after Close, so the number shown on this file stays unique
                // only while no other writer runs at the same time.
                trovaNumeroComanda("aggiorna", "",null);
            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
            }
        }

        /// <summary>
        /// Writes the bill as a quoted-text command file for tipoReg "OLIVETTI_300". It starts with
        /// a 'K' line and the shop header. Text lines are quoted strings ending in '@'. Item lines
        /// carry the price digits and the VAT code, discounts sit between '=' lines, and the
        /// payment line is chosen by metodoPagamento. The file is written as .txt and then renamed
        /// to .SC. Errors are logged and swallowed.
        /// </summary>
        private void scriviScontrinoOLIVETTI300(string numeroConto, string nTavolo, string intestazioneCliente, string nomeOperatoreIn, string metodoPagamento = null)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try
            {
                functionLibrary.logger(3, "Preparazione File Scontrino");
                functionLibrary.logger(4, "Get parametri da Cassa");
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();

                string con = "";
                string sconto = "0";
                string percSconto = "0";
                string ticket = "0";
                string bancomat = "0";
                string nonRiscosso = "0";
                string contante = "0";
                string tavolo = "";
                string totaleConto = "";
                string dataConto = "";
                string emettDatiFiscali = "";
                string conto = "";
                decimal ivaEsente = 0;
                int ivaEsenteQTA = 0;
                string notaIvaEsente = "";
                string[] aliquote = new string[10];
                decimal[] percAliquote = new decimal[10];
                decimal[] impAliquote = new decimal[10];
                decimal[] ivaAliquote = new decimal[10];
                string[] vettRigheAliquote = new string[10];

                functionLibrary.logger(3, "Creazione File Stampa Scontrino OLIVETTI 300" + numeroConto);

                // The order number read here is printed only for bills without a table, and it is
                // advanced after the rename.
                string NrC = trovaNumeroComanda("leggi","",null);

                OleDbCommand cmd = new OleDbCommand("SELECT c.CODCONTO,c.DATA,b.TIPO,c.NUMEROCONTO,c.IMPORTO, c.NONPAGATO,c.PERCSCONTO,c.TOTSCONTO,c.TOTARROTONDAMENTO,c.TOTALEINIZIALE,c.VALTICKET,c.VALCARTA,c.VALBANCOMAT,c.CODCLI,c.TOTRESTO,c.VALCONTANTI,c.ALIQUOTA,c.TIPO,c.VALCARD,c.SALDOCARD FROM TABTIPOCONTI b, TABMOVIMENTI c WHERE c.CODCONTO=? AND c.TIPO = b.CODICE ORDER BY c.DATA", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", numeroConto);
                functionLibrary.logger(4, cmd.CommandText);
                OleDbDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    con = rdr[0].ToString();
                    dataConto = "DATA " + DateTime.Parse(rdr[1].ToString()).ToString("dd/MM/yyyy HH.mm");
                    if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "1" && rdr[17].ToString() == "2")
                    {
                        conto = rdr[2].ToString();
                    }
                    else
                    {
                        conto = rdr[2].ToString() + " N: " + rdr[3].ToString();
                    }

                    tavolo = rdr[2].ToString();
                    emettDatiFiscali = rdr[17].ToString();

                    // Only the percentage is kept. The TOTSCONTO amount is parsed but not printed
                    // by this writer.
                    if (rdr[6].ToString() != "0")
                    {
                        percSconto = rdr[6].ToString();
                        decimal.Parse(rdr[7].ToString()).ToString("N02");
                    }

                    // sconto holds the rounding column TOTARROTONDAMENTO in N02 form.
                    if (rdr[8].ToString() != "0")
                    {
                        sconto = decimal.Parse(rdr[8].ToString()).ToString("N02");
                    }

                    if (rdr[9].ToString() != "0")
                    {
                        decimal.Parse(rdr[9].ToString()).ToString("N02");
                    }

                    if (rdr[10].ToString() != "0")
                    {
                        // ticket holds VALTICKET, bancomat holds VALCARTA and nonRiscosso holds
                        // VALBANCOMAT. Each of these amounts is used only by the payment line.
                        ticket = decimal.Parse(rdr[10].ToString()).ToString("N02");
                    }

                    if (rdr[11].ToString() != "0")
                    {
                        bancomat = decimal.Parse(rdr[11].ToString()).ToString("N02");
                    }

                    if (rdr[18].ToString() != "0")
                    {
                        decimal.Parse(rdr[18].ToString()).ToString("N02");
                    }

                    if (rdr[19].ToString() != "0")
                    {
                        decimal.Parse(rdr[19].ToString()).ToString("N02");
                    }

                    if (rdr[12].ToString() != "0")
                    {
                        nonRiscosso = decimal.Parse(rdr[12].ToString()).ToString("N02");
                    }

                    if (rdr[14].ToString() != "0")
                    {
                        decimal.Parse(rdr[14].ToString()).ToString("N02");
                    }

                    if (rdr[15].ToString() != "0")
                    {
                        contante = decimal.Parse(rdr[15].ToString()).ToString("N02");
                    }

                    decimal.Parse(rdr[4].ToString()).ToString("N02");
                    totaleConto = decimal.Parse(rdr[4].ToString()).ToString("N02");

                    if (decimal.Parse(rdr[10].ToString()) < decimal.Parse(rdr[4].ToString()) & contante == "0" & rdr[10].ToString() != "0")
                    {
                        contante = (decimal.Parse(rdr[4].ToString()) - decimal.Parse(rdr[10].ToString())).ToString("N02");
                    }

                }
                rdr.Close();

                // The type name and bill code make the .txt name, checked by
                // verificaNomeFileStampa. Only the .SC name produced by the rename below marks the
                // finished file.
                string nomeFile = verificaNomeFileStampa("TABLET_" + tavolo + "_" + numeroConto + ".txt");
                functionLibrary.logger(3, "Creo File di Stampa " + Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), nomeFile));

                StreamWriter file = new StreamWriter(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), nomeFile), true);

                string header = functionLibrary.intestazioneStampe("1");

                // The 'K' line comes first, followed by the shop header from
                // intestazioneStampe("1").
                file.WriteLine("K");
                file.WriteLine(header);

                // Text lines are wrapped in double quotes and end with '@'. A line holding only a
                // quoted space makes a blank line.
                if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[2].ToString() == "1")
                {
                    file.WriteLine("\" \"@");
                    file.WriteLine("\"Operatore: " + nomeOperatoreIn + "\"@");
                }

                if (nTavolo.Trim() != "0")
                {
                    file.WriteLine("\" \"@");
                    file.WriteLine("\"Tavolo " + nTavolo + "\"@");
                    file.WriteLine("\" \"@");
                }

                functionLibrary.logger(4, "Controllo intestazione cliente");

                if (intestazioneCliente.Trim() != String.Empty)
                {

                    file.WriteLine("\" \"@");
                    file.WriteLine("\"----------------------------------\"@");
                    for (int iIn = 0; iIn < intestazioneCliente.Split('|').Length; iIn++)
                    {
                        file.WriteLine("\"" + intestazioneCliente.Split('|')[iIn].ToString() + "\"@");
                    }
                    file.WriteLine("\"----------------------------------\"@");
                    file.WriteLine("\" \"@");
                }

                // REPARTO picks the CODIVA column, exactly as in scriviScontrinoZIP.
                int REPARTO = 0;
                string SQLconti = "";

                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "0")
                {
                    REPARTO = 5;
                    SQLconti = "SELECT SUM(a.qta),a.descrizione,SUM(a.prezzoTotale),a.iva,a.IDMOVIMENTO,b.CODIVA FROM tabConti a LEFT OUTER JOIN TABIVA b on a.IVA = b.ALIQUOTA WHERE a.codConto = ?  AND a.NTAVOLO = ? group by a.descrizione,a.iva,a.prezzo,a.id,a.IDMOVIMENTO,b.CODIVA order by a.ID";
                }
                if (fileConfig.AppSettings.Settings["raggruppaConti"].Value.ToString() == "1")
                {
                    REPARTO = 6;
                    SQLconti = "SELECT SUM(a.qta),descrizione,SUM(a.prezzoTotale),a.iva,a.IDMOVIMENTO,MIN(a.ID),b.CODIVA FROM tabConti a LEFT OUTER JOIN TABIVA b on a.IVA = b.ALIQUOTA WHERE a.codConto = ? AND a.NTAVOLO = ? group by a.descrizione,a.iva,a.prezzo,a.IDMOVIMENTO,b.CODIVA ORDER BY 6";
                }

                OleDbCommand cmdConti = new OleDbCommand(SQLconti, oConn);
                cmdConti.Parameters.AddWithValue("@codConto", numeroConto);
                cmdConti.Parameters.AddWithValue("@NTAVOLO", nTavolo);

                functionLibrary.logger(4, cmdConti.CommandText);
                OleDbDataReader rdrConti = cmdConti.ExecuteReader();

                while (rdrConti.Read())
                {
                    string CODIVA = rdrConti[REPARTO].ToString();
                    string idMov = rdrConti[4].ToString();// valore conto abbinato alle righe (id)
                    
                    int qta = int.Parse(rdrConti[0].ToString());
                    string descrizione = rdrConti[1].ToString();
                    decimal prezzo = decimal.Parse(rdrConti[2].ToString());
                    decimal pu_Article = prezzo / qta;
                    string iva = rdrConti[3].ToString();
                    // nColonne is parsed for every line and sets the description width, as in
                    // scriviScontrinoOLIVETTI.
                    int nColonne = int.Parse(fileConfig.AppSettings.Settings["nColonneScontrino"].Value.ToString());
                    string xReparto = fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString();

                    if ((pu_Article <= decimal.Zero) && (xReparto == "1"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + pu_Article.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    }
                    else
                    if ((pu_Article == decimal.Zero) && (xReparto == "2"))
                    {
                        functionLibrary.logger(3, descrizione + " escluso da stampa per importo " + pu_Article.ToString() + " e parametro di esclusione impostato a " + xReparto);
                    }
                    else
                    {

                        functionLibrary.logger(4, "Inserisco " + qta.ToString() + " " + descrizione + " a prezzo unitario: " + pu_Article.ToString("N02"));

                        if ((qta > 1))
                        {
                            // Amounts drop their separators, so 3,50 becomes 350. Example: 2
                            // pieces at 3,50 with CODIVA 1 give "desc" followed by 2*350H1R. A
                            // single piece writes the unit price alone.
                            file.WriteLine("\"" + descrizione.PadRight(nColonne + 1).Replace("'", "''").Remove(nColonne) + "\"" + qta.ToString() + "*" + pu_Article.ToString("N02").Replace(",", "").Replace(".", "") + "H" + CODIVA + "R");
                        }

                        if (qta < 2)
                        {
                            file.WriteLine("\"" + descrizione.PadRight(nColonne + 1).Replace("'", "''").Remove(nColonne) + "\"" + pu_Article.ToString("N02").Replace(",", "").Replace(".", "") + "H" + CODIVA + "R");
                        }

                        if (idMov != "0")
                        {
                            functionLibrary.logger(3, "Presenti Varianti su articolo. Verifico Stato Inserimento Varianti in Conto impostato a: " + fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString());

                            if ((fileConfig.AppSettings.Settings["viewVarInConti"].Value.ToString() == "1") && (fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "0") || fileConfig.AppSettings.Settings["ExludeZeroItemPriceAddition"].Value.ToString() == "1" && prezzo > decimal.Zero)
                            {

                                functionLibrary.logger(3, "Controllo e inserisco Varianti");
                                OleDbCommand cmdVar = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", oConn);
                                cmdVar.Parameters.AddWithValue("@IDMOVIMENTO", rdrConti[4].ToString());
                                cmdVar.Parameters.AddWithValue("@CODCONTO", numeroConto);
                                functionLibrary.logger(4, cmdVar.CommandText);
                                OleDbDataReader rdrVar = cmdVar.ExecuteReader();

                                while (rdrVar.Read())
                                {
                                    functionLibrary.logger(4, "Inserisco Variante: " + rdrVar[0].ToString().PadRight(31, ' ').Remove(30) + " a Prezzo: " + decimal.Parse(rdrVar[1].ToString()).ToString("N02"));
                                    // Each variant is a quoted text line: the name cut to 14
                                    // characters, then the price in brackets with a point as the
                                    // decimal mark.
                                    file.WriteLine("\"" + rdrVar[0].ToString().PadRight(16).Replace("'", "''").Remove(14) + " " + "(" + decimal.Parse(rdrVar[1].ToString()).ToString("N02").Replace(",", ".") + ")" + "\"@");
                                }

                                rdrVar.Close();

                            }
                        }
                    }
                }

                rdrConti.Close();

                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }

                if (ivaEsenteQTA > 0)
                {
                    file.WriteLine("\"" + "--------------------------------" + "\"@");
                    file.WriteLine("\"" + " " + ivaEsenteQTA + "  " + "ARTICOLI ESENTI IVA" + "  " + ivaEsente.ToString("N02") + "\"@");
                    file.WriteLine("\"" + "--------------------------------" + "\"@");
                }

                // A percentage discount is written as the percent followed by '*2M'. The rounding
                // is written as its N02 amount without the comma followed by 'H4M'; for example,
                // 0,50 becomes 050H4M. Each sits between '=' lines.
                if (percSconto.Trim() != "0")
                {
                    functionLibrary.logger(2, "Inserisco sconto percentuale su scontrino: " + numeroConto + " di " + percSconto + "%");
                    file.WriteLine("=");
                    file.WriteLine(percSconto + "*2M");
                    file.WriteLine("=");
                }
                if (sconto.Trim() != "0")
                {
                    functionLibrary.logger(2, "Inserisco sconto in euro su scontrino: " + numeroConto + " di " + sconto + "");
                    file.WriteLine("=");
                    file.WriteLine("" + sconto.Replace(",","") + "H4M");
                    file.WriteLine("=");
                }

                //Gestione dati Conversione euro
                if (fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[0].ToString().Trim() == "1")
                {
                    if (emettDatiFiscali.Trim() == "1" || emettDatiFiscali.Trim() == "2" || emettDatiFiscali.Trim() == "3" || emettDatiFiscali.Trim() == "4")
                    {
                        string prefValuta = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[1].ToString();
                        string prefValutaTarget = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[2].ToString();
                        string cambio = fileConfig.AppSettings.Settings["cambioValuta"].Value.ToString().Split('|')[3].ToString();

                        decimal totCambio = (decimal.Parse(totaleConto) * decimal.Parse(cambio));

                        // The conversion lines are quoted text built from the N02 total, parsed in
                        // the current culture.
                        file.WriteLine("\" \"@");
                        file.WriteLine("\"Cambio Valuta " + prefValuta + " " + prefValutaTarget + "\"@");
                        file.WriteLine("\"Cambio " + cambio + "\"@");
                        file.WriteLine("\"Totale " + prefValutaTarget + " " + totCambio.ToString("N02") + "\"@");

                    }
                }

                if (fileConfig.AppSettings.Settings["hideNconto"].Value.ToString() == "0")
                {
                    file.WriteLine("\" \"@");
                    file.WriteLine("\"ID CONTO " + con + "\"@");
                }
                //Inserimento numero comanda

                if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1" && nTavolo == "0")
                {
                    file.WriteLine("\" \"@");
                    file.WriteLine("\"NUMERO. " + NrC + "\"@");
                }

                // A blank text line and an '=' line come before the payment line.
                file.WriteLine("\" \"@");
                file.WriteLine("=");

                // The payment amount depends on the method: the total for "1" and the default,
                // VALTICKET for "2", VALCARTA for "3" and VALBANCOMAT for "4". "3" and "4" share a
                // suffix. Each amount loses its comma, so 25,00 becomes 2500.
                if (metodoPagamento == "1")
                {
                    file.WriteLine(totaleConto.Replace(",", "") + "H1T");
                }
                else
                if (metodoPagamento == "2")
                {
                    file.WriteLine(ticket.Replace(",", "") + "H5T");
                }
                else
                if (metodoPagamento == "3")
                {
                    file.WriteLine(bancomat.Replace(",", "") + "H3T");
                }
                else
                if (metodoPagamento == "4")
                {
                    file.WriteLine(nonRiscosso.Replace(",", "") + "H3T");
                }
                else
                {
                    file.WriteLine(totaleConto.Replace(",", "") + "H1T");
                }

                file.Close();

                functionLibrary.logger(3, "Cambio estensione file da " + nomeFile + " a " + nomeFile.Replace(".txt", ".SC"));
                // The rename to .SC happens after Close. It throws if a file with the .SC name
                // already exists, and then the counter is not advanced.
                File.Move(Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), nomeFile), Path.Combine(fileConfig.AppSettings.Settings["pathScontrini"].Value.ToString(), nomeFile.Replace(".txt", ".SC")));

                trovaNumeroComanda("aggiorna", "",null);

            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
            }
        }

        /// <summary>
        /// Closes the open lines of bill nConto at table nTavolo. It inserts one TABMOVIMENTI row
        /// with totals and discounts, then copies the matching TABCONTITEMP rows into TABCONTI with
        /// state CHIUSO. Unlike the other helpers it rethrows, so chiusuraConto stops before the
        /// table is freed or anything is printed.
        /// </summary>
        private void inserisciMovimentiEconti(string nConto, string nTavolo, string importoTotale, string idTipoConto,string codCam,string numeroDiConto, string codiceCassa ,int percSconto,decimal valScontoPerc, decimal valArrotondamento,decimal totaleIniziale,string metodoPagamento=null)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try {
                functionLibrary.logger(2, "Inserisco Movimenti e Conti");

                string ticket = "0";
                string carta = "0";
                string bancomat = "0";
                string contante = "0";

                // The whole amount is booked in one payment column: "1" cash, "2" voucher, "3"
                // card, "4" bancomat. A blank or null value means cash. Any other value books
                // nothing in any column.
                if (!String.IsNullOrWhiteSpace(metodoPagamento))
                {

                    if (metodoPagamento == "1")
                    {
                        contante = importoTotale;
                    }

                    if (metodoPagamento == "2")
                    {
                        ticket = importoTotale;
                    }

                    if (metodoPagamento == "3")
                    {
                        carta = importoTotale;
                    }

                    if (metodoPagamento == "4")
                    {
                        bancomat = importoTotale;
                    }

                }
                else
                {
                    contante = importoTotale;
                }

                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();
                functionLibrary.logger(3, "Inserisco Movimento");
                // Fifteen '?' placeholders match the fifteen AddWithValue calls in order. The date
                // is spliced as an Access literal in month/day order. The fixed values are: no
                // customer, not marked unpaid, no change, no card, and SALDOCARD '-1', the value
                // whose N02 form hides the card block in getBillView.
                OleDbCommand cmd = new OleDbCommand("INSERT INTO TABMOVIMENTI (CODCONTO,DATA,IMPORTO,TIPO,TIPOPAGAMENTO,STATOPAGAMENTO,PERCSCONTO,TOTSCONTO,VALTICKET,VALCARTA,VALBANCOMAT,VALCONTANTI,NTAVOLO,TOTARROTONDAMENTO,NUMEROCONTO,CODCLI,NONPAGATO,CODOPERATORE,TOTRESTO,CODCASSA,TOTALEINIZIALE,VALCARD,SALDOCARD) VALUES(?,#" + DateTime.Now.ToString("MM/dd/yyyy HH.mm.ss") + "#,?,?,'','',?,?,?,?,?,?,?,?,?,'0', 0, ?,'0',?,?,'0','-1')", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", nConto);
                cmd.Parameters.AddWithValue("@IMPORTO", importoTotale);
                cmd.Parameters.AddWithValue("@TIPO", idTipoConto);
                cmd.Parameters.AddWithValue("@PERCSCONTO", percSconto.ToString());
                cmd.Parameters.AddWithValue("@TOTSCONTO", valScontoPerc.ToString());
                cmd.Parameters.AddWithValue("@VALTICKET", ticket);
                cmd.Parameters.AddWithValue("@VALCARTA", carta);
                cmd.Parameters.AddWithValue("@VALBANCOMAT", bancomat);
                cmd.Parameters.AddWithValue("@VALCONTANTI", contante);
                cmd.Parameters.AddWithValue("@NTAVOLO", nTavolo);
                cmd.Parameters.AddWithValue("@TOTARROTONDAMENTO", valArrotondamento.ToString());
                cmd.Parameters.AddWithValue("@NUMEROCONTO", numeroDiConto);
                cmd.Parameters.AddWithValue("@CODOPERATORE", codCam);
                cmd.Parameters.AddWithValue("@CODCASSA", codiceCassa);
                cmd.Parameters.AddWithValue("@TOTALEINIZIALE", totaleIniziale.ToString());
                functionLibrary.logger(4, cmd.CommandText);
                // The insert runs through ExecuteReader, and the empty reader is closed at once.
                cmd.ExecuteReader().Close();

                functionLibrary.logger(3, "Inserisco Conti");
                // The lines keep their own fields but take the closing TIPO, state CHIUSO and the
                // current time. Rows for the same code at another table stay in TABCONTITEMP.
                OleDbCommand cmdTabConti = new OleDbCommand("INSERT INTO \r\n TABCONTI (QTA,CODART,ART,DESCRIZIONE,PREZZO,PREZZOTOTALE,IVA,CODCONTO,DATA,NTAVOLO,codCam,CODCASSA,IDMOVIMENTO,VARIANTI,TIPO,STATOTAVOLO) \r\n  SELECT QTA,CODART,ART,DESCRIZIONE,PREZZO,PREZZOTOTALE,IVA,CODCONTO,#" + DateTime.Now.ToString("MM/dd/yyyy HH.mm.ss") + "#,NTAVOLO,CODCAM,CODCASSA,IDMOVIMENTO,VARIANTI,?,'CHIUSO' FROM TABCONTITEMP WHERE CODCONTO = ? AND NTAVOLO = ?", oConn);
                cmdTabConti.Parameters.AddWithValue("@TIPO", idTipoConto);
                cmdTabConti.Parameters.AddWithValue("@CODCONTO", nConto);
                cmdTabConti.Parameters.AddWithValue("@NTAVOLO", nTavolo);

                int nRecord = 0;

                functionLibrary.logger(4, cmdTabConti.CommandText);
                // The count of copied rows is only logged. A bill with no open lines still gets
                // its movement row.
                nRecord = cmdTabConti.ExecuteNonQuery();

                functionLibrary.logger(3, "Righe Inserite in Conti: " + nRecord.ToString());

                oConn.Close();
            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                // throw without an argument keeps the original stack trace for the caller's catch.
                throw;
            }

        }

        /// <summary>
        /// Deletes the closed bill's rows from TABCONTITEMP and frees the table: value '0', state
        /// LIBERATO, no bill code and cleared edit markers. EliminaPrenotazioneInChiusura handles
        /// reservations. "1" keeps DESCRIZIONE. "0" clears it and deletes the reservation through
        /// manageReservation. Any other value only clears it. Errors are logged and swallowed.
        /// </summary>
        private void termineScritturaContoAggiornamentoTbl(string nConto, string nTavolo)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try {
                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();

                functionLibrary.logger(3, "Cancello Conti in Tab Temp");
                OleDbCommand cmdTabContiDel = new OleDbCommand("DELETE FROM TABCONTITEMP WHERE CODCONTO = ? AND NTAVOLO = ?", oConn);
                cmdTabContiDel.Parameters.AddWithValue("@CODCONTO", nConto);
                cmdTabContiDel.Parameters.AddWithValue("@NTAVOLO", nTavolo);
                functionLibrary.logger(4, cmdTabContiDel.CommandText);
                // This delete must follow the copy into TABCONTI. Run earlier, it would leave the
                // closed bill with no lines to print.
                int nRecordDel = cmdTabContiDel.ExecuteNonQuery();
                functionLibrary.logger(3, "Cancellati " + nRecordDel + " da Tab Temp");
                functionLibrary.logger(2, "Aggiorno Stato Tavolo");

                string queryAggiornaStatoTavolo = "UPDATE TABTAVOLI SET VALORE='0', STATO='LIBERATO',CODICECONTO='',DESCRIZIONE='', OPN_EDIT='',OPC_EDIT='',TIMESTAMP_EDIT='',TYPE_EDIT='' where numero =?";

                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");
                
                if (fileConfig.AppSettings.Settings["EliminaPrenotazioneInChiusura"].Value.ToString()=="1")
                {
                    functionLibrary.logger(3, "Parametro Elimina PrenotazioneInChiusura predisposto per lasciare prenotazione attiva su tavolo");
                    queryAggiornaStatoTavolo = "UPDATE TABTAVOLI SET VALORE='0', STATO='LIBERATO',CODICECONTO='', OPN_EDIT='',OPC_EDIT='',TIMESTAMP_EDIT='',TYPE_EDIT='' where numero =?";
                }

                OleDbCommand cmdTabTavoli = new OleDbCommand(queryAggiornaStatoTavolo, oConn);
                cmdTabTavoli.Parameters.AddWithValue("@numero", nTavolo);

                functionLibrary.logger(4, cmdTabTavoli.CommandText);
                int nRecordTavoli = cmdTabTavoli.ExecuteNonQuery();
                functionLibrary.logger(3, "Tavoli Aggiornati: " + nRecordTavoli);

                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }

                if (fileConfig.AppSettings.Settings["EliminaPrenotazioneInChiusura"].Value.ToString() == "0")
                {
                    functionLibrary.logger(3, "Eliminazione Prenotazione");
                    DataSet rs = new DataSet();

                    string operazioneResult = string.Empty;
                    string descrizioneRes = string.Empty;
                    // Only the last returned row counts. A value of '1' in column 13 logs column
                    // 14 as an error, '0' logs it as information, and any other value is not
                    // logged.
                    DataRowCollection dRows = functionLibrary.manageReservation(nConto, nTavolo, "", "", "", "", "", "", "", "", "DELETE").Tables[0].Rows;
                    foreach (DataRow dRow in dRows)
                    {
                        operazioneResult = dRow[13].ToString();
                        descrizioneRes = dRow[14].ToString();
                    }

                    if (operazioneResult == "1")
                    {
                        functionLibrary.logger(1, descrizioneRes);
                    }

                    if (operazioneResult == "0")
                    {
                        functionLibrary.logger(3, descrizioneRes);
                    }

                }

            }
            catch (Exception ex) {
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a plain-text rendering of bill numeroConto, 38 columns wide, with labels from
        /// clsLanguage in language lang. Returns "0|" plus the text, or "1|" plus the error.
        /// usaStorico "0" reads connection string 1 and "1" reads connection string 2; any other
        /// value leaves it empty and Open throws. Nothing is printed or written.
        /// </summary>
        public string getBillView(string numeroConto, string usaStorico,String lang)
        {
            string conto = string.Empty;
            clsFunc functionLibrary = new clsFunc();
            clsLanguage langFunc = new clsLanguage();
            OleDbConnection oConn = new OleDbConnection();

            try
            {
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                if (usaStorico == "0")
                {
                    oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                }
                if (usaStorico == "1")
                {
                    oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[2].ToString();
                }
                oConn.Open();

                string con = "";
                string data = "";
                string tipoConto = "";
                string idCliente = "0";
                string riga = "";
                string percSconto = "0";
                string tavolo = "0";
                string totaleConto = "";
                string totaleContoVero = "0";
                string ticket = "0";
                string bancomat = "0";
                string nonRiscosso = "0";
                string contante = "0";
                string dati_cl = "";
                string arrot = "0";
                string datiFiscali = "";
                string nonPagato = "";
                string rstTicket = "0";
                string rimanente = "0";
                string resto = "0";
                string idMov = "0";
                string emettDatiFiscali = "";
                string qtaCard = "0";
                string saldoCard = "0";
                int nRecord = 0;

                string[] aliquote = new string[10];
                decimal[] percAliquote = new decimal[10];
                decimal[] impAliquote = new decimal[10];
                decimal[] ivaAliquote = new decimal[10];
                string[] vettRigheAliquote = new string[10];

                functionLibrary.logger(3, "Visualizzazione Conto " + numeroConto);

                OleDbCommand cmd;
                OleDbDataReader rdr;
                cmd = new OleDbCommand("SELECT c.CODCONTO,c.DATA,b.TIPO,c.NUMEROCONTO,c.IMPORTO, c.NONPAGATO,c.PERCSCONTO,c.TOTSCONTO,c.TOTARROTONDAMENTO,c.TOTALEINIZIALE,c.VALTICKET,c.VALCARTA,c.VALBANCOMAT,c.CODCLI,c.TOTRESTO,c.VALCONTANTI,c.ALIQUOTA,c.TIPO,c.VALCARD,c.SALDOCARD,c.NTAVOLO FROM TABTIPOCONTI b, TABMOVIMENTI c WHERE c.CODCONTO=? AND c.TIPO = b.CODICE", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", numeroConto);
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {

                    con = rdr[0].ToString();
                    // DATA is parsed in the current culture and shown as day/month/year
                    // hours.minutes after the translated label.
                    data = langFunc.getStringDescription("stp.descData",lang) + " " + DateTime.Parse(rdr[1].ToString()).ToString("dd/MM/yyyy HH.mm");
                    tipoConto = rdr[2].ToString();
                    // Only the type names SCONTRINO, FATTURA and CONTO are translated. Any other
                    // type shows as stored.
                    if (tipoConto == "SCONTRINO")
                    {
                        tipoConto = langFunc.getStringDescription("stp.descNomeScontrino",lang);
                    }

                    if (tipoConto == "FATTURA")
                    {
                        tipoConto = langFunc.getStringDescription("stp.descNomeFattura",lang);
                    }

                    if (tipoConto == "CONTO")
                    {
                        tipoConto = langFunc.getStringDescription("stp.descNomeConto",lang);
                    }

                    if (fileConfig.AppSettings.Settings["hideNConto"].Value.ToString() == "1" && rdr[17].ToString() == "2")
                    {
                        tipoConto = tipoConto + "";
                    }
                    else
                    {
                        tipoConto = tipoConto + " N: " + rdr[3].ToString();
                    }

                    emettDatiFiscali = rdr[17].ToString();
                    if (emettDatiFiscali.Trim() == "12")
                    {
                        OleDbCommand cmdNoPagato = new OleDbCommand("select camera,descrizione from tab_Movimenti_camere where codconto =?", oConn);
                        cmdNoPagato.Parameters.AddWithValue("@codconto", con);
                        OleDbDataReader rdrNoPagato = cmdNoPagato.ExecuteReader();

                        while (rdrNoPagato.Read())
                        {
                            tipoConto = rdr[2].ToString() + "\n" + "\n-CAMERA: " + rdrNoPagato[0].ToString() + "\n" + "-  TIPO: " + rdrNoPagato[1].ToString();
                        }
                        rdrNoPagato.Close();

                    }

                    // A non-zero NTAVOLO later adds a table line.
                    if (rdr[20].ToString() != "0")
                    {
                        tavolo = rdr[20].ToString();
                    }

                    if (rdr[6].ToString() != "0")
                    {
                        percSconto = rdr[6].ToString() + "% " + decimal.Parse(rdr[7].ToString()).ToString("N02");
                    }

                    if (rdr[8].ToString() != "0")
                    {
                        arrot = decimal.Parse(rdr[8].ToString()).ToString("N02");
                    }

                    if (rdr[9].ToString() != "0")
                    {
                        totaleContoVero = decimal.Parse(rdr[9].ToString()).ToString("N02");
                    }

                    if (rdr[10].ToString() != "0")
                    {
                        ticket = decimal.Parse(rdr[10].ToString()).ToString("N02");
                    }

                    if (rdr[11].ToString() != "0")
                    {
                        bancomat = decimal.Parse(rdr[11].ToString()).ToString("N02");
                    }

                    // The card columns may be empty as well as zero. Both cases leave the text
                    // "0".
                    if (rdr[18].ToString() != "" & rdr[18].ToString() != "0")
                    {                        
                        qtaCard = decimal.Parse(rdr[18].ToString()).ToString("N02");                        
                    }

                    if (rdr[19].ToString() != "" & rdr[19].ToString() != "0")
                    {                        
                        saldoCard = decimal.Parse(rdr[19].ToString()).ToString("N02");                       
                    }

                    if (rdr[12].ToString() != "0")
                    {
                        nonRiscosso = decimal.Parse(rdr[12].ToString()).ToString("N02");
                    }

                    if (rdr[5].ToString() == "-1")
                    {
                        nonPagato = langFunc.getStringDescription("stp.descNonPagato",lang);
                    }

                    if (rdr[14].ToString() != "0")
                    {
                        resto = decimal.Parse(rdr[14].ToString()).ToString("N02");
                    }

                    if (rdr[15].ToString() != "0")
                    {
                        contante = decimal.Parse(rdr[15].ToString()).ToString("N02");
                    }

                    // The customer lines come in this order: columns 4, 3 and 2, column 15, then
                    // column 16 with column 14, then tax code and VAT number. Each is added only
                    // when not blank, and the block is framed by dashed rules. CODCLI is spliced
                    // into the SQL as a number.
                    if (usaStorico == "0" && rdr[13].ToString() != "0")
                    {
                        idCliente = rdr[13].ToString();
                        OleDbCommand cmdCliente = new OleDbCommand("SELECT * FROM TABCLIENTI WHERE CODCLI=" + rdr[13].ToString() + "", oConn);
                        OleDbDataReader rdrCliente = cmdCliente.ExecuteReader();

                        while (rdrCliente.Read())
                        {
                            string dat_cl = "";
                            if (rdrCliente[4].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[4].ToString();
                            }

                            if (rdrCliente[3].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[3].ToString();
                            }

                            if (rdrCliente[2].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[2].ToString();
                            }

                            if (rdrCliente[15].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[15].ToString();
                            }
                            if (rdrCliente[14].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[16].ToString() + " " + rdrCliente[14].ToString();
                            }

                            if (rdrCliente[6].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "C.F. " + rdrCliente[6].ToString();
                            }

                            if (rdrCliente[5].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "P.I. " + rdrCliente[5].ToString();
                            }

                            // With inserisciIdDestinatarioFatture "1", column 8 is shown as PEC
                            // when it contains '@' and as ID otherwise. The archive branch below
                            // does not add this line.
                            if (fileConfig.AppSettings.Settings["inserisciIdDestinatarioFatture"].Value.ToString() == "1")
                            {
                                if (rdrCliente[8].ToString().Trim() != String.Empty)
                                {
                                    if (rdrCliente[8].ToString().Contains("@"))
                                    {
                                        dat_cl = dat_cl + "\n" + "PEC. " + rdrCliente[8].ToString();
                                    }
                                    else {
                                        dat_cl = dat_cl + "\n" + "ID. " + rdrCliente[8].ToString();
                                    }
                                }
                            }

                            dati_cl = "-------------------------------------" + dat_cl + "\n" + "-------------------------------------";
                        }
                        rdrCliente.Close();

                    }

                    // Archive bills still read the customer from connection string 1, through a
                    // second connection opened and closed here.
                    if (usaStorico =="1" && rdr[13].ToString() != "0")
                    {
                        idCliente = rdr[13].ToString();
                        OleDbConnection oConnStd = new OleDbConnection();
                        oConnStd.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                        oConnStd.Open();

                        OleDbCommand cmdCliente = new OleDbCommand("SELECT * FROM TABCLIENTI WHERE CODCLI=" + rdr[13].ToString() + "", oConnStd);
                        OleDbDataReader rdrCliente = cmdCliente.ExecuteReader();

                        while (rdrCliente.Read())
                        {
                            string dat_cl = "";
                            if (rdrCliente[4].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[4].ToString();
                            }

                            if (rdrCliente[3].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[3].ToString();
                            }

                            if (rdrCliente[2].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[2].ToString();
                            }

                            if (rdrCliente[15].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[15].ToString();
                            }
                            if (rdrCliente[14].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[16].ToString() + " " + rdrCliente[14].ToString();
                            }

                            if (rdrCliente[6].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "C.F. " + rdrCliente[6].ToString();
                            }

                            if (rdrCliente[5].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "P.I. " + rdrCliente[5].ToString();
                            }

                            dati_cl = "-------------------------------------" + dat_cl + "\n" + "-------------------------------------";
                        }
                        rdrCliente.Close();

                        oConnStd.Close();

                    }

                    decimal.Parse(rdr[4].ToString()).ToString("N02");
                    totaleConto = decimal.Parse(rdr[4].ToString()).ToString("N02");

                    // Invoice type "3" rebuilds the VAT block from tabConti through a DataSet. The
                    // row count of the filled table gives the divisor for the shared rounding.
                    if (rdr[17].ToString() == "3" && fileConfig.AppSettings.Settings["stampaScorporoIva"].Value.ToString() == "1")
                    {
                        int QTACastIVA = 0;
                        functionLibrary.logger(3, "Calcolo Quantità Castelletti Iva da usare per conto: " + numeroConto);

                        DataSet ds = new DataSet();

                        OleDbDataAdapter oda = new OleDbDataAdapter("SELECT SUM(a.qta) as QUANTITA,SUM(a.prezzoTotale) as TOTALE  ,a.iva,SUM(a.prezzoTotale  * b.percsconto /100) as TOTALE_SCONTO, b.TOTARROTONDAMENTO FROM tabConti a, TABMOVIMENTI b WHERE a.codConto = ? AND a.CODCONTO = b.CODCONTO AND a.NTAVOLO = ? AND b.numeroConto =? group by a.iva,b.TOTARROTONDAMENTO", oConn);
                        oda.SelectCommand.Parameters.AddWithValue("@codConto", numeroConto);
                        oda.SelectCommand.Parameters.AddWithValue("@NTAVOLO", rdr[20].ToString());
                        oda.SelectCommand.Parameters.AddWithValue("@numeroConto", rdr[3].ToString());
                        // This logs the DataSet before Fill, so the XML logged is that of an empty
                        // set.
                        functionLibrary.logger(4, ds.GetXml());

                        oda.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                        oda.Fill(ds, "TAB_IVA_DETAILS");

                        QTACastIVA = ds.Tables[0].DefaultView.Count;

                        foreach (DataRowView dRow in ds.Tables[0].DefaultView)
                        {

                            decimal castelettoCondivis = decimal.Parse(dRow[4].ToString()) / QTACastIVA + decimal.Parse(dRow[3].ToString());
                            string tmpIva = dRow[2].ToString();

                            aliquote[nRecord] = dRow[2].ToString();
                            // The divisor rule is the same as in scriviContoDaNumConto: "4"
                            // becomes "04" and then "104".
                            if (aliquote[nRecord].ToString().Length < 2 || aliquote[nRecord].ToString().Contains(".") || aliquote[nRecord].ToString().Contains(","))
                            {
                                aliquote[nRecord] = "0" + aliquote[nRecord];
                                if (aliquote[nRecord].ToString().Length < 2)
                                {
                                    tmpIva = " " + dRow[2].ToString();
                                }
                            }

                            string bse = 1 + aliquote[nRecord];
                            // Here impAliquote holds the gross after discount, percAliquote the
                            // net and ivaAliquote the tax, which is the reverse naming of
                            // scriviContoDaNumConto. The printed row still reads net, tax, rate,
                            // gross.
                            impAliquote[nRecord] = decimal.Parse(dRow[1].ToString()) - castelettoCondivis;
                            percAliquote[nRecord] = 100 * impAliquote[nRecord] / decimal.Parse(bse);
                            ivaAliquote[nRecord] = impAliquote[nRecord] - percAliquote[nRecord];
                            vettRigheAliquote[nRecord] = percAliquote[nRecord].ToString("N02").PadRight(10).PadLeft(1) + " " + ivaAliquote[nRecord].ToString("N02").PadRight(8) + " " + tmpIva + " %".PadRight(5) + impAliquote[nRecord].ToString("N02");
                            nRecord = nRecord + 1;
                        }

                        datiFiscali = langFunc.getStringDescription("stp.descImponibile", lang) + " Imposta Aliquota " + langFunc.getStringDescription("stp.descTotale",lang);
                        
                    }

                    if (rdr[17].ToString() == "4" && fileConfig.AppSettings.Settings["stampaScorporoIva"].Value.ToString() == "1")
                    {
                        int QTACastIVA = 0;
                        
                        OleDbCommand cmdQTACastellettoIVA = new OleDbCommand("SELECT a.ALIQUOTA_IVA FROM TAB_BUFFER_FTT  a WHERE  a.codConto = ?  group by a.ALIQUOTA_IVA,a.CODCONTO", oConn);
                        cmdQTACastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto.Trim());
                        OleDbDataReader rdrQTACastellettoIVA = cmdQTACastellettoIVA.ExecuteReader();

                        while (rdrQTACastellettoIVA.Read())
                        {
                            QTACastIVA = QTACastIVA + 1;
                        }
                        rdrQTACastellettoIVA.Close();

                        OleDbCommand cmdCastellettoIVA = new OleDbCommand("SELECT a.CODCONTO,a.ALIQUOTA_IVA,a.TOTALE_IVA,SUM(a.TOTALE_IVA  * b.percsconto /100) as TOTALE_SCONTO, b.TOTARROTONDAMENTO  FROM TAB_BUFFER_FTT  a, TABMOVIMENTI b WHERE  a.codConto = ? AND a.CODCONTO = b.CODCONTO group by a.ALIQUOTA_IVA,a.CODCONTO,a.TOTALE_IVA,b.TOTARROTONDAMENTO", oConn);
                        cmdCastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto.Trim());
                        OleDbDataReader rdrCastellettoIVA = cmdCastellettoIVA.ExecuteReader();

                        while (rdrCastellettoIVA.Read())
                        {
                            // The type "4" block uses the same shared rounding rule with rates
                            // from TAB_BUFFER_FTT, and the code is trimmed before binding.
                            decimal scontoCondiviso = decimal.Parse(rdrCastellettoIVA[4].ToString()) / QTACastIVA + decimal.Parse(rdrCastellettoIVA[3].ToString());

                            string alqCastIVA = rdrCastellettoIVA[1].ToString();
                            aliquote[nRecord] = rdrCastellettoIVA[1].ToString();
                            if (aliquote[nRecord].ToString().Length < 2 || aliquote[nRecord].ToString().Contains(".") || aliquote[nRecord].ToString().Contains(","))
                            {
                                aliquote[nRecord] = "0" + aliquote[nRecord];
                                if (aliquote[nRecord].ToString().Length < 2)
                                {
                                    alqCastIVA = " " + rdrCastellettoIVA[1].ToString();
                                }
                            }

                            string bse = 1 + aliquote[nRecord];
                            impAliquote[nRecord] = decimal.Parse(rdrCastellettoIVA[2].ToString()) - scontoCondiviso;
                            percAliquote[nRecord] = 100 * impAliquote[nRecord] / decimal.Parse(bse);
                            ivaAliquote[nRecord] = impAliquote[nRecord] - percAliquote[nRecord];
                            vettRigheAliquote[nRecord] = percAliquote[nRecord].ToString("N02").PadRight(10).PadLeft(1) + " " + ivaAliquote[nRecord].ToString("N02").PadRight(8) + " " + alqCastIVA + " %".PadRight(5) + impAliquote[nRecord].ToString("N02");

                            nRecord = nRecord + 1;
                        }

                        rdrCastellettoIVA.Close();

                        datiFiscali = langFunc.getStringDescription("stp.descImponibile", lang) + " " + langFunc.getStringDescription("stp.descImposta", lang) + " Aliquota " + langFunc.getStringDescription("stp.descTotale", lang);
                        
                    }

                    // A voucher above the total shows the excess as ABBUONO. For example, a 30,00
                    // voucher on a 25,00 total gives 5,00.
                    if (decimal.Parse(rdr[10].ToString()) > decimal.Parse(rdr[4].ToString()))
                    {
                        rstTicket = (decimal.Parse(rdr[10].ToString()) - decimal.Parse(rdr[4].ToString())).ToString("N02");
                    }

                    if (decimal.Parse(rdr[10].ToString()) < decimal.Parse(rdr[4].ToString()) & contante == "0" & rdr[10].ToString() != "0")
                    {
                        contante = (decimal.Parse(rdr[4].ToString()) - decimal.Parse(rdr[10].ToString())).ToString("N02");
                    }
                }
                rdr.Close();

                // Lines are always grouped by description, rate, price and variant id, whatever
                // raggruppaConti says, and they cover every table of the bill.
                cmd = new OleDbCommand("SELECT SUM(qta),descrizione,SUM(prezzoTotale),iva,idMovimento,MIN(ID) FROM tabConti WHERE codConto = ? group by descrizione,iva,prezzo,idMovimento order by 6", oConn);
                cmd.Parameters.AddWithValue("@codConto", numeroConto);
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    string varProd = "";
                    idMov = rdr[4].ToString();
                    int qta = int.Parse(rdr[0].ToString());
                    string descrizione = rdr[1].ToString();
                    decimal prezzo = decimal.Parse(rdr[2].ToString());
                    string iva = rdr[3].ToString();

                    // Quantity and description come first, then the amount padded so the line ends
                    // at column 38. Longer text gets no padding and runs past column 38.
                    string prodBase = rdr[0].ToString() + " " + rdr[1].ToString();
                    string prezzoBase = decimal.Parse(rdr[2].ToString()).ToString("N02");
                    int totCaratt = prodBase.Length + prezzoBase.Length;
                    int advPad = 0;
                    if (totCaratt < 38)
                    {
                        advPad = 38 - totCaratt;
                    }
                    riga = riga + prodBase + "".PadRight(advPad) + prezzoBase + "\n";

                    if (idMov != "0")
                    {
                        OleDbCommand cmdVar = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", oConn);
                        cmdVar.Parameters.AddWithValue("@IDMOVIMENTO", idMov);
                        cmdVar.Parameters.AddWithValue("@CODCONTO", numeroConto);
                        OleDbDataReader rdrVar = cmdVar.ExecuteReader();

                        while (rdrVar.Read())
                        {
                            string piecevar = "   " + rdrVar[0].ToString();
                            string prezzovar = "(" + decimal.Parse(rdrVar[1].ToString()).ToString("N02") + ")";
                            int checkLng = piecevar.Length + prezzovar.Length;
                            int paddcheck = 0;
                            // Variant rows end at column 36. A name too long for that moves the
                            // bracketed price to the next line, padded so that it again ends at
                            // column 36.
                            if (checkLng < 36)
                            {
                                paddcheck = 36 - checkLng;
                                varProd = varProd + piecevar + "".PadRight(paddcheck) + prezzovar + "\n";
                            }
                            else {

                                varProd = varProd + piecevar + "\n".PadRight(37 - prezzovar.Length) + prezzovar + "\n";

                            }

                        }
                        rdrVar.Close();
                        riga = riga + varProd;
                    }

                }
                rdr.Close();

                // Layout: date, type, table when it is not "0", the customer block (or a blank
                // line and a rule when there is none), the lines, a rule, totals, payments, VAT
                // block, unpaid notice and bill code.
                conto = conto + data + "\n";
                conto = conto + tipoConto + "\n";
                if (tavolo != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descTavolo",lang) + " " + tavolo + "\n";
                }
                conto = conto + dati_cl + "\n";
                if (dati_cl.Trim() == String.Empty)
                {
                    conto = conto + "".PadLeft(38, char.Parse("-")) + "\n";
                }

                conto = conto + riga;
                conto = conto + "".PadLeft(38, char.Parse("-")) + "\n";
                if (totaleContoVero != "0")
                {
                    // Totals pad to 20 minus the total's length and the label's length. For
                    // example, a 6-letter label with '25,00' gives a 9-character field.
                    conto = conto + langFunc.getStringDescription("stp.descTotale",lang) + " " + totaleContoVero.PadLeft(20 - totaleConto.Length - langFunc.getStringDescription("stp.descTotale",lang).Length) + "\n";
                }
                if (percSconto != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descSconto",lang) + " " + percSconto.PadLeft(38 - percSconto.Length - langFunc.getStringDescription("stp.descSconto",lang).Length + 4) + "\n";
                }
                if (arrot != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descArrotondamento",lang) + " " + arrot.PadLeft(38 - arrot.Length - langFunc.getStringDescription("stp.descArrotondamento",lang).Length) + "\n";
                }
                conto = conto + langFunc.getStringDescription("stp.descTotale",lang) + " " + totaleConto.PadLeft(20 - totaleConto.Length - langFunc.getStringDescription("stp.descTotale",lang).Length) + "\n";
                if (ticket != "0")
                {
                    conto = conto + "BUONI " + ticket.PadLeft(38 - "BUONI ".Length) + "\n";
                }
                if (bancomat != "0")
                {
                    conto = conto + "CARTE " + bancomat.PadLeft(38 - "CARTE ".Length) + "\n";
                }

                // The card block shows for customer bills other than type "4", unless SALDOCARD
                // reads -1,00. The final balance is SALDOCARD minus VALCARD, for example 50,00 -
                // 12,00 = 38, printed with the default decimal ToString.
                if (saldoCard != "-1,00" & idCliente != "0" && emettDatiFiscali != "4")
                {
                    conto = conto + "".PadLeft(37, char.Parse("-")) + "\n";
                    conto = conto + "Card " + qtaCard.PadLeft(38 - "Card ".Length) + "\n";
                    decimal saldofinale = decimal.Parse(saldoCard) - decimal.Parse(qtaCard);
                    conto = conto + "Saldo Finale " + saldofinale.ToString().PadLeft(38 - "Saldo Finale ".Length) + "\n";
                    conto = conto + "".PadLeft(37, char.Parse("-")) + "\n";
                }

                if (nonRiscosso != "0")
                {
                    // The label for VALBANCOMAT comes from descFormaPagamento, as in the printed
                    // bill.
                    conto = conto + fileConfig.AppSettings.Settings["descFormaPagamento"].Value.ToString() + nonRiscosso.PadLeft(38 - fileConfig.AppSettings.Settings["descFormaPagamento"].Value.ToString().Length) + "\n";
                }

                if (contante != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descContante",lang) + " " + contante.PadLeft(38 - langFunc.getStringDescription("stp.descContante",lang).Length) + "\n";
                }
                if (rimanente != "0")
                {
                    conto = conto + "RIMANENTE " + rimanente + "\n";
                }
                if (resto != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descResto",lang) + " " + resto.PadLeft(38 - resto.Length - langFunc.getStringDescription("stp.descResto",lang).Length) + "\n";
                }

                if (rstTicket != "0")
                {
                    conto = conto + "".PadLeft(38, char.Parse("-")) + "\n" + "ABBUONO " + rstTicket.PadLeft(20 - rstTicket.Length - "ABBUONO ".Length) + "\n" + "".PadLeft(38, char.Parse("-")) + "\n";
                }

                if (emettDatiFiscali == "3" | emettDatiFiscali == "4")
                {
                    conto = conto + datiFiscali + "\n";
                    for (int xUIn = 0; xUIn < nRecord; xUIn++)
                    {
                        conto = conto + vettRigheAliquote[xUIn] + "\n";
                    }
                }

                if (nonPagato != "")
                {
                    conto = conto + "" + nonPagato + "\n";
                }

                conto = conto + "\n";
                // The bill code closes the text, with no newline after it.
                conto = conto + "ID CONTO " + con;

                functionLibrary.logger(4, "Close DB connection");
                oConn.Close();
                functionLibrary.logger(3, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();
                
                return "0" + "|" + conto;

            }
            catch (Exception ex) {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                return "1" + "|" +ex.Message ;
            }
        }

        /// <summary>
        /// Reads the same data as getBillView and returns "0|" plus the markup, or "1|" plus the
        /// error. The text opens with an HTML table: a title row with fixed text, then a row
        /// holding the customer block next to a nested date-and-type table. The lines, totals,
        /// payments and VAT rows that follow are plain text with newline characters. The VAT block
        /// is built for types "3" and "4" without checking stampaScorporoIva, and VALBANCOMAT is
        /// labelled BANCOMAT.
        /// </summary>
        public string getBillViewHTML (string numeroConto, string usaStorico, String lang)
        {
            string conto = string.Empty;
            clsFunc functionLibrary = new clsFunc();
            clsLanguage langFunc = new clsLanguage();

            OleDbConnection oConn = new OleDbConnection();

            try
            {
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                if (usaStorico == "0")
                {
                    oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                }
                if (usaStorico == "1")
                {
                    oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[2].ToString();
                }
                oConn.Open();

                string con = "";
                string data = "";
                string tipoConto = "";
                string idCliente = "0";
                string riga = "";
                string percSconto = "0";
                string tavolo = "0";
                string totaleConto = "";
                string totaleContoVero = "0";
                string ticket = "0";
                string bancomat = "0";
                string nonRiscosso = "0";
                string contante = "0";
                string dati_cl = "";
                string arrot = "0";
                string datiFiscali = "";
                string nonPagato = "";
                string rstTicket = "0";
                string rimanente = "0";
                string resto = "0";
                string idMov = "0";
                string emettDatiFiscali = "";
                string qtaCard = "0";
                string saldoCard = "0";
                int nRecord = 0;

                string[] aliquote = new string[10];
                decimal[] percAliquote = new decimal[10];
                decimal[] impAliquote = new decimal[10];
                decimal[] ivaAliquote = new decimal[10];
                string[] vettRigheAliquote = new string[10];

                functionLibrary.logger(3, "Visualizzazione Conto " + numeroConto);

                OleDbCommand cmd;
                OleDbDataReader rdr;
                cmd = new OleDbCommand("SELECT c.CODCONTO,c.DATA,b.TIPO,c.NUMEROCONTO,c.IMPORTO, c.NONPAGATO,c.PERCSCONTO,c.TOTSCONTO,c.TOTARROTONDAMENTO,c.TOTALEINIZIALE,c.VALTICKET,c.VALCARTA,c.VALBANCOMAT,c.CODCLI,c.TOTRESTO,c.VALCONTANTI,c.ALIQUOTA,c.TIPO,c.VALCARD,c.SALDOCARD,c.NTAVOLO FROM TABTIPOCONTI b, TABMOVIMENTI c WHERE c.CODCONTO=? AND c.TIPO = b.CODICE", oConn);
                cmd.Parameters.AddWithValue("@CODCONTO", numeroConto);
                functionLibrary.logger(4, cmd.CommandText);
                rdr = cmd.ExecuteReader();
                
                while (rdr.Read())
                {

                    // DATA is kept raw and parsed only when the markup is assembled. If there is
                    // no movement row it stays empty, that parse throws, and the reply is "1|".
                    data = rdr[1].ToString();
                    con = rdr[0].ToString();
                    tipoConto = rdr[2].ToString();
                    if (tipoConto == "SCONTRINO")
                    {                        
                        tipoConto = langFunc.getStringDescription("stp.descNomeScontrino",lang);
                    }
                    
                    if (tipoConto == "FATTURA")
                    {                        
                        tipoConto = langFunc.getStringDescription("stp.descNomeFattura",lang);
                    }
                    
                    if (tipoConto == "CONTO")
                    {                        
                        tipoConto = langFunc.getStringDescription("stp.descNomeConto",lang);
                    }

                    if (fileConfig.AppSettings.Settings["hideNConto"].Value.ToString() == "1" && rdr[17].ToString() == "2")
                    {
                        tipoConto = tipoConto + "";
                    }
                    else
                    {
                        tipoConto = tipoConto + " N: " + rdr[3].ToString();
                    }

                    emettDatiFiscali = rdr[17].ToString();
                    if (emettDatiFiscali.Trim() == "12")
                    {
                        OleDbCommand cmdNoPagato = new OleDbCommand("select camera,descrizione from tab_Movimenti_camere where codconto =?", oConn);
                        cmdNoPagato.Parameters.AddWithValue("@codconto", con);
                        OleDbDataReader rdrNoPagato = cmdNoPagato.ExecuteReader();

                        while (rdrNoPagato.Read())
                        {
                            tipoConto = rdr[2].ToString() + "\n" + "\n-CAMERA: " + rdrNoPagato[0].ToString() + "\n" + "-  TIPO: " + rdrNoPagato[1].ToString();
                        }
                        rdrNoPagato.Close();

                    }

                    if (rdr[20].ToString() != "0")
                    {
                        tavolo = rdr[20].ToString();
                    }

                    if (rdr[6].ToString() != "0")
                    {
                        percSconto = rdr[6].ToString() + "% " + decimal.Parse(rdr[7].ToString()).ToString("N02");
                    }

                    if (rdr[8].ToString() != "0")
                    {
                        arrot = decimal.Parse(rdr[8].ToString()).ToString("N02");
                    }

                    if (rdr[9].ToString() != "0")
                    {
                        totaleContoVero = decimal.Parse(rdr[9].ToString()).ToString("N02");
                    }

                    if (rdr[10].ToString() != "0")
                    {
                        ticket = decimal.Parse(rdr[10].ToString()).ToString("N02");
                    }

                    if (rdr[11].ToString() != "0")
                    {
                        bancomat = decimal.Parse(rdr[11].ToString()).ToString("N02");
                    }

                    if (rdr[18].ToString() != "" & rdr[18].ToString() != "0")
                    {                        
                        qtaCard = decimal.Parse(rdr[18].ToString()).ToString("N02");                        
                    }

                    if (rdr[19].ToString() != "" & rdr[19].ToString() != "0")
                    {                        
                        saldoCard = decimal.Parse(rdr[19].ToString()).ToString("N02");                        
                    }

                    if (rdr[12].ToString() != "0")
                    {
                        nonRiscosso = decimal.Parse(rdr[12].ToString()).ToString("N02");
                    }

                    if (rdr[5].ToString() == "-1")
                    {
                        nonPagato = langFunc.getStringDescription("stp.descNonPagato",lang);
                    }

                    if (rdr[14].ToString() != "0")
                    {
                        resto = decimal.Parse(rdr[14].ToString()).ToString("N02");
                    }

                    if (rdr[15].ToString() != "0")
                    {
                        contante = decimal.Parse(rdr[15].ToString()).ToString("N02");
                    }

                    // The customer block here has no PEC or ID line in either branch, and its
                    // rules are one dash longer than in getBillView.
                    if (usaStorico == "0" &&  rdr[13].ToString() != "0")
                    {
                        idCliente = rdr[13].ToString();
                        OleDbCommand cmdCliente = new OleDbCommand("SELECT * FROM TABCLIENTI WHERE CODCLI=" + rdr[13].ToString() + "", oConn);
                        OleDbDataReader rdrCliente = cmdCliente.ExecuteReader();

                        while (rdrCliente.Read())
                        {
                            string dat_cl = "";
                            if (rdrCliente[4].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[4].ToString();
                            }

                            if (rdrCliente[3].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[3].ToString();
                            }

                            if (rdrCliente[2].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[2].ToString();
                            }

                            if (rdrCliente[15].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[15].ToString();
                            }
                            if (rdrCliente[14].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[16].ToString() + " " + rdrCliente[14].ToString();
                            }

                            if (rdrCliente[6].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "C.F. " + rdrCliente[6].ToString();
                            }

                            if (rdrCliente[5].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "P.I. " + rdrCliente[5].ToString();
                            }

                            dati_cl = "--------------------------------------" + dat_cl + "\n" + "--------------------------------------";
                        }
                        rdrCliente.Close();

                    }

                    if (usaStorico == "1" && rdr[13].ToString() != "0")
                    {
                        idCliente = rdr[13].ToString();
                        OleDbConnection oConnStd = new OleDbConnection();
                        oConnStd.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                        oConnStd.Open();

                        OleDbCommand cmdCliente = new OleDbCommand("SELECT * FROM TABCLIENTI WHERE CODCLI=" + rdr[13].ToString() + "", oConnStd);
                        OleDbDataReader rdrCliente = cmdCliente.ExecuteReader();

                        while (rdrCliente.Read())
                        {
                            string dat_cl = "";
                            if (rdrCliente[4].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[4].ToString();
                            }

                            if (rdrCliente[3].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[3].ToString();
                            }

                            if (rdrCliente[2].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[2].ToString();
                            }

                            if (rdrCliente[15].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[15].ToString();
                            }
                            if (rdrCliente[14].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + rdrCliente[16].ToString() + " " + rdrCliente[14].ToString();
                            }

                            if (rdrCliente[6].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "C.F. " + rdrCliente[6].ToString();
                            }

                            if (rdrCliente[5].ToString().Trim() != String.Empty)
                            {
                                dat_cl = dat_cl + "\n" + "P.I. " + rdrCliente[5].ToString();
                            }

                            dati_cl = "--------------------------------------" + dat_cl + "\n" + "--------------------------------------";
                        }
                        rdrCliente.Close();

                        oConnStd.Close();

                    }

                    decimal.Parse(rdr[4].ToString()).ToString("N02");
                    totaleConto = decimal.Parse(rdr[4].ToString()).ToString("N02");

                    // This block runs for every type "3" bill, whether or not stampaScorporoIva is
                    // set.
                    if (rdr[17].ToString() == "3")
                    {

                        int QTACastIVA = 0;
                        functionLibrary.logger(3, "Calcolo Quantità Castelletti Iva da usare per conto: " + numeroConto);

                        DataSet ds = new DataSet();

                        OleDbDataAdapter oda = new OleDbDataAdapter("SELECT SUM(a.qta) as QUANTITA,SUM(a.prezzoTotale) as TOTALE  ,a.iva,SUM(a.prezzoTotale  * b.percsconto /100) as TOTALE_SCONTO, b.TOTARROTONDAMENTO FROM tabConti a, TABMOVIMENTI b WHERE a.codConto = ? AND a.CODCONTO = b.CODCONTO AND a.NTAVOLO = ? AND b.numeroConto =? group by a.iva,b.TOTARROTONDAMENTO", oConn);
                        oda.SelectCommand.Parameters.AddWithValue("@codConto", numeroConto);
                        oda.SelectCommand.Parameters.AddWithValue("@NTAVOLO", rdr[20].ToString());
                        oda.SelectCommand.Parameters.AddWithValue("@numeroConto", rdr[3].ToString());
                        functionLibrary.logger(4, ds.GetXml());

                        oda.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                        oda.Fill(ds, "TAB_IVA_DETAILS");

                        QTACastIVA = ds.Tables[0].DefaultView.Count;

                        foreach (DataRowView dRow in ds.Tables[0].DefaultView)
                        {

                            decimal castelettoCondivis = decimal.Parse(dRow[4].ToString()) / QTACastIVA + decimal.Parse(dRow[3].ToString());
                            string tmpIva = dRow[2].ToString();

                            aliquote[nRecord] = dRow[2].ToString();
                            if (aliquote[nRecord].ToString().Length < 2 || aliquote[nRecord].ToString().Contains(".") || aliquote[nRecord].ToString().Contains(","))
                            {
                                aliquote[nRecord] = "0" + aliquote[nRecord];
                                if (aliquote[nRecord].ToString().Length < 2)
                                {
                                    tmpIva = " " + dRow[2].ToString();
                                }
                            }

                            string bse = 1 + aliquote[nRecord];
                            impAliquote[nRecord] = decimal.Parse(dRow[1].ToString()) - castelettoCondivis;
                            percAliquote[nRecord] = 100 * impAliquote[nRecord] / decimal.Parse(bse);
                            ivaAliquote[nRecord] = impAliquote[nRecord] - percAliquote[nRecord];
                            vettRigheAliquote[nRecord] = percAliquote[nRecord].ToString("N02").PadRight(10).PadLeft(1) + " " + ivaAliquote[nRecord].ToString("N02").PadRight(8) + " " + tmpIva + " %".PadRight(5) + impAliquote[nRecord].ToString("N02");
                            nRecord = nRecord + 1;
                        }

                        datiFiscali = langFunc.getStringDescription("stp.descImponibile",lang) + " Imposta Aliquota " + langFunc.getStringDescription("stp.descTotale", lang);
                        
                    }

                    if (rdr[17].ToString() == "4")
                    {
                        int QTACastIVA = 0;
                        
                        OleDbCommand cmdQTACastellettoIVA = new OleDbCommand("SELECT a.ALIQUOTA_IVA FROM TAB_BUFFER_FTT  a WHERE  a.codConto = ?  group by a.ALIQUOTA_IVA,a.CODCONTO", oConn);
                        cmdQTACastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto.Trim());
                        OleDbDataReader rdrQTACastellettoIVA = cmdQTACastellettoIVA.ExecuteReader();

                        while (rdrQTACastellettoIVA.Read())
                        {
                            QTACastIVA = QTACastIVA + 1;
                        }
                        rdrQTACastellettoIVA.Close();

                        OleDbCommand cmdCastellettoIVA = new OleDbCommand("SELECT a.CODCONTO,a.ALIQUOTA_IVA,a.TOTALE_IVA,SUM(a.TOTALE_IVA  * b.percsconto /100) as TOTALE_SCONTO, b.TOTARROTONDAMENTO  FROM TAB_BUFFER_FTT  a, TABMOVIMENTI b WHERE  a.codConto = ? AND a.CODCONTO = b.CODCONTO group by a.ALIQUOTA_IVA,a.CODCONTO,a.TOTALE_IVA,b.TOTARROTONDAMENTO", oConn);
                        cmdCastellettoIVA.Parameters.AddWithValue("@codConto", numeroConto.Trim());
                        OleDbDataReader rdrCastellettoIVA = cmdCastellettoIVA.ExecuteReader();

                        while (rdrCastellettoIVA.Read())
                        {
                            decimal scontoCondiviso = decimal.Parse(rdrCastellettoIVA[4].ToString()) / QTACastIVA + decimal.Parse(rdrCastellettoIVA[3].ToString());

                            string alqCastIVA = rdrCastellettoIVA[1].ToString();
                            aliquote[nRecord] = rdrCastellettoIVA[1].ToString();
                            if (aliquote[nRecord].ToString().Length < 2 || aliquote[nRecord].ToString().Contains(".") || aliquote[nRecord].ToString().Contains(","))
                            {
                                aliquote[nRecord] = "0" + aliquote[nRecord];
                                if (aliquote[nRecord].ToString().Length < 2)
                                {
                                    alqCastIVA = " " + rdrCastellettoIVA[1].ToString();
                                }
                            }

                            string bse = 1 + aliquote[nRecord];
                            impAliquote[nRecord] = decimal.Parse(rdrCastellettoIVA[2].ToString()) - scontoCondiviso;
                            percAliquote[nRecord] = 100 * impAliquote[nRecord] / decimal.Parse(bse);
                            ivaAliquote[nRecord] = impAliquote[nRecord] - percAliquote[nRecord];
                            vettRigheAliquote[nRecord] = percAliquote[nRecord].ToString("N02").PadRight(10).PadLeft(1) + " " + ivaAliquote[nRecord].ToString("N02").PadRight(8) + " " + alqCastIVA + " %".PadRight(5) + impAliquote[nRecord].ToString("N02");

                            nRecord = nRecord + 1;
                        }

                        rdrCastellettoIVA.Close();

                        datiFiscali = langFunc.getStringDescription("stp.descImponibile",lang) + " " + langFunc.getStringDescription("stp.descImposta",lang) + " Aliquota " + langFunc.getStringDescription("stp.descTotale",lang);
                    }

                    if (decimal.Parse(rdr[10].ToString()) > decimal.Parse(rdr[4].ToString()))
                    {
                        rstTicket = (decimal.Parse(rdr[10].ToString()) - decimal.Parse(rdr[4].ToString())).ToString("N02");
                    }

                    if (decimal.Parse(rdr[10].ToString()) < decimal.Parse(rdr[4].ToString()) & contante == "0" & rdr[10].ToString() != "0")
                    {
                        contante = (decimal.Parse(rdr[4].ToString()) - decimal.Parse(rdr[10].ToString())).ToString("N02");
                    }
                }
                rdr.Close();

                cmd = new OleDbCommand("SELECT SUM(qta),descrizione,SUM(prezzoTotale),iva,idMovimento,MIN(ID) FROM tabConti WHERE codConto = ? group by descrizione,iva,prezzo,idMovimento order by 6", oConn);
                cmd.Parameters.AddWithValue("@codConto", numeroConto);
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    string varProd = "";
                    idMov = rdr[4].ToString();
                    int qta = int.Parse(rdr[0].ToString());
                    string descrizione = rdr[1].ToString();
                    decimal prezzo = decimal.Parse(rdr[2].ToString());
                    string iva = rdr[3].ToString();

                    string prodBase = rdr[0].ToString() + " " + rdr[1].ToString();
                    string prezzoBase = decimal.Parse(rdr[2].ToString()).ToString("N02");
                    int totCaratt = prodBase.Length + prezzoBase.Length;
                    int advPad = 0;
                    if (totCaratt < 38)
                    {
                        advPad = 38 - totCaratt;
                    }
                    riga = riga + prodBase + "".PadRight(advPad) + prezzoBase + "\n";

                    if (idMov != "0")
                    {
                        OleDbCommand cmdVar = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", oConn);
                        cmdVar.Parameters.AddWithValue("@IDMOVIMENTO", idMov);
                        cmdVar.Parameters.AddWithValue("@CODCONTO", numeroConto);
                        OleDbDataReader rdrVar = cmdVar.ExecuteReader();

                        while (rdrVar.Read())
                        {
                            string piecevar = "   " + rdrVar[0].ToString();
                            string prezzovar = "(" + decimal.Parse(rdrVar[1].ToString()).ToString("N02") + ")";
                            int checkLng = piecevar.Length + prezzovar.Length;
                            int paddcheck = 0;
                            if (checkLng < 36)
                            {
                                paddcheck = 36 - checkLng;
                                varProd = varProd + piecevar + "".PadRight(paddcheck) + prezzovar + "\n";
                            }
                            else {

                                varProd = varProd + piecevar + "\n".PadRight(37 - prezzovar.Length) + prezzovar + "\n";

                            }

                        }
                        rdrVar.Close();
                        riga = riga + varProd;
                    }

                }
                rdr.Close();

                string testo = string.Empty;

                conto = conto + "<HTML><HEAD></HEAD><BODY><TABLE>";
                conto = conto + "<TR><TD colspan='3' align='center'><h1>INTESTAZIONE LOCALE</h1></TD></TR>";
                
                if (tavolo != "0")
                {
                    testo = "<BR>" + langFunc.getStringDescription("stp.descTavolo",lang) + " " + tavolo ;
                }

                // The customer block keeps its newline characters inside the cell. The date is
                // reformatted as day/month/year hours.minutes.
                conto = conto + "<TR><TD colspan='2' align='left'>" + dati_cl + "</TD><TD><table><tr><td>" + langFunc.getStringDescription("stp.descData", lang) + "</td><td>" + DateTime.Parse(data).ToString("dd/MM/yyyy HH.mm") + "</tr><tr><td>" + tipoConto + "</td><tr>" + testo + "</TD>";

                if (dati_cl.Trim() == String.Empty)
                {
                    conto = conto + "".PadLeft(38, char.Parse("-")) + "\n";
                }

                conto = conto + riga + "\n";
                conto = conto + "".PadLeft(38, char.Parse("-")) + "\n";
                if (totaleContoVero != "0")
                {
                    conto = conto +langFunc.getStringDescription("stp.descTotale",lang) + " " + totaleContoVero.PadLeft(20 - totaleConto.Length - langFunc.getStringDescription("stp.descTotale",lang).Length) + "\n";
                }
                if (percSconto != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descSconto",lang) + " " + percSconto.PadLeft(38 - percSconto.Length - langFunc.getStringDescription("stp.descSconto",lang).Length + 4) + "\n";
                }
                if (arrot != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descArrotondamento",lang) + " " + arrot.PadLeft(38 - arrot.Length - langFunc.getStringDescription("stp.descArrotondamento",lang).Length) + "\n";
                }
                conto = conto + langFunc.getStringDescription("stp.descTotale",lang)  + " " + totaleConto.PadLeft(20 - totaleConto.Length - langFunc.getStringDescription("stp.descTotale",lang).Length) + "\n";
                if (ticket != "0")
                {
                    conto = conto + "BUONI " + ticket.PadLeft(38 - "BUONI ".Length) + "\n";
                }
                if (bancomat != "0")
                {
                    conto = conto + "CARTE " + bancomat.PadLeft(38 - "CARTE ".Length) + "\n";
                }

                if (saldoCard != "-1,00" & idCliente != "0" && emettDatiFiscali != "4")
                {
                    conto = conto + "".PadLeft(38, char.Parse("-")) + "\n";
                    conto = conto + "Card " + qtaCard.PadLeft(38 - "Card ".Length) + "\n";
                    decimal saldofinale = decimal.Parse(saldoCard) - decimal.Parse(qtaCard);
                    conto = conto + "Saldo Finale " + saldofinale.ToString().PadLeft(38 - "Saldo Finale ".Length) + "\n";
                    conto = conto + "".PadLeft(38, char.Parse("-")) + "\n";
                }

                if (nonRiscosso != "0")
                {
                    conto = conto + "BANCOMAT " + nonRiscosso.PadLeft(38 - "BANCOMAT ".Length) + "\n";
                }

                if (contante != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descContante",lang) + " " + contante.PadLeft(38 - langFunc.getStringDescription("stp.descContante",lang).Length) + "\n";
                }
                if (rimanente != "0")
                {
                    conto = conto + "RIMANENTE " + rimanente + "\n";
                }
                if (resto != "0")
                {
                    conto = conto + langFunc.getStringDescription("stp.descResto",lang) + " " + resto.PadLeft(38 - resto.Length - langFunc.getStringDescription("stp.descResto",lang).Length) + "\n";
                }

                if (rstTicket != "0")
                {
                    conto = conto + "".PadLeft(38, char.Parse("-")) + "\n" + "ABBUONO " + rstTicket.PadLeft(20 - rstTicket.Length - "ABBUONO ".Length) + "\n" + "".PadLeft(38, char.Parse("-")) + "\n";
                }

                if (emettDatiFiscali == "3" | emettDatiFiscali == "4")
                {
                    conto = conto + datiFiscali + "\n";
                    for (int xUIn = 0; xUIn < nRecord; xUIn++)
                    {
                        conto = conto + vettRigheAliquote[xUIn] + "\n";
                    }
                }

                if (nonPagato != "")
                {
                    conto = conto + "" + nonPagato + "\n";
                }
                conto = conto + "\n";
                conto = conto + "ID CONTO " + con;

                functionLibrary.logger(4, "Close DB connection");
                oConn.Close();
                functionLibrary.logger(3, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();

                return "0" + "|" + conto;

            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                return "1" + "|" + ex.Message;
            }
        }

        /// <summary>
        /// Looks up the operator whose CODCAM equals codOperatore. Returns "0|" plus column 1 of
        /// the last matching row, "0|" alone when nothing matches, or "1|" plus the error.
        /// </summary>
        private string getNomeOperatoreDaCodOperatore(string codOperatore)
        {
            clsFunc functionLibrary = new clsFunc();
            OleDbConnection oConn = new OleDbConnection();

            try
            {
                string nomeOperatore = string.Empty;

                oConn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                oConn.Open();

                functionLibrary.logger(3, "Estrazione Dettagli Operatore Codice: " + codOperatore);
                OleDbCommand cmdOp = new OleDbCommand("SELECT * FROM TABOPERATORI WHERE CODCAM =?", oConn);
                cmdOp.Parameters.AddWithValue("@CODCAM", codOperatore);
                functionLibrary.logger(4, cmdOp.CommandText);
                OleDbDataReader rdrOp= cmdOp.ExecuteReader();

                while (rdrOp.Read())
                {
                    nomeOperatore = rdrOp[1].ToString();
                    functionLibrary.logger(4, "Operatore selezionato: " + nomeOperatore);
                }

                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }

                return "0|" + nomeOperatore;
            }
            catch (Exception ex) {               
               
                if (oConn.State != System.Data.ConnectionState.Closed)
                {
                    oConn.Close();
                }
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                return "1|" + ex.Message;
            }
        }

        /// <summary>
        /// Rejects any name that contains a character from Path.GetInvalidFileNameChars, a set that
        /// includes the directory separators, so the name cannot carry a path. Otherwise the name
        /// is returned unchanged.
        /// </summary>
        private static string verificaNomeFileStampa(string nomeFile)
        {
            if (nomeFile.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Nome file di stampa non valido: " + nomeFile);
            }
            return nomeFile;
        }

        /// <summary>
        /// Checks the register's control file. An empty file means the last receipt printed:
        /// tmp_scontrino.txt is deleted and true is returned. Any text is logged as an error;
        /// tmp_scontrino.txt is moved aside under a timestamped name, scontrino.txt and the control
        /// file are deleted, an empty control file is recreated, and false is returned. A missing
        /// control file, or any exception, also returns false. Paths come from this application's
        /// pathScontrini setting.
        /// </summary>
        private bool verificaStampaScontrinoZip(string fileDiControllo,int tentativo)
        {
            clsFunc functionLibrary = new clsFunc();

            bool Result = false;

            try
            {

                if (File.Exists(fileDiControllo))
                {
                    functionLibrary.logger(3, "File Di Controllo Errori Scontrino: " + fileDiControllo + " esistente");

                    string checkScontrinoStampato = string.Empty;
                    StreamReader crScontrinoControllo = new StreamReader(fileDiControllo);
                    checkScontrinoStampato = crScontrinoControllo.ReadToEnd();
                    crScontrinoControllo.Close();

                    if (checkScontrinoStampato.Trim().Length > 0)
                    {
                        functionLibrary.logger(1, "Stringa Di ERRORE Stampa SCONTRINO: " + checkScontrinoStampato);
                        Result = false;

                        functionLibrary.logger(3, "Spostamento File Temporaneo " + ConfigurationManager.AppSettings["pathScontrini"] + "\\tmp_scontrino.txt in " + ConfigurationManager.AppSettings["pathScontrini"] + "\\scontrino.txt.ELIMINATO_TABLET_" + DateTime.Now.ToString("ddMMyyyyHHmmssfff"));
                        File.Move(ConfigurationManager.AppSettings["pathScontrini"] + "\\tmp_scontrino.txt", ConfigurationManager.AppSettings["pathScontrini"] + "\\scontrino.txt.ELIMINATO_TABLET_" + DateTime.Now.ToString("ddMMyyyyHHmmssfff"));

                        functionLibrary.logger(3, "Eliminazione Scontrino " + ConfigurationManager.AppSettings["pathScontrini"] + "\\scontrino.txt");
                        if (File.Exists(ConfigurationManager.AppSettings["pathScontrini"] + "\\scontrino.txt"))
                        {
                            File.Delete(ConfigurationManager.AppSettings["pathScontrini"] + "\\scontrino.txt");
                        }

                        functionLibrary.logger(3, "Eliminazione File Di Controllo " + fileDiControllo);
                        if (File.Exists(fileDiControllo))
                        {
                            File.Delete(fileDiControllo);
                        }

                        // The half-second pause separates deleting the control file from
                        // recreating it. The new empty file reads as success at the next check.
                        Thread.Sleep(500);
                        StreamWriter wrScontrinoControllo = new StreamWriter(fileDiControllo);
                        wrScontrinoControllo.Close();

                    }
                    else if (checkScontrinoStampato.Trim().Length <= 0)
                    {
                        Result = true;
                        functionLibrary.logger(3, "Stampa Eseguita Correttamente, elimino scontrini temporanei.");
                        File.Delete(ConfigurationManager.AppSettings["pathScontrini"] + "\\tmp_scontrino.txt");
                    }
                }

                return Result;
            }
            catch(Exception ex) {
                Result = false;
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                return Result;
            }

        }

        /// <summary>
        /// Closes bill nConto on table nTavolo and prints it. The client fields become a
        /// '|'-separated header, and the document number comes from leggiProssimoNumConto. The
        /// lines are moved, the table is freed, and the operator name is fetched when
        /// printNomeOperatore asks for it. Then one writer is chosen: types "2" and "3" print only
        /// with usaStampanteExtra "1", and type "1" prints according to tipoReg. Returns
        /// "0|Generazione Terminata" plus the type, or "1|" plus the error.
        /// </summary>
        public string chiusuraConto(string nConto, string nTavolo, string importoTotale, string codCam, string descTipoConto, string idTipoConto, string societaCli, string nomeCli, string cognomeCli, string viaCli, string cittaCli, string capCli, string pivaCli, string cfCli, string telCli,string codiceCassaIn, int percSconto, decimal valScontoPerc, decimal valArrotondamento,decimal totaleIniziale,string metodoPagamento=null)
        {
            clsFunc functionLibrary = new clsFunc();

            try {
                string nomeOperatoreIn = String.Empty;
                functionLibrary.logger(4, "Get parametri da Cassa");
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                functionLibrary.logger(3, "Verifica e configurazione intestazione");
                string intestazioneCliente = String.Empty;

                // Example: with only capCli "X" and cfCli "Y" set, the header is "X|C.F. Y|",
                // trimmed below to "X|C.F. Y". Fields are tested after Trim but added untrimmed,
                // and a null field throws.
                if (societaCli.Trim() != String.Empty)
                {
                    intestazioneCliente = societaCli + "|";
                }

                if (nomeCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + nomeCli + "|";
                }

                if (cognomeCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + cognomeCli + "|";
                }

                if (viaCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + viaCli + "|";
                }

                if (capCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + capCli + "|";
                }

                if (cittaCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + cittaCli + "|";
                }

                if (pivaCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + "P.I. " + pivaCli + "|";
                }

                if (cfCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + "C.F. " + cfCli + "|";
                }

                if (telCli.Trim() != String.Empty)
                {
                    intestazioneCliente = intestazioneCliente + "Tel. " + telCli + "|";
                }

                //ELiminazione prima del carattere finale
                if (intestazioneCliente.EndsWith("|"))
                {
                    intestazioneCliente = intestazioneCliente.Remove(intestazioneCliente.Length - 1, 1);
                }

                functionLibrary.logger(3, "Intestazione: " + intestazioneCliente);

                functionLibrary.logger(2, "Inizio chiusura Conto Tavolo: " + nConto + " tavolo: " + nTavolo + " in modalità " + descTipoConto);
                // The number is taken, and the counter advanced, before any insert. It therefore
                // stays used even when the insert below throws.
                string numeroDiConto = leggiProssimoNumConto(descTipoConto, idTipoConto);
                inserisciMovimentiEconti(nConto, nTavolo, importoTotale, idTipoConto, codCam, numeroDiConto, codiceCassaIn, percSconto, valScontoPerc, valArrotondamento,totaleIniziale,metodoPagamento);

                // This runs only if the insert did not throw, because inserisciMovimentiEconti
                // rethrows. Failures inside this method are swallowed.
                termineScritturaContoAggiornamentoTbl(nConto, nTavolo);

                if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[2].ToString() == "1")
                {
                    //Recupero il nominativo dell'operatore in funzione del suo codice operatore.
                    string operatore = getNomeOperatoreDaCodOperatore(codCam);
                    // getNomeOperatoreDaCodOperatore answers code|name. On code 1 a dash is
                    // printed in place of the name.
                    if (operatore.Split('|')[0].ToString() == "0")
                    {
                        nomeOperatoreIn = operatore.Split('|')[1].ToString();
                    }
                    if (operatore.Split('|')[0].ToString() == "1")
                    {
                        nomeOperatoreIn = "-";
                    }
                }

                //Pocedo con la scrittura/emissione a seconda del tipo chiusura richiesto dal cameriere per il conto precedentemente selezionato.

                functionLibrary.logger(3, "Pocedo con funzioni di chiusura per ID: " + idTipoConto);
                functionLibrary.logger(3, "Stampante Extra Impostato a: " + fileConfig.AppSettings.Settings["usaStampanteExtra"].Value.ToString());
                functionLibrary.logger(3, "Tipo Registratore Impostato a : " + fileConfig.AppSettings.Settings["tipoReg"].Value.ToString());

                // idTipoConto is compared as it was received. The remapping inside
                // leggiProssimoNumConto changes only that method's own copy of the string.
                if (idTipoConto == "2" || idTipoConto == "3")
                {
                    if (fileConfig.AppSettings.Settings["usaStampanteExtra"].Value.ToString() == "1")
                    {
                        scriviContoDaNumConto(nConto, nTavolo, intestazioneCliente, nomeOperatoreIn);
                    }
                }

                // tipoReg must be exactly TERMICA, ZIP, OLIVETTI or OLIVETTI_300; any other value
                // prints nothing for type "1". The writers swallow their own errors, so the reply
                // is still 0 after a failed print.
                if (idTipoConto == "1")
                {
                    if (fileConfig.AppSettings.Settings["tipoReg"].Value.ToString() == "TERMICA")
                    {
                        scriviContoDaNumConto(nConto, nTavolo, intestazioneCliente, nomeOperatoreIn);
                    }

                    if (fileConfig.AppSettings.Settings["tipoReg"].Value.ToString() == "ZIP")
                    {
                        scriviScontrinoZIP(nConto, nTavolo, intestazioneCliente, nomeOperatoreIn,metodoPagamento);
                    }

                    if (fileConfig.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI")
                    {
                        scriviScontrinoOLIVETTI(nConto, nTavolo, intestazioneCliente, nomeOperatoreIn,metodoPagamento);
                    }

                    if (fileConfig.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI_300")
                    {
                        scriviScontrinoOLIVETTI300(nConto, nTavolo, intestazioneCliente, nomeOperatoreIn, metodoPagamento);
                    }

                }

                return "0" + "|" + "Generazione Terminata " + descTipoConto;

            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                functionLibrary.logger(2, "-".PadRight(100, '-'));
                return "1" + "|" + ex.Message;
            }
        }

        /// <summary>
        /// Closes a bill described by billDetails, using the document number already in its header.
        /// No counter is read and nothing is printed. Returns a Result with Code 0, or Code -1 with
        /// the error text.
        /// </summary>
        public Result chiusuraConto_v3(billDetails billDetails, customer customer, string paymentMethodId)
        {
            clsFunc functionLibrary = new clsFunc();

            try
            {
                string nomeOperatoreIn = String.Empty;
                functionLibrary.logger(4, "Get parametri da Cassa");
                Configuration fileConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                functionLibrary.logger(3, "Verifica e configurazione intestazione");
                string intestazioneCliente = String.Empty;

                // customer may be null. The ?. reads then make every test false, and the plain
                // customer.piva, customer.cfisc and customer.tel reads run only after such a test
                // has shown customer to be non-null.
                if (!String.IsNullOrEmpty(customer?.societa))
                {
                    intestazioneCliente = customer?.societa + "|";
                }

                if (!String.IsNullOrEmpty(customer?.nome))
                {
                    intestazioneCliente = intestazioneCliente + customer?.nome + "|";
                }

                if (!String.IsNullOrEmpty(customer?.cognome))
                {
                    intestazioneCliente = intestazioneCliente + customer?.cognome + "|";
                }

                if (!String.IsNullOrEmpty(customer?.via))
                {
                    intestazioneCliente = intestazioneCliente + customer?.via + "|";
                }

                if (!String.IsNullOrEmpty(customer?.cap))
                {
                    intestazioneCliente = intestazioneCliente + customer?.cap + "|";
                }

                if (!String.IsNullOrEmpty(customer?.citta))
                {
                    intestazioneCliente = intestazioneCliente + customer?.citta + "|";
                }

                if (!String.IsNullOrEmpty(customer?.piva))
                {
                    intestazioneCliente = intestazioneCliente + "P.I. " + customer.piva + "|";
                }

                if (!String.IsNullOrEmpty(customer?.cfisc))
                {
                    intestazioneCliente = intestazioneCliente + "C.F. " + customer.cfisc + "|";
                }

                if (!String.IsNullOrEmpty(customer?.tel))
                {
                    intestazioneCliente = intestazioneCliente + "Tel. " + customer.tel + "|";
                }

                //ELiminazione prima del carattere finale
                if (intestazioneCliente.EndsWith("|"))
                {
                    intestazioneCliente = intestazioneCliente.Remove(intestazioneCliente.Length - 1, 1);
                }

                functionLibrary.logger(3, "Intestazione: " + intestazioneCliente);

                functionLibrary.logger(2, "Inizio chiusura Conto Tavolo: " + billDetails.CODCONTO + " tavolo: " + billDetails.header.nTavolo + " in modalità " + billDetails.TIPO);

                // PERCSCONTO is parsed as an int, so a non-integer text throws and yields Code -1
                // before anything is written. A null header throws in the log line above.
                inserisciMovimentiEconti(billDetails.CODCONTO, billDetails.header.nTavolo, billDetails.header.importo.ToString(), billDetails.header.tipo, billDetails.header.CODOPERATORE, billDetails.header.NUMEROCONTO, billDetails.header.codCassa, int.Parse(billDetails.header.PERCSCONTO), billDetails.header.totsconto, billDetails.header.totArrotondamento, billDetails.header.totaleIniziale, paymentMethodId);

                termineScritturaContoAggiornamentoTbl(billDetails.CODCONTO, billDetails.header.nTavolo);

                return new Result() { Code = 0, Description = "Ok" };

            }
            catch (Exception ex)
            {
                functionLibrary.logger(1, ex.Message);
                functionLibrary.logger(3, ex.StackTrace);
                functionLibrary.logger(2, "-".PadRight(100, '-'));
                return new Result() { Code = -1, Description = ex.Message };
            }
        }
    }
}
