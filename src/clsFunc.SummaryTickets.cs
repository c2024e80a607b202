/*
 * Builds printer tickets as text files in spool folders: the summary of an order, the
 * cancellations of an account and the description of a table. Each public method collects body
 * lines from the database and hands them to scriviTicket. scriviTicket writes the header, body and
 * footer with ESC/POS control codes to a .tmpP0n file and only then moves it to .P0n, so the .P0n
 * name only ever holds a finished ticket. Settings come from the Cassa.exe configuration and
 * printer lists from JSON configurations. The public methods log failures instead of throwing and
 * answer "0|text" or "1|text".
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using garlalinClassLib;

namespace zalbeVo
{
    public partial class clsFunc
    {
        /// <summary>
        /// Writes a ticket for printer codStampante as nomeFile.tmpP0n (pathExtra for printer 1,
        /// pathExtraComande for the others) with the date, time, table, operator and counter lines of
        /// the kitchen tickets, then renames it to .P0n (appending to a ticket still waiting there).
        /// </summary>
        private void scriviTicket(Configuration fileConfig, string codStampante, string nomeFile, string titolo, string codSala, string numTavolo, string nomeOperatore, IEnumerable<string> corpo)
        {
            clsLanguage objLang = new clsLanguage();
            string appLang = fileConfig.AppSettings.Settings["appLang"].Value.ToString();
            // Printer code "1" writes into pathExtra; every other code writes into
            // pathExtraComande.
            string cartella = fileConfig.AppSettings.Settings[codStampante == "1" ? "pathExtra" : "pathExtraComande"].Value.ToString();
            // For example, nomeFile TABLET_STORNO_42 and printer "3" give TABLET_STORNO_42.tmpP03,
            // and printer "11" gives .tmpP011.
            string path2Print = percorsoInCartella(cartella, nomeFile + ".tmpP0" + codStampante);
            logger(3, "Preparazione " + titolo + " stampante " + codStampante + ": " + path2Print);
            // With append set to false, a temp file left by an earlier failed run is overwritten.
            using (StreamWriter sw = new StreamWriter(path2Print, false))
            {
                // ESC @ resets the printer. In the next line, ESC ! 16 switches to double height
                // for the title and ESC ! 0 switches back.
                sw.WriteLine("\u001B@");
                sw.WriteLine("\u001B!" + (char)16 + titolo + "\u001B!" + (char)0);
                sw.WriteLine(objLang.getStringDescription("stp.descData", appLang) + ": " + DateTime.Now.ToString("dd/MM/yyyy"));
                sw.WriteLine(objLang.getStringDescription("stp.descOra", appLang) + ": " + DateTime.Now.ToString("HH.mm"));
                // The label comes from the room's table type, so a room can print something other
                // than the default table word.
                sw.WriteLine(getTableTypeFromCodSala(codSala) + ":" + "    " + numTavolo);
                if (!string.IsNullOrEmpty(nomeOperatore))
                    sw.WriteLine(objLang.getStringDescription("stp.descOperatore", appLang) + ": " + nomeOperatore);
                sw.WriteLine("----------------------------------------");
                foreach (string riga in corpo) sw.WriteLine(riga);
                sw.WriteLine("----------------------------------------");
                // The order counter line is added only when viewCodContoComande is "1".
                if (fileConfig.AppSettings.Settings["viewCodContoComande"].Value.ToString() == "1")
                    sw.WriteLine(objLang.getStringDescription("stp.descContatoreComanda", appLang) + " " + new clsConti().trovaNumeroComanda("R", "1"));
                // GS V B is the ESC/POS feed-and-cut command, so every ticket ends with a cut.
                sw.WriteLine((char)29 + "VB" + 1);
            }
            string filePrint = path2Print.Replace(".tmpP", ".P");
            // A .P0n file still present is a ticket not yet taken away. The new ticket is appended
            // to it so both print, because File.Move would throw on an existing destination.
            if (File.Exists(filePrint))
            {
                File.AppendAllText(filePrint, File.ReadAllText(path2Print));
                File.Delete(path2Print);
            }
            else
            {
                File.Move(path2Print, filePrint);
            }
        }

        private static Configuration configurazioneCassa()
        {
            // OpenExeConfiguration reads the .config file that sits beside Cassa.exe under
            // pathGarlalinCashLight.
            return ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");
        }

        public string stampaRiepilogoComanda(string nConto, string numTavolo, string codSala, string descrizioneTavolo)
        {
            // The empty operator makes scriviTicket leave out the operator line.
            return stampaRiepilogoComanda_V2(nConto, numTavolo, codSala, descrizioneTavolo, string.Empty);
        }

        /// <summary>
        /// One summary ticket of the whole order (the account's lines grouped by course, with their
        /// variants) on each printer of ConfigComandaRiepilogativa.json; V2 also prints the operator.
        /// </summary>
        public string stampaRiepilogoComanda_V2(string nConto, string numTavolo, string codSala, string descrizioneTavolo, string nomeOperatore)
        {
            try
            {
                Configurazione.ComandaRiepilogativa conf = new Configurations().GetConfigurazioneComandaRiepilogativa(Configurations.FileConfigurazioneStampaComandaRiepilogativa, Configurations.EstensioneFileConfigurazioneCustom);
                // A configuration error stops the method before any ticket is written.
                if (conf.Status.Code != 0) return "1|" + conf.Status.Description;
                Configuration fileConfig = configurazioneCassa();
                List<string> corpo = new List<string>();
                if (!string.IsNullOrEmpty(descrizioneTavolo)) corpo.Add(descrizioneTavolo);
                List<string[]> varianti = new List<string[]>();
                // Variants are loaded once for the account and matched in memory to each line by
                // IDMOVIMENTO.
                leggiRighe(1, "SELECT IDMOVIMENTO,DESCVAR FROM TAB_CONTI_VARIANTI WHERE CODCONTO=?", r => varianti.Add(new[] { r[0].ToString(), r[1].ToString() }), nConto);
                string portata = null;
                // Cover-charge articles (TABEXTRA COPERTO rows with VALORE '1') are left out.
                // Lines with the same course, description and IDMOVIMENTO are summed, then ordered
                // by course and by first insertion.
                leggiRighe(1, "SELECT a.T_ID,SUM(a.QTA),a.DESCRIZIONE,a.IDMOVIMENTO FROM TABCONTITEMP a WHERE a.CODCONTO=? AND a.CODART NOT IN (SELECT VALORE1 FROM TABEXTRA WHERE TIPO='COPERTO' AND VALORE='1') " +
                    "GROUP BY a.T_ID,a.DESCRIZIONE,a.IDMOVIMENTO ORDER BY a.T_ID,MIN(a.ID)", r =>
                {
                    // A heading is written each time the course changes, and only courses 1, 2 and
                    // 3 have one. For example, courses 1, 1, 2 print heading 1, two lines, heading
                    // 2, one line.
                    if (portata != r[0].ToString().Trim())
                    {
                        portata = r[0].ToString().Trim();
                        if (portata == "1" || portata == "2" || portata == "3") corpo.Add(fileConfig.AppSettings.Settings["descTportata" + portata].Value.ToString());
                    }
                    corpo.Add(r[1].ToString() + " " + r[2].ToString());
                    // Variants are indented six spaces under their line, and an IDMOVIMENTO of "0"
                    // never takes variants.
                    corpo.AddRange(varianti.Where(v => v[0] == r[3].ToString() && v[0] != "0").Select(v => "      " + v[1]));
                }, nConto);
                foreach (Configurazione.StampanteRiepilogo stampante in conf.Stampanti)
                    scriviTicket(fileConfig, stampante.Codice, "TABLET_RIEPILOGO_" + nConto, "RIEPILOGO " + stampante.Nome, codSala, numTavolo, nomeOperatore, corpo);
                return "0|Riepilogo comanda stampato su " + conf.Stampanti.Count + " stampanti";
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                return "1|" + ex.Message;
            }
        }

        /// <summary>
        /// The cancellation tickets of the lines that inserisciTabArchDelete recorded in TAB_ARCH_DEL
        /// for the account and that are not printed yet: one per item printer and a summary on the
        /// printers of ConfigStampaStorniRiepilogativa.json. The lines are then marked printed; with
        /// emettiLaComanda false nothing is written.
        /// </summary>
        public string preparaStorni(string nConto, string numTavolo, bool emettiLaComanda, string nomeOperatore, string codSala)
        {
            try
            {
                Configurazione.ComandaRiepilogativa conf = new Configurations().GetConfigurazioneComandaRiepilogativa(Configurations.FileConfigurazioneStampaStorniRiepilogativa, Configurations.EstensioneFileConfigurazioneCustom);
                if (conf.Status.Code != 0) return "1|" + conf.Status.Description;
                Configuration fileConfig = configurazioneCassa();
                List<KeyValuePair<string, List<string>>> storni = new List<KeyValuePair<string, List<string>>>();
                // TIPO "1" rows are cancelled items, keyed "printer|IDMOVIMENTOVAR". Other rows
                // are variants added to the latest item with the same IDMOVIMENTOVAR. For example,
                // (1, 2, Pizza, 3, 17) then (2, _, Olive, _, 17) give key "3|17" with the lines
                // "-2 Pizza" and "      Olive". A variant with no earlier item finds a default
                // pair whose Value is null, so ?. drops it.
                leggiRighe(1, "SELECT a.TIPO,a.QTA,a.DESCARTICOLO,b.CODPRINT,a.IDMOVIMENTOVAR FROM TAB_ARCH_DEL a LEFT JOIN TABARTICOLI b ON VAL(a.CODARTICOLO) = b.CODICE WHERE a.CODCONTO=? AND a.PRINTSTATE='0' ORDER BY a.ID", r =>
                {
                    if (r[0].ToString() == "1")
                        storni.Add(new KeyValuePair<string, List<string>>(r[3].ToString() + "|" + r[4].ToString(), new List<string> { "-" + r[1].ToString() + " " + r[2].ToString() }));
                    else
                        storni.LastOrDefault(s => s.Key.EndsWith("|" + r[4].ToString())).Value?.Add("      " + r[2].ToString());
                }, nConto);
                // When nothing is pending, the method returns before the UPDATE, so no rows
                // change.
                if (storni.Count == 0) return "0|Nessuno storno da stampare";
                logger(2, "Emissione Storni Impostato a " + emettiLaComanda.ToString());
                if (emettiLaComanda)
                {
                    // The cancellations are grouped per item printer. Printer code "11" is
                    // skipped, and so is an empty code, which a LEFT JOIN with no matching article
                    // gives.
                    foreach (var stampante in storni.GroupBy(s => s.Key.Split('|')[0]).Where(g => g.Key != "11" && g.Key != string.Empty))
                        scriviTicket(fileConfig, stampante.Key, "TABLET_STORNO_" + nConto, "STORNO", codSala, numTavolo, nomeOperatore, stampante.SelectMany(s => s.Value));
                    foreach (Configurazione.StampanteRiepilogo stampante in conf.Stampanti)
                        scriviTicket(fileConfig, stampante.Codice, "TABLET_STORNO_RIEPILOGO_" + nConto, "RIEPILOGO STORNI", codSala, numTavolo, nomeOperatore, storni.SelectMany(s => s.Value));
                }
                // Rows are marked printed even when emettiLaComanda is false, so those
                // cancellations are not offered again.
                eseguiComando("UPDATE TAB_ARCH_DEL SET PRINTSTATE='1' WHERE CODCONTO=? AND PRINTSTATE='0'", nConto);
                return "0|Storni stampati: " + storni.Count;
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                return "1|" + ex.Message;
            }
        }

        /// <summary>A ticket on printer 1 with the table and its description or reservation text.</summary>
        public string preparaStampaDescrizioneTavolo(string codSala, string numeroTavolo, string descrizionePrenotazione, string nConto, string nomeOperatore)
        {
            try
            {
                // A null description becomes one empty body line, and each "\n" starts a new line.
                scriviTicket(configurazioneCassa(), "1", "TABLET_DESCRIZIONE_" + nConto, "DESCRIZIONE TAVOLO", codSala, numeroTavolo, nomeOperatore, (descrizionePrenotazione ?? string.Empty).Split('\n'));
                return "0|Stampa descrizione tavolo " + numeroTavolo + " eseguita";
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                return "1|" + ex.Message;
            }
        }
    }
}
