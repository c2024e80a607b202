/*
 * Checks order tickets and table moves through the files they leave under print/comande and
 * print/extra, and through the print state in TABCONTITEMP. Each department printer gets one file,
 * named after the bill code with the printer number as extension, so an assert picks a printer by
 * its extension.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class PrintTests : TestRun
    {
        /// <summary>
        /// Bill code of the fixture bill on table 2, reused in file names and SQL.
        /// </summary>
        private const string Conto = "01012024120000000";

        [Fact]
        public void KitchenTicketsGoOneFilePerPrinterWithTheRoomCopy()
        {
            Assert.Equal("0|Procedura Terminata", Ws().preparaComande(Conto, "2", true, "Giulia", "Finestra", "1"));
            string cucina = File.ReadAllText("print/comande/TABLET_PRINT_" + Conto + ".P02");
            Assert.Contains("PRIMI", cucina);
            Assert.Contains("2 Pizza Margherita", cucina);
            Assert.Contains("con bufala", cucina);
            Assert.Contains("pomodoro, mozzarella, basilico", cucina);
            Assert.Contains("Tavolo:    2", cucina);
            Assert.Contains("Comanda N. 8", cucina);
            Assert.Contains("Coperto:1", cucina);
            Assert.Contains("1 Birra media", File.ReadAllText("print/comande/TABLET_PRINT_" + Conto + ".P03"));
            // The .P04 file, which carries the "_2" suffix in its name, must equal the .P02 text
            // character for character.
            Assert.Equal(cucina, File.ReadAllText("print/comande/TABLET_PRINT_" + Conto + "_2.P04"));
            Assert.False(File.Exists("print/extra/TABLET_PRINT_" + Conto + ".P01"));
            // Every row is marked printed afterwards.
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE PRINTSTATE <> '1'"));
        }

        [Fact]
        public void DepartmentHintNamesTheOtherPrintersOfEachCourse()
        {
            // Only the stored setting value changes here, and its fields are passed as they stand.
            SetCassa("ConfDescArtCommandPrint", "27|0|27|1|27|16|27|0|NON EMETTERE|URGENTE|1|27|8|0|0");
            Scalar("UPDATE TABCONTITEMP SET T_ID='1' WHERE CODART='2'");
            // Two unprinted rows, items 3 and 5, join the same bill and table, so the ticket spans
            // more than one department.
            Scalar("INSERT INTO TABCONTITEMP (QTA,CODART,DESCRIZIONE,CODCONTO,NTAVOLO,PRINTSTATE,IDMOVIMENTO,VARIANTI,T_ID) VALUES (1,'3','Caffe espresso','" + Conto + "','2','0','0',0,''),(1,'5','Insalata caprese','" + Conto + "','2','0','0',0,'')");
            Assert.Equal("0|Procedura Terminata", Ws().preparaComande(Conto, "2", true, "Giulia", "", "1"));
            string cucina = File.ReadAllText("print/comande/TABLET_PRINT_" + Conto + ".P02");
            // The hint is a heading, then CRLF, then each other department indented by two spaces.
            Assert.Contains("Vedi Reparto:\r\n  Cassa", cucina);
            Assert.Contains("Vedi Reparto:\r\n  Bar", cucina);
        }

        [Fact]
        public void WithoutEmettiLaComandaLinesAreMarkedPrintedAndNoFileIsWritten()
        {
            // With the third argument false no file is written, yet the rows are still marked
            // printed.
            Assert.Equal("0|Procedura Terminata", Ws().preparaComande(Conto, "2", false, "Giulia", "", "1"));
            Assert.Empty(Directory.GetFiles("print/comande"));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE PRINTSTATE <> '1'"));
        }

        [Fact]
        public void OrderCounterIsSharedOrKeptPerPrinter()
        {
            var ws = Ws();
            // A third argument of "0" gives 8 and "1" gives 4, while a second argument of "0"
            // gives 0.
            Assert.Equal("8", ws.getPreparationOrderNumber("B", "1", "0"));
            Assert.Equal("4", ws.getPreparationOrderNumber("B", "1", "1"));
            Assert.Equal("8", ws.getPreparationOrderNumber("R", "1"));
            Assert.Equal("9", ws.getPreparationOrderNumber("W", ""));
            Assert.Equal("0", ws.getPreparationOrderNumber("B", "0", "0"));
        }

        [Fact]
        public void TableMoveCarriesTheOrderAndPrintsOnTheExtraPrinterAndPerDepartment()
        {
            var ws = Ws();
            Assert.Equal("0|Tavoli Spostati: 1, Stampa Descrizione spostamento creata correttamente", ws.spostaTavolo("2", "10", "Giulia", "CASSA1", "1", "1"));
            // All three rows of table 2 now carry table 10. Table 10 also takes the bill code and
            // the 25.5 total, and the reservation moves with it.
            Assert.Equal(3L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE NTAVOLO='10'"));
            Assert.Equal(Conto, Scalar("SELECT CODICECONTO FROM TABTAVOLI WHERE NUMERO='10'"));
            Assert.Equal(25.5d, Scalar("SELECT VALORE FROM TABTAVOLI WHERE NUMERO='10'"));
            Assert.Equal("LIBERATO", Scalar("SELECT STATO FROM TABTAVOLI WHERE NUMERO='2'"));
            Assert.Equal("10", Scalar("SELECT TABLE_NUM FROM TAB_RESERVATIONS"));
            Assert.Contains("Tavolo Finale:   10", File.ReadAllText("print/extra/CASSA1_SPOSTAMENTO_TAVOLO_" + Conto + ".P01"));
            // One file is written per department that has rows on the moved bill, here .P02 and
            // .P03.
            Assert.Equal(new[] { ".P02", ".P03" }, Directory.GetFiles("print/comande").Select(Path.GetExtension).OrderBy(x => x).ToArray());
            SetCassa("UsaStampanteExtra", "0");
            Assert.StartsWith("0|", ws.spostaTavolo("10", "2", "Giulia", "CASSA1", "1", "0"));
            // With the extra printer off, the move back adds no second file there.
            Assert.Single(Directory.GetFiles("print/extra"));
            // Moving a table onto itself is refused with code 1.
            Assert.Equal("1|Impossibile spostare tavolo su se stesso!", ws.spostaTavolo("2", "2", "Giulia", "CASSA1", "0", "0"));
        }
    }
}
