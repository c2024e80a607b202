// Stand-in for VIES, the EU VAT number service: answers the checkVat SOAP operation from a registry
// file of lines "country|vat number|name|address"; a number not in it is not valid, a malformed
// request gets a SOAP fault INVALID_INPUT.
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace StandIns
{
    public static class ViesStandIn
    {
        private const string Types = "urn:ec.europa.eu:taxud:vies:services:checkVat:types";

        public static IDisposable Start(int port, string registry)
        {
            return new HttpStandIn(port, (method, path, query, body) =>
            {
                XNamespace ns = Types;
                // The path and query are ignored, so a checkVat posted to any URL is answered
                // here, unlike the real VIES service, which serves it at its own endpoint.
                XElement check = method == "POST" ? XDocument.Parse(body).Descendants(ns + "checkVat").FirstOrDefault() : null;
                string country = (string)check?.Element(ns + "countryCode");
                string vat = (string)check?.Element(ns + "vatNumber");
                if (string.IsNullOrWhiteSpace(country) || string.IsNullOrWhiteSpace(vat))
                    return Tuple.Create(500, Envelope("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>INVALID_INPUT</faultstring></soap:Fault>"));
                string[] found = File.ReadAllLines(registry).Select(l => l.Split('|')).FirstOrDefault(f => f.Length == 4 && f[0] == country && f[1] == vat);
                return Tuple.Create(200, Envelope("<checkVatResponse xmlns=\"" + Types + "\"><countryCode>" + SecurityElement.Escape(country) + "</countryCode><vatNumber>" + SecurityElement.Escape(vat) +
                    "</vatNumber><requestDate>" + DateTime.Today.ToString("yyyy-MM-dd") + "+01:00</requestDate><valid>" + (found != null ? "true" : "false") + "</valid><name>" +
                    SecurityElement.Escape(found?[2] ?? "---") + "</name><address>" + SecurityElement.Escape(found?[3] ?? "---") + "</address></checkVatResponse>"));
            }, "text/xml; charset=utf-8");
        }

        private static string Envelope(string body)
        {
            return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";
        }
    }
}
