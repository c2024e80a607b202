// Stand-in for clsLanguage of garlalinClassLib, the class library of the Cassa desktop program,
// which is not available here: the Italian and English texts of the keys this service prints.
using System.Collections.Generic;

namespace garlalinClassLib
{
    public class clsLanguage
    {
        private static readonly Dictionary<string, string[]> testi = new Dictionary<string, string[]>
        {
            // key: { it, en }
            { "stp.descTotale", new[] { "Totale", "Total" } },
            { "stp.descData", new[] { "Data", "Date" } },
            { "stp.descStampante", new[] { "Stampante", "Printer" } },
            { "stp.descOra", new[] { "Ora", "Time" } },
            { "stp.descOperatore", new[] { "Operatore", "Operator" } },
            { "stp.descContatoreComanda", new[] { "Comanda N.", "Order No." } },
            { "stp.descCassa", new[] { "Cassa", "Till" } },
            { "stp.descSconto", new[] { "Sconto", "Discount" } },
            { "stp.descResto", new[] { "Resto", "Change" } },
            { "stp.descImponibile", new[] { "Imponibile", "Taxable" } },
            { "stp.descContante", new[] { "Contante", "Cash" } },
            { "stp.descArrotondamento", new[] { "Arrotondamento", "Rounding" } },
            { "stp.descTavolo", new[] { "Tavolo", "Table" } },
            { "stp.descNonPagato", new[] { "Non Pagato", "Not Paid" } },
            { "stp.descNomeScontrino", new[] { "Scontrino", "Receipt" } },
            { "stp.descNomeFattura", new[] { "Fattura", "Invoice" } },
            { "stp.descNomeConto", new[] { "Conto", "Bill" } },
            { "stp.descImposta", new[] { "Imposta", "Tax" } },
            { "frmCassa.msg3", new[] { "Disponibilità prodotto insufficiente", "Not enough stock for this item" } },
            { "frmCassa.msg4", new[] { "Giacenza sotto la scorta minima di mVAR1: rimangono mVAR2 pezzi", "Stock below the minimum of mVAR1: mVAR2 pieces left" } },
            { "frmCassa.msg5", new[] { "Prodotto esaurito (scorta minima mVAR1, giacenza mVAR2)", "Item out of stock (minimum mVAR1, stock mVAR2)" } },
            { "frmCassa.msg34", new[] { "Ingrediente mVAR1 in esaurimento: bastano per mVAR2 pezzi", "Ingredient mVAR1 running out: enough for mVAR2 pieces" } },
            { "msg.statoTavolo", new[] { "Tavolo in uso da un altro operatore", "Table in use by another operator" } },
            { "msg.operatoreNonTrovato", new[] { "Operatore non trovato", "Operator not found" } },
            { "msg.partitaIvaValida", new[] { "Partita IVA valida", "VAT number valid" } },
            { "msg.partitaIvaNonValida", new[] { "Partita IVA non valida", "VAT number not valid" } },
            { "msg.nessunaTimbraturaIngresso", new[] { "Nessuna timbratura di ingresso aperta", "No open clock-in" } },
        };

        public string getStringDescription(string key, string lang)
        {
            string[] testo;
            if (key == null || !testi.TryGetValue(key, out testo))
                return key;
            if (lang == "it") return testo[0];
            if (lang == "en") return testo[1];
            return key;
        }
    }
}
