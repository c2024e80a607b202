/*
 * Plain data carriers for the catalogue, stock, bills, statistics and central-manager exchange,
 * with no behaviour of their own. The clsFunc readers create them and fill them row by row.
 * getMenu nests MenuItem lists in MenuCategory inside Menu, and getMenuVariation nests MenuVariant
 * in MenuVariantCategory. giacenzaArticolo builds itemStockWarehouse around itemWarehouse and its
 * ingredientsWarehouse list, and getBillDetails fills billData with billBody lines. List
 * properties start empty so those readers can Add at once, and an empty list stands for no rows.
 * The wrapping answers carry an executionStatus or Result whose code 0 marks success in the shown
 * readers.
 */
using System.Collections.Generic;

namespace zalbeVo
{
    /// <summary>
    /// One TABARTICOLI row as getMenuItems reads it: price to price4 come from PREZZO to PREZZO4,
    /// and a NULL or blank cell becomes 0 through numero.
    /// </summary>
    public class MenuItem
    {
        public string code { get; set; }
        public string description { get; set; }
        public decimal price { get; set; }
        public decimal price2 { get; set; }
        public decimal price3 { get; set; }
        public decimal price4 { get; set; }
        public string vat { get; set; }
        public string category { get; set; }
        public string printer { get; set; }
        /// <summary>
        /// GIACENZA truncated toward zero to an int, so 4.9 becomes 4; a value beyond the int range
        /// makes the read throw.
        /// </summary>
        public int stock { get; set; }
    }

    public class MenuCategory
    {
        public string code { get; set; }
        public string description { get; set; }
        /// <summary>
        /// getMenu fills this with the items whose category equals code exactly; it stays empty for
        /// a category without items.
        /// </summary>
        public List<MenuItem> items { get; set; } = new List<MenuItem>();
    }

    public class Menu
    {
        public executionStatus ExecutionStatus { get; set; }
        /// <summary>
        /// Filled in P_CAT order; getMenu adds to it directly, so it must start non-null.
        /// </summary>
        public List<MenuCategory> categories { get; set; } = new List<MenuCategory>();
    }

    public class MenuVariant
    {
        public string code { get; set; }
        public string description { get; set; }
        public decimal price { get; set; }
    }

    public class MenuVariantCategory
    {
        public string code { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Filled by getMenuVariation with the TAB_ANAG_VAR rows whose CATEGORIA equals code, in
        /// the DESCRIZIONE order they were read.
        /// </summary>
        public List<MenuVariant> variants { get; set; } = new List<MenuVariant>();
    }

    public class MenuVariation
    {
        public executionStatus ExecutionStatus { get; set; }
        public List<MenuVariantCategory> categories { get; set; } = new List<MenuVariantCategory>();
    }

    public class backgroundColorItems
    {
        public string itemCode { get; set; }
        public string color { get; set; }
    }

    public class RechargeItem
    {
        public Result Result { get; set; }
        public string itemCode { get; set; }
        public string description { get; set; }
        public decimal price { get; set; }
    }

    public class promo
    {
        public int STATUS_CODE { get; set; }
        public string STATUS_DESCRIPTION { get; set; }
        /// <summary>
        /// Set by getPromo to the size of the whole answer list, so every promo in one answer holds
        /// the same count.
        /// </summary>
        public int promo_count { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public decimal discountPercent { get; set; }
        /// <summary>
        /// IMPORTO_MIN; getPromo only returns promos whose minimum is at most the bill value it was
        /// given.
        /// </summary>
        public decimal minimumAmount { get; set; }
    }

    public class ingredientsWarehouse
    {
        public string code { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The recipe quantity for one item (a.QTA); getIngredientsWarehouse leaves it, and
        /// leftAmount, at 0.
        /// </summary>
        public decimal quantity { get; set; }
        public decimal ingredientStock { get; set; }
        public decimal ingredientMinimumStock { get; set; }
        /// <summary>
        /// Whole items the ingredient stock covers: floor(ingredientStock / quantity), or 0 when
        /// quantity is not positive; stock 10 with quantity 3 gives 3.
        /// </summary>
        public int leftAmount { get; set; }
    }

    public class itemWarehouse
    {
        public string itemCode { get; set; }
        public string itemDescription { get; set; }
        /// <summary>
        /// -1 when GIACENZA is NULL, and likewise itemMinimumStock for GIACENZAMINIMA, because
        /// queryGiacenze substitutes -1 before numero sees the value.
        /// </summary>
        public int itemStock { get; set; }
        public int itemMinimumStock { get; set; }
        public List<ingredientsWarehouse> ingredients { get; set; } = new List<ingredientsWarehouse>();
    }

    public class itemStockWarehouse
    {
        public executionStatus status { get; set; }
        public itemWarehouse item { get; set; } = new itemWarehouse();
    }

    public class ingredientsStock
    {
        public executionStatus status { get; set; }
        public List<ingredientsWarehouse> ingredients { get; set; } = new List<ingredientsWarehouse>();
    }

    public class billBody
    {
        public string billCode { get; set; }
        public string itemCode { get; set; }
        public string description { get; set; }
        public int quantity { get; set; }
        public decimal price { get; set; }
        public decimal totalPrice { get; set; }
        public string vat { get; set; }
        public string tableNumber { get; set; }
    }

    public class billData
    {
        /// <summary>
        /// Starts non-null so the status can be read even if getBillDetails stops early;
        /// getBillDetails always replaces it.
        /// </summary>
        public executionStatus status { get; set; } = new executionStatus();
        public string id { get; set; }
        public string type { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Written as dd/MM/yyyy HH.mm, with a dot between hours and minutes, so five past nine
        /// appears as 09.05.
        /// </summary>
        public string date { get; set; }
        public decimal amount { get; set; }
        public string tableNumber { get; set; }
        public List<billBody> body { get; set; } = new List<billBody>();
    }
}

namespace zalbeVo.Configurazione
{
    public class ComandaRiepilogativa
    {
        public zalbeVo.Status Status { get; set; }
        public List<StampanteRiepilogo> Stampanti { get; set; }
    }

    public class StampanteRiepilogo
    {
        public string Codice { get; set; }
        public string Nome { get; set; }
    }
}

namespace zalbeVo.Models.APIs.Statistics
{
    public class SellingItem
    {
        public string itemCode { get; set; }
        public string description { get; set; }
        public int quantity { get; set; }
        public decimal amount { get; set; }
    }

    public class Selling
    {
        public Result Result { get; set; }
        public List<SellingItem> items { get; set; } = new List<SellingItem>();
    }

    public class Cash
    {
        public Result Result { get; set; }
        public decimal cash { get; set; }
        public decimal creditCard { get; set; }
        public decimal debitCard { get; set; }
        public decimal ticket { get; set; }
        public decimal card { get; set; }
        public decimal total { get; set; }
        /// <summary>
        /// COUNT of the TABMOVIMENTI rows in the period other than TIPO "6"; with no match it is 0
        /// and every sum above is 0 too.
        /// </summary>
        public int bills { get; set; }
    }
}

namespace zalbeVo.Models.CentralManager
{
    public class status
    {
        public int code { get; set; }
        public string description { get; set; }
    }

    public class CentralManagerRequestInfo
    {
        public string type { get; set; }
    }

    public class CentralManagerServiceInfo
    {
        public string apiKey { get; set; }
    }

    public class GarlalinCashLightCentralManagerRequest
    {
        public CentralManagerRequestInfo request { get; set; }
        public CentralManagerServiceInfo service { get; set; }
    }

    public class GarlalinCashLightCentralManagerResponse
    {
        public string requestType { get; set; }
        /// <summary>
        /// Starts non-null, so its code can be read without a null check.
        /// </summary>
        public status executionStatus { get; set; } = new status();
        public string data { get; set; }
    }
}
