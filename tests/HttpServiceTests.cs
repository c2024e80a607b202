/*
 * Starts the service with start.sh as a separate process on fixed ports and waits for its
 * "Serving" line. It then posts one SOAP 1.1 getRoomStatus envelope over HTTP and checks the
 * status in the reply. The finally block stops the process whether or not the asserts pass, which
 * frees the ports for later runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace zalbeVo.Tests
{
    public class HttpServiceTests : TestRun
    {
        [Fact]
        public void TheStartCommandServesTheServiceOverSoap()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            var start = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["PORT"] = "18080";
            start.EnvironmentVariables["FCGI_PORT"] = "19000";
            using (Process service = Process.Start(start))
            {
                try
                {
                    string line;
                    // Blocks until the service prints its ready line; a null line means the output
                    // closed first, and the assert below turns that into a failure.
                    while ((line = service.StandardOutput.ReadLine()) != null && !line.StartsWith("Serving")) { }
                    Assert.NotNull(line);
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                        // SOAP 1.1 expects the action URI inside double quotes in this header.
                        client.Headers["SOAPAction"] = "\"http://tempuri.org/getRoomStatus\"";
                        string answer = client.UploadString("http://127.0.0.1:18080/garlalinCashLightCtrl.asmx",
                            "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                            "<getRoomStatus xmlns=\"http://tempuri.org/\"><numeroSala>1</numeroSala><orderBy>1</orderBy></getRoomStatus></soap:Body></soap:Envelope>");
                        XNamespace ns = "http://tempuri.org/";
                        // Single fails the test if the reply holds no status element or more than
                        // one.
                        var status = XDocument.Parse(answer).Descendants(ns + "status").Single();
                        Assert.Equal("0", (string)status.Element(ns + "ERROR_CODE"));
                        Assert.EndsWith("tavoli", (string)status.Element(ns + "ERROR_DESCRIPTION"));
                    }
                }
                finally
                {
                    // Sends SIGTERM to the started process, then waits at most a minute for it to
                    // exit.
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                    service.WaitForExit(60000);
                }
            }
        }
    }
}
