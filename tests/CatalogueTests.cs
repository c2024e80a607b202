/*
 * Tests the catalogue calls of the service against the fixture. These cover the menu with its
 * category order, items and four price levels, variants grouped by category, item colours and
 * design rows including writing a changed design back, the recharge item named in the settings,
 * and promotions filtered by till, operator, amount and bill.
 */
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class CatalogueTests : TestRun
    {
        [Fact]
        public void MenuHasTheCategoriesInTheirOrderWithTheirItemsAndPrices()
        {
            var menu = Ws().getMenu();
            Assert.Equal(0, menu.ExecutionStatus.ERROR_CODE);
            // Categories come in their set order, not alphabetically by chance: the pizza category
            // is at index 1 and the drinks at 0.
            Assert.Equal(new[] { "Bevande", "Pizze", "Servizio" }, menu.categories.Select(c => c.description).ToArray());
            var pizza = menu.categories[1].items.First();
            Assert.Equal(new[] { "1", "5" }, menu.categories[1].items.Select(i => i.code).ToArray());
            Assert.Equal("Pizza Margherita", pizza.description);
            Assert.Equal(new[] { 8.5m, 9m, 9.5m, 10m }, new[] { pizza.price, pizza.price2, pizza.price3, pizza.price4 });
            Assert.Equal(new[] { "2", "3" }, menu.categories[0].items.Select(i => i.code).ToArray());
            // Both the plain and the cached item lists give the same 5 items.
            Assert.Equal(5, Ws().getMenuItems("YOUR_ORDERS_API_KEY").Count);
            Assert.Equal(5, Ws().getMenuItemsCached("YOUR_ORDERS_API_KEY").Count);
        }

        [Fact]
        public void VariantsComeGroupedByTheirCategory()
        {
            var variation = Ws().getMenuVariation();
            Assert.Equal(new[] { "A", "T" }, variation.categories.Select(c => c.code).ToArray());
            Assert.Equal(new[] { "con bufala", "doppia mozzarella" }, variation.categories[0].variants.Select(v => v.description).ToArray());
            // The first variant of category A costs 0,5.
            Assert.Equal(0.5m, variation.categories[0].variants[0].price);
        }

        [Fact]
        public void ItemColoursAndDesignRowsAreReadAndWritten()
        {
            var ws = Ws();
            Assert.Equal(new[] { "1:#FF0000", "2:#00FF00" }, ws.getBackgroundItemColor().Select(c => c.itemCode + ":" + c.color).ToArray());
            Assert.Equal(2, ws.getColori().Tables[0].Rows.Count);
            Assert.Equal("R", ws.getArticoloColore().Tables[0].Rows[0]["COD_COLORE"]);
            Assert.Equal("G", ws.getTestoArticoloColore().Tables[0].Rows[0]["COD_COLORE"]);
            var design = ws.getTabItemStyle();
            // One existing row is changed and a row for item 1 is added. The row values follow the
            // table's column order, 19 in all.
            design.Tables[0].Rows[0]["BG_COLOR"] = "#EEEEEE";
            design.Tables[0].Rows.Add("1", "#111111", "#000000", "Arial", "12", "1", "0", "C", "", "", "", "", "100", "50", "0", "0", "1", "1", "14/12/2026");
            // The reply names item 1, and afterwards the table holds two rows: item 2 with the new
            // background and item 1 with the Arial font.
            Assert.Equal("0|Design articolo 1 aggiornato", ws.manageItemDesign(design));
            Assert.Equal("#EEEEEE", Scalar("SELECT BG_COLOR FROM TAB_ITEM_DESIGN WHERE COD_ARTICOLO='2'"));
            Assert.Equal("Arial", Scalar("SELECT FONT_NAME FROM TAB_ITEM_DESIGN WHERE COD_ARTICOLO='1'"));
            Assert.Equal(2L, Scalar("SELECT COUNT(1) FROM TAB_ITEM_DESIGN"));
        }

        [Fact]
        public void RechargeItemIsTheItemNamedInTheSettingsRow()
        {
            var item = Ws().GetRechargeItem();
            Assert.Equal(0, item.Result.Code);
            // The recharge item is the one the settings row points to, here the espresso at 1,2.
            Assert.Equal("Caffe espresso", item.description);
            Assert.Equal(1.2m, item.price);
        }

        [Fact]
        public void PromotionsApplyByTillOperatorAmountAndBill()
        {
            var fn = Ws();
            // At 24,00 on till CASSA1 with operator 01, promotions P1 and P3 apply, and each
            // carries the count of promotions returned, 2.
            var promos = fn.getPromos("CASSA1", "01", "24,00", "01012024120000000");
            Assert.Equal(new[] { "P1", "P3" }, promos.Select(p => p.code).ToArray());
            Assert.All(promos, p => Assert.Equal(2, p.promo_count));
            // At 10 only P3 remains, so P1 needs a higher amount.
            Assert.Equal(new[] { "P3" }, fn.getPromos("CASSA1", "01", "10", "01012024120000000").Select(p => p.code).ToArray());
            // Operator 02 on an unknown bill gets no promotions, while an amount that is not a
            // number gives a single entry with STATUS_CODE 1.
            Assert.Empty(fn.getPromos("CASSA1", "02", "10", "X"));
            Assert.Equal(1, fn.getPromos("CASSA1", "02", "abc", "X").Single().STATUS_CODE);
        }
    }
}
