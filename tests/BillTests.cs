/*
 * Covers closing bill 01012024120000000 on table 2, both through clsConti and through the service:
 * a refused close without a licence, a full close, a close that fails halfway, the ZIP and
 * OLIVETTI_300 till types, the setting that keeps reservations, the version 3 entry, bill views,
 * restoring a closed bill, and reservation upkeep. Outcomes are checked through returned strings,
 * queries made with Scalar, and files written under print.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class BillTests : TestRun
    {
        /// <summary>
        /// The fixture keeps this bill on table 2 as three temporary lines worth 24,00 in all, and
        /// the counts and amounts asserted below depend on that.
        /// </summary>
        private const string Conto = "01012024120000000";

        /// <summary>
        /// Calls chiusuraConto directly, without the licence argument that chiudiConto of the
        /// service takes. Table 2, amount 24,00, operator 01, customer Mario Rossi, till CASSA1 and
        /// total 24 stay fixed, and only the bill type id and its description change from test to
        /// test.
        /// </summary>
        private static string Chiudi(string idTipoConto, string descTipoConto) =>
            new clsConti().chiusuraConto(Conto, "2", "24,00", "01", descTipoConto, idTipoConto, "", "Mario", "Rossi", "", "", "", "", "", "", "CASSA1", 0, 0, 0, 24m);

        [Fact]
        public void ClosingThroughTheServiceIsRefusedWithoutALicence()
        {
            var ws = Ws();
            Assert.Equal("1|Software non Attivo!", ws.chiudiConto(Conto, "2", "24,00", "01", "SCONTRINO", "1", "", "", "", "", "", "", "", "", "", "CASSA1", 0, 0, 0, 24m, "1"));
            Assert.Equal("Software non attivo", ws.chiudiConto_v2(Conto, "2", "24,00", "01", "SCONTRINO", "1", "", "", "", "", "", "", "", "", "", "CASSA1", 0, 0, 0, 24m, "1").executionStatus.ERROR_DESCRIPTION);
            var v3 = ws.chiudiConto_v3(new billDetails { CODCONTO = Conto, header = new billHeader { codCassa = "", nTavolo = "2" } }, new customer(), "1");
            Assert.Equal(-1, v3.executionStatus.ERROR_CODE);
            Assert.Equal(3L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP"));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABMOVIMENTI WHERE CODCONTO='" + Conto + "'"));
        }

        [Fact]
        public void ClosingABillMovesItToTheBooksFreesTheTableAndPrintsTheReceipt()
        {
            // A leading "0|" means success, and the text ends with the bill type description that
            // was passed in.
            Assert.Equal("0|Generazione Terminata SCONTRINO", Chiudi("1", "SCONTRINO"));
            Assert.Equal(24d, Scalar("SELECT IMPORTO FROM TABMOVIMENTI WHERE CODCONTO='" + Conto + "'"));
            // The bill is booked as number 10, and the counter row CODSCONTRINI=2 reads 11
            // afterwards, one past the number this bill took.
            Assert.Equal("10", Scalar("SELECT NUMEROCONTO FROM TABMOVIMENTI WHERE CODCONTO='" + Conto + "'"));
            // There is one closed TABCONTI row for each of the three temporary lines.
            Assert.Equal(3L, Scalar("SELECT COUNT(1) FROM TABCONTI WHERE CODCONTO='" + Conto + "' AND STATOTAVOLO='CHIUSO'"));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP"));
            Assert.Equal("LIBERATO", Scalar("SELECT STATO FROM TABTAVOLI WHERE NUMERO='2'"));
            // By default closing also deletes the table's reservation;
            // ClosingKeepsTheReservationWhenTheSettingSaysSo shows the opposite case.
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TAB_RESERVATIONS"));
            Assert.Equal(11L, Scalar("SELECT NCONTO FROM TABCONTSCONTRINI WHERE CODSCONTRINI=2"));
            // Single() fails if the close wrote no file or more than one file to print/extra.
            string receipt = File.ReadAllText(Directory.GetFiles("print/extra").Single());
            Assert.Contains("Trattoria Da Gino", receipt);
            Assert.Contains("Pizza Margherita", receipt);
            Assert.Contains("24,00", receipt);
        }

        [Fact]
        public void AFailedInsertKeepsTheBillOnItsTable()
        {
            // Dropping TABCONTI makes the insert fail. The close must then answer "1|" and leave
            // the three temporary lines in place and the table still OCCUPATO.
            Scalar("DROP TABLE TABCONTI");
            Assert.StartsWith("1|", Chiudi("1", "SCONTRINO"));
            Assert.Equal(3L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP"));
            Assert.Equal("OCCUPATO", Scalar("SELECT STATO FROM TABTAVOLI WHERE NUMERO='2'"));
        }

        [Fact]
        public void ZipReceiptWaitsForThePreviousOneAndQuotesTheDescription()
        {
            SetCassa("tipoReg", "ZIP");
            Scalar("UPDATE TABCONTITEMP SET DESCRIZIONE='Birra dell''oste' WHERE CODART='2'");
            // A previous receipt file is already waiting. The background task deletes it after 700
            // ms, so a close that returns success and leaves the new text in the same file shows
            // that it waited for the old file to go rather than overwriting it or failing.
            File.WriteAllText("print/scontrini/scontrino.txt", "previous");
            var printer = System.Threading.Tasks.Task.Run(() => { System.Threading.Thread.Sleep(700); File.Delete("print/scontrini/scontrino.txt"); });
            Assert.Equal("0|Generazione Terminata SCONTRINO", Chiudi("1", "SCONTRINO"));
            // Waits for the deleting task so that it has surely finished before the file is read.
            printer.Wait();
            // The apostrophe in the description is written doubled, inside a single-quoted DES
            // field.
            Assert.Contains("DES='Birra dell''oste", File.ReadAllText("print/scontrini/scontrino.txt"));
        }

        [Fact]
        public void Olivetti300ReceiptRaisesTheOrderCounter()
        {
            SetCassa("tipoReg", "OLIVETTI_300");
            // With OLIVETTI_300 the close writes exactly one .SC file and raises the COD_COMANDE
            // counter row to 8.
            Assert.Equal("0|Generazione Terminata SCONTRINO", Chiudi("1", "SCONTRINO"));
            Assert.Single(Directory.GetFiles("print/scontrini", "*.SC"));
            Assert.Equal("8", Scalar("SELECT VALORE FROM TABEXTRA WHERE TIPO='COD_COMANDE' AND VALORE1='0'"));
        }

        [Fact]
        public void ClosingKeepsTheReservationWhenTheSettingSaysSo()
        {
            // Setting this key to "1" keeps the reservation row (the count stays 1), and OLIVETTI
            // puts the receipt into print/scontrini as the only file there.
            SetCassa("EliminaPrenotazioneInChiusura", "1");
            SetCassa("tipoReg", "OLIVETTI");
            Assert.Equal("0|Generazione Terminata SCONTRINO", Chiudi("1", "SCONTRINO"));
            Assert.Equal(1L, Scalar("SELECT COUNT(1) FROM TAB_RESERVATIONS"));
            Assert.Contains("Pizza Margherita", File.ReadAllText(Directory.GetFiles("print/scontrini").Single()));
        }

        [Fact]
        public void ClosingThroughVersion3TakesTheBillDetails()
        {
            // Version 3 takes table, amount, type, till and operator from the bill header, and the
            // customer as an object instead of separate strings.
            var bill = new billDetails
            {
                CODCONTO = Conto, TIPO = "SCONTRINO",
                header = new billHeader { NUMEROCONTO = Conto, nTavolo = "2", importo = 24m, tipo = "1", codCassa = "CASSA1", CODOPERATORE = "01", PERCSCONTO = "0", totaleIniziale = 24m }
            };
            var result = new clsConti().chiusuraConto_v3(bill, new customer { nome = "Mario", cognome = "Rossi" }, "1");
            Assert.Equal(0, result.Code);
            Assert.Equal(24d, Scalar("SELECT IMPORTO FROM TABMOVIMENTI WHERE CODCONTO='" + Conto + "'"));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP"));
        }

        [Fact]
        public void BillViewReadsTheMainOrTheHistoryDatabase()
        {
            // The bill is closed first so that it is in the books. getBillView is given the string
            // hash of the key text, and its second argument picks the main database ("0") or the
            // history one ("1").
            Chiudi("2", "CONTO");
            var ws = Ws();
            string key = "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString();
            string main = ws.getBillView(Conto, "0", "it", key);
            Assert.StartsWith("0|", main);
            Assert.Contains("Pizza Margherita", main);
            string history = ws.getBillView("02022024100000000", "1", "it", key);
            Assert.StartsWith("0|", history);
            Assert.Contains("Caffe espresso", history);
            Assert.Contains("12,50", history);
            // Linking the movement to customer 1 makes the HTML view show that customer's surname.
            Scalar("UPDATE TABMOVIMENTI SET CODCLI=1 WHERE CODCONTO='10122026200000000'");
            Assert.Contains("Rossi", new clsConti().getBillViewHTML("10122026200000000", "0", "it"));
        }

        [Fact]
        public void RestoringAClosedBillPutsItBackOnItsTable()
        {
            // Bill 02022024100000000 lives in the history database, and it is restored onto table
            // 5 as the reply shows. The asserts query that same file by passing it as Scalar's
            // second argument, and they find 2 lines on table 5 and a table value of 12,5, the
            // same total the bill view shows.
            string restored = Ws().restoreOrder("02022024100000000", "2");
            Assert.StartsWith("0|Conto Ripristinato|5", restored);
            string file = "testrun/dbCassaStorico.mdb";
            Assert.Equal(2L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE NTAVOLO='5'", file));
            Assert.Equal("RIPRISTINATO", Scalar("SELECT STATOTAVOLO FROM TABCONTI LIMIT 1", file));
            Assert.Equal(12.5d, Scalar("SELECT VALORE FROM TABTAVOLI WHERE NUMERO='5'", file));
        }

        [Fact]
        public void ReservationsAreInsertedReadUpdatedAndDeleted()
        {
            var fn = Ws();
            // In the returned table, column 13 holds the result code and column 14 the message.
            var inserted = fn.manageReservation("", "10", "21.00", "15/12/2026", "Sig. Blu", "", "333", "", "01", "blu@example.it", "INSERT").Tables[0];
            Assert.Equal("0", inserted.Rows[0][13]);
            Assert.Equal("Sig. Blu", inserted.Rows[0]["RESERVATION_GUEST"]);
            // UPDATE matches the reservation of table 10 in place, so READ then finds a single row
            // with the new time 22.00.
            fn.manageReservation("", "10", "22.00", "15/12/2026", "Sig. Blu", "", "333", "", "01", "blu@example.it", "UPDATE");
            var read = fn.manageReservation("", "10", "", "", "", "", "", "", "", "", "READ").Tables[0];
            Assert.Equal("22.00", read.Rows.Cast<System.Data.DataRow>().Single()["RESERVATION_TIME"]);
            var deleted = fn.manageReservation("", "10", "", "", "", "", "", "", "", "", "DELETE").Tables[0];
            Assert.Equal("0", deleted.Rows[0][13]);
            // Only the inserted reservation is deleted, which is why the fixture's own row remains
            // and the count stays 1.
            Assert.Equal("Prenotazione DELETE: 1 righe", deleted.Rows[0][14]);
            Assert.Equal(1L, Scalar("SELECT COUNT(1) FROM TAB_RESERVATIONS"));
        }
    }
}
