/*
 * Builds printable order tickets for one account and leaves them as files for up to ten printers.
 * preparaComande reads most settings from another executable's configuration. It loads the
 * account's items in states '0', '-2' or '-3', grouped by printer and course, with their variants
 * and an optional cover-charge line. Each item's text, with ESC/POS control codes, goes into one
 * buffer per printer code "1" to "10". It then marks all the account's items as printed and, only
 * when emettiLaComanda is true, writes each non-empty buffer to a temporary file, calls
 * creaCopiaComanda and renames the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Data.OleDb;

using garlalinClassLib;
using zalbeVo;
using System.Configuration;


namespace zalbeVo
{
    public partial class clsFunc
    {
        /// <summary>
        /// nConto is bound into every query and into the file names. numTavolo filters the
        /// cover-charge query and is printed in the header, where "0" prints the table-type label
        /// alone. descrizioneTavolo is trimmed before printing, so a null value makes each
        /// printer's file step throw. codSala feeds both the table-type label and creaCopiaComanda.
        /// The result is "0|Procedura Terminata" once the end is reached, even if some printer
        /// files failed. It is "1|" plus the exception message when anything outside the
        /// per-printer blocks throws.
        /// </summary>
        public String preparaComande(String nConto, String numTavolo, Boolean emettiLaComanda, String nomeOperatore, String descrizioneTavolo, String codSala)
        {
            // Used only while writing ticket headers. It fetches label text by key, such as
            // "stp.descData", for the appLang value of the other configuration.
            clsLanguage objLang = new clsLanguage();


            // Created before the try so that both the normal exit and the catch block can check
            // its state and close it.
            System.Data.OleDb.OleDbConnection objConnV = new OleDbConnection();


            // Several failures outside the per-printer blocks land in the outer catch, which
            // returns "1|" with the message. These include a missing configuration key (the
            // Settings indexer then yields null and .Value throws), a setting with too few '|'
            // fields, non-numeric text given to int.Parse, and a database error.
            try
            {
                // Most settings are read from the configuration of Cassa.exe in the folder named by
                // the local pathGarlalinCashLight setting, not from this process's own config. The
                // database connection string is the exception: it comes from the local config.
                System.Configuration.Configuration fileConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");
                // Incremented once per grouped row of the main query, not once per unit of
                // quantity. It is logged as the number of items emitted at the end of the emission
                // step.
                Int32 t = 0;
                String sPrn = String.Empty;
                // One text buffer per printer code: comandaPrn1 for code "1" up to comandaPrn10
                // for code "10". A row whose printer code lies outside "1".."10" reaches no
                // buffer, and a buffer still empty after the loop produces no ticket file.
                string comandaPrn1, comandaPrn2, comandaPrn3, comandaPrn4, comandaPrn5, comandaPrn6, comandaPrn7, comandaPrn8, comandaPrn9, comandaPrn10;
                comandaPrn1 = comandaPrn2 = comandaPrn3 = comandaPrn4 = comandaPrn5 = comandaPrn6 = comandaPrn7 = comandaPrn8 = comandaPrn9 = comandaPrn10 = String.Empty;
                // Printer names, shifted by one against the printer codes: tCODPRINT holds the
                // name for code "1", tCODPRINT1 for code "2", and so on up to tCODPRINT9 for code
                // "10". Each keeps the NOME of the last row seen for that printer, and the ticket
                // header prints it.
                string tCODPRINT, tCODPRINT1, tCODPRINT2, tCODPRINT3, tCODPRINT4, tCODPRINT5, tCODPRINT6, tCODPRINT7, tCODPRINT8, tCODPRINT9;
                tCODPRINT = tCODPRINT1 = tCODPRINT2 = tCODPRINT3 = tCODPRINT4 = tCODPRINT5 = tCODPRINT6 = tCODPRINT7 = tCODPRINT8 = tCODPRINT9 = String.Empty;

                // Order counter printed at the foot of each ticket. Its first value comes from
                // trovaNumeroComanda with "0" as the third argument. When CounterOrderPrinter is
                // "1", each printer fetches it again with its own code before printing; otherwise
                // every ticket prints this first value.
                Int32 gNum = 0;

                logger(3, "Preparazione Comande per Conto: " + nConto + " Tavolo: " + numTavolo);
                // Per stampare il tipo tavolo

                String tipoTavoloDescrizioneStampa = getTableTypeFromCodSala(codSala);

                // The connection string is picked by position (index 1) from the local
                // configuration, not by name. The order of entries in that collection, including
                // any inherited ones, therefore decides which database is opened.
                objConnV.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                // Opened once and shared by all adapters and by the UPDATE. A DataAdapter that
                // finds its connection already open leaves it open after Fill, so the connection
                // stays usable until it is closed at the end.
                objConnV.Open();



                clsConti objConti = new clsConti();
                // The text returned by trovaNumeroComanda must be an integer, or Int32.Parse
                // throws. At this point the exception reaches the outer catch before any item has
                // been marked as printed.
                gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "0"));
                // Counts the ticket files renamed to their final names. It is logged next to t
                // after the emission step.
                int quanteRighePrint = 0;
                // Course (t_ID) of the current row. It is compared with each printer's pStampanteN
                // to decide whether that printer needs a new course header.
                string lastLocation = string.Empty;

                // Last course for which each printer's buffer received a header, one variable per
                // printer code. All start empty, so a first row whose course is blank gets no
                // header. A first row in course "1" gets descTportata1.
                string pStampante1 = String.Empty;
                string pStampante2 = String.Empty;
                string pStampante3 = String.Empty;
                string pStampante4 = String.Empty;
                string pStampante5 = String.Empty;
                string pStampante6 = String.Empty;
                string pStampante7 = String.Empty;
                string pStampante8 = String.Empty;
                string pStampante9 = String.Empty;
                string pStampante10 = String.Empty;

                // Header texts for courses "1", "2" and "3". All three keys must exist in the
                // other configuration; a course with any other t_ID never selects one of them.
                string descTppNum1 = fileConfig.AppSettings.Settings["descTportata1"].Value.ToString();
                string descTppNum2 = fileConfig.AppSettings.Settings["descTportata2"].Value.ToString();
                string descTppNum3 = fileConfig.AppSettings.Settings["descTportata3"].Value.ToString();
                // Course header about to be appended to a buffer. It is one variable shared by all
                // ten printer branches and is set in the branch handling the current row.
                string descTpp = string.Empty;

                logger(4, "Estrazione Articoli da stampare CodConto: " + nConto);

                // The fourth '|' field of orderBY names an extra sort column of tabcontitemp and
                // is pasted into the SQL text with an "a." prefix. "descrizione" becomes
                // ",a.descrizione", giving ORDER BY a.T_ID,b.codPrint,a.descrizione. A blank field
                // adds nothing, and fewer than four fields makes the indexer throw.
                string orderBy = fileConfig.AppSettings.Settings["orderBY"].Value.ToString().Split('|')[3].ToString();

                if (orderBy.Trim() != String.Empty)
                    orderBy = "," + "a." + orderBy;

                logger(3, "Get items detail to print for order: " + nConto);

                // Field 14 of ConfDescArtCommandPrint switches price printing. With "1",
                // a.prezzoTotale is both selected and grouped on, so items with different totals
                // form separate rows. Otherwise the literal 0 takes its place, which keeps the
                // same number of columns so that dr[10] and dr[11] mean the same thing in both
                // cases.
                String priceViewGroupItemPrinterDetailInOrder = "0";
                if (fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[14].ToString() == "1")
                    priceViewGroupItemPrinterDetailInOrder = "a.prezzoTotale";


                // Prendo gli articoli da stampare distinti per stampante, stato di stampa, codice articolo, descrizione, variante, cod stampante, nome stampante, t_ID e quantità
                DataSet objTavolo = new DataSet();


                // Columns are later read by index: 0 row count, 1 codArt, 2 descrizione, 3 printer
                // code, 4 PRINTSTATE, 5 printer NOME, 6 summed QTA, 7 varianti, 8 IDMOVIMENTO, 9
                // t_ID (course), 10 price or 0, 11 LONG_DESCRIPTION. Inner joins drop items whose
                // article or printer finds no match, while the left join keeps items without
                // recipe text. Sorting by course, then printer, makes the loop meet each printer's
                // items course by course.
                OleDbDataAdapter objC =
                    new OleDbDataAdapter("select sum(1),a.codArt,a.descrizione,b.codPrint,a.PRINTSTATE,c.NOME,SUM(a.QTA),a.varianti,a.IDMOVIMENTO,a.t_ID," + priceViewGroupItemPrinterDetailInOrder + ",d.LONG_DESCRIPTION\r\n" +
                    "FROM (((tabcontitemp a\r\n" +
                    "INNER JOIN tabarticoli b \r\n" +
                    "  on VAL(a.codArt) = b.codice )\r\n" +
                    "INNER JOIN tabStampanti c\r\n" +
                    "  on VAL(b.codPrint) = c.CODICE)\r\n" +
                    "LEFT JOIN TAB_ITEM_RECIPE d\r\n" +
                    "  on a.CODART = d.COD_ITEM )\r\n" +
                    "WHERE \r\n" +
                    "a.codConto = ?  \r\n" +
                    "AND  a.PRINTSTATE  in ('0','-2','-3') \r\n" +
                    "AND  b.codPrint <>'11'\r\n" +
                    "group by a.codArt,a.descrizione,b.codPrint,a.PRINTSTATE,c.NOME,a.varianti,a.IDMOVIMENTO,a.T_ID," + priceViewGroupItemPrinterDetailInOrder + ",d.LONG_DESCRIPTION\r\n" +
                    "ORDER BY a.T_ID,b.codPrint" + orderBy, objConnV);
                // OleDb binds parameters by the position of each ? marker, so the name given here
                // is ignored and only the order of the Add calls matters. A null account code is
                // bound as an empty string.
                objC.SelectCommand.Parameters.AddWithValue("@codConto", nConto ?? String.Empty);


                // Loads key information along with the schema. objTavolo receives only this one
                // table, so objTavolo.Tables[0] further down always refers to it.
                objC.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                objC.Fill(objTavolo, "tabItemsToPrint");





                logger(3, "Get items detail with same time and different print per: " + nConto);

                DataSet objContiStampanti = new DataSet();


                // Field 10 of ConfDescArtCommandPrint selects the cross-printer hint. "1" lists
                // the other printers that have items in the same course, and "2" also lists those
                // items. objContiStampanti is filled only in these two modes, and the loop reads
                // its table only in the same two modes.
                if (fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[10].ToString() == "1" || fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[10].ToString() == "2")
                {
                    // Returns one row per distinct printer code, course and printer name, with the
                    // same account, state and printer filters as the main query. VAL turns the
                    // stored article and printer codes into numbers for the joins, so a code
                    // stored as "007" matches 7. The loop reads codPrint as column 0, t_id as
                    // column 1 and the name as NOME.
                    OleDbDataAdapter objT =
                        new OleDbDataAdapter("select b.codPrint, a.t_id,c.nome\r\n" +
                        "from tabcontitemp a,tabarticoli b,tabStampanti c\r\n" +
                        " where \r\n" +
                        "a.codConto = ?  \r\n" +
                        "and VAL(a.codArt) = b.codice and b.codPrint <>'11' \r\n" +
                        "AND  a.PRINTSTATE  in ('0','-2','-3') \r\n" +
                        "AND VAL(b.codPrint) = c.CODICE\r\n" +
                        "group by b.codPrint,c.nome,t_ID\r\n" +
                        "order by a.t_id", objConnV);
                    // Same positional binding as the main query: one ? marker, one parameter,
                    // added in order.
                    objT.SelectCommand.Parameters.AddWithValue("@codConto", nConto ?? String.Empty);

                    objT.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    objT.Fill(objContiStampanti, "tabItemsGroupToPrint");
                }




                // Prendo le varianti dalla tabella delle varianti 
                DataSet objVariantiConto = new DataSet();
                // All variant rows of the account are loaded in one query and later filtered in
                // memory per item by IDMOVIMENTO. The number of database calls therefore does not
                // grow with the number of items.
                OleDbDataAdapter objV =
                   new OleDbDataAdapter("SELECT DESCVAR,PREZZOVAR,IDMOVIMENTO FROM TAB_CONTI_VARIANTI WHERE CODCONTO = ?", objConnV);
                objV.SelectCommand.Parameters.AddWithValue("@codConto", nConto ?? String.Empty);
                objV.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                // An account without variants yields an empty table, and every per-item Select on
                // it returns no rows.
                objV.Fill(objVariantiConto, "tabItemsVariantToPrint");
                // Article code of the cover charge and its printable "description:quantity" line.
                // Both stay empty unless viewServiceOnOrder is "1" and the query below finds rows.
                string codCoperto = string.Empty;
                string copertoPrimaRiga = string.Empty;



                // Cover-charge lookup. The subquery takes the article code from the tabextra row
                // of type COPERTO with VALORE '1', and the = comparison needs it to yield a single
                // value. Only rows for this account and this table number are summed.
                if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                {
                    logger(3, "Calcolo numeo coperti nel tavolo: " + numTavolo + " per emissione comanda");

                    DataSet dsCst = new DataSet();
                    // Columns read below: 0 summed quantity, 3 description, 4 article code.
                    // Grouping by price, description and code gives one row per distinct cover
                    // price.
                    OleDbDataAdapter objCst =
                    new OleDbDataAdapter("select SUM(QTA),PREZZO,SUM(PREZZOTOTALE),DESCRIZIONE,CODART from tabContiTemp where codArt = (select valore1 from tabextra where tipo ='COPERTO' and VALORE='1') AND codConto = ? AND NTAVOLO = ? GROUP BY PREZZO,DESCRIZIONE,CODART", objConnV);
                    // The two parameters follow the order of the ? markers, account first and
                    // table second, as positional binding requires.
                    objCst.SelectCommand.Parameters.AddWithValue("@codConto", nConto ?? String.Empty);
                    objCst.SelectCommand.Parameters.AddWithValue("@nTavolo", numTavolo ?? String.Empty);

                    objCst.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    // The table name repeats the main one but lives in its own DataSet, so it does
                    // not clash with objTavolo.
                    objCst.Fill(dsCst, "tabItemsToPrint");

                    // Each row overwrites both values, so with several rows (for example two cover
                    // prices) only the last one survives. A row with description "Coperto" and
                    // quantity 4 gives copertoPrimaRiga "Coperto:4".
                    foreach (DataRow row2 in dsCst.Tables[0].Rows)
                    {
                        codCoperto = row2[4].ToString();
                        copertoPrimaRiga = row2[3].ToString() + ":" + row2[0].ToString();
                    }
                }


                // Flat copy of the main rows, feeding the per-printer totals at the foot of each
                // ticket. int.Parse on columns 0, 6 and 7 throws when they hold non-integer text,
                // such as a fractional quantity. The run then ends in the outer catch before
                // anything is marked printed.
                List<PrintOrder> lstPrintOrderTable = new List<PrintOrder>();
                foreach (DataRow dr in objTavolo.Tables[0].Rows)
                {
                    lstPrintOrderTable.Add(
                        new PrintOrder
                        {
                            Count = int.Parse(dr[0].ToString()),
                            ItemCode = dr[1].ToString(),
                            Description = dr[2].ToString(),
                            PrintCode = dr[3].ToString(),
                            PrintStatus = dr[4].ToString(),
                            PrintName = dr[5].ToString(),
                            Quantity = int.Parse(dr[6].ToString()),
                            VariantionCount = int.Parse(dr[7].ToString()),
                            IdVariation = dr[8].ToString(),
                            IdTime = dr[9].ToString(),
                            LongDescription = dr[10].ToString()
                        });

                }

                //Elimino dalla lista gli articoli di tipo coperto
                List<PrintOrder> lstPrintOrderTableCliente = lstPrintOrderTable.Where(i => i.ItemCode != codCoperto).ToList();


                // Printer-plus-course key of the group that last received a hint. It is used to
                // spot the start of a new group.
                string intestazioneArticoli = string.Empty;
                // Printer-plus-course key last used to rebuild the hint. It is updated together
                // with intestazioneArticoli, but only when the rebuild found another printer.
                string intestazioneArticoliSub = string.Empty;
                // Hint text for the current row. Because groups are contiguous in the
                // course-then-printer order, it is non-empty at most on the first row of a
                // printer/course group.
                string intestazioneArticoliValore = string.Empty;
                // Field 13 lists printer codes, separated by '-', that never appear in the hint.
                // The field must exist; a shorter setting makes the indexer throw.
                string[] vediRepartoInizio = fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[13].ToString().Split('-');
                string vediRepartoListParam = string.Empty;
                // Quotes each code and puts a comma after each one, the last included, because the
                // test vi < Length holds for every index. The filter later closes the list with
                // '0'. "3-5" builds "'3','5',", giving NOT IN ('3','5','0'); an empty field gives
                // "'',", giving NOT IN ('','0').
                for (int vi = 0; vi < vediRepartoInizio.Length; vi++)
                {
                    vediRepartoListParam += "'" + vediRepartoInizio[vi].ToString() + "'";
                    if (vi < vediRepartoInizio.Length)
                    {
                        vediRepartoListParam += ",";
                    }
                }


                string providePrint1 = string.Empty;
                string providePrint2 = string.Empty;
                string providePrint3 = string.Empty;
                string providePrint4 = string.Empty;
                // Label placed in front of the list of other printers whenever a hint is produced.
                string intestazioneArt = "\r\nVedi Reparto:";


                // One pass per grouped row, in course-then-printer order. Each row gets the
                // optional hint, the variant block sPrn, the description line and the state note,
                // all appended to the buffer of the row's printer code.
                foreach (DataRow dr in objTavolo.Tables[0].Rows)
                {
                    // Reset on every row, so a -2 or -3 note never carries over to the next item.
                    string noteEmissione = string.Empty;

                    // The mode field is split again on every row. Outside modes "1" and "2",
                    // intestazioneArticoliValore stays empty for the whole run and no hint is ever
                    // printed.
                    if (fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[10].ToString() == "1" || fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[10].ToString() == "2")
                    {

                        // The key joins printer code and course without a separator, so printer
                        // "4" in course "2" gives "42". A row whose key equals the last hinted one
                        // takes the else branch and gets no hint.
                        if (intestazioneArticoli != dr[3].ToString() + dr[9].ToString())
                        {
                            // Only the very first group sets the key here. The rebuild below still
                            // runs for that group because intestazioneArticoliSub is still empty.
                            if (intestazioneArticoli == string.Empty)
                            {
                                intestazioneArticoli = dr[3].ToString() + dr[9].ToString();
                            }



                            // The hint is recomputed only when the printer or the course differs
                            // from the one last hinted. Otherwise the value computed earlier is
                            // reused for this row.
                            if (intestazioneArticoliSub != dr[3].ToString() + dr[9].ToString())
                            {

                                // Cleared before rebuilding, so text from the previous group is
                                // not kept.
                                intestazioneArticoliValore = string.Empty;

                                // Selects the other printers serving the same course, leaving out
                                // those listed in field 13 and printer '0'. Example: current row
                                // printer 1, course 2; stored rows (1,2,Grill), (3,2,Bar),
                                // (4,2,Pizza); field 13 "3". Only Pizza qualifies, adding "\r\n
                                // Pizza".
                                foreach (DataRow drT in objContiStampanti.Tables[0].Select("CODPRINT <> '" + dr[3].ToString() + "' AND T_ID='" + dr[9].ToString() + "' AND CODPRINT NOT IN (" + vediRepartoListParam + "'0')"))
                                {
                                    intestazioneArticoliValore += "\r\n  " + drT["NOME"].ToString();
                                    // In mode "2", each qualifying printer is followed by its own
                                    // items for that course, taken from the main rows. Each item
                                    // goes on its own line as "( quantity description )", with the
                                    // summed QTA as quantity, for example "( 2 Margherita )".
                                    if (fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[10].ToString() == "2")
                                    {
                                        foreach (DataRow dtEx in objTavolo.Tables[0].Select("CODPRINT = '" + drT[0].ToString() + "' AND T_ID='" + drT[1].ToString() + "'"))
                                        {
                                            intestazioneArticoliValore += "\r\n    ( " + dtEx[6].ToString() + " " + dtEx["DESCRIZIONE"].ToString() + " )";
                                        }
                                    }
                                    // Both keys move to the current group only inside this loop.
                                    // When no other printer qualifies they keep their old values,
                                    // so the next row of the same group rebuilds an empty hint
                                    // again.
                                    intestazioneArticoli = dr[3].ToString() + dr[9].ToString();
                                    intestazioneArticoliSub = dr[3].ToString() + dr[9].ToString();
                                }

                                // A non-blank hint gets a prefix of the characters from fields 11
                                // and 12 around "!", then the "Vedi Reparto:" label. The Pizza
                                // case yields that prefix + "\r\nVedi Reparto:" + "\r\n  Pizza".
                                // Fields 11 and 12 must parse as integers.
                                if (intestazioneArticoliValore.Trim() != string.Empty)
                                {
                                    intestazioneArticoliValore = (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[11].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[12].ToString()) + intestazioneArt + intestazioneArticoliValore;
                                }


                                if (dr[9].ToString().Trim() == "")
                                {
                                    providePrint1 += intestazioneArticoliValore;
                                }

                                if (dr[9].ToString().Trim() == "1")
                                {
                                    providePrint2 += intestazioneArticoliValore;
                                }

                                if (dr[9].ToString().Trim() == "2")
                                {
                                    providePrint3 += intestazioneArticoliValore;
                                }

                                if (dr[9].ToString().Trim() == "3")
                                {
                                    providePrint4 += intestazioneArticoliValore;
                                }
                            }
                        }
                        else
                        {
                            // Same group as the last hint: the text is dropped so the hint appears
                            // only once, above the group's first item.
                            intestazioneArticoliValore = string.Empty;
                        }


                        // A produced hint is closed with ESC ! 0, the ESC/POS select-print-mode
                        // command with every mode bit clear, so its mode does not carry into the
                        // item line.
                        if (intestazioneArticoliValore.Trim() != string.Empty)
                        {
                            intestazioneArticoliValore += "\u001B!" + (Char)0;
                        }


                    }


                    // Counts every row of the main query, since every row reaches formatting.
                    t++;
                    logger(3, "Preparo Comanda Articolo " + dr[2].ToString());

                    sPrn = string.Empty;
                    // The variant block starts with the characters from fields 2 and 3 around "!",
                    // the same shape as the ESC ! sequences written elsewhere. Both fields must
                    // parse as integers, or the run ends in the outer catch.
                    sPrn = sPrn + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[2].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[3].ToString());





                    // An IDMOVIMENTO of "0" skips the variant lookup. Any other value is matched
                    // as quoted text against the IDMOVIMENTO column of the loaded variants.
                    if (dr[8].ToString() != "0")
                    {
                        logger(4, "Estrazione Varianti Associate ad articolo " + dr[2].ToString() + " con IDMOVIMENTO: " + dr[8].ToString() + " su conto: " + nConto);
                        foreach (DataRow drV in objVariantiConto.Tables[0].Select("IDMOVIMENTO='" + dr[8].ToString() + "'"))
                        {
                            logger(3, "Variante " + drV[0].ToString() + " per Articolo " + dr[2].ToString());
                            string descVariante = drV[0].ToString();
                            // Variant texts are cut to their first 15 characters, so "Senza
                            // cipolla rossa" (19 characters) prints as "Senza cipolla r".
                            if (descVariante.Length > 15)
                            {
                                descVariante = descVariante.Remove(15);
                            }
                            // Each variant goes on its own line under the item, indented by six
                            // spaces.
                            sPrn = sPrn + "\n      " + descVariante;
                        }

                    }



                    // The block always ends with a newline and ESC ! 0, even when there are no
                    // variants, so every item finishes in default print mode.
                    sPrn += "\n";
                    sPrn += "\u001B!" + (Char)0;


                    string descrizionetext = dr[2].ToString();

                    // The name is cut to 25 characters before the quantity is prepended. A plain
                    // line therefore holds at most the quantity digits, a space and 25 characters;
                    // each cut is logged with the old and new text.
                    if (descrizionetext.Length > 25)
                    {
                        logger(3, "Tronco Stringa articolo per dimensioni eccessive, da " + descrizionetext + " a " + descrizionetext.Remove(25));
                        descrizionetext = descrizionetext.Remove(25);
                    }

                    // With field 14 set to "1", the line is laid out to 38 columns with the price
                    // right-aligned. value1 "2 Pizza Margherita" (18) and value2 "12,00" (5) total
                    // 23, so 15 spaces fill the line to 38. N02 and decimal.Parse both follow the
                    // current culture, which decides whether the decimal mark is a comma or a
                    // point.
                    if (fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[14].ToString() == "1")
                    {
                        string value1 = dr[6].ToString() + " " + descrizionetext;
                        string value2 = decimal.Parse(dr[10].ToString()).ToString("N02");

                        int lunghezza = value1.Length + value2.Length;
                        int spazi = 0;
                        if (lunghezza < 38)
                        {
                            spazi = 38 - lunghezza;
                            descrizionetext = value1 + "".PadRight(spazi) + value2;
                        }
                        else
                        {
                            // When quantity, name and price reach 38 characters or more, the price
                            // moves to a second line. "\n".PadRight(39 - len) is the newline plus
                            // 38 - len spaces. With value2 "5.00" that is 34 spaces, so the price
                            // still ends at column 38.
                            descrizionetext = value1 + "\n".PadRight(39 - value2.Length) + value2;
                        }
                    }
                    else
                    {
                        // Without prices the line is just quantity and name, for example "2 Pizza
                        // Margherita".
                        descrizionetext = dr[6].ToString() + " " + descrizionetext;
                    }

                    // Recipe text from TAB_ITEM_RECIPE follows on its own line, after a print-mode
                    // reset, and is not truncated.
                    if (dr[11].ToString().Trim() != String.Empty)
                    {
                        descrizionetext = descrizionetext + "\u001B!" + (Char)0 + "\n" + dr[11].ToString();
                    }

                    // Rows in state -2 or -3 get a note line whose text comes from field 8 or
                    // field 9 of ConfDescArtCommandPrint. The note is placed above the item in the
                    // printer buffer.
                    if (dr[4].ToString().Trim() == "-2" || dr[4].ToString().Trim() == "-3")
                    {
                        string prnTextNoEmis = string.Empty;

                        if (dr[4].ToString() == "-2")
                        {
                            prnTextNoEmis = fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[8].ToString();

                        }
                        if (dr[4].ToString() == "-3")
                        {
                            prnTextNoEmis = fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[9].ToString();

                        }
                        noteEmissione = "\n" + prnTextNoEmis + "";

                    }

                    // lastLocation now holds the current row's course, compared without
                    // surrounding spaces.
                    if (lastLocation.Trim() != dr[9].ToString().Trim())
                    {
                        lastLocation = dr[9].ToString();
                    }




                    // stampante 1
                    if (dr[3].ToString() == "1")
                    {
                        // Course header for printer "1", chosen only when this printer's last
                        // headed course differs from the row's course. Rows in courses 1, 1, 2
                        // give descTportata1 above the first item, nothing above the second and
                        // descTportata2 above the third.
                        if (pStampante1.Trim() != lastLocation.Trim())
                        {
                            // Records the course so that later rows of the same course on this
                            // printer get no repeated header.
                            pStampante1 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else if (pStampante1.Trim() == lastLocation.Trim())
                        {
                            // Same course as the last header on this printer: the shared descTpp
                            // is cleared so nothing is repeated.
                            descTpp = string.Empty;
                        }
                        // Name of printer "1" for its ticket header; the last row for this printer
                        // sets it.
                        tCODPRINT = dr[5].ToString();
                        // Every item entry starts with ESC ! whose argument is the space
                        // character, written ahead of the course header and note.
                        comandaPrn1 += "\u001B! ";
                        comandaPrn1 += descTpp;
                        // The state note, if any, sits between the course header and the
                        // cross-printer hint.
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn1 += noteEmissione;
                        }
                        // The hint is empty on every row except the first of a group that has
                        // other printers.
                        comandaPrn1 += intestazioneArticoliValore;
                        // The characters from fields 0 and 1 around "!" precede the item line
                        // itself. They are re-read and parsed for every item.
                        comandaPrn1 = comandaPrn1 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn1 = comandaPrn1 + "\n" + descrizionetext;
                        // The item line is closed with ESC ! 0, and then the variant block, which
                        // carries its own prefix and reset, is appended.
                        comandaPrn1 += "\u001B!" + (Char)0;
                        comandaPrn1 += sPrn;
                    }
                    // stampante 2
                    if (dr[3].ToString() == "2")
                    {
                        // Printer "2" follows the same steps with its own marker pStampante2.
                        // Course headers on one printer therefore do not depend on what other
                        // printers received.
                        if (pStampante2.Trim() != lastLocation.Trim())
                        {
                            pStampante2 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }
                        // Printer code "2" stores its name in tCODPRINT1, one below its code, and
                        // that variable feeds the header of ticket 2.
                        tCODPRINT1 = dr[5].ToString();
                        comandaPrn2 += "\u001B! ";
                        comandaPrn2 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn2 += noteEmissione;
                        }
                        // The shared hint, note and course header are appended in the same order
                        // as for printer "1", so all tickets share one item layout.
                        comandaPrn2 += intestazioneArticoliValore;
                        comandaPrn2 = comandaPrn2 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn2 = comandaPrn2 + "\n" + descrizionetext;
                        comandaPrn2 += "\u001B!" + (Char)0;
                        comandaPrn2 += sPrn;
                    }
                    // stampante 3
                    if (dr[3].ToString() == "3")
                    {
                        // Printer "3" keeps its own course marker pStampante3; a new course on
                        // this printer adds the matching descTportata text once.
                        if (pStampante3.Trim() != lastLocation.Trim())
                        {
                            pStampante3 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }

                        // Printer code "3" stores its name in tCODPRINT2, which the header of
                        // ticket 3 prints.
                        tCODPRINT2 = dr[5].ToString();
                        comandaPrn3 += "\u001B! ";
                        comandaPrn3 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn3 += noteEmissione;
                        }
                        comandaPrn3 += intestazioneArticoliValore;
                        comandaPrn3 = comandaPrn3 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn3 = comandaPrn3 + "\n" + descrizionetext;
                        comandaPrn3 += "\u001B!" + (Char)0;
                        comandaPrn3 += sPrn;
                    }
                    // stampante 4
                    if (dr[3].ToString() == "4")
                    {
                        // Printer "4" uses pStampante4 to decide its course headers independently
                        // of the other printers.
                        if (pStampante4.Trim() != lastLocation.Trim())
                        {
                            pStampante4 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }
                        // Printer code "4" stores its name in tCODPRINT3; ticket 4's header reads
                        // it.
                        tCODPRINT3 = dr[5].ToString();
                        comandaPrn4 += "\u001B! ";
                        comandaPrn4 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn4 += noteEmissione;
                        }
                        comandaPrn4 += intestazioneArticoliValore;
                        comandaPrn4 = comandaPrn4 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn4 = comandaPrn4 + "\n" + descrizionetext;
                        comandaPrn4 += "\u001B!" + (Char)0;
                        comandaPrn4 += sPrn;
                    }
                    // stampante 5
                    if (dr[3].ToString() == "5")
                    {
                        // Printer "5" tracks its last headed course in pStampante5.
                        if (pStampante5.Trim() != lastLocation.Trim())
                        {
                            pStampante5 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }
                        // Printer code "5" stores its name in tCODPRINT4, used by ticket 5's
                        // header.
                        tCODPRINT4 = dr[5].ToString();
                        comandaPrn5 += "\u001B! ";
                        comandaPrn5 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn5 += noteEmissione;
                        }
                        comandaPrn5 += intestazioneArticoliValore;
                        comandaPrn5 = comandaPrn5 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn5 = comandaPrn5 + "\n" + descrizionetext;
                        comandaPrn5 += "\u001B!" + (Char)0;
                        comandaPrn5 += sPrn;
                    }
                    // stampante 6
                    if (dr[3].ToString() == "6")
                    {
                        // Printer "6" tracks its last headed course in pStampante6; the first row
                        // in a blank course gets no header, because the marker starts empty.
                        if (pStampante6.Trim() != lastLocation.Trim())
                        {
                            pStampante6 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }
                        // Printer code "6" stores its name in tCODPRINT5, printed on ticket 6.
                        tCODPRINT5 = dr[5].ToString();
                        comandaPrn6 += "\u001B! ";
                        comandaPrn6 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn6 += noteEmissione;
                        }
                        comandaPrn6 += intestazioneArticoliValore;
                        comandaPrn6 = comandaPrn6 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn6 = comandaPrn6 + "\n" + descrizionetext;
                        comandaPrn6 += "\u001B!" + (Char)0;
                        comandaPrn6 += sPrn;
                    }
                    // stampante 7
                    if (dr[3].ToString() == "7")
                    {
                        // Printer "7" tracks its last headed course in pStampante7.
                        if (pStampante7.Trim() != lastLocation.Trim())
                        {
                            pStampante7 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }
                        // Printer code "7" stores its name in tCODPRINT6, printed on ticket 7.
                        tCODPRINT6 = dr[5].ToString();
                        comandaPrn7 += "\u001B! ";
                        comandaPrn7 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn7 += noteEmissione;
                        }
                        comandaPrn7 += intestazioneArticoliValore;
                        comandaPrn7 = comandaPrn7 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn7 = comandaPrn7 + "\n" + descrizionetext;
                        comandaPrn7 += "\u001B!" + (Char)0;
                        comandaPrn7 += sPrn;
                    }
                    // stampante 8
                    if (dr[3].ToString() == "8")
                    {
                        // Printer "8" tracks its last headed course in pStampante8.
                        if (pStampante8.Trim() != lastLocation.Trim())
                        {
                            pStampante8 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }
                        // Printer code "8" stores its name in tCODPRINT7, printed on ticket 8.
                        tCODPRINT7 = dr[5].ToString();
                        comandaPrn8 += "\u001B! ";
                        comandaPrn8 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn8 += noteEmissione;
                        }
                        comandaPrn8 += intestazioneArticoliValore;
                        comandaPrn8 = comandaPrn8 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn8 = comandaPrn8 + "\n" + descrizionetext;
                        comandaPrn8 += "\u001B!" + (Char)0;
                        comandaPrn8 += sPrn;
                    }
                    // stampante 9
                    if (dr[3].ToString() == "9")
                    {
                        // Printer "9" tracks its last headed course in pStampante9.
                        if (pStampante9.Trim() != lastLocation.Trim())
                        {
                            pStampante9 = lastLocation;
                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }
                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }
                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }
                        // Printer code "9" stores its name in tCODPRINT8, printed on ticket 9.
                        tCODPRINT8 = dr[5].ToString();
                        comandaPrn9 += "\u001B! ";
                        comandaPrn9 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn9 += noteEmissione;
                        }
                        comandaPrn9 += intestazioneArticoliValore;
                        comandaPrn9 = comandaPrn9 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn9 = comandaPrn9 + "\n" + descrizionetext;
                        comandaPrn9 += "\u001B!" + (Char)0;
                        comandaPrn9 += sPrn;
                    }
                    // stampante 10
                    if (dr[3].ToString() == "10")
                    {
                        // Printer "10" matches the text "10" exactly and tracks its last headed
                        // course in pStampante10.
                        if (pStampante10.Trim() != lastLocation.Trim())
                        {
                            pStampante10 = lastLocation;

                            if (lastLocation.Trim() == "1")
                            {
                                descTpp = descTppNum1;
                            }

                            if (lastLocation.Trim() == "2")
                            {
                                descTpp = descTppNum2;
                            }

                            if (lastLocation.Trim() == "3")
                            {
                                descTpp = descTppNum3;
                            }
                        }
                        else
                        {
                            descTpp = string.Empty;
                        }

                        // Printer code "10" stores its name in tCODPRINT9, the last of the shifted
                        // name variables.
                        tCODPRINT9 = dr[5].ToString();
                        comandaPrn10 += "\u001B! ";
                        comandaPrn10 += descTpp;
                        if (noteEmissione.Trim() != String.Empty)
                        {
                            comandaPrn10 += noteEmissione;
                        }



                        // Hint, mode characters, item line, reset and variant block follow in the
                        // same order as for every other printer.
                        comandaPrn10 += intestazioneArticoliValore;
                        comandaPrn10 = comandaPrn10 + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString());
                        comandaPrn10 = comandaPrn10 + "\n" + descrizionetext;

                        comandaPrn10 += "\u001B!" + (Char)0;
                        comandaPrn10 += sPrn;



                    }

                }


                // Marking happens before any ticket file is written and also when emettiLaComanda
                // is false. A later file failure therefore leaves these items marked, and a later
                // call will not select them again.
                logger(3, "Aggiornamento a stato stampato di tutti gli articoli presenti su conto: " + nConto);

                // Only the account is filtered, so every row of it is set to '1', including rows
                // of printer '11' and rows in other states that the queries above left out.
                OleDbCommand objCmdT = new OleDbCommand("UPDATE TABCONTITEMP SET PRINTSTATE = '1' WHERE CODCONTO = ?", objConnV);
                objCmdT.Parameters.AddWithValue("@codConto", nConto ?? String.Empty);
                logger(4, objCmdT.CommandText);

                objCmdT.ExecuteNonQuery();

                logger(2, "Emissione Comande Impostato a " + emettiLaComanda.ToString());


                // When emettiLaComanda is false the buffers are dropped without output. The items
                // stay marked as printed and the method still returns "0|Procedura Terminata".
                if (emettiLaComanda == true)
                {





                    // stampante 1

                    if (comandaPrn1 != "")
                    {
                        // Each printer has its own try. A failure here is logged, the remaining
                        // printers still get their tickets, and the method still returns "0|".
                        try
                        {
                            // Preparo Comande : stampante 1

                            string path2Print = fileConfig.AppSettings.Settings["pathExtra"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP01";



                            // Printer "1" writes into the pathExtra folder, while printers 2 to 10
                            // use pathExtraComande. It has no tralasciaPrnComanda switch, so its
                            // ticket is written whenever its buffer has content.
                            logger(4, "Preparazione Comanda Stampante 1 conto:" + nConto);
                            // Opened in append mode, so a temporary file left by an earlier failed
                            // run for the same account and printer is extended rather than
                            // replaced. The default encoding is UTF-8 without byte-order mark:
                            // control characters stay single bytes, accented letters become
                            // several.
                            using (StreamWriter sw = new StreamWriter(path2Print, true))
                            {
                                // ESC @ initializes the printer, so each ticket starts from
                                // default settings whatever the previous job left.
                                sw.WriteLine("\u001B@");
                                // In "dd/MM/yyyy" the slash is replaced by the current culture's
                                // date separator. The time line uses a dot, as in "14.05".
                                sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                sw.WriteLine(String.Empty);

                                // With PrintViewTableNumberComanda "1", the table line uses the
                                // style from fields 4 and 5. Table "12" prints the type label,
                                // ":", four spaces and 12; table "0" prints the type label alone.
                                // A reset line follows.
                                if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                {
                                    if (numTavolo != "0")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }
                                    else if (numTavolo == "0")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }
                                }

                                // The table description uses the style from fields 6 and 7. Trim
                                // on a null description throws here, and the catch below then
                                // skips this printer, leaving its temporary file behind.
                                if (descrizioneTavolo.Trim() != String.Empty)
                                {
                                    sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                    sw.WriteLine("\u001B!" + (char)0);
                                }

                                // The printer name shown for ticket 1 is tCODPRINT.
                                if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                {
                                    sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT);
                                }
                                // The register code comes from the codiceCassa setting of the
                                // other configuration.
                                if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                {
                                    sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                }

                                // Only the first '|' field of printNomeOperatore is checked; "1"
                                // prints the operator name passed in.
                                if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                {
                                    sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                }
                                // The 40-character rule separates the header from the item block.
                                sw.WriteLine("----------------------------------------");

                                if (comandaPrn1 != null)
                                {
                                    sw.WriteLine(comandaPrn1);
                                }

                                sw.WriteLine("----------------------------------------");

                                // Sums the summed quantities of printer "1" rows, leaving out the
                                // cover article: rows with 2 and 3 give "Tot: 5". This counts
                                // units, while t counts rows.
                                int c6 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "1").Sum(x => x.Quantity);

                                // ESC a 1 centres the total line and ESC a 0 returns to left
                                // alignment.
                                sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c6 + (char)27 + "a" + (char)0);


                                // The cover line uses the item style from fields 0 and 1. It stays
                                // blank apart from the reset when no cover rows were found.
                                if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                {
                                    sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                    sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                }

                                if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                {
                                    // With CounterOrderPrinter "1", the counter is fetched again
                                    // with printer code "1" as the third argument just before
                                    // printing. A non-integer answer throws into this printer's
                                    // catch.
                                    if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                        gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "1"));

                                    // Label and number use the style from the first two fields of
                                    // PrintConfNumComanda. The next line closes it with the
                                    // field-0 character, "!" and character 0.
                                    sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + " " + gNum);
                                    sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                }
                                // GS V followed by 'B' is the ESC/POS feed-and-cut command that
                                // ends the ticket. Its argument is the text character '1', not the
                                // number 1.
                                sw.WriteLine((Char)29 + "VB" + 1);
                                sw.Close();


                                // For printer "1", creaCopiaComanda runs inside the using block,
                                // after the file is closed and before the rename, so it runs only
                                // when this ticket was written.
                                creaCopiaComanda("1", path2Print, nConto,codSala);

                            }

                            // The final name drops "tmp" from the extension:
                            // TABLET_PRINT_57.tmpP01 becomes TABLET_PRINT_57.P01, so the final
                            // name appears only after writing has finished. File.Move throws when
                            // that target already exists; the temporary file then stays, and a
                            // later run appends to it.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                // Counts only files that reached their final name.
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            // Only this printer's step is abandoned; the message and stack trace
                            // are logged and the loop over printers goes on.
                            logger(1, e.Message);
                            logger(3, e.StackTrace);

                        }
                    }

                    // stampante 2
                    if (comandaPrn2 != "")
                    {
                        // Ticket 2 goes to pathExtraComande as TABLET_PRINT_<account>.tmpP02 and
                        // is renamed to .P02.
                        try
                        {
                            // Preparo Comande : stampante 2

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP02";
                            // tralasciaPrnComanda2 set to "1" skips this printer with a log line,
                            // and "0" writes the ticket. Any other value writes nothing and logs
                            // nothing.
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda2"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 2 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda2"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 2 conto:" + nConto);
                                // Same layout as ticket 1: reset, date and time, optional table
                                // lines, header lines, item block, total, cover line, counter and
                                // cut.
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != String.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "2" is
                                        // tCODPRINT1.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT1);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }

                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");

                                    if (comandaPrn2 != null)
                                    {
                                        sw.WriteLine(comandaPrn2);
                                    }


                                    sw.WriteLine("----------------------------------------");


                                    // Total of units for printer code "2", cover article excluded.
                                    int c1 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "2").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c1 + (char)27 + "a" + (char)0);

                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "2".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "2"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();
                                }


                            }

                            // Unlike printer 1, creaCopiaComanda runs after the switch check
                            // whether or not a ticket was written. It therefore also runs for a
                            // skipped printer, when the temporary path may not exist.
                            creaCopiaComanda("2", path2Print, nConto, codSala);


                            // Rename and count happen only if the file exists, so a skipped
                            // printer adds nothing to quanteRighePrint.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }
                    }


                    // stampante 3

                    if (comandaPrn3 != "")
                    {
                        // Ticket 3 uses TABLET_PRINT_<account>.tmpP03 in pathExtraComande, renamed
                        // to .P03.
                        try
                        {
                            // Preparo Comande : stampante 3

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP03";
                            // tralasciaPrnComanda3 set to "1" only logs the skip; the ticket is
                            // written only when the value is exactly "0".
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda3"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 3 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda3"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 3 Conto:" + nConto);
                                // Appends to any leftover temporary file for account and printer
                                // 3, like the other printers.
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);



                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != String.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }


                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "3" is
                                        // tCODPRINT2.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT2);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }

                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");
                                    if (comandaPrn3 != null)
                                    {
                                        sw.WriteLine(comandaPrn3);
                                    }


                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for printer code "3", cover article excluded.
                                    int c2 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "3").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c2 + (char)27 + "a" + (char)0);

                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }
                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "3".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "3"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    // Feed-and-cut ends ticket 3.
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();


                                }


                            }

                            // Runs even when tralasciaPrnComanda3 skipped the ticket.
                            creaCopiaComanda("3", path2Print, nConto, codSala);


                            // .tmpP03 becomes .P03; a skipped or failed ticket is not counted.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }
                    }
                    // stampante 4

                    if (comandaPrn4 != "")
                    {
                        // Ticket 4 uses TABLET_PRINT_<account>.tmpP04 in pathExtraComande, renamed
                        // to .P04.
                        try
                        {
                            // Preparo Comande : stampante 4

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP04";
                            // tralasciaPrnComanda4 set to "1" only logs the skip; "0" writes the
                            // ticket, and other values do neither.
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda4"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 4 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda4"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 4 conto:" + nConto);
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != String.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }





                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "4" is
                                        // tCODPRINT3.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT3);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }

                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");
                                    if (comandaPrn4 != null)
                                    {
                                        sw.WriteLine(comandaPrn4);
                                    }


                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for printer code "4", cover article excluded.
                                    int c3 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "4").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c3 + (char)27 + "a" + (char)0);


                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "4".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "4"));

                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();


                                }


                            }

                            // Runs whether or not ticket 4 was written.
                            creaCopiaComanda("4", path2Print, nConto, codSala);


                            // .tmpP04 becomes .P04 and the file is counted; an existing target
                            // makes File.Move throw into the catch.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }


                    }


                    // stampante 5

                    if (comandaPrn5 != "")
                    {
                        // Ticket 5 uses TABLET_PRINT_<account>.tmpP05 in pathExtraComande, renamed
                        // to .P05.
                        try
                        {
                            // Preparo Comande : stampante 5

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP05";
                            // tralasciaPrnComanda5 set to "1" only logs the skip; the ticket is
                            // written only for "0".
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda5"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 5 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda5"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 5 conto:" + nConto);
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }


                                    if (descrizioneTavolo.Trim() != String.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "5" is
                                        // tCODPRINT4.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT4);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }

                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");
                                    if (comandaPrn5 != null)
                                    {
                                        sw.WriteLine(comandaPrn5);
                                    }


                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for printer code "5", cover article excluded.
                                    int c4 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "5").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c4 + (char)27 + "a" + (char)0);


                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "5".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "5"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();


                                }



                            }

                            // Runs whether or not ticket 5 was written.
                            creaCopiaComanda("5", path2Print, nConto, codSala);


                            // .tmpP05 becomes .P05; only existing files are renamed and counted.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }

                    }

                    // stampante 6

                    if (comandaPrn6 != "")
                    {
                        // Ticket 6 uses TABLET_PRINT_<account>.tmpP06 in pathExtraComande, renamed
                        // to .P06.
                        try
                        {
                            // Preparo Comande : stampante 6

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP06";
                            // tralasciaPrnComanda6 set to "1" only logs the skip; the ticket is
                            // written only for "0".
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda6"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 6 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda6"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 6 conto:" + nConto);
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != String.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "6" is
                                        // tCODPRINT5.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT5);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }

                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");
                                    if (comandaPrn6 != null)
                                    {
                                        sw.WriteLine(comandaPrn6);
                                    }


                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for printer code "6", cover article excluded.
                                    int c5 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "6").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c5 + (char)27 + "a" + (char)0);


                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "6".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "6"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();

                                }


                            }

                            // Runs whether or not ticket 6 was written.
                            creaCopiaComanda("6", path2Print, nConto, codSala);

                            // .tmpP06 becomes .P06; only existing files are renamed and counted.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }
                    }

                    // stampante 7

                    if (comandaPrn7 != "")
                    {
                        // Ticket 7 uses TABLET_PRINT_<account>.tmpP07 in pathExtraComande, renamed
                        // to .P07.
                        try
                        {
                            // Preparo Comande : stampante 7

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP07";
                            // tralasciaPrnComanda7 set to "1" only logs the skip; the ticket is
                            // written only for "0".
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda7"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 7 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda7"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 7 conto:" + nConto);
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != String.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "7" is
                                        // tCODPRINT6.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT6);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }
                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");
                                    if (comandaPrn7 != null)
                                    {
                                        sw.WriteLine(comandaPrn7);
                                    }


                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for printer code "7", cover article excluded;
                                    // this c6 is local to this block and separate from the one
                                    // used for printer 1.
                                    int c6 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "7").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c6 + (char)27 + "a" + (char)0);


                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }


                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "7".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "7"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();


                                }


                            }

                            // Runs whether or not ticket 7 was written.
                            creaCopiaComanda("7", path2Print, nConto, codSala);

                            // .tmpP07 becomes .P07; only existing files are renamed and counted.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }
                    }

                    // stampante 8

                    if (comandaPrn8 != "")
                    {
                        // Ticket 8 uses TABLET_PRINT_<account>.tmpP08 in pathExtraComande, renamed
                        // to .P08.
                        try
                        {
                            // Preparo Comande : stampante 8

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP08";
                            // tralasciaPrnComanda8 set to "1" only logs the skip; the ticket is
                            // written only for "0".
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda8"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 8 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda8"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 8 conto:" + nConto);
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != string.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "8" is
                                        // tCODPRINT7.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT7);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }
                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");
                                    if (comandaPrn8 != null)
                                    {
                                        sw.WriteLine(comandaPrn8);
                                    }


                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for printer code "8", cover article excluded.
                                    int c7 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "8").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c7 + (char)27 + "a" + (char)0);

                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "8".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "8"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();


                                }


                            }

                            // Runs whether or not ticket 8 was written.
                            creaCopiaComanda("8", path2Print, nConto, codSala);


                            // .tmpP08 becomes .P08; only existing files are renamed and counted.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }
                    }

                    // stampante 9

                    if (comandaPrn9 != "")
                    {
                        // Ticket 9 uses TABLET_PRINT_<account>.tmpP09 in pathExtraComande, renamed
                        // to .P09.
                        try
                        {
                            // Preparo Comande : stampante 9

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP09";
                            // tralasciaPrnComanda9 set to "1" only logs the skip; the ticket is
                            // written only for "0".
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda9"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 9 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda9"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 9 conto:" + nConto);
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != string.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "9" is
                                        // tCODPRINT8.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT8);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }
                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");

                                    if (comandaPrn9 != null)
                                    {
                                        sw.WriteLine(comandaPrn9);
                                    }




                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for printer code "9", cover article excluded.
                                    int c8 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "9").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c8 + (char)27 + "a" + (char)0);

                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "9".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "9"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();

                                }


                            }

                            // Runs whether or not ticket 9 was written.
                            creaCopiaComanda("9", path2Print, nConto,codSala);


                            // .tmpP09 becomes .P09; only existing files are renamed and counted.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }
                    }

                    // stampante 10

                    if (comandaPrn10 != "")
                    {
                        // Ticket 10 uses the three-digit extension .tmpP010, which the rename
                        // turns into .P010.
                        try
                        {
                            // Preparo Comande : stampante 10

                            string path2Print = fileConfig.AppSettings.Settings["pathExtraComande"].Value.ToString() + Path.DirectorySeparatorChar + "TABLET_PRINT_" + nConto + ".tmpP010";
                            // tralasciaPrnComanda10 set to "1" only logs the skip; the ticket is
                            // written only for "0".
                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda10"].Value.ToString() == "1")
                            {
                                logger(3, "Richiesta Stampa ma stampante 10 disattivata per Cassa " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString() + " | Comanda non generata come richiesto");
                            }

                            if (fileConfig.AppSettings.Settings["tralasciaPrnComanda10"].Value.ToString() == "0")
                            {
                                logger(4, "Preparazione Comanda Stampante 10 conto:" + nConto);
                                using (StreamWriter sw = new StreamWriter(path2Print, true))
                                {
                                    sw.WriteLine("\u001B@");
                                    sw.WriteLine(objLang.getStringDescription("stp.descData", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                                    sw.WriteLine(objLang.getStringDescription("stp.descOra", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + DateTime.Now.ToString("HH.mm"));
                                    sw.WriteLine(String.Empty);

                                    if (fileConfig.AppSettings.Settings["PrintViewTableNumberComanda"].Value.ToString() == "1")
                                    {
                                        if (numTavolo != "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa + ":" + "    " + numTavolo + "");
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                        else if (numTavolo == "0")
                                        {
                                            sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[4].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[5].ToString()) + tipoTavoloDescrizioneStampa);
                                            sw.WriteLine("\u001B!" + (char)0);
                                        }
                                    }

                                    if (descrizioneTavolo.Trim() != string.Empty)
                                    {
                                        sw.WriteLine((Char)(int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[6].ToString())) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[7].ToString()) + descrizioneTavolo);
                                        sw.WriteLine("\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["PrintViewCodPrinterComanda"].Value.ToString() == "1")
                                    {
                                        // The printer name shown for printer code "10" is
                                        // tCODPRINT9.
                                        sw.WriteLine(objLang.getStringDescription("stp.descStampante", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + tCODPRINT9);
                                    }
                                    if (fileConfig.AppSettings.Settings["PrintViewCodCassaComanda"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descCassa", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + fileConfig.AppSettings.Settings["codiceCassa"].Value.ToString());
                                    }
                                    if (fileConfig.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[0].ToString() == "1")
                                    {
                                        sw.WriteLine(objLang.getStringDescription("stp.descOperatore", fileConfig.AppSettings.Settings["appLang"].Value.ToString()) + ": " + nomeOperatore);
                                    }
                                    sw.WriteLine("----------------------------------------");

                                    if (comandaPrn10 != null)
                                    {
                                        sw.WriteLine(comandaPrn10);
                                    }





                                    sw.WriteLine("----------------------------------------");

                                    // Total of units for rows whose printer code is exactly "10",
                                    // cover article excluded.
                                    int c9 = lstPrintOrderTableCliente.Where(i => i.ItemCode != codCoperto && i.PrintCode == "10").Sum(x => x.Quantity);

                                    sw.WriteLine((char)27 + "a" + (char)1 + "Tot: " + c9 + (char)27 + "a" + (char)0);


                                    if (fileConfig.AppSettings.Settings["viewServiceOnOrder"].Value.ToString() == "1")
                                    {
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["ConfDescArtCommandPrint"].Value.ToString().Split('|')[1].ToString()));
                                        sw.WriteLine(copertoPrimaRiga + "\u001B!" + (char)0);
                                    }

                                    if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                                    {
                                        // When refreshed, the counter is requested with printer
                                        // code "10".
                                        if (fileConfig.AppSettings.Settings["CounterOrderPrinter"].Value.ToString() == "1")
                                            gNum = Int32.Parse(objConti.trovaNumeroComanda("B", fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString(), "10"));


                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[1].ToString()) + (objLang.getStringDescription("stp.descContatoreComanda", fileConfig.AppSettings.Settings["appLang"].Value.ToString())) + " " + gNum);
                                        sw.WriteLine((Char)int.Parse(fileConfig.AppSettings.Settings["PrintConfNumComanda"].Value.ToString().Split('|')[0].ToString()) + "!" + (Char)0);
                                    }
                                    sw.WriteLine((Char)29 + "VB" + 1);
                                    sw.Close();
                                }


                            }

                            // Runs whether or not ticket 10 was written.
                            creaCopiaComanda("10", path2Print, nConto, codSala);

                            // .tmpP010 becomes .P010; only existing files are renamed and counted.
                            if (File.Exists(path2Print))
                            {
                                string filePathLog = path2Print.Replace(".tmp", ".");
                                logger(3, "Rinomino file da stampare " + path2Print + " in " + filePathLog);
                                File.Move(path2Print, filePathLog);
                                quanteRighePrint++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger(1, e.Message);
                            logger(3, e.StackTrace);
                        }

                    }




                    // Logged only when tickets were emitted: the number of renamed files next to
                    // the number of grouped rows formatted.
                    logger(3, "File Generati: " + quanteRighePrint + " - Articoli Emessi: " + t);

                    logger(3, "Preparazione Comande Terminata");

                }



                // There is no finally block, so the success path and the catch each close the
                // connection themselves if it is still open.
                if (objConnV.State != ConnectionState.Closed)
                {
                    logger(4, "Chiudo connessione DB");
                    objConnV.Close();
                }

                // Returned even when some printer blocks logged errors, since those are caught
                // inside the emission step.
                return "0|Procedura Terminata";

            }
            catch (Exception e)
            {

                logger(1, e.Message);
                logger(3, e.StackTrace);
                // The status code comes before the '|', so a caller can split on it: "1" here, "0"
                // on success.
                string ret = "1|" + e.Message;


                // Closes the connection on failure too, whatever step the exception came from.
                if (objConnV.State != ConnectionState.Closed)
                {
                    logger(4, "Chiudo connessione DB");
                    objConnV.Close();
                }

                return ret;
            }
        }


    }
}
