/*
 * Catalogue, stock, promotion and item-design operations of clsFunc, built on three helpers that
 * every query here goes through. comando opens the connection chosen by its position in the
 * configuration and binds the values to the "?" marks in order. leggiRighe runs a query and hands
 * each row to a callback; eseguiComando runs a statement on the main database and returns the
 * count of rows it touched. Each call opens and disposes its own connection, which lets
 * giacenzaArticolo run its recipe query from inside another query's row callback. numero turns
 * every numeric cell into a decimal.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.OleDb;
using System.Linq;

namespace zalbeVo
{
    public partial class clsFunc
    {
        /// <summary>A command on the open connection cn to database db (1 main, 2 history) with its "?" parameters.</summary>
        private OleDbCommand comando(OleDbConnection cn, int db, string sql, object[] parametri)
        {
            // ConnectionStrings is indexed here by position, not by name, so the order of entries
            // in the configuration decides what databases 1 and 2 are; the caller's using disposes
            // the opened connection.
            cn.ConnectionString = ConfigurationManager.ConnectionStrings[db].ToString();
            cn.Open();
            OleDbCommand cmd = new OleDbCommand(sql, cn);
            // OleDb binds parameters by position and ignores the "?" name, so the array order must
            // follow the marks in the SQL; a null value is bound as an empty string, not as NULL.
            foreach (object p in parametri) cmd.Parameters.AddWithValue("?", p ?? string.Empty);
            logger(4, cmd.CommandText);
            return cmd;
        }

        /// <summary>Runs a query on database db (1 main, 2 history) and hands each row to read.</summary>
        private void leggiRighe(int db, string sql, Action<OleDbDataReader> read, params object[] parametri)
        {
            // The reader is disposed before the connection, and a callback that throws still
            // leaves through both using blocks, which closes them.
            using (OleDbConnection cn = new OleDbConnection())
            using (OleDbDataReader r = comando(cn, db, sql, parametri).ExecuteReader())
                while (r.Read()) read(r);
        }

        /// <summary>Runs a statement on the main database and answers the rows it touched.</summary>
        private int eseguiComando(string sql, params object[] parametri)
        {
            using (OleDbConnection cn = new OleDbConnection())
                return comando(cn, 1, sql, parametri).ExecuteNonQuery();
        }

        /// <summary>
        /// A NULL cell arrives as DBNull, whose text is empty, and becomes 0, as does whitespace;
        /// other text is parsed with the current culture, and non-numeric text throws
        /// FormatException.
        /// </summary>
        private static decimal numero(object valore)
        {
            return valore.ToString().Trim() == string.Empty ? 0 : decimal.Parse(valore.ToString());
        }

        /// <summary>The items of TABARTICOLI with the prices of the four price lists.</summary>
        public List<MenuItem> getMenuItems()
        {
            logger(3, "Esportazione articoli menu");
            List<MenuItem> items = new List<MenuItem>();
            leggiRighe(1, "SELECT CODICE,DESCRIZIONE,PREZZO,PREZZO2,PREZZO3,PREZZO4,IVA,CATEGORIA,CODPRINT,GIACENZA FROM TABARTICOLI ORDER BY CODICE", r => items.Add(new MenuItem
            {
                code = r[0].ToString(), description = r[1].ToString(), price = numero(r[2]), price2 = numero(r[3]), price3 = numero(r[4]), price4 = numero(r[5]),
                vat = r[6].ToString(), category = r[7].ToString(), printer = r[8].ToString(), stock = (int)numero(r[9])
            }));
            return items;
        }

        /// <summary>The categories of tabCategorieArticoli in P_CAT order, each with its items.</summary>
        public Menu getMenu()
        {
            Menu menu = new Menu();
            // All items are read once up front. Each category then takes those whose category
            // equals its code exactly, so an item with an unknown or blank category appears in no
            // category.
            List<MenuItem> items = getMenuItems();
            leggiRighe(1, "SELECT CODCATEGORIA,DESCRIZIONE FROM TABCATEGORIEARTICOLI ORDER BY P_CAT", r => menu.categories.Add(new MenuCategory
            {
                code = r[0].ToString(), description = r[1].ToString(), items = items.Where(i => i.category == r[0].ToString()).ToList()
            }));
            menu.ExecutionStatus = new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = menu.categories.Count + " categorie" };
            return menu;
        }

        /// <summary>The variant categories of TAB_CATEGORIE_VARIANTI, each with its variants of TAB_ANAG_VAR.</summary>
        public MenuVariation getMenuVariation()
        {
            MenuVariation menu = new MenuVariation();
            List<KeyValuePair<string, MenuVariant>> varianti = new List<KeyValuePair<string, MenuVariant>>();
            leggiRighe(1, "SELECT CATEGORIA,CODICE,DESCRIZIONE,PREZZO FROM TAB_ANAG_VAR ORDER BY DESCRIZIONE", r => varianti.Add(new KeyValuePair<string, MenuVariant>(r[0].ToString(),
                new MenuVariant { code = r[1].ToString(), description = r[2].ToString(), price = numero(r[3]) })));
            // The variants were read first in DESCRIZIONE order and keep that order within each
            // category; the categories follow ID order.
            leggiRighe(1, "SELECT CODICE,DESCRIZIONE FROM TAB_CATEGORIE_VARIANTI ORDER BY ID", r => menu.categories.Add(new MenuVariantCategory
            {
                code = r[0].ToString(), description = r[1].ToString(), variants = varianti.Where(v => v.Key == r[0].ToString()).Select(v => v.Value).ToList()
            }));
            menu.ExecutionStatus = new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = menu.categories.Count + " categorie varianti" };
            return menu;
        }

        /// <summary>Item code → background colour, joined as getArticoloColore joins them.</summary>
        public List<backgroundColorItems> getBackgroundItemColor()
        {
            List<backgroundColorItems> colori = new List<backgroundColorItems>();
            // The INNER JOIN drops items whose colour code has no TAB_COLORI row, and
            // VAL(COD_ARTICOLO) orders the codes numerically.
            leggiRighe(1, "SELECT b.COD_ARTICOLO,c.COLORE FROM TAB_ARTICOLO_COLORE b INNER JOIN TAB_COLORI c ON b.COD_COLORE = c.COD_COLORE ORDER BY VAL(b.COD_ARTICOLO)",
                r => colori.Add(new backgroundColorItems { itemCode = r[0].ToString(), color = r[1].ToString() }));
            return colori;
        }

        /// <summary>Writes the TAB_ITEM_DESIGN row of the item in the first value: updated, or inserted when missing.</summary>
        public string managingItemDesign(string codArticolo, string bgColor, string fgColor, string fontName, string fontSize, string fontBold, string fontItalic, string textAlign, string img, string imgPosition, string borderColor, string borderSize, string width, string height, string posX, string posY, string page, string visible, string timestampEdit)
        {
            // One positional array serves both statements: the 18 design values come first in the
            // same column order, and COD_ARTICOLO is last in both.
            object[] valori = { bgColor, fgColor, fontName, fontSize, fontBold, fontItalic, textAlign, img, imgPosition, borderColor, borderSize, width, height, posX, posY, page, visible, timestampEdit, codArticolo };
            try
            {
                // The INSERT runs only when no row has this COD_ARTICOLO; the answer is "0|"
                // whether the row was updated or inserted.
                if (eseguiComando("UPDATE TAB_ITEM_DESIGN SET BG_COLOR=?,FG_COLOR=?,FONT_NAME=?,FONT_SIZE=?,FONT_BOLD=?,FONT_ITALIC=?,TEXT_ALIGN=?,IMG=?,IMG_POSITION=?,BORDER_COLOR=?,BORDER_SIZE=?,WIDTH=?,HEIGHT=?,POS_X=?,POS_Y=?,PAGE=?,VISIBLE=?,TIMESTAMP_EDIT=? WHERE COD_ARTICOLO=?", valori) == 0)
                    eseguiComando("INSERT INTO TAB_ITEM_DESIGN (BG_COLOR,FG_COLOR,FONT_NAME,FONT_SIZE,FONT_BOLD,FONT_ITALIC,TEXT_ALIGN,IMG,IMG_POSITION,BORDER_COLOR,BORDER_SIZE,WIDTH,HEIGHT,POS_X,POS_Y,PAGE,VISIBLE,TIMESTAMP_EDIT,COD_ARTICOLO) VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", valori);
                return "0|Design articolo " + codArticolo + " aggiornato";
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                // Any failure becomes "1|" followed by the exception message.
                return "1|" + ex.Message;
            }
        }

        /// <summary>
        /// iif turns a NULL stock or minimum into -1, which keeps it apart from a real 0; numero
        /// alone would give 0 for both.
        /// </summary>
        private const string queryGiacenze = "SELECT CODICE,DESCRIZIONE,iif(GIACENZA IS NULL,-1,GIACENZA),iif(GIACENZAMINIMA IS NULL,-1,GIACENZAMINIMA) FROM TABARTICOLI ";

        private itemStockWarehouse giacenzaArticolo(OleDbDataReader r)
        {
            itemStockWarehouse stock = new itemStockWarehouse { status = new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = "OK" } };
            stock.item = new itemWarehouse { itemCode = r[0].ToString(), itemDescription = r[1].ToString(), itemStock = (int)numero(r[2]), itemMinimumStock = (int)numero(r[3]) };
            // This runs on a new connection while the caller's reader is still open on the item
            // row. The INNER JOIN drops recipe rows whose COD_MATERIA has no TAB_DB_MATERIEPRIME
            // row.
            leggiRighe(1, "SELECT b.CODICE,b.DESCRIZIONE,a.QTA,b.QTA_MAG,b.QTA_MIN FROM TAB_ITEM_RECIPE_ING a INNER JOIN TAB_DB_MATERIEPRIME b ON a.COD_MATERIA = b.CODICE WHERE a.COD_ITEM = ?", i =>
            {
                ingredientsWarehouse ing = new ingredientsWarehouse { code = i[0].ToString(), name = i[1].ToString(), quantity = numero(i[2]), ingredientStock = numero(i[3]), ingredientMinimumStock = numero(i[4]) };
                // Rounded down: QTA_MAG 10 with recipe QTA 3 gives 3. A zero or negative recipe
                // quantity gives 0 rather than a division, and a negative stock with a positive
                // quantity floors below zero, so -1 / 3 gives -1.
                ing.leftAmount = ing.quantity > 0 ? (int)Math.Floor(ing.ingredientStock / ing.quantity) : 0;
                stock.item.ingredients.Add(ing);
            }, stock.item.itemCode);
            return stock;
        }

        /// <summary>Stock and minimum stock of an item (-1/-1 when it has no stock management) with the ingredients of its recipe.</summary>
        public itemStockWarehouse getItemStockWarehouse(string itemCode)
        {
            itemStockWarehouse stock = null;
            // VAL(?) compares CODICE numerically with the code text; if several rows match, the
            // last one read wins.
            leggiRighe(1, queryGiacenze + "WHERE CODICE=VAL(?)", r => stock = giacenzaArticolo(r), itemCode);
            // No row leaves stock null, which gives code 1, stocks of -1 and no ingredients.
            return stock ?? new itemStockWarehouse
            {
                status = new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = "Articolo " + itemCode + " non trovato" },
                item = new itemWarehouse { itemCode = itemCode, itemStock = -1, itemMinimumStock = -1 }
            };
        }

        /// <summary>The stock of every item of a category (every item when the category is blank).</summary>
        public List<itemStockWarehouse> getItemsStockWarehouse(string category)
        {
            List<itemStockWarehouse> output = new List<itemStockWarehouse>();
            // The category is bound twice, raw for CATEGORIA and trimmed for the blank test. So
            // null or "  " selects every item, while a padded non-blank category is matched
            // untrimmed.
            leggiRighe(1, queryGiacenze + "WHERE CATEGORIA=? OR ?='' ORDER BY CODICE", r => output.Add(giacenzaArticolo(r)), category, (category ?? string.Empty).Trim());
            return output;
        }

        /// <summary>The stock of every ingredient of tab_db_materieprime.</summary>
        public ingredientsStock getIngredientsWarehouse()
        {
            ingredientsStock output = new ingredientsStock();
            // There is no recipe here, so quantity and leftAmount stay 0.
            leggiRighe(1, "SELECT CODICE,DESCRIZIONE,QTA_MAG,QTA_MIN FROM TAB_DB_MATERIEPRIME ORDER BY CODICE", r => output.ingredients.Add(new ingredientsWarehouse
            {
                code = r[0].ToString(), name = r[1].ToString(), ingredientStock = numero(r[2]), ingredientMinimumStock = numero(r[3])
            }));
            output.status = new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = output.ingredients.Count + " ingredienti" };
            return output;
        }

        /// <summary>The item that charges customer cards: TABEXTRA TIPO 'RICARICA' with VALORE '1' names it in VALORE1.</summary>
        public RechargeItem GetRechargeItem()
        {
            // Starts as the not-configured answer, and only a found row turns it to code 0; the
            // sub-query compares CODICE with VAL(VALORE1).
            RechargeItem output = new RechargeItem { Result = new Result { Code = 1, Description = "Articolo ricarica non configurato" } };
            leggiRighe(1, "SELECT b.CODICE,b.DESCRIZIONE,b.PREZZO FROM TABARTICOLI b WHERE b.CODICE = (SELECT VAL(VALORE1) FROM TABEXTRA WHERE TIPO='RICARICA' AND VALORE='1')", r =>
            {
                output.itemCode = r[0].ToString();
                output.description = r[1].ToString();
                output.price = numero(r[2]);
                output.Result = new Result { Code = 0, Description = "Ok" };
            });
            return output;
        }

        /// <summary>
        /// The active promotions of TAB_PROMO that apply to the till, the operator (blank applies to
        /// all), the bill amount (at least IMPORTO_MIN) and the bill (its item, when one is named).
        /// </summary>
        public List<promo> getPromo(string codCassa, string codOperatore, string value, string codConto)
        {
            List<promo> promos = new List<promo>();
            // Values are bound in order: till, operator, bill value, bill code. A blank COD_CASSA,
            // COD_OPERATORE or COD_ARTICOLO matches anything, and the item test looks at the
            // TABCONTITEMP lines of codConto. value is parsed with the current culture before the
            // query runs, so non-numeric text throws.
            leggiRighe(1, "SELECT COD_PROMO,DESCRIZIONE,PERC_SCONTO,IMPORTO_MIN FROM TAB_PROMO WHERE ATTIVA='1' AND (COD_CASSA='' OR COD_CASSA=?) AND (COD_OPERATORE='' OR COD_OPERATORE=?) AND IMPORTO_MIN <= ? " +
                "AND (COD_ARTICOLO='' OR COD_ARTICOLO IN (SELECT CODART FROM TABCONTITEMP WHERE CODCONTO=?)) ORDER BY COD_PROMO", r => promos.Add(new promo
            {
                code = r[0].ToString(), description = r[1].ToString(), discountPercent = numero(r[2]), minimumAmount = numero(r[3]), STATUS_CODE = 0, STATUS_DESCRIPTION = "OK"
            }), codCassa, codOperatore, decimal.Parse(value), codConto);
            // Each promo carries the full count, so three matches give promo_count 3 on all three.
            promos.ForEach(p => p.promo_count = promos.Count);
            return promos;
        }
    }
}
