// Runs the backup/update stand-ins on their own: BackupServers.StandIns.exe [folder] [s3 port] [api port].
// The program is pointed at them with the SETTINGS rows printed at start.
using System;
using System.IO;

namespace BackupServers.StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "BackupServers");
            using (var s3 = new S3BucketStandIn(Path.Combine(root, "s3"), args.Length > 1 ? int.Parse(args[1]) : 8481))
            using (var api = new BackupApiStandIn(Path.Combine(root, "api"), args.Length > 2 ? int.Parse(args[2]) : 8482))
            using (var services = new ServiceApiStandIn())
            {
                Console.WriteLine("SETTINGS BACKUP_S3_URL=" + s3.BaseUrl + "  (bucket folders under " + s3.Root + ")");
                Console.WriteLine("SETTINGS BACKUP_API_URL=" + api.BaseUrl + "  BACKUP_LOG_URL=" + api.BaseUrl);
                Console.WriteLine("SETTINGS SURVEY_BASEURL=" + services.BaseUrl + "  PRCUSTOMERPOOL_BASEURL=" + services.BaseUrl + "  ODEAL_LEAD_BASEURL=" + services.BaseUrl + "/api/OdealLead");
                Console.WriteLine("Enter: stop.");
                Console.ReadLine();
            }
        }
    }
}
