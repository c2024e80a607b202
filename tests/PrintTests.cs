using System.IO;
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class PrintTests : TestRun
    {
        private const string Conto = "01012024120000000";

        [Fact]
        public void KitchenTicketsGoOneFilePerPrinterWithTheRoomCopy()
        {
            Assert.Equal("0|Procedura Terminata", new clsFunc().preparaComande(Conto, "2", true, "Giulia", "Finestra", "1"));
            string cucina = File.ReadAllText("print/comande/TABLET_PRINT_" + Conto + ".P02");
            Assert.Contains("PRIMI", cucina);
            Assert.Contains("2 Pizza Margherita", cucina);
            Assert.Contains("con bufala", cucina);
            Assert.Contains("pomodoro, mozzarella, basilico", cucina);
            Assert.Contains("Tavolo:    2", cucina);
            Assert.Contains("Comanda N. 8", cucina);
            Assert.Contains("Coperto:1", cucina);
            Assert.Contains("1 Birra media", File.ReadAllText("print/comande/TABLET_PRINT_" + Conto + ".P03"));
            Assert.Equal(cucina, File.ReadAllText("print/comande/TABLET_PRINT_" + Conto + "_2.P04"));
            Assert.False(File.Exists("print/extra/TABLET_PRINT_" + Conto + ".P01"));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE PRINTSTATE <> '1'"));
        }

        [Fact]
        public void WithoutEmettiLaComandaLinesAreMarkedPrintedAndNoFileIsWritten()
        {
            Assert.Equal("0|Procedura Terminata", new clsFunc().preparaComande(Conto, "2", false, "Giulia", "", "1"));
            Assert.Empty(Directory.GetFiles("print/comande"));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE PRINTSTATE <> '1'"));
        }

        [Fact]
        public void OrderCounterIsSharedOrKeptPerPrinter()
        {
            var conti = new clsConti();
            Assert.Equal("8", conti.trovaNumeroComanda("B", "1", "0"));
            Assert.Equal("4", conti.trovaNumeroComanda("B", "1", "1"));
            Assert.Equal("8", conti.trovaNumeroComanda("R", "1"));
            Assert.Equal("9", conti.trovaNumeroComanda("W", ""));
            Assert.Equal("0", conti.trovaNumeroComanda("B", "0", "0"));
        }

        [Fact]
        public void TableMovePrintsOnTheExtraPrinterAndPerDepartment()
        {
            var fn = new clsFunc();
            Assert.Equal("0|Stampa spostamento tavolo eseguita correttamente", fn.stampaSpostamentoTavolo("2", "10", "24,00", Conto, "Giulia", "CASSA1"));
            Assert.Contains("Tavolo Finale:   10", File.ReadAllText("print/extra/CASSA1_SPOSTAMENTO_TAVOLO_" + Conto + ".P01"));
            Assert.Equal(new[] { ".P02", ".P03" }, Directory.GetFiles("print/comande").Select(Path.GetExtension).OrderBy(x => x).ToArray());
            SetCassa("UsaStampanteExtra", "0");
            Assert.Equal("0|Stampante extra non configurata", fn.stampaSpostamentoTavolo("2", "10", "24,00", Conto, "Giulia", "CASSA1"));
        }
    }
}
