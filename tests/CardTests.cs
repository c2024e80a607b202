/*
 * Tests a customer card charge of 50,00 (balance 10,00 before, 60,00 expected) for customer 1,
 * whose fixture debt is 30. Charge builds the transaction, and its storno flag decides whether the
 * charge first pays off the debt.
 */
using Xunit;

namespace zalbeVo.Tests
{
    public class CardTests : TestRun
    {
        /// <summary>
        /// Fixed values: charge type 7, operator 01, till CASSA1, all paid in cash. Tests change
        /// only the storno flag or the total.
        /// </summary>
        private static customerCardTranaction Charge(string storno) => new customerCardTranaction
        {
            type = new cardTransactionType { code = "7", description = "Ricarica", stornoAddebitoInRicarica = storno },
            customer = new cardTransactionCustomer { code = "1", description = "Mario Rossi" },
            operatorDetails = new cardTransactionOperator { code = "01" },
            totalAmount = "50,00", startTotalAmount = "10,00", endTotalAmount = "60,00",
            cashAmount = "50,00", ticketAmount = "0", creditCardAmount = "0", debitCardAmount = "0", cashRegisterCode = "CASSA1"
        };

        [Fact]
        public void ChargeWithDebtTransferPaysTheDebtFirst()
        {
            // The debt of 30 comes off the charge first: 50 - 30 = 20 is really charged, and the
            // card ends at 10 + 20 = 30. The debt (VALORE) drops to 0, and the movement records 20
            // with a card balance of 30.
            var result = Ws().customerCardTransaction(Charge("1"));
            Assert.Equal(0, result.executionStatus.ERROR_CODE);
            Assert.Equal("30,00", result.cardTransaction.previousDebit);
            Assert.Equal("20,00", result.cardTransaction.realCharge);
            Assert.Equal("30,00", result.cardTransaction.endTotalAmount);
            Assert.Equal(0d, Scalar("SELECT VALORE FROM TABCLIENTI WHERE CODCLI=1"));
            Assert.Equal(30d, Scalar("SELECT SALDO FROM TABCLIENTI WHERE CODCLI=1"));
            Assert.Equal(20d, Scalar("SELECT IMPORTO FROM TABMOVIMENTI WHERE TIPO='7'"));
            Assert.Equal(30d, Scalar("SELECT SALDOCARD FROM TABMOVIMENTI WHERE TIPO='7'"));
        }

        [Fact]
        public void ChargeSmallerThanTheDebtRecordsNothingCharged()
        {
            var charge = Charge("1");
            charge.totalAmount = "20,00";
            // A charge of 20 against a debt of 30 is used up by the debt: nothing is charged, the
            // debt falls to 10, and the movement records 0.
            var result = Ws().customerCardTransaction(charge);
            Assert.Equal("0,00", result.cardTransaction.realCharge);
            Assert.Equal(10d, Scalar("SELECT VALORE FROM TABCLIENTI WHERE CODCLI=1"));
            Assert.Equal(0d, Scalar("SELECT IMPORTO FROM TABMOVIMENTI WHERE TIPO='7'"));
        }

        [Fact]
        public void ChargeWithoutDebtTransferLeavesTheDebt()
        {
            // Without the flag the debt stays at 30 and the full 50 is added, for a new balance of
            // 60.
            var result = Ws().customerCardTransaction(Charge("0"));
            Assert.Equal("Nuovo saldo CARD 60,00", result.executionStatus.ERROR_DESCRIPTION);
            Assert.Equal(30d, Scalar("SELECT VALORE FROM TABCLIENTI WHERE CODCLI=1"));
            Assert.Equal(60d, Scalar("SELECT SALDO FROM TABCLIENTI WHERE CODCLI=1"));
        }
    }
}
