using System;
using System.Configuration;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;

namespace CashOut.Business
    {
    /// <summary>
    /// Builds and sends the dispersion notice over MailKit, using SMTP settings read from the
    /// system.net/mailSettings/smtp config section.
    /// </summary>
    public class EmailBusiness
        {
        private MailKit.Net.Smtp.SmtpClient smtp = new MailKit.Net.Smtp.SmtpClient();
        private NetworkCredential cert = new NetworkCredential();

        private static SmtpSection smtpSection = (SmtpSection) ConfigurationManager.GetSection("system.net/mailSettings/smtp");
        public static SmtpSection SmtpSection { get => smtpSection; set => smtpSection = value; }
        #region Variables

        /// <summary>
        /// These fields are set from the static section when the instance is built, so changes to
        /// SmtpSection affect only instances created afterwards.
        /// </summary>
        string strHost = EmailBusiness.SmtpSection.Network.Host;
        int port = EmailBusiness.SmtpSection.Network.Port;
        bool ssl = EmailBusiness.SmtpSection.Network.EnableSsl;
        string strUserName = EmailBusiness.SmtpSection.Network.UserName;
        string strFromPass = EmailBusiness.SmtpSection.Network.Password;

        #endregion
        /// <summary>
        /// A first failure is retried once by a recursive call with intento set to 2. If that also
        /// fails, the exception goes to the caller. Returns true only after the message has been
        /// sent.
        /// </summary>
        public bool SendMailDispersionCreada(string cliente, string usuario, string idOrden, int intento = 1)
            {
            try
                {
                    var COrreo = ConfigurationManager.AppSettings.Get("CorreoNotificacion");
                var MimeMessage = new MimeKit.MimeMessage();
                MimeMessage.From.Add(new MimeKit.MailboxAddress("", EmailBusiness.SmtpSection.From));
                MimeMessage.To.Add(new MimeKit.MailboxAddress("", COrreo));
                MimeMessage.Subject = "Notificacion de cierre de dispersión.";
                
                MimeKit.TextPart text=new MimeKit.TextPart("plain");
                text.Text = "Buen dia.\n Se le notifica que el usuario " + usuario + " ha creado una dispersión con ID: ." + idOrden + " para el cliente " + cliente + ".\nAgradecemos su pronto proceso. ";
                MimeMessage.Body = text;
                EnviarMensaje(MimeMessage);
                return true;
                }
            catch (Exception ex)
                {
                if (intento == 1)
                    {
                    return this.SendMailDispersionCreada(cliente, usuario, idOrden, 2);
                    }
                throw ex;
                }
            }

        /// <summary>
        /// Each send opens, authenticates and closes a new client. The smtp field is never used
        /// here.
        /// </summary>
        private void EnviarMensaje(MimeKit.MimeMessage MimeMessage)
            {
            using (var smtpSChe = new MailKit.Net.Smtp.SmtpClient())
                {
                // The third argument is EnableSsl from config: SSL from the start only when it is set.
                smtpSChe.Connect(this.strHost, this.port, this.ssl);
                smtpSChe.Authenticate(this.strUserName, this.strFromPass);
                smtpSChe.Send(MimeMessage);
                smtpSChe.Disconnect(true);
                }
            }
        }

    

    }
