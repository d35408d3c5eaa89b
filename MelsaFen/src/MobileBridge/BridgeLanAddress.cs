/*
 * Works out which IPv4 address other devices on the local network should use to reach this PC, and
 * classifies the host part of URLs. A manual address can be saved and locked in settings.
 * TryGetPreferredIPv4 uses that address when it is locked and otherwise takes the first candidate
 * from ListCandidateIPv4. The URL helpers all rely on HostOf to extract a lower-cased host, which
 * NormalizeForLocalHttpClient uses to swap a wildcard listen host for 127.0.0.1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MelsaFen.MobileBridge
{
    /// <summary>Ek kasa / mobil için yerel ağ (LAN) IPv4 adresi: otomatik tespit veya elle sabitlenmiş adres.</summary>
    internal static class BridgeLanAddress
    {
        /// <summary>
        /// Setting keys: the first holds the stored address, and the second holds "1" when that
        /// address is locked as the preferred one.
        /// </summary>
        public const string LanIpKey = "MOBILE_BRIDGE_LAN_IP";
        public const string LanIpLockedKey = "MOBILE_BRIDGE_LAN_IP_LOCKED";

        /// <summary>
        /// Pairs a candidate address with the Name of the adapter it was read from.
        /// </summary>
        public sealed class Candidate
        {
            public string Ip { get; set; }
            public string AdapterName { get; set; }
        }

        public static bool IsLoopbackHost(string url)
        {
            string host = HostOf(url);
            return host == "localhost" || host == "::1" || host.StartsWith("127.", StringComparison.Ordinal);
        }

        public static bool IsWildcardBindHost(string url)
        {
            string host = HostOf(url);
            return host == "0.0.0.0" || host == "+" || host == "*" || host == "::";
        }

        /// <summary>Dinleme öneki gibi joker host'lu adresleri yerel HTTP istemcisinin bağlanabileceği 127.0.0.1'e çevirir.</summary>
        public static string NormalizeForLocalHttpClient(string url)
        {
            string u = (url ?? "").Trim().TrimEnd('/');
            if (u.Length == 0) return CloudBridgeConfig.FixedLocalGatewayHttpBaseUrl;
            if (!IsWildcardBindHost(u)) return u;
            string host = HostOf(u);
            int i = u.IndexOf(host, StringComparison.Ordinal);
            return u.Substring(0, i) + "127.0.0.1" + u.Substring(i + host.Length);
        }

        public static bool IsLanIpLocked()
        {
            // Any database failure counts as unlocked.
            try { return new DBOperations().GetSetting(LanIpLockedKey) == "1"; }
            catch { return false; }
        }

        /// <summary>Boş IP kilidi ve kayıtlı adresi temizler; dolu IP kayda yazılır.</summary>
        public static void SetManualLanIp(string ip, bool locked)
        {
            ip = (ip ?? "").Trim();
            IPAddress parsed;
            // An empty value is allowed and clears the stored address; anything else must parse as
            // IPv4, so an IPv6 address also throws.
            if (ip.Length > 0 && (!IPAddress.TryParse(ip, out parsed) || parsed.AddressFamily != AddressFamily.InterNetwork))
                throw new ArgumentException("Geçerli bir IPv4 adresi girin (örn. 192.168.1.20).");
            var db = new DBOperations();
            db.UpdateSetting(LanIpKey, ip);
            // The lock is stored only together with a non-empty address.
            db.UpdateSetting(LanIpLockedKey, locked && ip.Length > 0 ? "1" : "0");
        }

        /// <summary>Kilitli elle girilmiş IP varsa o, yoksa ilk uygun ağ kartı adresi; bulunamazsa null.</summary>
        public static string TryGetPreferredIPv4()
        {
            try
            {
                if (IsLanIpLocked())
                {
                    string manual = (new DBOperations().GetSetting(LanIpKey) ?? "").Trim();
                    // The locked value is returned as stored, without being parsed; a locked but
                    // empty entry falls through to detection.
                    if (manual.Length > 0) return manual;
                }
            }
            catch { }
            return ListCandidateIPv4().Select(c => c.Ip).FirstOrDefault();
        }

        /// <summary>Çalışan, loopback/sanal olmayan kartların IPv4 adresleri; Ethernet ve Wi-Fi önce gelir, 169.254 atlanır.</summary>
        public static List<Candidate> ListCandidateIPv4()
        {
            var list = new List<Candidate>();
            try
            {
                var nics = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up
                                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                                  || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? 0 : 1);
                foreach (var nic in nics)
                    foreach (var ua in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ua.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                        string ip = ua.Address.ToString();
                        // Skips link-local 169.254.x.x and loopback addresses; IPv6 entries were
                        // already skipped by the check above.
                        if (ip.StartsWith("169.254.", StringComparison.Ordinal) || IPAddress.IsLoopback(ua.Address)) continue;
                        list.Add(new Candidate { Ip = ip, AdapterName = nic.Name });
                    }
            }
            catch { }
            // An exception ends the scan, and whatever was collected before it is returned.
            return list;
        }

        private static string HostOf(string url)
        {
            string u = (url ?? "").Trim();
            int scheme = u.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0) u = u.Substring(scheme + 3);
            int slash = u.IndexOf('/');
            if (slash >= 0) u = u.Substring(0, slash);
            if (u.StartsWith("[", StringComparison.Ordinal))
            {
                int end = u.IndexOf(']');
                return (end > 0 ? u.Substring(1, end - 1) : u.Trim('[')).ToLowerInvariant();
            }
            int colon = u.IndexOf(':');
            if (colon >= 0 && u.IndexOf(':', colon + 1) < 0) u = u.Substring(0, colon);
            return u.ToLowerInvariant();
        }
    }
}
