/*
 * Asks the update service for the latest version available to this installation. It sends the
 * application GUID, a licence key, the hardware key, the cash version and two further values as
 * query parameters. It logs the service's own status and returns the parsed reply, or a status of
 * -1 with the exception message when the call or the parse fails.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace zalbeVo.Controller
{
    public class UpdateSoftware
    {
        public GarlalinUpdateVersion getGarlalinUpdateVersion(string applicationGuid, string hwKey, string cashVersion, string RegF, string DtReview)
        {
            clsFunc Funzione = new clsFunc();
            try
            {
                Funzione.logger(2, "Start get online version " + applicationGuid);

                string strJson = string.Empty;
                string ApiKey = Keys.ApiKeyLicences;

                string url = "https://updates.example/api/manager/GetGarlalinUpdateVersion";

                // Each value goes into the query string exactly as passed.
                string parameters = $"?ApplicationGuid={applicationGuid}&ApiKey={ApiKey}&HwKey={hwKey}&CashVersion={cashVersion}&RegF={RegF}&DtReview={DtReview}";

                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    strJson = client.DownloadString(url + parameters);
                }

                // A reply without a status object makes the checks below throw, and that yields
                // the -1 result.
                GarlalinUpdateVersion Response = JsonConvert.DeserializeObject<GarlalinUpdateVersion>(strJson);

                // Code 0 logs the whole reply and a negative code logs only its description; a
                // positive code logs nothing.
                if (Response.status.Code == 0)
                    Funzione.logger(3, strJson);

                if (Response.status.Code < 0)
                    Funzione.logger(1, Response.status.Description);

                return Response;
            }
            catch (Exception ex)
            {
                Funzione.logger(1, ex.Message);
                return new GarlalinUpdateVersion { status = new GarlalinUpdateVersionStatus { Code = -1, Description = ex.Message } };
            }
        }

        /// <summary>
        /// Holds the licence API key that goes into the query string.
        /// </summary>
        public class Keys
        {
            public const string ApiKeyLicences = "YOUR_LICENCES_API_KEY";
        }

    }
}
