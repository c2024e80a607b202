using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using garlalinClassLib;

namespace zalbeVo
{
    public partial class clsFunc
    {
        /// <summary>
        /// The print header kept in TABEXTRA (TIPO 'INTESTAZIONE': VALORE name, VALORE1 address,
        /// VALORE2 city, VALORE3 VAT number) as "\n"-separated lines. Type "1" is for the printer and
        /// prints the name in double height; "3" is the plain text of the mail.
        /// </summary>
        public string intestazioneStampe(string tipoIntestazione)
        {
            List<string> righe = new List<string>();
            try
            {
                leggiRighe(1, "SELECT VALORE,VALORE1,VALORE2,VALORE3 FROM TABEXTRA WHERE TIPO='INTESTAZIONE'", r =>
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (r[i].ToString().Trim() == string.Empty) continue;
                        string riga = (i == 3 ? "P.IVA " : "") + r[i].ToString();
                        righe.Add(i == 0 && tipoIntestazione == "1" ? "\u001B!" + (char)16 + riga + "\u001B!" + (char)0 : riga);
                    }
                });
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
            }
            return string.Join("\n", righe);
        }

        /// <summary>The table-type label of a room (t_r_sale → t_t_sale.TIPO), "Tavolo" in the till's language when the room has none.</summary>
        public string getTableTypeFromCodSala(string codSala)
        {
            string tipo = string.Empty;
            try
            {
                leggiRighe(1, "SELECT c.TIPO FROM T_R_SALE b INNER JOIN T_T_SALE c ON b.C_TYPE = c.COD WHERE b.C_SALA = VAL(?)", r => tipo = r[0].ToString(), codSala);
                if (tipo.Trim() != string.Empty) return tipo;
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
            }
            return new clsLanguage().getStringDescription("stp.descTavolo", configurazioneCassa().AppSettings.Settings["appLang"].Value.ToString());
        }

        /// <summary>
        /// Copies a kitchen ticket to the printers that TAB_MAP_PRN maps for the room and printer
        /// (MAP_TYPE '1', COD_FILTER the room, MAP_FILTER the printer), as TABLET_PRINT_nConto_printer.P0dest
        /// beside it. A missing ticket copies nothing.
        /// </summary>
        public void creaCopiaComanda(string codStampante, string pathFileComanda, string nConto, string codSala)
        {
            if (!File.Exists(pathFileComanda)) return;
            leggiRighe(1, "SELECT COD_PRN_DEST FROM TAB_MAP_PRN WHERE MAP_TYPE='1' AND COD_FILTER=? AND MAP_FILTER=?", r =>
            {
                string copia = Path.Combine(Path.GetDirectoryName(pathFileComanda), "TABLET_PRINT_" + nConto + "_" + codStampante + ".P0" + r[0].ToString());
                logger(3, "Copia comanda stampante " + codStampante + " su stampante " + r[0].ToString() + ": " + copia);
                File.Copy(pathFileComanda, copia, true);
            }, codSala, codStampante);
        }

        /// <summary>
        /// Inserts ("INSERT"), updates ("UPDATE"), deletes ("DELETE") or reads (any other action)
        /// the reservation of a table. The first table of the answer holds the table's reservations,
        /// with the result code ("0" ok, "1" error) at ordinal 13 and its text at 14.
        /// </summary>
        public DataSet manageReservation(string orderNum, string tableNum, string reservationTime, string reservationDate, string reservationName, string reservationAddress, string reservationPhone, string reservationNotes, string reservationOwner, string reservationMail, string reservationAction)
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add("reservation");
            foreach (string col in new[] { "ORDER_NUM", "TABLE_NUM", "RESERVATION_TIME", "RESERVATION_DAY", "RESERVATION_GUEST", "RESERVATION_ADDRESS", "RESERVATION_MOBILE", "RESERVATION_NOTE", "CREATOR_OWNER", "RESERVATION_MAIL", "RESERVATION_STATUS", "TIMESTAMP_CREATION", "TIMESTAMP_UPDATE", "RESULT_CODE", "RESULT_DESCRIPTION" })
                dt.Columns.Add(col, typeof(string));
            try
            {
                logger(3, "Prenotazione " + reservationAction + " tavolo " + tableNum);
                string adesso = DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss");
                object[] valori = { orderNum, reservationTime, reservationDate, reservationName, reservationAddress, reservationPhone, reservationNotes, reservationOwner, reservationMail, adesso, adesso, tableNum };
                string esito = "Prenotazioni lette";
                if (reservationAction == "INSERT")
                    esito = "Prenotazione INSERT: " + eseguiComando("INSERT INTO TAB_RESERVATIONS (ORDER_NUM,RESERVATION_TIME,RESERVATION_DAY,RESERVATION_GUEST,RESERVATION_ADDRESS,RESERVATION_MOBILE,RESERVATION_NOTE,CREATOR_OWNER,RESERVATION_MAIL,TIMESTAMP_CREATION,TIMESTAMP_UPDATE,RESERVATION_STATUS,TABLE_NUM) VALUES(?,?,?,?,?,?,?,?,?,?,?,'ATTIVA',?)", valori) + " righe";
                if (reservationAction == "UPDATE")
                    esito = "Prenotazione UPDATE: " + eseguiComando("UPDATE TAB_RESERVATIONS SET ORDER_NUM=?,RESERVATION_TIME=?,RESERVATION_DAY=?,RESERVATION_GUEST=?,RESERVATION_ADDRESS=?,RESERVATION_MOBILE=?,RESERVATION_NOTE=?,CREATOR_OWNER=?,RESERVATION_MAIL=?,TIMESTAMP_UPDATE=? WHERE TABLE_NUM=?", valori.Where((v, i) => i != 9).ToArray()) + " righe";
                if (reservationAction == "DELETE")
                    esito = "Prenotazione DELETE: " + eseguiComando("DELETE FROM TAB_RESERVATIONS WHERE TABLE_NUM=?", tableNum) + " righe";
                leggiRighe(1, "SELECT ORDER_NUM,TABLE_NUM,RESERVATION_TIME,RESERVATION_DAY,RESERVATION_GUEST,RESERVATION_ADDRESS,RESERVATION_MOBILE,RESERVATION_NOTE,CREATOR_OWNER,RESERVATION_MAIL,RESERVATION_STATUS,TIMESTAMP_CREATION,TIMESTAMP_UPDATE FROM TAB_RESERVATIONS WHERE TABLE_NUM=? ORDER BY ID", r =>
                {
                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < 13; i++) dr[i] = r[i].ToString();
                    dt.Rows.Add(dr);
                }, tableNum);
                if (dt.Rows.Count == 0) dt.Rows.Add(dt.NewRow());
                foreach (DataRow dr in dt.Rows)
                {
                    dr[13] = "0";
                    dr[14] = esito;
                }
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                dt.Rows.Clear();
                DataRow dr = dt.NewRow();
                dr[13] = "1";
                dr[14] = ex.Message;
                dt.Rows.Add(dr);
            }
            return ds;
        }
    }
}
