/*
 * Saves menu items into TABARTICOLI and checks VAT numbers against the VIES checkVat SOAP service.
 * salvaArticolo runs an UPDATE keyed by the item code and runs an INSERT only when the UPDATE
 * reports 0, so one positional value array serves both statements. getVatDetails builds the SOAP
 * envelope by hand and posts it. It then turns a transport error, a SOAP fault or a
 * checkVatResponse into a companyDetails whose status carries the outcome.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using garlalinClassLib;

namespace zalbeVo
{
    public partial class clsFunc
    {
        /// <summary>Writes an item received from the central manager into TABARTICOLI: updated, or inserted when new.</summary>
        public void salvaArticolo(MenuItem item)
        {
            // Both statements bind by position, so the order must match both column lists. The
            // description fills both ARTICOLO and DESCRIZIONE, and the code comes last so it lands
            // on VAL(?) in either statement.
            object[] valori = { item.description, item.description, item.price, item.price2, item.price3, item.price4, item.vat, item.category, item.printer, item.code };
            // When the UPDATE returns 0, the item is inserted with GIACENZA and GIACENZAMINIMA set
            // to -1.
            if (eseguiComando("UPDATE TABARTICOLI SET ARTICOLO=?,DESCRIZIONE=?,PREZZO=?,PREZZO2=?,PREZZO3=?,PREZZO4=?,IVA=?,CATEGORIA=?,CODPRINT=? WHERE CODICE=VAL(?)", valori) == 0)
                eseguiComando("INSERT INTO TABARTICOLI (ARTICOLO,DESCRIZIONE,PREZZO,PREZZO2,PREZZO3,PREZZO4,IVA,CATEGORIA,CODPRINT,CODICE,GIACENZA,GIACENZAMINIMA) VALUES(?,?,?,?,?,?,?,?,?,VAL(?),-1,-1)", valori);
        }

        /// <summary>
        /// Checks a VAT number with the VIES checkVat SOAP operation at the Web.config viesUrl: the
        /// company's validity, name and address; a fault or an unreachable server gives its message.
        /// </summary>
        public companyDetails getVatDetails(string countryCode, string vatCode, string language)
        {
            companyDetails output = new companyDetails { countryCode = countryCode, vatNumber = vatCode };
            XNamespace ns = "urn:ec.europa.eu:taxud:vies:services:checkVat:types";
            // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, so the
            // caller's codes cannot break the envelope's XML.
            string request = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"" + ns.NamespaceName + "\"><soapenv:Body><urn:checkVat><urn:countryCode>" +
                SecurityElement.Escape(countryCode) + "</urn:countryCode><urn:vatNumber>" + SecurityElement.Escape(vatCode) + "</urn:vatNumber></urn:checkVat></soapenv:Body></soapenv:Envelope>";
            string response;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    // SOAP 1.1 over HTTP expects a SOAPAction header, so an empty quoted value is
                    // still sent.
                    client.Headers["SOAPAction"] = "\"\"";
                    response = client.UploadString(ConfigurationManager.AppSettings["viesUrl"].ToString(), request);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // A SOAP fault comes back with an HTTP error status, so WebClient throws. The body
                // is read anyway, so the faultstring check below can report the service's message.
                response = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
            }
            catch (Exception ex)
            {
                // Reached with no usable answer at all, such as an unreachable host or a missing
                // viesUrl. The status is -1 with the exception text.
                logger(1, ex.Message);
                output.status = new executionStatus { ERROR_CODE = -1, ERROR_DESCRIPTION = ex.Message };
                return output;
            }
            try
            {
                XDocument doc = XDocument.Parse(response);
                // Matching on the local name finds the fault whatever namespace or prefix the
                // envelope uses.
                XElement fault = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "faultstring");
                if (fault != null)
                {
                    output.status = new executionStatus { ERROR_CODE = -1, ERROR_DESCRIPTION = fault.Value };
                    return output;
                }
                // First throws when no checkVatResponse is present. The catch below turns that
                // into status -1.
                XElement result = doc.Descendants(ns + "checkVatResponse").First();
                output.valid = (bool)result.Element(ns + "valid");
                output.name = (string)result.Element(ns + "name");
                output.address = (string)result.Element(ns + "address");
                // The status has three outcomes: 0 for a valid number, 1 for an invalid one, and
                // -1 (set elsewhere) for any error. The text comes from the language table.
                output.status = new executionStatus
                {
                    ERROR_CODE = output.valid ? 0 : 1,
                    ERROR_DESCRIPTION = new clsLanguage().getStringDescription(output.valid ? "msg.partitaIvaValida" : "msg.partitaIvaNonValida", language)
                };
            }
            catch (Exception ex)
            {
                logger(1, ex.Message);
                output.status = new executionStatus { ERROR_CODE = -1, ERROR_DESCRIPTION = ex.Message };
            }
            return output;
        }
    }
}
