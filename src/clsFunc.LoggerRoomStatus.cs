using System;
using System.Configuration;
using System.IO;

namespace zalbeVo
{
    public partial class clsFunc
    {
        static readonly object syncLog = new object();

        /// <summary>
        /// Appends a timestamped line to the daily log file of the logPath folder when level is at
        /// or under logLevel (1 error, 2 info, 3 detail, 4 full payloads). It never throws: it is
        /// called from every catch block.
        /// </summary>
        public void logger(int level, string message)
        {
            try
            {
                int logLevel;
                if (!int.TryParse(ConfigurationManager.AppSettings["logLevel"], out logLevel) || level > logLevel)
                    return;
                string logPath = ConfigurationManager.AppSettings["logPath"];
                Directory.CreateDirectory(logPath);
                lock (syncLog)
                {
                    File.AppendAllText(Path.Combine(logPath, "zalbeVo_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The tables of a room as the roomStatus the tablets read: orderBy "1" orders them by
        /// VAL(NUMERO), anything else by id, like getStatoSalaDetail.
        /// </summary>
        public roomStatus getRoomStatus(string numeroSala, string orderBy)
        {
            roomStatus output = new roomStatus();
            try
            {
                logger(3, "Stato tavoli sala " + numeroSala + " ordinamento " + orderBy);
                leggiRighe(1, "SELECT NUMERO,DESCRIZIONE,VALORE,STATO,CODICECONTO,UTILIZZATO FROM TABTAVOLI WHERE CATEGORIA=? ORDER BY " + (orderBy == "1" ? "VAL(NUMERO)" : "ID"), r => output.tables.Add(new roomTable
                {
                    TableNumber = r[0].ToString(), Description = r[1].ToString(), Amount = numero(r[2]), Status = r[3].ToString(), BillCode = r[4].ToString(), Used = r[5].ToString()
                }), numeroSala);
                output.status = new executionStatus { ERROR_CODE = 0, ERROR_DESCRIPTION = output.tables.Count + " tavoli" };
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                logger(3, ex.StackTrace);
                output.status = new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = ex.Message };
            }
            return output;
        }
    }
}
