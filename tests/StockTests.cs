/*
 * Checks stock queries per item, per category and for ingredients, with -1 marking an item that
 * keeps no stock.
 */
using System.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class StockTests : TestRun
    {
        [Fact]
        public void ItemStockCarriesItsRecipeIngredientsAndHowManyMoreTheyAllow()
        {
            var stock = Ws().getItemStockWarehouse("1");
            Assert.Equal(20, stock.item.itemStock);
            Assert.Equal(5, stock.item.itemMinimumStock);
            var mozzarella = stock.item.ingredients.Single(i => i.code == "MOZ");
            Assert.Equal(0.2m, mozzarella.quantity);
            Assert.Equal(2.5m, mozzarella.ingredientStock);
            // leftAmount is how many more pieces the ingredient allows: 2.5 / 0.2 = 12.5, rounded
            // down to 12.
            Assert.Equal(12, mozzarella.leftAmount);
            Assert.Equal(100, stock.item.ingredients.Single(i => i.code == "POM").leftAmount);
        }

        [Fact]
        public void ItemWithoutStockManagementOrUnknownAnswersMinusOne()
        {
            var fn = Ws();
            var birra = fn.getItemStockWarehouse("2");
            // Both stock values are -1, and the ingredient list is empty rather than null.
            Assert.Equal(new[] { -1, -1 }, new[] { birra.item.itemStock, birra.item.itemMinimumStock });
            Assert.Empty(birra.item.ingredients);
            var missing = fn.getItemStockWarehouse("500");
            Assert.Equal(1, missing.status.ERROR_CODE);
            Assert.Equal(-1, missing.item.itemStock);
            // An unknown item still comes back with -1 stock and a non-null ingredient list,
            // alongside error code 1.
            Assert.NotNull(missing.item.ingredients);
        }

        [Fact]
        public void CategoryStockAndIngredientsList()
        {
            var fn = Ws();
            Assert.Equal(new[] { "2", "3" }, fn.getItemsStockWarehouse("2").Select(s => s.item.itemCode).ToArray());
            // An empty category returns all five items.
            Assert.Equal(5, fn.getItemsStockWarehouse("").Count);
            var ingredients = fn.getIngredientsWarehouse("YOUR_INGREDIENTS_API_KEY");
            // The ingredient list holds MOZ then POM, and the first has a minimum stock of 1.
            Assert.Equal(new[] { "MOZ", "POM" }, ingredients.ingredients.Select(i => i.code).ToArray());
            Assert.Equal(1m, ingredients.ingredients[0].ingredientMinimumStock);
        }
    }
}
