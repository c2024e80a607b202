/*
 * Produces table-move slips as printer-command text files, applies customer card top-ups with an
 * optional debt offset in an OLE DB database, and creates, deletes or reads tables in room "100"
 * through PetaPoco. The slip path reads its settings from the Cassa.exe configuration file and
 * sends every generated file name through percorsoInCartella, so a file can only land directly
 * inside its configured folder. The card and slip paths open their own OLE DB connection from the
 * second configured connection string and close it on both the success and the failure path. None
 * of the public methods lets an exception escape: each reports failure through a "1|message"
 * string or an ERROR_CODE of 1 on its returned object.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Data.OleDb;
using Newtonsoft.Json;
using System.Data;
using zalbeVo.Models.APIs.Promo;


namespace zalbeVo
{
    public partial class clsFunc
    {

        /// <summary>
        /// PetaPoco handle used by managePeopleEntities for inserts and deletes on tabTavoli; the
        /// connection string is looked up by this name in configuration when the instance is
        /// created.
        /// </summary>
        PetaPoco.Database petaDb = new PetaPoco.Database("Cassa.Properties.Settings.dbCassaConnectionString");
        PetaPoco.Database petaDbStorico = new PetaPoco.Database("Cassa.Properties.Settings.dbCassaConnectionStringStorico");

        /// <summary>
        /// Returns "0|message" when printing finished or the extra printer is disabled, and
        /// "1|message" when anything throws. It writes one summary slip to pathExtra and, if
        /// enabled, one slip per department printer for the bill's items to pathExtraComande.
        /// </summary>
        public string stampaSpostamentoTavolo(string nTavoloOld, string nTavoloNew, string importoTavolo, string nConto, string nomeOperatore, string codCassa)
        {
            OleDbConnection cn = new OleDbConnection();
            string APIResp = String.Empty;
            try
            {
                // The settings come from the configuration file of Cassa.exe in the folder named
                // by pathGarlalinCashLight, not from this process's own config. A missing key
                // makes Settings[...] return null, and the .Value call then throws into the catch.
                var configuration = ConfigurationManager.OpenExeConfiguration(Path.Combine(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString(), "Cassa.exe"));

                // Only the exact text "1" enables printing; any other value still returns code 0,
                // with a message saying that nothing was printed.
                if (configuration.AppSettings.Settings["UsaStampanteExtra"].Value.ToString() == "1")
                {
                    //GESTIONE STAMPA SECONDARIA
                    logger(3, "Inizio Stampa Spostamento Tavolo " + nTavoloOld + " in " + nTavoloNew);
                    logger(4, "Dettagli Tavolo: Tavolo Old: " + nTavoloOld + "  Tavolo New: " + nTavoloNew + " Importo: " + importoTavolo + " Operatore Spostamento: " + nomeOperatore);


                    // nConto and codCassa come from the caller, so the name goes through
                    // percorsoInCartella, which throws if it would leave pathExtra. StreamWriter
                    // replaces an existing file of the same name, so a reprint for the same bill
                    // and till overwrites the earlier slip.
                    using (StreamWriter fileAccredito = new StreamWriter(percorsoInCartella(configuration.AppSettings.Settings["pathExtra"].Value.ToString(), codCassa + "_SPOSTAMENTO_TAVOLO_" + nConto + ".P01")))
                    {
                        fileAccredito.WriteLine(Convert.ToChar(27) + @"@"); //inzializzazione stamp. EPSON
                        fileAccredito.WriteLine(Convert.ToChar(27) + @"a" + Convert.ToChar(1)); //allineamento testo A CENTRO
                        fileAccredito.WriteLine(Convert.ToChar(27) + @"a" + Convert.ToChar(0)); //allineamento testo A SINISTRA
                        // Time is printed with a dot between hours and minutes, matching the
                        // format used on every slip in this file.
                        fileAccredito.WriteLine(Convert.ToChar(27) + "!" + Convert.ToChar(0) + DateTime.Now.ToString("dd/MM/yyyy HH.mm")); //stampo data e ora corrente
                        fileAccredito.WriteLine(Convert.ToChar(27) + "! SPOSTAMENTO TAVOLO"); //stampo titolo
                        // A rule of 40 dashes separates the header from the table details.
                        fileAccredito.WriteLine(Convert.ToChar(27) + "!" + Convert.ToChar(0) + "".PadLeft(40, char.Parse("-"))); //stampo --
                        fileAccredito.WriteLine("Tavolo Iniziale: " + nTavoloOld);
                        fileAccredito.WriteLine("Tavolo Finale:   " + nTavoloNew);
                        fileAccredito.WriteLine(Convert.ToChar(27) + "!" + Convert.ToChar(0) + "".PadLeft(40, char.Parse("-"))); //stampo --
                        fileAccredito.WriteLine("");
                        fileAccredito.WriteLine("Eseguito Da:  " + nomeOperatore);
                        fileAccredito.WriteLine("Tramite:      " + codCassa);
                        fileAccredito.WriteLine("");
                        fileAccredito.WriteLine(Convert.ToChar(27) + "! ");
                        fileAccredito.WriteLine(Convert.ToChar(27) + "! Totale:  " + importoTavolo);
                        fileAccredito.WriteLine(Convert.ToChar(29) + "VB1"); //taglio parziale
                    }

                    // This second flag controls whether the connection is opened at all, so cn is
                    // still closed if it is off, and the catch has nothing to close.
                    if (configuration.AppSettings.Settings["StampaSpostamentoTavoloReparti"].Value.ToString() == "1")
                    {
                        // The connection string is taken by position, so reordering or adding
                        // entries in configuration changes which database is used.
                        cn.ConnectionString = ConfigurationManager.ConnectionStrings[1].ToString();
                        cn.Open();

                        logger(2, "Rileva stampanti articoli spostati da tavolo " + nTavoloOld + " a tavolo " + nTavoloNew + " per il conto " + nConto);

                        // Lists the bill's items with their printer code and name. val() turns the
                        // text codes into numbers for the joins, item code '0' and printer codes
                        // '1' and '11' are excluded, and the GROUP BY yields one row per item and
                        // printer pair.
                        OleDbCommand cmdPrinters = new OleDbCommand("select a.codArt as ItemCode, b.codPrint as PrinterCode, c.nome as PrinterName\r\nfrom \r\n(( tabContiTemp a\r\ninner join tabArticoli b on val(a.codArt) = b.Codice )\r\ninner join tabStampanti c on val(b.codPrint) = c.codice )\r\nwhere 1=1\r\nand a.codConto = ?\r\nand a.codArt not in ('0')\r\nand b.codPrint not in ('1','11')\r\ngroup by a.codArt, b.codPrint, c.nome", cn);
                        // OLE DB binds the ? placeholder by position, not by the parameter name; a
                        // null bill number is sent as an empty string.
                        cmdPrinters.Parameters.AddWithValue("@codConto", nConto ?? string.Empty);


                        OleDbDataReader MyDataReaderPrinters = cmdPrinters.ExecuteReader();

                        while (MyDataReaderPrinters.Read())
                        {
                            // The extension is ".P0" plus the printer code, so code 3 gives ".P03"
                            // and code 12 gives ".P012". Rows for different items on the same
                            // printer rebuild the same file with identical content.
                            using (StreamWriter fileAccredito = new StreamWriter(percorsoInCartella(configuration.AppSettings.Settings["pathExtraComande"].Value.ToString(), "WEBAPP_SPOSTAMENTO_TAVOLO_" + nConto + ".P0" + MyDataReaderPrinters["PrinterCode"].ToString())))
                            {
                                fileAccredito.WriteLine(Convert.ToChar(27) + @"@"); //inzializzazione stamp. EPSON
                                fileAccredito.WriteLine(Convert.ToChar(27) + @"a" + Convert.ToChar(1)); //allineamento testo A CENTRO
                                fileAccredito.WriteLine(Convert.ToChar(27) + @"a" + Convert.ToChar(0)); //allineamento testo A SINISTRA
                                fileAccredito.WriteLine(Convert.ToChar(27) + "!" + Convert.ToChar(0) + DateTime.Now.ToString("dd/MM/yyyy HH.mm")); //stampo data e ora corrente
                                fileAccredito.WriteLine(Convert.ToChar(27) + "! SPOSTAMENTO TAVOLO"); //stampo titolo
                                // This line is the only difference from the summary slip: it
                                // identifies the department printer by name.
                                fileAccredito.WriteLine(Convert.ToChar(27) + "! Stampante: " + MyDataReaderPrinters["PrinterName"].ToString()); //stampo titolo
                                fileAccredito.WriteLine(Convert.ToChar(27) + "!" + Convert.ToChar(0) + "".PadLeft(40, char.Parse("-"))); //stampo --
                                fileAccredito.WriteLine("Tavolo Iniziale: " + nTavoloOld);
                                fileAccredito.WriteLine("Tavolo Finale:   " + nTavoloNew);
                                fileAccredito.WriteLine(Convert.ToChar(27) + "!" + Convert.ToChar(0) + "".PadLeft(40, char.Parse("-"))); //stampo --
                                fileAccredito.WriteLine("");
                                fileAccredito.WriteLine("Eseguito Da:  " + nomeOperatore);
                                fileAccredito.WriteLine("Tramite:      " + codCassa);
                                fileAccredito.WriteLine("");
                                fileAccredito.WriteLine(Convert.ToChar(27) + "! ");
                                fileAccredito.WriteLine(Convert.ToChar(27) + "! Totale:  " + importoTavolo);
                                fileAccredito.WriteLine(Convert.ToChar(29) + "VB1"); //taglio parziale
                            }
                        }

                        // The reader is closed before its connection; on the exception path the
                        // catch closes only the connection.
                        MyDataReaderPrinters.Close();

                        cn.Close();
                    }

                    APIResp = ("0" + "|" + "Stampa spostamento tavolo eseguita correttamente");

                }
                else
                {
                    APIResp = ("0" + "|" + "Stampante extra non configurata");
                }

                return APIResp;


            }
            catch (Exception ex)
            {
                // Department printing may have opened the connection before the failure, so it is
                // closed here before the error is reported.
                if (cn.State != ConnectionState.Closed) cn.Close();
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                // The exception message follows the pipe after code 1, the same shape as the
                // success strings.
                APIResp = ("1" + "|" + ex.Message);
                return APIResp;
            }

        }


        /// <summary>
        /// Combines folder and file name and rejects any result whose parent directory differs,
        /// case-insensitively, from the folder itself. Example: folder "C:\stampe" with "..\x.P01"
        /// resolves to parent "C:", which is not "C:\stampe", so it throws; "a\x.P01" fails the
        /// same way because its parent is "C:\stampe\a".
        /// </summary>
        private static string percorsoInCartella(string cartella, string nomeFile)
        {
            string percorso = Path.Combine(cartella ?? string.Empty, nomeFile);
            char[] separatori = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // A null or empty folder means the current directory. Trailing separators are trimmed
            // so that "C:\stampe\" and "C:\stampe" compare equal.
            string cartellaCompleta = Path.GetFullPath(string.IsNullOrEmpty(cartella) ? "." : cartella).TrimEnd(separatori);
            string cartellaFile = (Path.GetDirectoryName(Path.GetFullPath(percorso)) ?? string.Empty).TrimEnd(separatori);
            if (!string.Equals(cartellaCompleta, cartellaFile, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Nome file di stampa non valido: " + nomeFile);
            }
            return percorso;
        }


        static readonly object sync = new object();
        /// <summary>
        /// Parses the amounts, optionally offsets the customer's stored debt against a type "7"
        /// top-up, writes the new SALDO and inserts a movement row. It returns ERROR_CODE 0 with
        /// the new balance, or 1 with the exception message. Each statement takes effect on its
        /// own, so a failure after an UPDATE leaves that update applied.
        /// </summary>
        public customerCardTransactionStatus customerCardTransaction(customerCardTranaction transactionDetails)
        { 
            customerCardTransactionStatus customerCardTransactionHandle = new customerCardTransactionStatus();
            OleDbConnection cn = new OleDbConnection();

            try
            {
                logger(3, JsonConvert.SerializeObject(transactionDetails));
                // decimal.Parse uses the current culture and throws on null or malformed text,
                // which ends the call with ERROR_CODE 1 before the database is touched.
                decimal transactionDetailsamount = decimal.Parse(transactionDetails.totalAmount);
                decimal endTotalAmount = decimal.Parse(transactionDetails.endTotalAmount);
                customerCardTransactionHandle.cardTransaction = transactionDetails;

                cn.ConnectionString = ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();               

               
                // These defaults describe a top-up with no debt offset; only the debt branch below
                // overwrites them.
                customerCardTransactionHandle.cardTransaction.previousDebit  = "0";
                customerCardTransactionHandle.cardTransaction.postDebit = "0";
                customerCardTransactionHandle.cardTransaction.realCharge = transactionDetails.totalAmount;
                customerCardTransactionHandle.cardTransaction.endTotalAmount = transactionDetails.endTotalAmount;
                customerCardTransactionHandle.cardTransaction.diffCharge = "0";
                if (transactionDetails.type.code == "7")
                {
                    logger(3, "Check Debit Transfer configuration during card charging");
                    // The offset runs only when the type code is "7" and its
                    // stornoAddebitoInRicarica flag is "1".
                    if (transactionDetails.type.stornoAddebitoInRicarica == "1")
                    {
                        decimal cardDabitByCustomer = 0;

                        string cardDabitByCustomerString = string.Empty;

                        decimal leftCreditCostumer = 0;

                        decimal executionAmount = 0;

                        decimal totalAmount = 0;
                        logger(2, "Check Debit Transfer configuration enable");
                        // Reads the stored debt (VALORE) for the customer's 'FIDO IN CARD' row;
                        // with several rows the last non-empty value wins, and blank values leave
                        // the debt at 0.
                        OleDbCommand sqlDebitCost = new OleDbCommand("SELECT VALORE,FIDO FROM TABCLIENTI WHERE TIPOLOGIA ='FIDO IN CARD' AND CODCLI=?", cn);
                        sqlDebitCost.Parameters.AddWithValue("@codCli", transactionDetails.customer.code);
                        OleDbDataReader dataDabitCost = sqlDebitCost.ExecuteReader();

                        while (dataDabitCost.Read())
                        {
                            if (dataDabitCost[0].ToString().Trim() != string.Empty)
                            {
                                cardDabitByCustomer = decimal.Parse(dataDabitCost[0].ToString());
                                cardDabitByCustomerString = cardDabitByCustomer.ToString("N02");
                                
                                logger(3, "Customer dept: " + cardDabitByCustomer.ToString("N02"));                           

                            }

                            

                        }
                        dataDabitCost.Close();
                        // Worked examples. Debt 30 with top-up 50: previousDebit 30,
                        // executionAmount 20, remaining debt clamps from -20 to 0. Debt 80 with
                        // top-up 50: executionAmount clamps from -30 to 0 and the debt left is 30.
                        if (cardDabitByCustomer > 0)
                        {

                            totalAmount = cardDabitByCustomer;
                            executionAmount = decimal.Parse(transactionDetails.totalAmount) - cardDabitByCustomer;
                            cardDabitByCustomer -= decimal.Parse(transactionDetails.totalAmount);

                            if (cardDabitByCustomer < 0)
                            {
                                cardDabitByCustomer = 0;
                            }

                            if (executionAmount < 0)
                            {
                                executionAmount = 0;
                            }
                            transactionDetailsamount = executionAmount;

                            leftCreditCostumer = cardDabitByCustomer;

                            // In this branch the new balance is recomputed from startTotalAmount,
                            // and the caller's endTotalAmount is discarded.
                            endTotalAmount = decimal.Parse(transactionDetails.startTotalAmount) + executionAmount ;

                            logger(3, "Update customer debt");
                            // The debt is written as text in "N02" format, which follows the
                            // current culture. For example, 1234.5 becomes "1,234.50" under en-US,
                            // and that text must parse back in the same culture when it is read
                            // again.
                            OleDbCommand sqlUpdateDebit = new OleDbCommand("UPDATE TABCLIENTI SET VALORE='" + cardDabitByCustomer.ToString("N02") + "' WHERE CODCLI=?", cn);
                            sqlUpdateDebit.Parameters.AddWithValue("@codCli", transactionDetails.customer.code);
                            logger(4, sqlUpdateDebit.CommandText);
                            sqlUpdateDebit.ExecuteNonQuery();
                            

                            logger(2, "Change charge amount for debt: Charge amount: " + transactionDetails.totalAmount + " | Customer debt before transaction " + cardDabitByCustomerString + " | Customer debt " + cardDabitByCustomer.ToString());


                            // Reports the debt before the transaction, the debt left, and the
                            // amount that actually reached the card balance.
                            customerCardTransactionHandle.cardTransaction.previousDebit = totalAmount.ToString("N02");
                            customerCardTransactionHandle.cardTransaction.postDebit = leftCreditCostumer.ToString("N02");
                            customerCardTransactionHandle.cardTransaction.realCharge = executionAmount.ToString("N02");
                            customerCardTransactionHandle.cardTransaction.endTotalAmount = endTotalAmount.ToString("N02");

                        }
                    }
                }


                logger(3, string.Format("Update customer {0} total amount to {1}", transactionDetails.customer.code, endTotalAmount));
                // SALDO is updated on every successful call, with either the caller's end balance
                // or the one recomputed after the debt offset.
                OleDbCommand sqlUpdate = new OleDbCommand("UPDATE TABCLIENTI SET SALDO='" + endTotalAmount.ToString("N02") + "' WHERE CODCLI=?", cn);
                sqlUpdate.Parameters.AddWithValue("@codCli", transactionDetails.customer.code);
                logger(4, sqlUpdate.CommandText);
                sqlUpdate.ExecuteNonQuery();

                logger(3, string.Format("{0} Customer Card: {1} - code: {2} amount: {3}", transactionDetails.type.description, transactionDetails.customer.description, transactionDetails.customer.code, transactionDetailsamount));                
                // CODCONTO is a 17-digit timestamp down to milliseconds, DATA is a month-first
                // #...# literal, and IMPORTO is the effective amount. SALDOCARD uses the decimal's
                // default text rather than "N02". The eight ? placeholders bind by position, so
                // the AddWithValue calls below must stay in column order.
                OleDbCommand cmd = new OleDbCommand("INSERT INTO TABMOVIMENTI (CODCONTO,DATA,IMPORTO,TIPO,VALTICKET,VALCARTA,VALBANCOMAT,VALCONTANTI,CODCLI,CODOPERATORE,CODCASSA,TIPOPAGAMENTO,TOTARROTONDAMENTO,TOTRESTO,TOTALEINIZIALE,TOTSCONTO, VALCARD,NTAVOLO, NONPAGATO, PERCSCONTO, SALDOCARD) VALUES('"+ DateTime.Now.ToString("ddMMyyyyHHmmssfff") + "',#" + DateTime.Now.ToString("MM/dd/yyyy HH.mm") + "#,'" + transactionDetailsamount.ToString("N02") + "',?,?,?,?,?,?,?,?,'SALDATO',0,0,0,0,0,'0','0','0','"+ endTotalAmount +"')", cn);
                cmd.Parameters.AddWithValue("@tipo", transactionDetails.type.code ?? string.Empty);
                cmd.Parameters.AddWithValue("@valTicket", transactionDetails.ticketAmount ?? string.Empty);
                cmd.Parameters.AddWithValue("@valCarta", transactionDetails.creditCardAmount ?? string.Empty);
                cmd.Parameters.AddWithValue("@valBancomat", transactionDetails.debitCardAmount ?? string.Empty);
                cmd.Parameters.AddWithValue("@valContanti", transactionDetails.cashAmount ?? string.Empty);
                cmd.Parameters.AddWithValue("@codCli", transactionDetails.customer.code);
                cmd.Parameters.AddWithValue("@codOperatore", transactionDetails.operatorDetails.code ?? string.Empty);
                cmd.Parameters.AddWithValue("@codCassa", transactionDetails.cashRegisterCode ?? string.Empty);
                logger(4, cmd.CommandText);
                cmd.ExecuteNonQuery();

                logger(3, string.Format("Initial Card total amount: {0} transaction amount: {1} final total amount: {2}", transactionDetails.startTotalAmount, transactionDetailsamount, endTotalAmount));

                customerCardTransactionHandle.executionStatus.ERROR_CODE = 0;
                // On success the description carries the new card balance.
                customerCardTransactionHandle.executionStatus.ERROR_DESCRIPTION = "Nuovo saldo CARD " + endTotalAmount;
                logger(3, JsonConvert.SerializeObject(customerCardTransactionHandle));

                cn.Close();

                return customerCardTransactionHandle;
            }
            catch (Exception ex)
            {
                if (cn.State != ConnectionState.Closed) cn.Close();
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                // Any exception, including a parse failure, ends here with code 1 and the
                // exception message.
                customerCardTransactionHandle.executionStatus.ERROR_CODE = 1;
                customerCardTransactionHandle.executionStatus.ERROR_DESCRIPTION = ex.Message;
                return customerCardTransactionHandle;
            }

        }


        /// <summary>
        /// Handles CREATE, DELETE or READ on tables in room "100" through independent,
        /// case-sensitive checks. Any other request type does nothing and still returns ERROR_CODE
        /// 0 with "OK".
        /// </summary>
        public peopleEntityManagement managePeopleEntities(peopleEntityManagement executionManament)
        {
            peopleEntityManagement peopleExecutionHandler = new peopleEntityManagement();

            try
            {
                logger(3, "Execution " + executionManament.requestType);
                logger(4, JsonConvert.SerializeObject(executionManament));

                peopleExecutionHandler.requestType = executionManament.requestType;


                if (executionManament.requestType == "CREATE")
                {
                    roomStatus availableRoomStatus = getRoomStatus("100", "");


                    var tablesByRoom = from c in availableRoomStatus.tables
                                       select c.TableNumber;

                    string orderedresult = tablesByRoom.Max();


                    // With no tables, Max over an empty set of strings returns null, so numbering
                    // starts at 10001; a maximum of "10004" gives 10005.
                    int newTableNum = int.Parse(orderedresult ?? "10000") + 1;

                    logger(3, "Creating table [" + newTableNum.ToString() + "] on room people 100");

                    // The new table starts with a text value of '0,00', category '100' and
                    // utilizzato '0'; @0 is PetaPoco's first positional argument.
                    petaDb.Execute("insert into tabTavoli (numero,valore,categoria,utilizzato) values(@0,'0,00','100','0')", newTableNum);


                    // The room is re-read so that the returned details come from the same source
                    // as READ; the result is null if the new number is not found.
                    peopleExecutionHandler.peopleDetails = (from _tables in getRoomStatus("100", "").tables
                                                           where _tables.TableNumber == newTableNum.ToString()
                                                           select _tables).FirstOrDefault();


                }



                if (executionManament.requestType == "DELETE")
                {
                    logger(3, "Delete table [" + executionManament.requestPeopleNumber.ToString() + "]");
                    // After a successful delete the lookup below finds nothing, so peopleDetails
                    // is null unless the row is still present.
                    petaDb.Execute("delete * from tabTavoli where numero = @0", executionManament.requestPeopleNumber.ToString());

                    peopleExecutionHandler.peopleDetails = (from _tables in getRoomStatus("100", "").tables
                                                           where _tables.TableNumber == executionManament.requestPeopleNumber.ToString()
                                                           select _tables).FirstOrDefault();

                }


                if (executionManament.requestType == "READ")
                {
                    logger(3, "Read table [" + executionManament.requestPeopleNumber.ToString() + "]");                   

                    // READ returns null peopleDetails when no table in room "100" has that number.
                    peopleExecutionHandler.peopleDetails = (from _tables in getRoomStatus("100", "").tables
                                                           where _tables.TableNumber == executionManament.requestPeopleNumber.ToString()
                                                           select _tables).FirstOrDefault();

                }

                // Status is OK whenever nothing threw, even for an unknown request type or a READ
                // that found nothing.
                peopleExecutionHandler.status.ERROR_CODE = 0;
                peopleExecutionHandler.status.ERROR_DESCRIPTION = "OK";


                return peopleExecutionHandler;

            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                // The failure carries only the exception message; peopleDetails keeps whatever was
                // assigned before the exception.
                peopleExecutionHandler.status.ERROR_CODE = 1;
                peopleExecutionHandler.status.ERROR_DESCRIPTION = ex.Message;
                return peopleExecutionHandler;
            }

        }

    }
}
