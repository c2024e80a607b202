/*
 * Rebuilds JSON from a compact text form and deserializes it into an AEModel, whose Result holds
 * code 0 or -1 with the exception message.
 */
using System;
using zalbeVo.Models.NTS;

namespace zalbeVo.Controller
{
    public class AE
    {
        public AEModel getAE(string jsonData)
        {
            try
            {
                // é becomes {, ° a quote, ç a colon, ** a }, and }} is appended, so input must
                // leave two objects open: é°Açé°Bçé°Cç°1°** gives {"A":{"B":{"C":"1"}}}.
                AEModel aeM = Newtonsoft.Json.JsonConvert.DeserializeObject<AEModel>(jsonData.Replace("é", "{")
                                                                             .Replace("°", "\"")
                                                                             .Replace("ç", ":")
                                                                             .Replace("**", "}") + "}}");

                aeM.Result = new Result { Code = 0, Description = "Ok" };

                return aeM;
            }
            catch (Exception ex)
            {
                AEModel aeM = new AEModel { Result = new Result { Code = -1, Description = ex.Message } };
                return aeM;
            }
        }
    }
}
