/*
 * Exercises the calls that reach outside services: mail through an SMTP server, hotel reservations
 * and room charges, VAT checks against VIES, and the central manager exchange. Each test starts a
 * local server on a fixed port inside a using block and points it at a file or folder under
 * testrun or data. The test then inspects that folder afterwards. Leaving the using block stops
 * the server, which lets the last asserts check how calls answer when nothing is listening.
 */
using System;
using System.IO;
using System.Linq;
using StandIns;
using Xunit;

namespace zalbeVo.Tests
{
    public class OutsideServicesTests : TestRun
    {
        /// <summary>
        /// Builds the smallest central manager request, with only the request type and the API key
        /// set.
        /// </summary>
        private static Models.CentralManager.GarlalinCashLightCentralManagerRequest Request(string type, string key) => new Models.CentralManager.GarlalinCashLightCentralManagerRequest
        {
            request = new Models.CentralManager.CentralManagerRequestInfo { type = type },
            service = new Models.CentralManager.CentralManagerServiceInfo { apiKey = key }
        };

        [Fact]
        public void BillIsMailedThroughTheConfiguredServer()
        {
            // The server on port 24 stores each received message as a file in testrun/mail, and
            // the asserts read those files back.
            using (SmtpStandIn.Start(24, "testrun/mail"))
            {
                var ws = Ws();
                Assert.Equal(0, ws.SendMailConto("SCONTRINO", "9", "10122026200000000", "cliente@example.it", "0", "it", "YOUR_REPORTS_API_KEY").Code);
                // Single also proves that exactly one message was stored.
                string message = File.ReadAllText(Directory.GetFiles("testrun/mail").Single());
                Assert.Contains("RCPT TO:<cliente@example.it>", message);
                Assert.Contains("User: cassa", message);
                Assert.Contains("Subject: SCONTRINO 9", message);
                Assert.Contains("Trattoria Da Gino", message);
                // The exact spacing checks the column layout of a bill line: quantity, padded
                // description, and a total with a comma as decimal separator.
                Assert.Contains("2 Pizza Margherita               17,00", message);
                // The same call with "2" as fifth argument returns -1, and the next assert shows
                // that no second message was stored.
                Assert.Equal(-1, ws.SendMailConto("SCONTRINO", "9", "10122026200000000", "cliente@example.it", "2", "it", "YOUR_REPORTS_API_KEY").Code);
                Assert.Single(Directory.GetFiles("testrun/mail"));
            }
        }

        [Fact]
        public void HotelReservationsAreReadAndRoomChargesRecorded()
        {
            // Copying with overwrite restores the reservations file on each run. Deleting the
            // charges file lets the later Contains see only this run's charge.
            File.Copy("data/ciaomanager.json", "testrun/ciaomanager.json", true);
            File.Delete("testrun/charges.json");
            using (CiaoManagerStandIn.Start(8091, "testrun/ciaomanager.json"))
            {
                var ws = Ws();
                const string key = "YOUR_RESERVATIONS_API_KEY";
                var reservations = ws.GetResevations(key);
                Assert.Equal("Returned 2 reservations", reservations.Status.Description);
                Assert.Equal("Rossi Mario", reservations.RoomsReservation[0].guest);
                Assert.Equal(0, ws.AddCharges(key, new Models.CiaoManager.RoomTransactionRequest { room = "101", amount = 24.5m, description = "Cena tavolo 2" }).Code);
                Assert.Contains("Cena tavolo 2", File.ReadAllText("testrun/charges.json"));
                // A room the reservations server does not know yields -1 and a description that
                // names the room.
                var unknown = ws.AddCharges(key, new Models.CiaoManager.RoomTransactionRequest { room = "999", amount = 1m, description = "x" });
                Assert.Equal(-1, unknown.Code);
                Assert.Equal("Unknown room 999", unknown.Description);
                // With the stored setting changed, both calls below fail even though the caller
                // passes the same key as before.
                SetCassa("CiaoManagerKey", "sbagliata");
                Assert.Equal(-1, ws.AddCharges(key, new Models.CiaoManager.RoomTransactionRequest { room = "101", amount = 1m, description = "x" }).Code);
                Assert.Equal(-1, ws.GetResevations(key).Status.Code);
                // A wrong key from the caller gets its own description.
                Assert.Equal("Incorrect API Key", ws.GetResevations("wrong").Status.Description);
            }
        }

        [Fact]
        public void VatNumbersAreCheckedWithVies()
        {
            var fn = Ws();
            using (ViesStandIn.Start(8092, "data/vies.txt"))
            {
                // The third argument picks the language of the description: "it" gives the Italian
                // text and "en" the English one.
                var company = fn.getVatDetails("IT", "01234567890", "it");
                Assert.True(company.valid);
                Assert.Equal("TRATTORIA DA GINO SRL", company.name);
                Assert.Equal("Partita IVA valida", company.status.ERROR_DESCRIPTION);
                var invalid = fn.getVatDetails("IT", "99999999999", "en");
                Assert.False(invalid.valid);
                Assert.Equal(1, invalid.status.ERROR_CODE);
                Assert.Equal("VAT number not valid", invalid.status.ERROR_DESCRIPTION);
                // An empty number comes back with INVALID_INPUT as its description.
                Assert.Equal("INVALID_INPUT", fn.getVatDetails("IT", "", "it").status.ERROR_DESCRIPTION);
            }
            // Outside the using block nothing answers on 8092, and the call reports -1 in its
            // status instead of throwing.
            Assert.Equal(-1, fn.getVatDetails("IT", "01234567890", "it").status.ERROR_CODE);
        }

        [Fact]
        public void CentralManagerReceivesTheStoreDataAndServesItsImport()
        {
            Directory.CreateDirectory("testrun/central/NEGOZIO1");
            File.Copy("data/central/NEGOZIO1/import.json", "testrun/central/NEGOZIO1/import.json", true);
            var ws = Ws();
            // Every central manager call here passes the string's hash code in text form, not the
            // text itself.
            string key = "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString();
            var export = ws.centralManagerExportData(Request("items", key));
            Assert.Equal(0, export.executionStatus.code);
            Assert.Contains("Pizza Margherita", export.data);
            // Exporting "tables" returns code 1, where "items" returns 0.
            Assert.Equal(1, ws.centralManagerExportData(Request("tables", key)).executionStatus.code);
            using (CentralStandIn.Start(8093, "testrun/central"))
            {
                // Importing and sending write their files into the NEGOZIO1 folder under
                // testrun/central, and the asserts just below check those files.
                Assert.Equal(0, ws.centralManagerImportData(key, "NEGOZIO1", "negozio1@example.it", "1").code);
                Assert.Equal(0, ws.centralManagerSendJsonData(key, "NEGOZIO1", "negozio1@example.it", "{\"ordini\":2}", "ordini.json").code);
                Assert.Equal("{\"ordini\":2}", File.ReadAllText("testrun/central/NEGOZIO1/ordini.json"));
                Assert.Contains("Birra media", File.ReadAllText("testrun/central/NEGOZIO1/items.json"));
                Assert.Contains("Rossi Srl", File.ReadAllText("testrun/central/NEGOZIO1/customers.json"));
                Assert.StartsWith("negozio1@example.it", File.ReadAllText("testrun/central/NEGOZIO1/completed.txt"));
                // Right after the import, item 3 still costs 1.2; its price becomes 1.3, and item
                // 4 appears, only once CentralManagerExecution runs.
                Assert.Equal(1.2d, Scalar("SELECT PREZZO FROM TABARTICOLI WHERE CODICE=3"));
                Assert.Equal("Dati inviati, articoli importati: 2", ws.CentralManagerExecution(key).description);
                Assert.Equal(1.3d, Scalar("SELECT PREZZO FROM TABARTICOLI WHERE CODICE=3"));
                Assert.Equal("Tiramisu", Scalar("SELECT DESCRIZIONE FROM TABARTICOLI WHERE CODICE=4"));
            }
            // With the server stopped, the notification returns code 1.
            Assert.Equal(1, ws.centralManagerSentDataNotification(key, "NEGOZIO1", "negozio1@example.it").code);
        }
    }
}
