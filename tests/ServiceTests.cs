/*
 * Covers the service methods one job at a time: operator login, licence and version data,
 * catalogue, categories, variants, stock, rooms and tables, order entry, pre-bills, room charges,
 * settings, files and custom SQL. Most tests read through a service call, pass a changed DataSet
 * back, and then check the database with a direct SQL query. Settings changed with SetCassa apply
 * to the calls that follow in the same test. Several expected values, such as stock quantities,
 * carry over from one call to the next, so the order of calls inside a test matters.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    /// <summary>The jobs that only the service's own methods serve.</summary>
    public class ServiceTests : TestRun
    {
        private const string Conto = "01012024120000000";

        [Fact]
        public void OperatorLogsInFromTheTillButNotFromATabletWithoutLicence()
        {
            var ws = Ws();
            // The same code logs in from the till, but it returns an empty table for a tablet and
            // for an unknown code.
            Assert.Equal("Giulia", ws.trovaOperatore("1234", "1.0", "Cassa").Tables[0].Rows.Cast<DataRow>().Single()["NOMECAM"]);
            Assert.Empty(ws.trovaOperatore("1234", "1.0", "Tablet").Tables[0].Rows);
            Assert.Empty(ws.trovaOperatore("9999", "1.0", "Cassa").Tables[0].Rows);
        }

        [Fact]
        public void LicenceAndServiceInformation()
        {
            var ws = Ws();
            // The licence answer is a status and a date joined by a pipe.
            Assert.Equal("1|01/01/2099", ws.getAbilitazioneSoftware());
            Assert.Equal(1, ws.getLicenseDetails().STATUS_CODE);
            var details = ws.getWsDetails();
            Assert.Equal(0, details.Result.Code);
            Assert.Equal("1.0.0.0", details.Version);
            Assert.Equal("1.0.0.0", ws.getWsInformation());
            // The update check fails with -1 but still reports the local version.
            var update = ws.getGarlalinUpdateVersion("guid");
            Assert.Equal(-1, update.status.Code);
            Assert.Equal("1.0.0.0", update.LocalWsVersion);
        }

        [Fact]
        public void ItemCatalogueByPriceListCategoryAndName()
        {
            var ws = Ws();
            Assert.Equal(5, ws.getArticoli().Tables[0].Rows.Count);
            var list2 = ws.getArticoliListino("2", "DESCRIZIONE", "ALL").Tables[0];
            // Price list 2 is sorted by DESCRIZIONE; its last row, Pizza Margherita, costs 9 there
            // and carries a colour in column 13.
            Assert.Equal(new[] { "Birra media", "Caffe espresso", "Coperto", "Insalata caprese", "Pizza Margherita" }, list2.Rows.Cast<DataRow>().Select(r => r["DESCRIZIONE"].ToString()).ToArray());
            Assert.Equal(9m, list2.Rows[4]["PREZZO"]);
            Assert.Equal("#FF0000", list2.Rows[4][13]);
            // Price list 1, ordered by CODICE and narrowed to category 2, holds two items.
            Assert.Equal(2, ws.getArticoliListino("1", "CODICE", "2").Tables[0].Rows.Count);
            Assert.Equal(new[] { "2", "3" }, ws.getArticoliCategoria("2").Tables[0].Rows.Cast<DataRow>().Select(r => r["CODICE"].ToString()).ToArray());
            // The search text matches regardless of case.
            Assert.Equal(new[] { "Pizza Margherita" }, ws.FindArt("pizza"));
            Assert.Equal("1", ws.getListino());
        }

        [Fact]
        public void CategoriesWithTheirImages()
        {
            var ws = Ws();
            // Categories come back as 2, 1, 9, which is not numeric order, so the assert pins the
            // exact order the query returns.
            Assert.Equal(new[] { "2", "1", "9" }, ws.getCategorieArticoli().Tables[0].Rows.Cast<DataRow>().Select(r => r["CODCATEGORIA"].ToString()).ToArray());
            var pizze = ws.getCategorieArticoliImg().Tables[0].Rows.Cast<DataRow>().Single(r => r["COD_CAT"].ToString() == "1");
            Assert.Equal("aW1n", pizze["CONTENT_IMG"]);
            // Without a filter all three categories come back; after tabletAppFilter is set to the
            // quoted code '9', a fresh object returns one fewer.
            Assert.Equal(3, ws.getCategorieArticoliImgFilter().Tables[0].Rows.Count);
            SetCassa("tabletAppFilter", "'9'");
            Assert.Equal(2, Ws().getCategorieArticoliImgFilter().Tables[0].Rows.Count);
        }

        [Fact]
        public void VariantsCatalogue()
        {
            var ws = Ws();
            Assert.Equal(2, ws.getCatVar().Tables[0].Rows.Count);
            Assert.Equal(new[] { "con bufala", "doppia mozzarella", "senza cipolla" }, ws.getAnagVar().Tables[0].Rows.Cast<DataRow>().Select(r => r["DESCRIZIONE"].ToString()).ToArray());
        }

        [Fact]
        public void StockMovementsOfItemsAndIngredients()
        {
            var ws = Ws();
            // Unloading 2 of item 1 takes its stock from 20 to 18 and MOZ from 2.5 to 2.1, that is
            // 2 times 0.2 per piece.
            Assert.Equal("0|Nuova Giacenza distinta base impostata", ws.gestioneMagazzino("1", "scarico", 2, "Pizza Margherita"));
            Assert.Equal(18L, Scalar("SELECT GIACENZA FROM TABARTICOLI WHERE CODICE=1"));
            Assert.Equal(2.1d, Scalar("SELECT QTA_MAG FROM TAB_DB_MATERIEPRIME WHERE CODICE='MOZ'"));
            Assert.Equal(9.8d, Scalar("SELECT QTA_MAG FROM TAB_DB_MATERIEPRIME WHERE CODICE='POM'"));
            // Loading 5 adds to both values: 18 + 5 = 23 pieces, and 2.1 + 5 × 0.2 = 3.1 of MOZ.
            Assert.Equal("0|Nuova Giacenza 23", ws.gestioneMagazzino("1", "carico", 5, "Pizza Margherita"));
            Assert.Equal(3.1d, Scalar("SELECT QTA_MAG FROM TAB_DB_MATERIEPRIME WHERE CODICE='MOZ'"));
            // Code 2 is a warning that still answers, and code 1 is a refusal; across the two
            // calls MOZ falls from 3.1 to 0.1.
            Assert.Equal("2|Ingrediente Insalata caprese in esaurimento: bastano per 0 pezzi", ws.gestioneMagazzino("5", "scarico", 3, "Insalata caprese"));
            Assert.Equal("1|Disponibilità prodotto insufficiente", ws.gestioneMagazzino("5", "scarico", 4, "Insalata caprese"));
            Assert.Equal(0.1d, Scalar("SELECT QTA_MAG FROM TAB_DB_MATERIEPRIME WHERE CODICE='MOZ'"));
            // An item without stock management returns code 0 with a message, not an error.
            Assert.Equal("0|Nessuna gestione magazzino", ws.gestioneMagazzino("2", "scarico", 1, "Birra media"));
        }

        [Fact]
        public void RoomsAndTablesState()
        {
            var ws = Ws();
            Assert.Equal(new[] { "Sala Interna", "Terrazza" }, ws.getElencoSale().Tables[0].Rows.Cast<DataRow>().Select(r => r["DESCRIZIONE"].ToString()).ToArray());
            // getStatoSala lists the tables numerically: 1, 2, 10.
            Assert.Equal(new[] { "1", "2", "10" }, ws.getStatoSala("1").Tables[0].Rows.Cast<DataRow>().Select(r => r["NUMERO"].ToString()).ToArray());
            var detail = ws.getStatoSalaDetail("1", "0").Tables[0];
            Assert.Equal(3, detail.Rows.Count);
            Assert.Equal("1", detail.Rows.Cast<DataRow>().Single(r => r["NUMERO"].ToString() == "2")["QTA_C"].ToString());
            Assert.Equal(3, ws.getRoomStatusCached("1", "1").tables.Count);
            Assert.Equal(3, ws.getTavoliPerNumero("1").Tables[0].Rows.Count);
            // Each sub-table takes the next letter: 10 becomes 10 A, and 10 A becomes 10 B.
            Assert.Equal("0|Tavolo 10 A Inserito in Sala 1", ws.aggiungiSubTbl("10", 0, "1"));
            Assert.Equal("0|Tavolo 10 B Inserito in Sala 1", ws.aggiungiSubTbl("10 A", 0, "1"));
            Assert.Equal(1, ws.setStatoUtilizzoTbl("occupa", "10", "01", "Giulia", "EDIT"));
            Assert.Equal("1", Scalar("SELECT UTILIZZATO FROM TABTAVOLI WHERE NUMERO='10'"));
            // The amount arrives as text with a comma decimal, "12,50", and is stored as 12.5. The
            // same call also returns UTILIZZATO to "0" after the previous call set it.
            Assert.Equal(1, ws.setStatoTbl("OCCUPATO", "02022024100000000", "10", 2, "12,50"));
            Assert.Equal(12.5d, Scalar("SELECT VALORE FROM TABTAVOLI WHERE NUMERO='10'"));
            Assert.Equal("0", Scalar("SELECT UTILIZZATO FROM TABTAVOLI WHERE NUMERO='10'"));
        }

        [Fact]
        public void OrderEntryOnATable()
        {
            var ws = Ws();
            var order = ws.getContoDetail(Conto, "2");
            var rows = order.Tables[0].Rows.Cast<DataRow>().ToList();
            Assert.Equal(3, rows.Count);
            // Each detail row carries today's date.
            Assert.Equal(DateTime.Today, rows[0]["data"]);
            DataRow pizza = rows.Single(r => r["codArt"].ToString() == "1");
            // Quantities change by editing the returned DataSet and passing it back: here the
            // pizza row becomes 3 pieces for 25.5.
            pizza["qta"] = 3;
            pizza["prezzoTotale"] = 25.5m;
            // All three rows are written back, not only the edited one.
            Assert.Equal("0|Righe Inserite 3", ws.inserisciInTabTemp(Conto, "2", order));
            Assert.Equal(25.5d, Scalar("SELECT PREZZOTOTALE FROM TABCONTITEMP WHERE CODART='1'"));
            Assert.Equal("Famiglia Neri", ws.getTblDetail("2").Tables[0].Rows[0]["RESERVATION_GUEST"]);
            var variants = ws.getVariantiConto(Conto, "2");
            Assert.Equal(new DateTime(2024, 1, 1, 12, 0, 0), variants.Tables[0].Rows[0]["DATA"]);
            Assert.Equal("con bufala", ws.getVariantiArticoloConto(Conto, "M1", "Pizza").Tables[0].Rows[0]["DESCVAR"]);
            // Variants follow the same read, edit and write-back pattern as the order rows.
            variants.Tables[0].Rows[0]["DESCVAR"] = "con bufala DOP";
            Assert.StartsWith("0|", ws.inserisciInTabContiVarianti(Conto, "2", variants));
            Assert.Equal("con bufala DOP", Scalar("SELECT DESCVAR FROM TAB_CONTI_VARIANTI"));
            // Amounts go in as comma-decimal text. The count below is keyed on an IDMOVDEL that
            // starts with today's date as ddMMyyyy.
            Assert.StartsWith("0|", ws.inserisciTabArchDelete("Marco", "02", "1", "Pizza Margherita", "8,50", "8,50", "1", "M1", "1", Conto, "2", "01/01/2024 12.00.00", "Marco", "02", "1", "1", "CASSA1"));
            Assert.Equal(2L, Scalar("SELECT COUNT(1) FROM TAB_ARCH_DEL WHERE IDMOVDEL LIKE '" + DateTime.Now.ToString("ddMMyyyy") + "%'"));
            // The row with TIPO 1 and ID above 3 holds 8.5, stored from the text "8,50".
            Assert.Equal(8.5d, Scalar("SELECT PREZZOUNITARIO FROM TAB_ARCH_DEL WHERE TIPO='1' AND ID > 3"));
        }

        [Fact]
        public void ClubOrderOfACustomerJoinsTheBill()
        {
            var ws = Ws();
            // After the CODART 2 rows are tagged, getContoClubDetail returns a single row under
            // the new bill code. No tagged row is left in TABCONTITEMP, and the variants move to
            // that code too.
            Scalar("UPDATE TABCONTITEMP SET TIPO='13-1' WHERE CODART='2'");
            var club = ws.getContoClubDetail("1", "99999999999999999").Tables[0];
            Assert.Equal("99999999999999999", club.Rows.Cast<DataRow>().Single()["codConto"]);
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE TIPO='13-1'"));
            Assert.Equal("99999999999999999", Scalar("SELECT CODCONTO FROM TAB_CONTI_VARIANTI"));
        }

        [Fact]
        public void ItemsMoveToAnotherTable()
        {
            var ws = Ws();
            var order = ws.getContoDetail(Conto, "2");
            // ToList copies the rows first, because removing from Rows while enumerating it would
            // throw; only item 2 stays to be moved.
            foreach (DataRow r in order.Tables[0].Rows.Cast<DataRow>().Where(r => r["codArt"].ToString() != "2").ToList()) order.Tables[0].Rows.Remove(r);
            Assert.Equal("0|Spostati 1 su Tavolo:1", ws.moveItemToTable("2", Conto, "1", order));
            // Table 1 takes the moved amount of 5 and becomes OCCUPATO.
            Assert.Equal(5d, Scalar("SELECT VALORE FROM TABTAVOLI WHERE NUMERO='1'"));
            Assert.Equal("OCCUPATO", Scalar("SELECT STATO FROM TABTAVOLI WHERE NUMERO='1'"));
            Assert.Equal("Birra media", Scalar("SELECT DESCRIZIONE FROM TABCONTITEMP WHERE NTAVOLO='1'"));
        }

        [Fact]
        public void PreBillPrintsOnTheExtraPrinter()
        {
            var ws = Ws();
            Assert.Equal("0|Preconto Creato", ws.stampaPreconto("Giulia", "2", Conto));
            // The pre-bill for table 2 goes to the .P03 file, and the table's state changes to
            // PRECONTO.
            string preconto = File.ReadAllText("print/comande/TABLET_PRECONTO_2.P03");
            Assert.Contains("Trattoria Da Gino", preconto);
            Assert.Contains("Pizza Margherita", preconto);
            Assert.Equal("PRECONTO", Scalar("SELECT STATO FROM TABTAVOLI WHERE NUMERO='2'"));
            // Table 1 has no rows on this bill, so nothing prints, yet the answer is still code 0.
            Assert.Equal("0|No Rows To Print", ws.stampaPreconto("Giulia", "1", Conto));
            SetCassa("UsaStampanteExtra", "0");
            // With the extra printer off and tipoReg set to ZIP, the text goes to
            // print/scontrini/scontrino.txt, and no copy lands in the working folder.
            SetCassa("tipoReg", "ZIP");
            Assert.Equal("0|Preconto Creato", ws.stampaPreconto("Giulia", "2", Conto));
            Assert.Contains("Pizza Margherita", File.ReadAllText("print/scontrini/scontrino.txt"));
            Assert.False(File.Exists("PRECONTO_T_2.txt"));
            // Once salvaStoricoScontrini is true, a copy is expected in print/storico under the
            // table's number.
            SetCassa("salvaStoricoScontrini", "true");
            File.Delete("print/scontrini/scontrino.txt");
            Assert.Equal("0|Preconto Creato", ws.stampaPreconto("Giulia", "2", Conto));
            File.Delete("print/scontrini/scontrino.txt");
            Assert.Equal("0|Preconto Creato", ws.stampaPreconto("Giulia", "2", Conto));
            Assert.Contains("Pizza Margherita", File.ReadAllText("print/storico/PRECONTO_T_2.txt"));
        }

        [Fact]
        public void RoomChargeIsTraced()
        {
            Assert.Equal("0|Completato", Ws().traceAddebitoCamera("101", Conto, "24,00", "Cena", "CASSA1"));
            // The text amount "24,00" is stored as 24.
            Assert.Equal(24d, Scalar("SELECT VALORE FROM TAB_MOVIMENTI_CAMERE WHERE CAMERA='101'"));
            // Last() takes only the newest line, so earlier lines in the file do not matter. Its
            // fields are joined by pipes, and the amount keeps its comma.
            Assert.Equal("101|" + Conto + "|24,00|Cena", File.ReadAllLines("print/camere.txt").Last());
        }

        [Fact]
        public void SettingsAreReadOut()
        {
            var ws = Ws();
            Assert.Equal("CASSA1", ws.getParametroConfigCassa("codiceCassa"));
            Assert.Equal("testrun/log", ws.getParametroConfigWS("logPath"));
        }

        [Fact]
        public void FilesAndImagesAreServed()
        {
            var ws = Ws();
            File.WriteAllBytes("testrun/Cassa/logo.png", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, ws.sincImageArt("logo.png"));
            // A missing file gives an empty array rather than null, since Assert.Empty throws on
            // null.
            Assert.Empty(ws.sincImageArt("manca.png"));
            Directory.CreateDirectory("testrun/Cassa/guest");
            File.WriteAllBytes("testrun/Cassa/guest/a.png", new byte[] { 4, 5 });
            Assert.Equal(new[] { "BAU=" }, ws.getImageBackgroundGuestDisplay("testrun/Cassa/guest"));
            // The testrun folder itself yields an empty array.
            Assert.Empty(ws.getImageBackgroundGuestDisplay("testrun"));
        }

        [Fact]
        public void CustomSqlOnTheMainOrTheHistoryDatabase()
        {
            var ws = Ws();
            // With "2" as second argument the query reads TABCONTI, and it finds the item 3 row
            // there.
            Assert.Equal("Caffe espresso", ws.getCuDetails("SELECT DESCRIZIONE FROM TABCONTI WHERE CODART='3'", "2", "test").Tables[0].Rows[0][0]);
            // The answer reports how many rows the update touched, here all three TABCONTITEMP
            // rows.
            Assert.Equal("0|Comando completato su 3 elementi", ws.putCuDetails("UPDATE TABCONTITEMP SET PRINTSTATE='1'", "1", "test"));
            Assert.Equal(0L, Scalar("SELECT COUNT(1) FROM TABCONTITEMP WHERE PRINTSTATE='0'"));
            // TOP, and & for joining text, are Access SQL syntax, which this database accepts.
            var top = ws.getCuDetails("SELECT TOP 1 CODCAM & ' - ' & NOMECAM FROM TABOPERATORI ORDER BY CODCAM DESC", "1", "test").Tables[0];
            Assert.Equal(new[] { "02 - Marco" }, top.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray());
        }
    }
}
