/*
 * Tests drive the service's summary, cancellation and table-description print calls against the
 * fresh databases, configuration copy and empty print folders that TestRun makes for each test.
 * They check the returned "code|message" strings and the text of the files written. Each file name
 * holds the kind of ticket and the account, and ends in .P plus the two-digit printer code, so
 * code "4" gives .P04.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class SummaryPrintTests : TestRun
    {
        /// <summary>
        /// Account number passed to every call and used in every expected file name.
        /// </summary>
        private const string Conto = "01012024120000000";

        [Fact]
        public void OrderSummaryGoesToEachConfiguredPrinter()
        {
            // Two printers are configured, codes 1 and 4, so the answer counts 2 and one copy is
            // expected in print/extra as .P01 and one in print/comande as .P04.
            File.WriteAllText("testrun/Cassa/ConfigComandaRiepilogativa.json", "{ \"Stampanti\": [ { \"Codice\": \"1\", \"Nome\": \"Cassa\" }, { \"Codice\": \"4\", \"Nome\": \"Pizzeria\" } ] }");
            Assert.Equal("0|Riepilogo comanda stampato su 2 stampanti", Ws().stampaRiepilogoComanda_V2(Conto, "2", "1", "Finestra", "Giulia"));
            string cassa = File.ReadAllText("print/extra/TABLET_RIEPILOGO_" + Conto + ".P01");
            Assert.Contains("Tavolo:    2", cassa);
            Assert.Contains("Operatore: Giulia", cassa);
            // The expectation is built with CRLF and then switched to the platform's line ending,
            // which the printed text uses.
            Assert.Contains("PRIMI\r\n2 Pizza Margherita\r\n      con bufala".Replace("\r\n", System.Environment.NewLine), cassa);
            Assert.Contains("1 Birra media", cassa);
            Assert.DoesNotContain("Coperto", cassa);
            Assert.Contains("Comanda N. 7", cassa);
            // The two copies differ only in the printer name in the header.
            Assert.Equal(cassa.Replace("RIEPILOGO Cassa", "RIEPILOGO Pizzeria"), File.ReadAllText("print/comande/TABLET_RIEPILOGO_" + Conto + ".P04"));
            // The .P01 file is deleted so that the next check reads the copy from the older call,
            // which has no operator argument.
            File.Delete("print/extra/TABLET_RIEPILOGO_" + Conto + ".P01");
            Ws().stampaRiepilogoComanda(Conto, "2", "1", "");
            Assert.DoesNotContain("Operatore", File.ReadAllText("print/extra/TABLET_RIEPILOGO_" + Conto + ".P01"));
        }

        [Fact]
        public void MissingSummaryConfigurationAnswersItsError()
        {
            File.Delete("testrun/Cassa/ConfigComandaRiepilogativa.json");
            // Without the configuration file the call answers with code 1 and the file error, and
            // a cancellation configuration holding "null" also fails with code 1.
            Assert.Equal("1|File not found", Ws().stampaRiepilogoComanda(Conto, "2", "1", ""));
            File.WriteAllText("testrun/Cassa/ConfigStampaStorniRiepilogativa.json", "null");
            Assert.StartsWith("1|", Ws().preparaStorniComande(Conto, "2", true, "Marco", "1"));
        }

        [Fact]
        public void CancellationsArePrintedOncePerItemPrinterAndInTheSummary()
        {
            var fn = Ws();
            // The two cancelled items go to printers 2 and 3, pizza and beer, and both go to the
            // summary on printer 1.
            Assert.Equal("0|Storni stampati: 2", fn.preparaStorniComande(Conto, "2", true, "Marco", "1"));
            string cucina = File.ReadAllText("print/comande/TABLET_STORNO_" + Conto + ".P02");
            Assert.Contains("STORNO", cucina);
            Assert.Contains("-1 Pizza Margherita" + System.Environment.NewLine + "      con bufala", cucina);
            Assert.DoesNotContain("Birra", cucina);
            Assert.Contains("-1 Birra media", File.ReadAllText("print/comande/TABLET_STORNO_" + Conto + ".P03"));
            string riepilogo = File.ReadAllText("print/extra/TABLET_STORNO_RIEPILOGO_" + Conto + ".P01");
            Assert.Contains("-1 Pizza Margherita", riepilogo);
            Assert.Contains("-1 Birra media", riepilogo);
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TAB_ARCH_DEL WHERE PRINTSTATE='0'"));
            // Printing leaves no TAB_ARCH_DEL row with PRINTSTATE '0', so a second call finds
            // nothing and the .P02 file stays the same.
            Assert.Equal("0|Nessuno storno da stampare", fn.preparaStorniComande(Conto, "2", true, "Marco", "1"));
            Assert.Equal(cucina, File.ReadAllText("print/comande/TABLET_STORNO_" + Conto + ".P02"));
        }

        [Fact]
        public void CancellationsWithoutEmettiLaComandaAreMarkedAndNotWritten()
        {
            // With the third argument false the rows are still marked as printed, but no file
            // appears in either folder.
            Assert.Equal("0|Storni stampati: 2", Ws().preparaStorniComande(Conto, "2", false, "Marco", "1"));
            Assert.Empty(Directory.GetFiles("print/comande").Concat(Directory.GetFiles("print/extra")));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TAB_ARCH_DEL WHERE PRINTSTATE='0'"));
        }

        [Fact]
        public void TableDescriptionTicketGoesToPrinterOne()
        {
            // The newline in the description splits it over two lines of the ticket.
            Assert.Equal("0|Stampa descrizione tavolo 2 eseguita", Ws().preparaStampaDescrizioneTavolo("2", "2", "Famiglia Neri\nseggiolone", Conto, "Giulia"));
            string ticket = File.ReadAllText("print/extra/TABLET_DESCRIZIONE_" + Conto + ".P01");
            Assert.Contains("Ombrellone:    2", ticket);
            Assert.Contains("Famiglia Neri", ticket);
            Assert.Contains("seggiolone", ticket);
        }
    }
}
