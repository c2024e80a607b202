/*
 * Decides whether the software may run, either because a marker file is present or because a
 * hardware security key is found through native Rockey2.dll calls. ctrlHwKey probes the key, tries
 * to open it with three fixed user IDs, reads an expiry value from block 0 and packs the outcome
 * into a pipe-separated string. getSoftwareStatus either accepts the marker file or calls
 * ctrlHwKey and reduces its fields to a shorter "flag|date|text" string. Both methods catch every
 * exception and report it inside the returned string instead of throwing.
 */
using System;
using System.Web;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using garlalinClassLib;
using System.Configuration;
using System.Runtime.InteropServices;
namespace zalbeVo
{
    public class clsControlli
    {
        //////////////////////
        /// Funzioni di gestione chiave di sicurezza
        /////////////////////
        [DllImport("Rockey2.dll")]
        private static extern int RY2_Find();
        [DllImport("Rockey2.dll")]
        private static extern int RY2_Open(int mode, int uid, ref int hid);
        [DllImport("Rockey2.dll")]
        private static extern void RY2_Close(int handle);
        [DllImport("Rockey2.dll")]
        private static extern int RY2_GenUID(int handle, ref int uid, string seed, int isProtect);
        [DllImport("Rockey2.dll")]
        private static extern int RY2_Read(int handle, int block_index, StringBuilder buffer512);
        [DllImport("Rockey2.dll")]
        private static extern int RY2_Write(int handle, int block_index, string buffer512);

        /// <summary>
        /// Helper instance, used in this class only for logger(level, message) calls.
        /// </summary>
        clsFunc Funzione = new clsFunc();
        //////////////////////
        /// Funzioni di gestione chiave di sicurezza
        /// Controllo chiave di sicurezza
        /////////////////////
        public string ctrlHwKey()
        {
            Funzione.logger(2, "Verifica Chiave Sicurezza");
            // -1 marks an expiry that was never read; getSoftwareStatus turns it into KO.
            long dataScadenza = -1;
            string ctrlKeySec = "0|-1|" + dataScadenza.ToString() + "|0";
            int Dwr3 = 0;
            int handle = 0;
            int device_id = 0;
            try
            {
                handle = RY2_Find();
                // A non-positive RY2_Find result means no key is attached, giving for example
                // "0|-1|-1|0|0|No Key Found".
                if (handle <= 0)
                {
                    ctrlKeySec = "0|-1|" + dataScadenza.ToString() + "|0";
                    Funzione.logger(2, "Nessuna Chiave di sicurezza rilevata");
                    return ctrlKeySec + "|" + device_id.ToString() + "|No Key Found";
                }
                if (handle > 0)
                {
                    // Mode 0 with uid 0 fills device_id; a nonzero result returns key type -1 with
                    // return code field 0.
                    handle = RY2_Open(0, 0, ref device_id);
                    if (handle != 0)
                    {
                        ctrlKeySec = "0|-1|" + dataScadenza.ToString() + "|0";
                        Funzione.logger(2, "Controllo Chiave di sicurezza - Codice di Ritorno: " + Dwr3);
                        return ctrlKeySec + "|" + device_id.ToString() + "|" + Dwr3.ToString();
                    }
                    RY2_Close(handle);

                    // Each mode-1 open with a fixed uid is tried in turn and every one that
                    // returns 0 overwrites ctrlKeySec, so a later match (type 0, then type 2)
                    // replaces an earlier one.
                    handle = RY2_Find();
                    handle = RY2_Open(1, 118088677, ref device_id);
                    if (handle == 0)
                    {
                        Funzione.logger(2, "Controllo Chiave di sicurezza rilevata SERVER");
                        Funzione.logger(3, "Lettura Data Validità");

                        // Block 0 is read into a 512-capacity buffer and parsed as a long that
                        // getSoftwareStatus decodes with DateTime.FromBinary; a non-numeric block
                        // throws FormatException, which the catch below turns into an error
                        // result.
                        StringBuilder sb = new StringBuilder("0", 512);
                        handle = RY2_Read(Dwr3, 0, sb);
                        if (sb.ToString() != "")
                        {
                            dataScadenza = long.Parse(sb.ToString());

                        }
                        ctrlKeySec = "0|1|" + dataScadenza.ToString();

                    }

                    handle = RY2_Open(1, 521462482, ref device_id);
                    if (handle == 0)
                    {
                        Funzione.logger(2, "Controllo Chiave di sicurezza rilevata DEMO");
                        StringBuilder sb = new StringBuilder("0", 512);
                        handle = RY2_Read(Dwr3, 0, sb);
                        if (sb.ToString() != "")
                        {
                            dataScadenza = long.Parse(sb.ToString());

                        }
                        ctrlKeySec = "0|0|" + dataScadenza.ToString();

                    }

                    handle = RY2_Open(1, 1358125806, ref device_id);
                    if (handle == 0)
                    {
                        Funzione.logger(2, "Controllo Chiave di sicurezza rilevata SERVER CHIP");
                        StringBuilder sb = new StringBuilder("0", 512);
                        handle = RY2_Read(Dwr3, 0, sb);
                        if (sb.ToString() != "")
                        {
                            dataScadenza = long.Parse(sb.ToString());
                        }
                        ctrlKeySec = "0|2|" + dataScadenza.ToString();
                    }
                    Funzione.logger(2, "Controllo Chiave HW - Chiave HW rilevata HID:" + device_id + " Codice Di Ritorno:" + handle);
                    // Device id and OK are appended even when none of the three opens matched, so
                    // the type field can still be -1.
                    ctrlKeySec = ctrlKeySec + "|" + device_id.ToString() + "|OK";
                }

                // A final mode-0 open; a nonzero result replaces the whole string with the error
                // form "1|-1|<expiry>|0|0".
                handle = RY2_Open(0, 0, ref device_id);
                if (handle != 0)
                {
                    string ERR = "";
                    ERR = "Err :" + Dwr3;
                    Funzione.logger(1, "Errore Controllo Chiave Sicurezza - Chiave Sicurezza rilevata " + ERR);
                    ctrlKeySec = "1|-1|" + dataScadenza.ToString() + "|0" + "|" + Dwr3;
                }
                Funzione.logger(3, "Return String: " + ctrlKeySec);
                return ctrlKeySec;
            }
            catch (Exception err)
            {
                Funzione.logger(1, "Errore Controllo Chiave Sicurezza " + err.Message);
                ctrlKeySec = "1|-1|" + dataScadenza.ToString() + "|0" + "|" + err.Message;
                return ctrlKeySec;
            }
        }
        /// <summary>
        /// Returns "1|date|OK" when the software may run and "0|date|reason" otherwise; date is
        /// today, or the key expiry once it has been decoded.
        /// </summary>
        public string getSoftwareStatus()
        {
            string ctrlKeySec = string.Empty;
            string lstatus = "0|" + System.DateTime.Now.ToString("dd/MM/yyyy") + "|KO";
            try
            {
                #region Demo File Check
                // A file named Demostrative in the folder given by the pathGarlalinCashLight
                // appSetting enables the software without a key; if the setting is missing,
                // ToString is called on null and the catch reports the exception.
                if (System.IO.File.Exists(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Demostrative"))
                {
                    Funzione.logger(2, "Demostrative Accepted");
                    lstatus = "1|" + System.DateTime.Now.ToString("dd/MM/yyyy") + "|OK";
                }
                #endregion
                #region Check HW Key (check)
                // The same existence test is repeated instead of using else, so the key is queried
                // only when the marker file is absent.
                if (!System.IO.File.Exists(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Demostrative"))
                {
                    ctrlKeySec = ctrlHwKey();
                    if (ctrlKeySec.Split('|')[0].ToString() == "1")
                    {
                        Funzione.logger(1, "Errore Chiave Sicurezza");
                        // In an error result field 4 holds the exception message or the return
                        // code.
                        lstatus = "0|" + System.DateTime.Now.ToString("dd/MM/yyyy") + "|" + ctrlKeySec.Split('|')[4].ToString();
                    }
                    if (ctrlKeySec.Split('|')[0].ToString() == "0")
                    {
                        if (ctrlKeySec.Split('|')[1].ToString() == "-1")
                        {
                            Funzione.logger(1, "Chiave Sicurezza non rilevata");
                            lstatus = "0|" + System.DateTime.Now.ToString("dd/MM/yyyy") + "|Chave non rilevata";
                        }
                        else if ((ctrlKeySec.Split('|')[1].ToString() == "0") || (ctrlKeySec.Split('|')[1].ToString() == "1")
                            || (ctrlKeySec.Split('|')[1].ToString() == "2"))
                        {
                            Funzione.logger(3, "Tipo Chiave Sicurezza rilevata: " + ctrlKeySec.Split('|')[1].ToString());
                            Funzione.logger(4, "Controllo data di validità");

                            // Key types other than -1, 0, 1 or 2, and error flags other than 0 or
                            // 1, fall through and keep the default "0|today|KO".
                            if (ctrlKeySec.Split('|')[2].ToString() == "-1")
                            {
                                Funzione.logger(1, "Data Validità non impostata");
                                lstatus = "0|" + System.DateTime.Now.ToString("dd/MM/yyyy") + "|KO";
                            }
                            else
                            {
                                // Example: an expiry later than now gives "1|<expiry
                                // dd/MM/yyyy>|OK"; a current time equal to or past it gives
                                // "0|<expiry>|Chiave Scaduta".
                                DateTime scadenza = DateTime.FromBinary(long.Parse(ctrlKeySec.Split('|')[2].ToString()));
                                if (System.DateTime.Now >= DateTime.FromBinary(long.Parse(ctrlKeySec.Split('|')[2].ToString())))
                                {
                                    Funzione.logger(1, "Chiave Sicurezza Scaduta");
                                    lstatus = "0|" + scadenza.ToString("dd/MM/yyyy") + "|Chiave Scaduta";
                                }
                                else if (System.DateTime.Now < DateTime.FromBinary(long.Parse(ctrlKeySec.Split('|')[2].ToString())))
                                {
                                    Funzione.logger(3, "Data Scadenza Chiave Sicurezza: " + scadenza.ToString("dd/MM/yyyy"));
                                    lstatus = "1|" + scadenza.ToString("dd/MM/yyyy") + "|OK";
                                }
                            }
                        }
                    }
                }
                #endregion
                return lstatus;
            }
            catch (Exception sub_errore)
            {
                // Catches failures such as a non-numeric expiry field or too few fields in
                // ctrlKeySec, returning flag 0 with the exception message.
                lstatus = "0|" + System.DateTime.Now.ToString("dd/MM/yyyy") + "|" + sub_errore.Message;
                return lstatus;
            }
        }

    }
}
