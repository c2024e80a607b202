/*
 * Loads the summary-order printing configuration from a JSON file in the folder named by the
 * pathGarlalinCashLight app setting and wraps the result with a status. Any failure is logged and
 * returned as code -1 with a null printer list rather than thrown, so callers must check
 * Status.Code before using Stampanti.
 */
using System;
using System.Configuration;
using System.IO;
using Newtonsoft.Json;

namespace zalbeVo
{
    internal class Configurations
    {
        public const string FileConfigurazioneStampaStorniRiepilogativa = "ConfigStampaStorniRiepilogativa";
        public const string FileConfigurazioneStampaComandaRiepilogativa = "ConfigComandaRiepilogativa";

        public const string EstensioneFileConfigurazioneCustom = ".json";

        clsFunc Funzione = new clsFunc();

        /// <summary>
        /// Example: passing FileConfigurazioneStampaComandaRiepilogativa and
        /// EstensioneFileConfigurazioneCustom reads ConfigComandaRiepilogativa.json under
        /// pathConfig.
        /// </summary>
        public Configurazione.ComandaRiepilogativa GetConfigurazioneComandaRiepilogativa(string ConfigFileName,
            string ExtensionFile)
        {
            try
            {
                // A missing pathGarlalinCashLight setting throws here and yields the -1 status.
                string pathConfig = ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString();
                Configurazione.ComandaRiepilogativa configur = new Configurazione.ComandaRiepilogativa();
                Funzione.logger(3, "Rilevo configurazione " + ConfigFileName + ExtensionFile);
                var fullPath = System.IO.Path.Combine(pathConfig, ConfigFileName + ExtensionFile);
                Funzione.logger(3, "Cerco file " + fullPath);
                if (!File.Exists(fullPath)) throw new Exception("File not found");
                using (StreamReader r = new StreamReader(fullPath))
                {
                    string json = r.ReadToEnd();
                    // A file holding just null deserializes to null, so reading configur.Stampanti
                    // below throws and the catch returns -1.
                    configur = JsonConvert.DeserializeObject<Configurazione.ComandaRiepilogativa>(json);
                }

                // Only Stampanti is copied from the deserialized object, and any Status in the
                // JSON is replaced by code 0.
                return new Configurazione.ComandaRiepilogativa
                {
                    Status = new zalbeVo.Status {Code = 0, Description = "Ok"},
                    Stampanti = configur.Stampanti
                };
            }
            catch (Exception e)
            {
                Funzione.logger(1, e.Message);
                Funzione.logger(3, e.StackTrace);
                return new Configurazione.ComandaRiepilogativa
                {
                    Status = new zalbeVo.Status {Code = -1, Description = e.Message},
                    Stampanti = null
                };
            }
        }
    }
}
