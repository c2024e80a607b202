/*
 * Tests the service's read and bookkeeping calls against the fixture databases. These cover bill
 * details and bill lines from the main and history books, selling and cash statistics over a
 * period (also after a bill is restored), customer numbering and bulk loading, clock-in and
 * clock-out, the order download mark, licence details, and writing files to print folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class BooksTests : TestRun
    {
        [Fact]
        public void BillDetailsComeFromTheMainOrTheHistoryDatabase()
        {
            var fn = Ws();
            // The same bill code is asked of the main books with "1","1" and of the history with
            // "2","2". Asking the history bill with "1" as third argument gives error code 1.
            var main = fn.getBillDetails("10122026200000000", "1", "1", "test");
            Assert.Equal(0, main.status.ERROR_CODE);
            // The description is the bill type followed by its number, and the body lists the
            // lines in order, cover charge included.
            Assert.Equal("SCONTRINO 9", main.description);
            Assert.Equal(30m, main.amount);
            Assert.Equal(new[] { "Pizza Margherita", "Birra media", "Coperto" }, main.body.Select(b => b.description).ToArray());
            var history = fn.getBillDetails("02022024100000000", "2", "2", "test");
            Assert.Equal("CONTO 7", history.description);
            Assert.Equal("02/02/2024 10.00", history.date);
            Assert.Equal(1, fn.getBillDetails("02022024100000000", "2", "1", "test").status.ERROR_CODE);
        }

        [Fact]
        public void BillLinesOfADay()
        {
            // For the day given, only two lines are returned, 8,5 and 5,5; the next day has none.
            var lines = Ws().GetBillBodyToHistory("YOUR_ORDERS_API_KEY", new DateTime(2026, 12, 11, 9, 0, 0));
            Assert.Equal(new[] { 8.5m, 5.5m }, lines.Select(l => l.totalPrice).ToArray());
            Assert.Empty(Ws().GetBillBodyToHistory("YOUR_ORDERS_API_KEY", new DateTime(2026, 12, 12)));
        }

        [Fact]
        public void SellingAndCashStatisticsOfAPeriod()
        {
            var fn = Ws();
            const string key = "YOUR_REPORTS_API_KEY";
            var selling = fn.GetSellingFlowData(new DateTime(2026, 12, 10), new DateTime(2026, 12, 12), "1", key);
            Assert.Equal(0, selling.Result.Code);
            // Each item is joined as code:quantity:amount, and the amount's text uses a decimal
            // comma, as in 25,5.
            Assert.Equal(new[] { "1:3:25,5", "2:3:15,5", "99:1:2" }, selling.items.Select(i => i.itemCode + ":" + i.quantity + ":" + i.amount).ToArray());
            var cash = fn.GetCashFlowData(new DateTime(2026, 12, 10), new DateTime(2026, 12, 12), "1", key);
            // Cash 20 + credit card 10 + debit card 10 + ticket 4 gives the total of 44 over 2
            // bills.
            Assert.Equal(new[] { 20m, 10m, 10m, 4m, 44m }, new[] { cash.cash, cash.creditCard, cash.debitCard, cash.ticket, cash.total });
            Assert.Equal(2, cash.bills);
            var history = fn.GetSellingFlowData(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), "2", key);
            Assert.Equal(new[] { "1", "3" }, history.items.Select(i => i.itemCode).ToArray());
            // A period with no bills still gives code 0, with zero totals rather than an error.
            var empty = fn.GetCashFlowData(new DateTime(2020, 1, 1), new DateTime(2020, 1, 2), "1", key);
            Assert.Equal(0, empty.Result.Code);
            Assert.Equal(0m, empty.total);
            Assert.Equal(0, empty.bills);
            // Restoring bill 11122026210000000 takes it out of the statistics. Item 1 goes from 3
            // pieces and 25,5 to 2 pieces and 17, item 2 from 15,5 to 10, and the cash total from
            // 44 to 30, which is 14 less, or 8,5 + 5,5.
            Assert.StartsWith("0|", fn.restoreOrder("11122026210000000", "1"));
            Assert.Equal(new[] { "1:2:17", "2:2:10", "99:1:2" }, fn.GetSellingFlowData(new DateTime(2026, 12, 10), new DateTime(2026, 12, 12), "1", key).items.Select(i => i.itemCode + ":" + i.quantity + ":" + i.amount).ToArray());
            Assert.Equal(30m, fn.GetCashFlowData(new DateTime(2026, 12, 10), new DateTime(2026, 12, 12), "1", key).total);
        }

        [Fact]
        public void CustomersAreNumberedInsertedAndUpdated()
        {
            var fn = Ws();
            // The fixture's customers leave 4 as the first free code.
            Assert.Equal(4, fn.GetAvailableCustomerCode("YOUR_ORDERS_API_KEY", "web").CustomerCode);
            // Customer 2 exists and is updated, while customer 4 is new and inserted, so the
            // status counts 1 of each and the next free code becomes 5.
            var status = fn.loadCustomerList(new List<customerTable>
            {
                new customerTable { codCli = 2, nome = "Luca", cognome = "Bianchi", mail = "nuova@example.it", citta = "Milano" },
                new customerTable { codCli = 4, nome = "Sara", cognome = "Gialli", codCard = "CARD004" }
            });
            Assert.Equal("Clienti inseriti: 1 aggiornati: 1", status.ERROR_DESCRIPTION);
            Assert.Equal("nuova@example.it", Scalar("SELECT MAIL FROM TABCLIENTI WHERE CODCLI=2"));
            // A customer can be looked up by card code alone, with an empty customer code.
            Assert.Equal("Gialli", fn.getCustomerDetails("", "CARD004").customer.cognome);
            Assert.Equal(5, fn.GetAvailableCustomerCode("YOUR_ORDERS_API_KEY", "web").CustomerCode);
        }

        [Fact]
        public void ClockInAndOutOfAnOperator()
        {
            var fn = Ws();
            // Clocking out with no open clock-in is refused, and the message follows the language
            // argument: Italian here, English for the unknown operator 77.
            Assert.Equal("Nessuna timbratura di ingresso aperta", fn.setPunch("01", "OUT", "CASSA1", "it").ERROR_DESCRIPTION);
            Assert.Equal("Operator not found", fn.setPunch("77", "IN", "CASSA1", "en").ERROR_DESCRIPTION);
            Assert.Equal(0, fn.setPunch("01", "IN", "CASSA1", "it").ERROR_CODE);
            // The exit may be punched on a different till, and it is stored as CODCASSA_USCITA.
            Assert.Equal(0, fn.setPunch("01", "OUT", "CASSA2", "it").ERROR_CODE);
            Assert.Equal("CASSA2", Scalar("SELECT CODCASSA_USCITA FROM TAB_TIMBRATURE WHERE CODCAM='01' AND USCITA IS NOT NULL"));
            // After the exit the clock-in is closed, so a second OUT gives error code 1.
            Assert.Equal(1, fn.setPunch("01", "OUT", "CASSA1", "it").ERROR_CODE);
        }

        [Fact]
        public void OrderDownloadMarkIsKeptAndReadBack()
        {
            var fn = Ws();
            const string key = "YOUR_ORDERS_API_KEY";
            // The reply is a JSON fragment without braces, and every field is empty before any
            // mark is set.
            Assert.Equal("\"ResultCode\":0,\"ResultDescription\":\"Ok\",\"LastCheckOrderDate\":\"\",\"LastOrderNum\":\"\",\"OrderCount\":\"\"", fn.GetLastDownloadOrderDate(key));
            fn.SetLastDownloadOrderDate("2026-12-14T10:00:00", "A17", 3, key);
            // A later call replaces the mark. The count is stored and read back as the text "4".
            Assert.Equal("Update last order date with 2026-12-14 11:00:00", fn.SetLastDownloadOrderDate("2026-12-14 11:00:00", "A18", 4, key).Description);
            Assert.Equal("\"ResultCode\":0,\"ResultDescription\":\"Ok\",\"LastCheckOrderDate\":\"2026-12-14 11:00:00\",\"LastOrderNum\":\"A18\",\"OrderCount\":\"4\"", fn.GetLastDownloadOrderDate(key));
        }

        [Fact]
        public void LicenceDetailsReportThatNoKeyIsPresent()
        {
            // With no licence key, the details give status 1, key type "-1" and key id "0".
            var licence = Ws().getLicenseDetails();
            Assert.Equal(1, licence.STATUS_CODE);
            Assert.Equal("-1", licence.keyType);
            Assert.Equal("0", licence.keyId);
        }

        [Fact]
        public void FilesAreWrittenDirectlyOrThroughATemporaryName()
        {
            var fn = Ws();
            Assert.Equal("0|File ordine.txt scritto", fn.writeFileOnServer("CASSA1", "01", "prima", "ordine.txt", "print/extra", "1"));
            // Writing the same name again replaces the content and leaves no other file in the
            // folder.
            fn.writeFileOnServer("CASSA1", "01", "seconda", "ordine.txt", "print/extra", "1");
            Assert.Equal("seconda", File.ReadAllText("print/extra/ordine.txt"));
            Assert.Equal(new[] { "ordine.txt" }, Directory.GetFiles("print/extra").Select(Path.GetFileName).ToArray());
            // A name that climbs out of the folder with ".." is refused with "1|" and the name it
            // was given.
            Assert.Equal("1|Nome file di stampa non valido: ../fuori.txt", fn.writeFileOnServer("CASSA1", "01", "x", "../fuori.txt", "print/extra", "0"));
        }
    }
}
