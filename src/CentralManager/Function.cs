/*
 * Sends a store's local items, categories and customers to a central server as JSON files, then
 * imports the items the server holds for the store. CentralManagerExecution reads the store code
 * and e-mail from the settings and calls CentralManagerImportData. That method runs the steps in a
 * fixed order: export and upload each type, send the completion notice, then download and save the
 * items. Each step reports failure as a status with a nonzero code, and the run stops at the first
 * such status.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace zalbeVo.CentralManager
{
    /// <summary>
    /// Exchange of a store's data with the central manager server of the chain (Web.config
    /// centralManagerUrl): the store sends its data as JSON files, notifies that the upload is
    /// complete, and imports the items and prices the central server holds for it.
    /// </summary>
    public class Function
    {
        private clsFunc Funzione = new clsFunc();

        /// <summary>
        /// This array sets the upload order. Each name must also be a type that
        /// centralManagerExportData recognises.
        /// </summary>
        private static readonly string[] tipiEsportati = { "items", "categories", "customers" };

        private static string indirizzo(string storeCode, string richiesta, string companyEmail)
        {
            return ConfigurationManager.AppSettings["centralManagerUrl"].ToString() + "/api/stores/" + Uri.EscapeDataString(storeCode) + "/" + richiesta + "?email=" + Uri.EscapeDataString(companyEmail ?? string.Empty);
        }

        private Models.CentralManager.status invia(string url, string json)
        {
            try
            {
                Funzione.logger(3, "Central Manager POST " + url);
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // The response body must be a JSON status. A failed request makes UploadString
                    // throw, and the catch below turns that into a status.
                    return JsonConvert.DeserializeObject<Models.CentralManager.status>(client.UploadString(url, json));
                }
            }
            catch (Exception ex)
            {
                Funzione.logger(1, ex.Message);
                // A local exception is given the same code 1 shape as a failure reported by the
                // server.
                return new Models.CentralManager.status { code = 1, description = ex.Message };
            }
        }

        public Models.CentralManager.status CentralManagerSendJsonData(string storeCode, string companyEmail, string jsonString, string fileName)
        {
            return invia(indirizzo(storeCode, "files/" + Uri.EscapeDataString(fileName), companyEmail), jsonString);
        }

        public Models.CentralManager.status CentralManagerSentDataNotification(string storeCode, string companyEmail)
        {
            // The body is an empty JSON object, because the URL alone identifies the notice.
            return invia(indirizzo(storeCode, "completed", companyEmail), "{}");
        }

        /// <summary>The local data of a type ("items", "categories" or "customers") as JSON.</summary>
        public Models.CentralManager.GarlalinCashLightCentralManagerResponse centralManagerExportData(string requestType)
        {
            var response = new Models.CentralManager.GarlalinCashLightCentralManagerResponse { requestType = requestType };
            if (requestType == "items") response.data = JsonConvert.SerializeObject(Funzione.getMenuItems());
            if (requestType == "categories") response.data = JsonConvert.SerializeObject(Funzione.getMenu().categories);
            if (requestType == "customers") response.data = JsonConvert.SerializeObject(Funzione.getCustomersDetails());
            // SerializeObject of a null value returns the text "null", not null. So data stays
            // null only when no branch matched; for example, "orders" gives code 1 "Unknown
            // request type orders".
            response.executionStatus = response.data == null
                ? new Models.CentralManager.status { code = 1, description = "Unknown request type " + requestType }
                : new Models.CentralManager.status { code = 0, description = "Ok" };
            return response;
        }

        /// <summary>
        /// Sends every exported type of the store, notifies the upload and, unless isSendOnly is "1",
        /// writes the items the central server holds for the store into TABARTICOLI.
        /// </summary>
        public Models.CentralManager.status CentralManagerImportData(string storeCode, string companyEmail, string isSendOnly)
        {
            foreach (string tipo in tipiEsportati)
            {
                var export = centralManagerExportData(tipo);
                // export.data is sent without checking export.executionStatus.
                var sent = CentralManagerSendJsonData(storeCode, companyEmail, export.data, tipo + ".json");
                // If the categories upload fails, items.json has already been sent, but customers
                // are not sent and no completion notice follows.
                if (sent.code != 0) return sent;
            }
            var notified = CentralManagerSentDataNotification(storeCode, companyEmail);
            // Only the exact text "1" skips the import, so null or any other value imports.
            if (notified.code != 0 || isSendOnly == "1") return notified;
            try
            {
                List<MenuItem> items;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    items = JsonConvert.DeserializeObject<List<MenuItem>>(client.DownloadString(indirizzo(storeCode, "import", companyEmail)));
                }
                // Items are saved one at a time. An exception partway through leaves the earlier
                // items saved and returns code 1.
                foreach (MenuItem item in items) Funzione.salvaArticolo(item);
                return new Models.CentralManager.status { code = 0, description = "Dati inviati, articoli importati: " + items.Count };
            }
            catch (Exception ex)
            {
                Funzione.logger(1, ex.Message);
                return new Models.CentralManager.status { code = 1, description = ex.Message };
            }
        }

        /// <summary>The exchange for the store code and company e-mail of the settings.</summary>
        public Models.CentralManager.status CentralManagerExecution(string isSendOnly)
        {
            // The settings are read again on every call.
            return CentralManagerImportData(ConfigurationManager.AppSettings["centralManagerStoreCode"].ToString(), ConfigurationManager.AppSettings["centralManagerCompanyEmail"].ToString(), isSendOnly);
        }
    }
}
