/*
 * Emails a bill or any HTML message through SMTP. SendMailConto gets a bill text from clsConti,
 * wraps it in an HTML layout with a printed header and a footer, and hands it to sendMailMessage.
 * sendMailMessage reads the sender's server, port, credentials and address from the MAIL_SENDER
 * row of TABEXTRA before every send. Both public methods turn any failure into a Result with Code
 * -1 and the message, rather than throwing.
 */
using System;
using System.Net;
using System.Net.Mail;
using PetaPoco;

namespace zalbeVo.Controller
{
    public class Mail
    {
        /// <summary>
        /// Opened by connection string name, so the name must exist in the process config.
        /// </summary>
        private Database petaDb = new Database("Cassa.Properties.Settings.dbCassaConnectionString");
        private clsFunc Funzione = new clsFunc();

        /// <summary>
        /// Receives one MAIL_SENDER row; the query aliases valore to valore5 onto these property
        /// names, and Port arrives as text.
        /// </summary>
        private class MailConfiguration
        {
            public string Smtp { get; set; }
            public string Port { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string MailAddress { get; set; }
            public string AliasMail { get; set; }
        }

        /// <summary>
        /// Returns the first MAIL_SENDER row, or null when there is none or the query fails, which
        /// the caller treats as a configuration error.
        /// </summary>
        private MailConfiguration leggiConfigurazioneMailSender()
        {
            try
            {
                Funzione.logger(3, "Get Mail configuration");

                Sql sqlSelect = new Sql("SELECT valore as [Smtp],valore1 as [Port],valore2 as [UserName],valore3 as [Password],valore4 as [MailAddress],valore5 as [AliasMail] " +
                                        "FROM TABEXTRA WHERE TIPO = 'MAIL_SENDER'");

                return petaDb.FirstOrDefault<MailConfiguration>(sqlSelect);
            }
            catch (Exception exc)
            {
                Funzione.logger(1, exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Mails one bill. getBillView returns "key|text": key 0 sends the text, key 1 raises the
        /// text as an error, and any other key returns success without sending.
        /// </summary>
        public Result SendMailConto(string tipoConto, string numeroConto, string codConto, string destinatario, string usaStorico, string language)
        {
            try
            {
                var clConti = new clsConti();

                var dataConto = clConti.getBillView(codConto, usaStorico, language);
                // A reply with no '|' makes the [1] index below throw, and that ends in the -1
                // result.
                var splitKey = dataConto.Split('|')[0].ToString();
                var splitValue = dataConto.Split('|')[1].ToString();

                if (splitKey == "0")
                {
                    // Bill lines become <br> so they keep their breaks inside the HTML body.
                    var testoCheckout = splitValue.Replace("\n", "<br>");
                    var intestazioneStampa = Funzione.intestazioneStampe("3").Replace("\n", "<br>");

                    // Three stacked boxes: the header, the bill in a monospace pre-formatted
                    // block, and a footer marking the mail as a non-fiscal duplicate.
                    var messaggio = "<meta name='viewport' content='width=device-width,initial-scale=1.0'>" +
                                    "<div style='margin-bottom:3px;text-align:center'>" +
                                    "<div style='background-color:#FAFAFA;position:center;width:420px;padding:5px;border: 0.5px solid #F2F2F2;'>" +
                                    "<p style='font-family:Arial Rounded MT Bold;color:#0489B1;'>" +
                                    intestazioneStampa +
                                    "</p>" +
                                    "</div>" +
                                    "</div >" +
                                    "<div>" +
                                    "<div style='color:#6E6E6E;background-color:#FAFAFA;position:center;width:380px;padding:25px;white-space:pre;overflow:auto;font-family:Courier New, Courier, monospace;border: 0.5px solid #F2F2F2;'>" +
                                    testoCheckout +
                                    "</div>" +
                                    "</div>" +
                                    "<div style='margin-top:3px;text-align:center'>" +
                                    "<div style='background-color:#FAFAFA;position:center;width:420px;padding:5px;border: 0.5px solid #F2F2F2;'>" +
                                    "<p style='color:#0489B1;font-family:Arial Rounded MT Bold;'>GarlalinCashLight</p>" +
                                    "<p style='color:#6E6E6E;font-family:Arial Rounded MT Bold;'>Valrolor Project Srl</p>" +
                                    "<p style='color:#A4A4A4;font-family:Arial Rounded MT Bold;'>Elemento duplicato non fiscale</p>" +
                                    "</div>" +
                                    "</div >";

                    // The subject is the bill type and number, and an empty attachment path means
                    // none is added.
                    var sendRes = sendMailMessage(tipoConto + " " + numeroConto, messaggio, destinatario, "");
                    if (sendRes.Code < 0)
                    {
                        throw new Exception(sendRes.Description);
                    }

                }
                if (splitKey == "1")
                {
                    Funzione.logger(1, splitValue);
                    throw new Exception(splitValue);
                }

                // Reached after a send with key 0 and also for any key other than 0 or 1.
                Result line = new Result();
                line.Code = 0;
                line.Description = "Mail Sent " + tipoConto + " "  +  numeroConto + " Code " + codConto;

                return line;

            }
            catch (Exception excMail)
            {
                Funzione.logger(1, excMail.Message);
                Result line = new Result();
                line.Code = -1;
                // The bill identifiers are kept in the failure text so the log and the caller can
                // tell which bill failed.
                line.Description = "Mail " + tipoConto + " " + numeroConto + " Code " + codConto + " " + excMail.Message;

                return line;
            }

        }

        /// <summary>
        /// Sends one HTML message to one recipient, with an optional file attachment given by path.
        /// It returns Code 0 once SmtpClient.Send completes, or Code -1 with the exception message.
        /// </summary>
        public Result sendMailMessage(String msgSubj, String msgBody, String msgDest, String msgAttachment)
        {
            try
            {
                Funzione.logger(3, "Start mail data preparation");

                var mail = leggiConfigurazioneMailSender();
                if (mail != null)
                {
                    Funzione.logger(3, "Configuration readed");
                }
                else
                {
                    throw new Exception("Error reading sender configuration");
                }

                // Held as an array so the loop below can add several recipients, though only
                // msgDest is ever put in it.
                string[] mailAddressTo = new string[] { msgDest };

                using SmtpClient SmtpServer = new SmtpClient();
                using MailMessage mailMessage = new MailMessage();

                SmtpServer.Host = mail.Smtp;
                // A non-numeric Port in the table throws here and becomes a -1 result.
                SmtpServer.Port = Int32.Parse(mail.Port);

                var basicAuthenticationInfo = new NetworkCredential();
                basicAuthenticationInfo.UserName = mail.UserName;
                basicAuthenticationInfo.Password = mail.Password;
                SmtpServer.Credentials = basicAuthenticationInfo;

                MailAddress fromAddress = new MailAddress(mail.MailAddress, mail.AliasMail);
                mailMessage.From = fromAddress;
                // Only a path that is not blank after trimming is attached; a null path throws and
                // becomes a -1 result.
                if (msgAttachment.Trim() != string.Empty)
                {
                    Funzione.logger(3, "Add message attachment: " + msgAttachment);
                    Attachment attachment = new Attachment(msgAttachment);
                    mailMessage.Attachments.Add(attachment);
                }

                for (int j = 0; j < mailAddressTo.Length; j++)
                {
                    Funzione.logger(3, "Mail To: " + mailAddressTo[j].ToString());
                    mailMessage.To.Add(mailAddressTo[j].ToString());
                }

                Funzione.logger(3, "Message Body: " + msgBody);
                var body = msgBody;

                // The body is always sent as HTML, so plain text loses its line breaks unless they
                // are already <br>.
                mailMessage.IsBodyHtml = true;
                mailMessage.Body = body;

                Funzione.logger(3, "Message Subject: " + msgSubj);
                mailMessage.Subject = msgSubj;

                // TLS (STARTTLS) is switched on for any port above 25, for example 587, and stays off
                // on 25 or below. SmtpClient has no implicit TLS, so a server on 465 is not reached.
                if (SmtpServer.Port > 25)
                {
                    SmtpServer.EnableSsl = true;
                }
                SmtpServer.Send(mailMessage);

                Funzione.logger(3, "Message Sent Succesfully");

                return new Result { Code = 0, Description = "Mail Sent" };
            }
            catch (Exception exc)
            {
                Funzione.logger(1, exc.Message);

                return new Result { Code = -1, Description = exc.Message };
            }
        }

    }
}
