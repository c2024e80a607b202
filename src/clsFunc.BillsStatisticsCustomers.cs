/*
 * Bill, statistics, customer, clock-in, download-mark, licence and file-writing operations of
 * clsFunc. Reads go through leggiRighe and database writes through eseguiComando. Reads pick the
 * main or the history database by number, and numeroDb turns the caller's text into 1 or 2; every
 * database write goes to the main one. Answers are objects with an executionStatus or Result,
 * "code|text" strings, or a JSON fragment. Some writes are update-then-insert pairs: the UPDATE
 * runs first, and the INSERT only when it touched no row, with the same values bound to both in
 * the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using garlalinClassLib;
using Newtonsoft.Json;

namespace zalbeVo
{
    public partial class clsFunc
    {
        /// <summary>
        /// Any text other than "2", null included, selects database 1.
        /// </summary>
        private static int numeroDb(string db)
        {
            return db == "2" ? 2 : 1;
        }

        /// <summary>
        /// Maps a queryRigheConto row by position, so that SELECT list and these indexes must
        /// change together; QTA is truncated to int, so 2.5 becomes 2.
        /// </summary>
        private static billBody rigaConto(System.Data.OleDb.OleDbDataReader r)
        {
            return new billBody
            {
                billCode = r[0].ToString(), itemCode = r[1].ToString(), description = r[2].ToString(), quantity = (int)numero(r[3]),
                price = numero(r[4]), totalPrice = numero(r[5]), vat = r[6].ToString(), tableNumber = r[7].ToString()
            };
        }

        /// <summary>
        /// Ends in a space so callers can append their WHERE clause directly.
        /// </summary>
        private const string queryRigheConto = "SELECT CODCONTO,CODART,DESCRIZIONE,QTA,PREZZO,PREZZOTOTALE,IVA,NTAVOLO FROM TABCONTI ";

        /// <summary>The bill of code id in database dbN ("2" history, else main): its TABMOVIMENTI head and TABCONTI lines.</summary>
        public billData getBillDetails(string id, string type, string dbN, string desc)
        {
            billData bill = new billData { id = id };
            try
            {
                logger(3, "Dettaglio conto " + id + " tipo " + type + " " + desc);
                // bill.type stays null when no TABMOVIMENTI row has this CODCONTO. The LEFT JOIN
                // keeps the row when TIPO has no TABTIPOCONTI match; r[1] is then empty and the
                // trimmed description is just NUMEROCONTO.
                leggiRighe(numeroDb(dbN), "SELECT c.TIPO,b.TIPO,c.NUMEROCONTO,c.DATA,c.IMPORTO,c.NTAVOLO FROM TABMOVIMENTI c LEFT JOIN TABTIPOCONTI b ON c.TIPO = b.CODICE WHERE c.CODCONTO=?", r =>
                {
                    bill.type = r[0].ToString();
                    bill.description = (r[1].ToString() + " " + r[2].ToString()).Trim();
                    // DATA is parsed from its text with the current culture and rewritten with a
                    // dot in the time, so 14:30 becomes 14.30.
                    bill.date = DateTime.Parse(r[3].ToString()).ToString("dd/MM/yyyy HH.mm");
                    bill.amount = numero(r[4]);
                    bill.tableNumber = r[5].ToString();
                }, id);
                // The lines are read in ID order even when the head was not found.
                leggiRighe(numeroDb(dbN), queryRigheConto + "WHERE CODCONTO=? ORDER BY ID", r => bill.body.Add(rigaConto(r)), id);
                // A found head gives code 0, with the line count as text, even when there are no
                // lines.
                bill.status = bill.type == null
                    ? new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = "Conto " + id + " non trovato" }
                    : new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = bill.body.Count + " righe" };
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                // A failure in either query or in the date parse gives -1, and any fields set
                // before it stay filled.
                bill.status = new executionStatus { ERROR_CODE = -1, ERROR_DESCRIPTION = ex.Message };
            }
            return bill;
        }

        /// <summary>The TABCONTI lines of the bills closed on the day of executionDate.</summary>
        public List<billBody> GetBillBodyToHistory(DateTime executionDate)
        {
            List<billBody> righe = new List<billBody>();
            // Always reads the main database. The range runs from midnight of executionDate's day
            // up to, but not including, the next midnight, so a time of 15:40 still covers the
            // whole day.
            leggiRighe(1, queryRigheConto + "WHERE DATA >= ? AND DATA < ? ORDER BY ID", r => righe.Add(rigaConto(r)), executionDate.Date, executionDate.Date.AddDays(1));
            return righe;
        }

        /// <summary>The items sold in the period, from TABCONTI of database db.</summary>
        public Models.APIs.Statistics.Selling GetSellingFlowData(DateTime timestampStart, DateTime timestampEnd, string db)
        {
            var selling = new Models.APIs.Statistics.Selling();
            // Both bounds are inclusive, and rows with STATOTAVOLO "RIPRISTINATO" are left out.
            // Each CODART and DESCRIZIONE pair gives one entry, so an item sold under two
            // descriptions yields two entries. VAL(CODART) sorts codes as numbers, putting 9
            // before 10.
            leggiRighe(numeroDb(db), "SELECT CODART,DESCRIZIONE,SUM(QTA),SUM(PREZZOTOTALE) FROM TABCONTI WHERE DATA >= ? AND DATA <= ? AND STATOTAVOLO <> ? GROUP BY CODART,DESCRIZIONE ORDER BY VAL(CODART)", r => selling.items.Add(
                new Models.APIs.Statistics.SellingItem { itemCode = r[0].ToString(), description = r[1].ToString(), quantity = (int)numero(r[2]), amount = numero(r[3]) }), timestampStart, timestampEnd, "RIPRISTINATO");
            // Code is 0 even for a period with no sales.
            selling.Result = new Result { Code = 0, Description = selling.items.Count + " articoli venduti" };
            return selling;
        }

        /// <summary>The takings of the period by payment kind, from TABMOVIMENTI of database db.</summary>
        public Models.APIs.Statistics.Cash GetCashFlowData(DateTime timestampStart, DateTime timestampEnd, string db)
        {
            var cash = new Models.APIs.Statistics.Cash();
            // An aggregate without GROUP BY returns exactly one row, so the callback runs once.
            // With no matching rows the sums are NULL, which numero turns into 0, and the count is
            // 0.
            leggiRighe(numeroDb(db), "SELECT SUM(VALCONTANTI),SUM(VALCARTA),SUM(VALBANCOMAT),SUM(VALTICKET),SUM(VALCARD),SUM(IMPORTO),COUNT(1) FROM TABMOVIMENTI WHERE DATA >= ? AND DATA <= ? AND TIPO <> ?", r =>
            {
                cash.cash = numero(r[0]);
                cash.creditCard = numero(r[1]);
                cash.debitCard = numero(r[2]);
                cash.ticket = numero(r[3]);
                cash.card = numero(r[4]);
                cash.total = numero(r[5]);
                cash.bills = (int)numero(r[6]);
            }, timestampStart, timestampEnd, "6");
            cash.Result = new Result { Code = 0, Description = cash.bills + " movimenti" };
            return cash;
        }

        /// <summary>The next free TABCLIENTI.CODCLI.</summary>
        public AvailableCustomerCode GetAvailableCustomerCode(string executionMethod)
        {
            // Stays 1 only if no row comes back. A NULL MAX on an empty table also gives 0 + 1 =
            // 1, and a highest code of 41 gives 42.
            int codice = 1;
            // executionMethod is only written to the log.
            logger(3, "Codice cliente disponibile, metodo " + executionMethod);
            leggiRighe(1, "SELECT MAX(CODCLI) FROM TABCLIENTI", r => codice = (int)numero(r[0]) + 1);
            return new AvailableCustomerCode { CustomerCode = codice, Status = new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = "OK" } };
        }

        /// <summary>Updates the customers whose code exists and inserts the others.</summary>
        public executionStatus loadCustomerList(List<customerTable> customers)
        {
            int inseriti = 0, aggiornati = 0;
            try
            {
                foreach (customerTable c in customers)
                {
                    // Bound by position to the "?" marks, so codCli goes last to match both WHERE
                    // CODCLI=? and the thirteenth INSERT column; comando binds null fields as
                    // empty strings.
                    object[] valori = { c.nome, c.cognome, c.societa, c.piva, c.cfisc, c.tel, c.mail, c.citta, c.via, c.cap, c.prov, c.codCard, c.codCli };
                    // The INSERT runs only when the UPDATE touched no row, so a codCli listed
                    // twice is inserted once and then updated.
                    if (eseguiComando("UPDATE TABCLIENTI SET NOME=?,COGNOME=?,SOCIETA=?,PIVA=?,CFISC=?,TEL=?,MAIL=?,CITTA=?,VIA=?,CAP=?,PROV=?,CODCARD=? WHERE CODCLI=?", valori) > 0)
                        aggiornati++;
                    else if (eseguiComando("INSERT INTO TABCLIENTI (NOME,COGNOME,SOCIETA,PIVA,CFISC,TEL,MAIL,CITTA,VIA,CAP,PROV,CODCARD,CODCLI,STATOCLIENTE,VALORE,SALDO) VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?,'ATTIVO','0,00','0,00')", valori) > 0)
                        inseriti++;
                }
                return new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = "Clienti inseriti: " + inseriti + " aggiornati: " + aggiornati };
            }
            catch (Exception ex)
            {
                // A failure stops the loop: customers already processed stay written, the counts
                // are lost and code 1 is returned; a null list fails the same way.
                logger(1, ex.Message);
                return new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = ex.Message };
            }
        }

        /// <summary>Clock-in of an operator of TABOPERATORI in TAB_TIMBRATURE.</summary>
        public executionStatus setPunchIn(string operatorCode, string codCassa, string language)
        {
            string nome = null;
            // Any row sets nome, even one with an empty name, since only null means the operator
            // was not found.
            leggiRighe(1, "SELECT NOMECAM FROM TABOPERATORI WHERE CODCAM=?", r => nome = r[0].ToString(), operatorCode);
            if (nome == null)
                return new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = new clsLanguage().getStringDescription("msg.operatoreNonTrovato", language) };
            // DateTime.Now is read again for the message, so the time shown can differ slightly
            // from the stored INGRESSO.
            eseguiComando("INSERT INTO TAB_TIMBRATURE (CODCAM,CODCASSA,INGRESSO) VALUES(?,?,?)", operatorCode, codCassa, DateTime.Now);
            return new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = "Ingresso " + nome + " " + DateTime.Now.ToString("dd/MM/yyyy HH.mm") };
        }

        /// <summary>Clock-out of the operator's last open clock-in.</summary>
        public executionStatus setPunchOut(string operatorCode, string codCassa, string language)
        {
            // Closes only this operator's open clock-in with the highest ID, with values bound in
            // order: time, till, operator. When no clock-in is open, no row is touched and code 1
            // comes back.
            if (eseguiComando("UPDATE TAB_TIMBRATURE SET USCITA=?, CODCASSA_USCITA=? WHERE ID = (SELECT MAX(ID) FROM TAB_TIMBRATURE WHERE CODCAM=? AND USCITA IS NULL)", DateTime.Now, codCassa, operatorCode) == 0)
                return new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = new clsLanguage().getStringDescription("msg.nessunaTimbraturaIngresso", language) };
            return new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = "Uscita " + operatorCode + " " + DateTime.Now.ToString("dd/MM/yyyy HH.mm") };
        }

        /// <summary>Keeps the mark of the last online orders download in the TABEXTRA row LAST_ORDER_DOWNLOAD.</summary>
        public void SetLastDownloadOrderDate(string lastOrderDate, string lastOrderNumer, int orderCount)
        {
            // orderCount is stored as text, and the INSERT runs only when no LAST_ORDER_DOWNLOAD
            // row was updated.
            if (eseguiComando("UPDATE TABEXTRA SET VALORE=?,VALORE1=?,VALORE2=? WHERE TIPO='LAST_ORDER_DOWNLOAD'", lastOrderDate, lastOrderNumer, orderCount.ToString()) == 0)
                eseguiComando("INSERT INTO TABEXTRA (VALORE,VALORE1,VALORE2,TIPO) VALUES(?,?,?,'LAST_ORDER_DOWNLOAD')", lastOrderDate, lastOrderNumer, orderCount.ToString());
        }

        /// <summary>The mark of the last online orders download, in the shape of its caller's error answer.</summary>
        public string GetLastDownloadOrderDate()
        {
            string[] valori = { "", "", "" };
            leggiRighe(1, "SELECT VALORE,VALORE1,VALORE2 FROM TABEXTRA WHERE TIPO='LAST_ORDER_DOWNLOAD'", r => valori = new[] { r[0].ToString(), r[1].ToString(), r[2].ToString() });
            // Returns JSON members without surrounding braces. JsonConvert.ToString quotes and
            // escapes each value, so with no row every value is "" and OrderCount is always a
            // quoted string.
            return "\"ResultCode\":0,\"ResultDescription\":\"Ok\",\"LastCheckOrderDate\":" + JsonConvert.ToString(valori[0]) + ",\"LastOrderNum\":" + JsonConvert.ToString(valori[1]) + ",\"OrderCount\":" + JsonConvert.ToString(valori[2]);
        }

        /// <summary>What clsControlli reads of the licence: the software status, the key type, its expiry and its id.</summary>
        public licenseDetails getLicenseDetails()
        {
            clsControlli controlli = new clsControlli();
            // The software status needs at least three '|' fields and the key string at least two,
            // or the indexing below throws.
            string[] stato = controlli.getSoftwareStatus().Split('|');
            string[] chiave = controlli.ctrlHwKey().Split('|');
            return new licenseDetails
            {
                STATUS_CODE = stato[0] == "1" ? 0 : 1,
                STATUS_DESCRIPTION = stato[2],
                expiryDate = stato[1],
                keyType = chiave[1],
                keyId = chiave.Length > 3 ? chiave[3] : string.Empty
            };
        }

        /// <summary>Writes text to path/fileName, through a .tmp name renamed at the end when useTmp is "1".</summary>
        public string writeFileOnServer(string codCassa, string codOperatore, string text, string fileName, string path, string useTmp)
        {
            string destinazione = percorsoInCartella(path, fileName);
            logger(3, "Scrittura file " + destinazione + " da cassa " + codCassa + " operatore " + codOperatore);
            // With useTmp "1" the text goes to a .tmp file beside the destination and is then
            // moved into place; any other value writes the destination directly, overwriting it.
            string scrittura = useTmp == "1" ? destinazione + ".tmp" : destinazione;
            File.WriteAllText(scrittura, text);
            if (scrittura != destinazione)
            {
                // File.Move does not overwrite an existing target, so the old file is deleted
                // first.
                if (File.Exists(destinazione)) File.Delete(destinazione);
                File.Move(scrittura, destinazione);
            }
            // Exceptions are not caught here, so the "0|" answer is reached only after the write
            // and any move have finished.
            return "0|File " + fileName + " scritto";
        }
    }
}
