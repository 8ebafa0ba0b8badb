/*
 * Describes one outgoing message (Mail) and wraps a MailKit SMTP client that connects,
 * authenticates, sends one MimeMessage and disconnects. Enviar calls ConectarAsync itself, so a
 * caller only creates the client, calls Enviar and disposes it. Dispose blocks on
 * TryDisconnectAsync. Server certificates with policy errors are accepted only when their name,
 * issuer and thumbprint equal fixed values. Send failures are logged and returned as false, while
 * ConectarAsync and Conectar rethrow their errors to the caller.
 */
using MailKit;
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PribeVo
{
    /// <summary>
    /// Files named in Adjunto and the in-memory AdjuntoObj under the name AdjuntoNomb can both be
    /// set, and both end up attached.
    /// </summary>
    public class Mail
    {
        public string Remitente { get; set; }
        public string MailRemi { get; set; }
        public string Destinatario { get; set; }
        /// <summary>
        /// Each address becomes a To mailbox, and all of them share Destinatario as their display
        /// name.
        /// </summary>
        public System.Collections.Generic.List<string> MailDest { get; set; }
        public string Asunto { get; set; }
        public string Html { get; set; }
        public System.Collections.Generic.List<string> Adjunto { get; set; }
        public byte[] AdjuntoObj { get; set; } = null;
        public string AdjuntoNomb { get; set; } = null;
    }

    public class MailClient : IDisposable
    {
        private string servSali;
        private int puertSali;
        private bool ssl;
        private string cuentMail;
        private string claveMail;
        /// <summary>
        /// Created anew by each connect call and disposed by TryDisconnectAsync.
        /// </summary>
        private SmtpClient smtpClient = null;

        /// <summary>
        /// Set to true only after authentication succeeds, and set back to false when a connect
        /// attempt fails.
        /// </summary>
        public bool Conectado { get; private set; }

        public MailClient(string servSali, int puertSali, bool ssl, string cuentMail, string claveMail)
        {
            this.servSali = servSali;
            this.puertSali = puertSali;
            this.ssl = ssl;
            this.cuentMail = cuentMail;
            this.claveMail = claveMail;
        }

        /// <summary>
        /// Disconnects and disposes any earlier client first, so calling it again replaces the
        /// connection.
        /// </summary>
        public async Task<bool> ConectarAsync()
        {
            try
            {
                await TryDisconnectAsync();
                smtpClient = new SmtpClient();
                smtpClient.ServerCertificateValidationCallback = MyServerCertificateValidationCallback;
                await smtpClient.ConnectAsync(servSali, puertSali, ssl);

                // XOAUTH2 is removed so that authentication with the account name and password
                // uses one of the other mechanisms the server offers.
                if (smtpClient.AuthenticationMechanisms.Contains("XOAUTH2"))
                    smtpClient.AuthenticationMechanisms.Remove("XOAUTH2");

                await smtpClient.AuthenticateAsync(cuentMail, claveMail);
                Conectado = true;
            }
            catch (Exception ex)
            {
                // The new client is disconnected and disposed before the error is passed to the
                // caller.
                await TryDisconnectAsync();
                Conectado = false;
                throw ex;
            }
            return Conectado;
        }

        /// <summary>
        /// Blocking form of the connect steps. If anything fails, it disconnects and disposes the
        /// client it just created and then rethrows.
        /// </summary>
        public bool Conectar()
        {
            try
            {
                smtpClient = new SmtpClient();
                smtpClient.ServerCertificateValidationCallback = MyServerCertificateValidationCallback;
                smtpClient.Connect(servSali, puertSali, ssl);

                if (smtpClient.AuthenticationMechanisms.Contains("XOAUTH2"))
                    smtpClient.AuthenticationMechanisms.Remove("XOAUTH2");

                smtpClient.Authenticate(cuentMail, claveMail);
                Conectado = true;
            }
            catch (Exception ex)
            {
                if (smtpClient != null && smtpClient.IsConnected)
                    smtpClient.Disconnect(true);
                smtpClient?.Dispose();
                Conectado = false;
                throw ex;
            }
            return Conectado;
        }

        /// <summary>
        /// A chain without policy errors is accepted at once. Otherwise the certificate must be an
        /// X509Certificate2 whose simple name matches servidorEsperado (ignoring case), whose
        /// issuer matches emisorEsperado with all whitespace removed (ignoring case), and whose
        /// thumbprint equals huellaEsperada exactly.
        /// </summary>
        private bool MyServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            var certificado = certificate as X509Certificate2;
            if (certificado == null)
                return false;

            string nombre = certificado.GetNameInfo(X509NameType.SimpleName, false);
            string huella = certificado.Thumbprint;
            string serie = certificado.SerialNumber;
            string emisor = certificado.Issuer;

            string servidorEsperado = "smtp.mailhost.example";
            string emisorEsperado = "CN=\"cPanel,Inc.CertificationAuthority\",O=\"cPanel,Inc.\",L=Houston,S=TX,C=US";
            string huellaEsperada = "F1D84C950631C0DF33AE450A1563591311EDCB76";

            bool valido = nombre.Equals(servidorEsperado, StringComparison.OrdinalIgnoreCase)
                && Regex.Replace(emisor, @"\s", "").Equals(emisorEsperado, StringComparison.OrdinalIgnoreCase)
                && huella.Equals(huellaEsperada);

            return valido;
        }

        /// <summary>
        /// Connects, builds and sends one message. Any exception, including a failed connection or
        /// a null MailDest, is logged and gives false.
        /// </summary>
        public async Task<bool> Enviar(Mail mail)
        {
            bool respuesta = false;
            try
            {
                await ConectarAsync();

                var mensaje = new MimeMessage();
                mensaje.From.Add(new MailboxAddress(mail.Remitente, mail.MailRemi));
                foreach (string cuenta in mail.MailDest)
                    mensaje.To.Add(new MailboxAddress(mail.Destinatario, cuenta));
                mensaje.Subject = mail.Asunto;

                var cuerpo = new BodyBuilder { HtmlBody = mail.Html };

                if (mail.Adjunto != null)
                {
                    foreach (string ruta in mail.Adjunto)
                    {
                        // A path that does not exist is skipped without notice, and the message is
                        // still sent.
                        if (File.Exists(ruta))
                            cuerpo.Attachments.Add(ruta);
                    }
                }

                if (mail.AdjuntoObj != null)
                {
                    using (var ms = new MemoryStream(mail.AdjuntoObj))
                        cuerpo.Attachments.Add(mail.AdjuntoNomb, ms);
                }

                mensaje.Body = cuerpo.ToMessageBody();
                // Uses the connection opened above. The client stays connected until Dispose.
                await smtpClient.SendAsync(mensaje);
                respuesta = true;
            }
            catch (Exception ex)
            {
                Rentenor.MasterLogs.MasterLog.Agregar("MailClient: Error al enviar correo. " + ex.Message, false);
            }
            return respuesta;
        }

        /// <summary>
        /// Blocks until the disconnect finishes. Setting smtpClient to null makes later disconnect
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            TryDisconnectAsync().GetAwaiter().GetResult();
            smtpClient = null;
        }

        /// <summary>
        /// Errors from disconnecting are ignored so that the client is always disposed afterwards.
        /// </summary>
        private async Task TryDisconnectAsync()
        {
            try
            {
                if (smtpClient != null && smtpClient.IsConnected)
                    await smtpClient.DisconnectAsync(true).ConfigureAwait(false);
            }
            catch (Exception) { }
            smtpClient?.Dispose();
        }
    }
}
