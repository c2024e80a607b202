/*
 * Talks to a CiaoManager server for the cash application. It reads the server URL, the id and the
 * key from Cassa.exe's config, then either downloads current reservations or posts one room
 * charge. Both methods put the id and key in the URL path and log the call with the key masked.
 * They catch every exception, log it, and return Code -1 with the message instead of throwing.
 */
using zalbeVo.Models.CiaoManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;

namespace zalbeVo.Controller
{
    using Status = zalbeVo.Models.CiaoManager.Status;

    public class CiaoManager
    {
        private clsFunc Funzione = new clsFunc();

        public const string ApiKey = "YOUR_CIAOMANAGER_API_KEY";

        /// <summary>
        /// Fetches current reservations with a GET and returns them with Status Code 0 and a count
        /// description; on any failure it returns a fresh Reservations whose only meaningful
        /// content is Code -1.
        /// </summary>
        public Reservations GetReservations()
        {
            try
            {
                Reservations reservations = new Reservations();
                // Stays 0 when the body is empty or the list is empty, so the description then
                // reads "Returned 0 reservations".
                int count = 0;

                // Settings come from the Cassa.exe config in the folder named by pathGarlalinCashLight,
                // not from this service's own config; a missing key throws and ends up as Code -1.
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                string CiaoManagerId = config.AppSettings.Settings["CiaoManagerId"].Value.ToString();
                string CiaoManagerKey = config.AppSettings.Settings["CiaoManagerKey"].Value.ToString();

                string relativeUrl = $"/api/current_reservations/{CiaoManagerId}/{CiaoManagerKey}";
                string CiaoManagerServer = config.AppSettings.Settings["CiaoManagerUrl"].Value.ToString();

                // The key is replaced by *** so it never reaches the log.
                Funzione.logger(3, $"Invoke /api/current_reservations/{CiaoManagerId}/*** on {CiaoManagerServer}");

                string content = string.Empty;

                using (WebClient client = new WebClient())
                {
                    byte[] webData = client.DownloadData(CiaoManagerServer + relativeUrl);
                    content = Encoding.UTF8.GetString(webData);
                }

                if (!string.IsNullOrWhiteSpace(content))
                {
                    // The raw JSON body is logged at level 4 before parsing.
                    Funzione.logger(4, content);

                    // The server body is expected to be a JSON array of reservations, not an
                    // object wrapping one.
                    reservations.RoomsReservation = JsonConvert.DeserializeObject<List<RoomReservation>>(content);

                    if (reservations.RoomsReservation.Count > 0)
                        count = reservations.RoomsReservation.Count;
                }
             
                reservations.Status.Code = 0;
                reservations.Status.Description = string.Format("Returned {0} reservations", count);

                return reservations;
            }
            catch (Exception ex)
            {
                Funzione.logger(1, ex.Message);
                Funzione.logger(3, ex.StackTrace);
                return new Reservations() { Status = new Status { Code = -1, Description = ex.Message } };
            }
        }

        /// <summary>
        /// Posts a single room charge and returns Code 0 unless the request, the parse or the
        /// server's own success flag fails.
        /// </summary>
        public Status AddCharges(RoomTransactionRequest RoomTransaction)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                string CiaoManagerId = config.AppSettings.Settings["CiaoManagerId"].Value.ToString();
                string CiaoManagerKey = config.AppSettings.Settings["CiaoManagerKey"].Value.ToString();

                string relativeUrl = $"/api/add_charges/{CiaoManagerId}/{CiaoManagerKey}";
                string CiaoManagerServer = config.AppSettings.Settings["CiaoManagerUrl"].Value.ToString();

                Funzione.logger(3, $"Invoke /api/add_charges/{CiaoManagerId}/*** on {CiaoManagerServer}");

                string content = string.Empty;
                // The endpoint takes an array, so the one transaction is wrapped in a one-element
                // list before serializing.
                List<RoomTransactionRequest> roomTransactionListRequest = new List<RoomTransactionRequest> { RoomTransaction };
                string jsonRequestData = JsonConvert.SerializeObject(roomTransactionListRequest);

                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // UploadData without a method name sends a POST with the UTF-8 JSON bytes.
                    byte[] webData = client.UploadData(CiaoManagerServer + relativeUrl, Encoding.UTF8.GetBytes(jsonRequestData));
                    content = Encoding.UTF8.GetString(webData);
                }

                if (!string.IsNullOrWhiteSpace(content))
                {
                    Funzione.logger(4, content);

                    RoomTransactionResponse response = JsonConvert.DeserializeObject<RoomTransactionResponse>(content);

                    // A reply with success 0 is turned into an exception so the server's error
                    // text ends up as the -1 Description; an empty reply body counts as success.
                    if (response.success == 0)
                    { 
                        throw new Exception(response.error);
                    }
                }

                return new Status { Code = 0, Description = "Ok" };
            }
            catch (Exception ex)
            {
                Funzione.logger(1, ex.Message);
                Funzione.logger(3, ex.StackTrace);
                return new Status { Code = -1, Description = ex.Message };
            }
        }


    }
}
