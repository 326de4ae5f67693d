/*
 * Sends the notification mail for a newly created dispersion through MailKit. The SMTP host, port,
 * SSL flag, credentials and sender come from the system.net/mailSettings/smtp configuration
 * section, and the recipient comes from the CorreoNotificacion app setting.
 * SendMailDispersionCreada builds a plain-text MimeMessage and hands it to EnviarMensaje, which
 * opens a fresh connection for that one message. A failed send is tried once more before the error
 * reaches the caller.
 */
using System;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace CashOut.Business
    {
    public class EmailBusiness
        {

        /// <summary>
        /// Read once per application domain, when the class is first used. The setter replaces the
        /// section for every instance created after it.
        /// </summary>
        private static SmtpSection smtpSection = (SmtpSection) ConfigurationManager.GetSection("system.net/mailSettings/smtp");
        public static SmtpSection SmtpSection { get => smtpSection; set => smtpSection = value; }
        #region Variables

        /// <summary>
        /// These fields are copied from SmtpSection when an instance is constructed, so a later
        /// change to SmtpSection does not reach instances that already exist.
        /// </summary>
        string strHost = EmailBusiness.SmtpSection.Network.Host;
        int port = EmailBusiness.SmtpSection.Network.Port;
        bool ssl = EmailBusiness.SmtpSection.Network.EnableSsl;
        string strUserName = EmailBusiness.SmtpSection.Network.UserName;
        string strPassword = EmailBusiness.SmtpSection.Network.Password;

        #endregion
        public bool SendMailDispersionCreada(string cliente, string usuario, string idOrden, int intento = 1)
            {
            try
                {
                    var correo = ConfigurationManager.AppSettings.Get("CorreoNotificacion");
                var mensaje = new MimeKit.MimeMessage();
                mensaje.From.Add(new MimeKit.MailboxAddress("", EmailBusiness.SmtpSection.From));
                mensaje.To.Add(new MimeKit.MailboxAddress("", correo));
                mensaje.Subject = "Notificacion de cierre de dispersión.";
                
                MimeKit.TextPart text=new MimeKit.TextPart("plain");
                text.Text = "Buen dia.\n Se le notifica que el usuario " + usuario + " ha creado una dispersión con ID: ." + idOrden + " para el cliente " + cliente + ".\nAgradecemos su pronto proceso. ";
                mensaje.Body = text;
                EnviarMensaje(mensaje);
                return true;
                }
            catch (Exception ex)
                {
                // The first failure of any kind (settings, message build or send) retries the
                // whole method with intento set to 2. A failure on that second call is rethrown,
                // so at most two attempts are made.
                if (intento == 1)
                    {
                    return this.SendMailDispersionCreada(cliente, usuario, idOrden, 2);
                    }
                throw ex;
                }
            }

        /// <summary>
        /// Each send opens, authenticates and closes a new client.
        /// </summary>
        private void EnviarMensaje(MimeKit.MimeMessage mensaje)
            {
            using (var smtpClient = new MailKit.Net.Smtp.SmtpClient())
                {
                // The third argument is EnableSsl from config: SSL from the start only when it is set.
                smtpClient.Connect(this.strHost, this.port, this.ssl);
                smtpClient.Authenticate(this.strUserName, this.strPassword);
                smtpClient.Send(mensaje);
                // Passing true sends the SMTP QUIT command before the connection closes.
                smtpClient.Disconnect(true);
                }
            }
        }

    

    }
