/*
 * Checks customer lookup: the full list, and single lookups by code or by card, with loyalty
 * points and convention filled in for each entry. Every expected value comes from the fixture
 * data, so these asserts change whenever that data changes.
 */
using System;
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class CustomerTests : TestRun
    {
        [Fact]
        public void CustomersListLeavesOutTheBlockedOneAndFillsPointsAndConvention()
        {
            var list = Ws().GetCustomersDetails();
            // Only codes 1 and 2 come back, in that order, and customer 3 is absent from the list.
            Assert.Equal(new[] { 1, 2 }, list.Select(c => c.customer.codCli).ToArray());
            Assert.All(list, c => Assert.Equal(0, c.status.ERROR_CODE));
            var mario = list[0];
            Assert.Equal("Rossi Srl", mario.customer.societa);
            Assert.Equal("0612345", mario.customer.tel);
            Assert.Equal(30m, mario.customer.valore);
            Assert.Equal(120, mario.points.punti);
            Assert.Equal(new DateTime(2024, 5, 10, 12, 0, 0), mario.points.lastCharge);
            Assert.Equal("Aziendale", mario.convention.nomeConvenzione);
            Assert.Equal(15m, mario.convention.importoDay);
            // A customer with no points record still gets an entry, with DateTime.MinValue as its
            // last charge and a null convention code.
            Assert.Equal(DateTime.MinValue, list[1].points.lastCharge);
            Assert.Null(list[1].convention.codConvenzione);
        }

        [Fact]
        public void CustomerIsFoundByCodeOrByCardAndAMissingOneGivesCodeOne()
        {
            var fn = Ws();
            Assert.Equal("Bianchi", fn.getCustomerDetails("2", " ").customer.cognome);
            // A non-blank card takes precedence over the code: code "2" with card CARD001 returns
            // customer 1.
            var byCard = fn.getCustomerDetails("2", "CARD001");
            Assert.Equal(1, byCard.customer.codCli);
            Assert.Equal("0612345", byCard.customer.tel);
            Assert.Equal("Customer Found", byCard.status.ERROR_DESCRIPTION);
            // Code 3 gets error code 1, the same answer as a code with no customer at all.
            Assert.Equal(1, fn.getCustomerDetails("3", "").status.ERROR_CODE);
            var missing = fn.getCustomerDetails("99", "");
            Assert.Equal(1, missing.status.ERROR_CODE);
            Assert.Equal("Customer Not Found", missing.status.ERROR_DESCRIPTION);
        }
    }
}
