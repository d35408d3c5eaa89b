/*
 * Sends an HTML email through a fixed SMTP host on port 587 with SSL. It signs in with the address
 * and password given to the constructor, and also uses that address as the sender.
 */
using System.Net;
using System.Net.Mail;

namespace MelsaFen.utils
{
    public class SmtpMailSender
    {
        private string _from;
        private string _pass;

        public SmtpMailSender(string from, string pass)
        {
            _from = from;
            _pass = pass;
        }

        /// <summary>
        /// Creates a new client and message on every call and sends synchronously. An invalid
        /// receiver address or a failed login or send throws straight to the caller.
        /// </summary>
        internal void Send(string receiver, string subject, string content)
        {
            SmtpClient sc = new SmtpClient();
            sc.Port = 587;
            sc.Host = "smtp.gmail.com";
            sc.EnableSsl = true;
            sc.Credentials = new NetworkCredential(this._from, this._pass);
            MailMessage mail = new MailMessage();
            mail.From = new MailAddress(_from, "FenriRa Support");
            mail.To.Add(receiver);
            mail.Subject = subject;
            mail.Body = content;
            mail.IsBodyHtml = true;
            sc.Send(mail);
        }
    }
}
