/*
 * Loads an XML file over FTP by appending the given file name to a URL built from static user,
 * password and host fields; ServerHelper.LoadXml uses this as its last fallback.
 */
using System.Xml;
using MelsaFen.Props;

namespace MelsaFen.Business
{
    public class FTPHelper
    {
        public static string u = "ftpuser"; public static string p = "<FTP_PASSWORD>"; public static string dns = "updates.example";
        public static string urlDownDirec = "ftp://" + u + ":" + p + "@" + dns + "/";

        public static string urlXml = urlDownDirec;
        public XmlDocument LoadXml(string checkXMLName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(urlXml + checkXMLName);
            return xmlDoc;
        }

    }
}
