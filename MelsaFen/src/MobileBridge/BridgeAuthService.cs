/*
 * Verifies a login against the user table, keeps each successful login as a session in a
 * process-wide token map, and answers later requests by looking up the token their headers carry.
 * TryLogin gets the session from BuildSession, which fixes the role and copies the permission
 * flags into the session at login time. GetSession and Authorize read that shared map on every
 * protected route. Sessions expire twelve hours after login, and an expired one is dropped only
 * when its token is presented again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Data.utils;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Köprü oturumları: /login USER tablosuna (HashHelper.passToHash) bakar ve kullanıcı belirteci verir;
    /// korumalı rotalar "Authorization: Bearer &lt;belirteç&gt;" (veya X-User-Token) ile gelir.
    /// Kasiyer yetkileri ana ekranın kutucuk bayraklarıyla aynıdır (USER_DASH_FLAGS, yoksa CASHIER* ayarları).
    /// </summary>
    internal sealed class BridgeAuthService
    {
        /// <summary>
        /// Static and ordinal-keyed, so every instance shares one token table and tokens must match
        /// exactly; the concurrent dictionary lets request threads read and write it without extra
        /// locking.
        /// </summary>
        private static readonly ConcurrentDictionary<string, BridgeSession> Sessions =
            new ConcurrentDictionary<string, BridgeSession>(StringComparer.Ordinal);

        private static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(12);

        public BridgeHttpResult TryLogin(string username, string password)
        {
            if (!BridgeInputValidation.IsSafeUsername(username) || string.IsNullOrEmpty(password))
                return BridgeHttpResult.Text(400, "Kullanıcı adı ve şifre gerekli.");

            var db = new DBOperations();
            // The password is hashed before the lookup, so rows are matched on the hash; a null
            // result counts as no rows, deleted accounts are skipped, and the first remaining
            // match is used.
            USER user = (db.Login(username, HashHelper.passToHash(password)) ?? new List<USER>())
                .FirstOrDefault(u => !u.DELETED);
            if (user == null)
            {
                MobileBridgeTraceLog.Warn("auth", "Hatalı giriş: " + username);
                return BridgeHttpResult.Text(401, "Kullanıcı adı veya şifre hatalı.");
            }

            var session = BuildSession(db, user);
            var token = BridgeCrypto.CreateRandomToken();
            // Each login adds a new token, and earlier tokens of the same user stay valid until
            // they expire.
            Sessions[token] = session;
            MobileBridgeTraceLog.Info("auth", "Giriş: " + session.Username + " (" + session.Role + ")");
            return BridgeHttpResult.Ok(new
            {
                ok = true,
                token,
                userId = session.UserId,
                username = session.Username,
                expiresUtc = session.ExpiresUtc.ToString("o"),
                user = new
                {
                    id = session.UserId,
                    username = session.Username,
                    status = session.Role,
                    isAdmin = session.IsAdmin
                },
                permissions = new
                {
                    session.CanViewStock,
                    session.CanViewReports,
                    session.CanViewAccounts,
                    session.CanViewInvoices,
                    session.CanManageCategories,
                    session.CanManageUsers
                }
            });
        }

        /// <summary>Geçerli oturum yoksa null.</summary>
        public BridgeSession GetSession(Dictionary<string, string> headers)
        {
            // Cihaz belirteci (Authorization) ile kullanıcı belirteci (X-User-Token) birlikte gelebilir:
            // oturum tablosunda bulunan ilki geçerlidir.
            foreach (var token in ReadTokens(headers))
            {
                BridgeSession s;
                if (!Sessions.TryGetValue(token, out s)) continue;
                // An expired entry is removed, and the loop moves on to the next header token
                // instead of failing.
                if (s.ExpiresUtc > DateTime.UtcNow) return s;
                Sessions.TryRemove(token, out s);
            }
            return null;
        }

        /// <summary>İzin verilirse null; oturum yoksa 401, yetki yoksa 403.</summary>
        public BridgeHttpResult Authorize(Dictionary<string, string> headers, string permission)
        {
            var s = GetSession(headers);
            if (s == null) return BridgeHttpResult.Text(401, "Oturum gerekli veya süresi doldu. Tekrar giriş yapın.");
            if (!s.HasPermission(permission))
                return BridgeHttpResult.Text(403, "Bu işlem için yetkiniz yok.");
            return null;
        }

        private static BridgeSession BuildSession(DBOperations db, USER user)
        {
            // A blank STATUS becomes the cashier role; the admin test ignores case, so "admin" and
            // "ADMIN" both qualify.
            var role = string.IsNullOrWhiteSpace(user.STATUS) ? "Kasiyer" : user.STATUS.Trim();
            var s = new BridgeSession
            {
                UserId = user.ID,
                Username = (user.USERNAME ?? "").Trim(),
                Role = role,
                IsAdmin = string.Equals(role, "Admin", StringComparison.OrdinalIgnoreCase),
                ExpiresUtc = DateTime.UtcNow.Add(SessionLifetime)
            };
            // Admins return before any flag is read, so their Can* fields stay at whatever
            // BridgeSession starts them with.
            if (s.IsAdmin) return s;

            // Ana ekranla aynı kural: 10 haneli kullanıcı bayrakları (1 stok, 2 rapor, 3 cari, 5 fatura),
            // yoksa genel kasiyer ayarları; faturalar o durumda kasiyere kapalı.
            var flags = db.GetUserDashboardFlags(user.ID);
            // Example: flags "0110010000" turn stock and reports on (positions 1 and 2), accounts
            // off (3) and invoices on (5); a string shorter than ten characters falls back to the
            // settings.
            if (!string.IsNullOrEmpty(flags) && flags.Length >= 10)
            {
                s.CanViewStock = flags[1] == '1';
                s.CanViewReports = flags[2] == '1';
                s.CanViewAccounts = flags[3] == '1';
                s.CanViewInvoices = flags[5] == '1';
            }
            else
            {
                s.CanViewStock = db.GetSetting("CASHIERSTOCK") == "1";
                s.CanViewReports = db.GetSetting("CASHIERREPORT") == "1";
                s.CanViewAccounts = db.GetSetting("CASHIERONCREDIT") == "1";
            }
            // Must run before the next assignment, because category management follows the real
            // stock flag; moved below it, category management would be granted to every non-admin
            // session.
            s.CanManageCategories = s.CanViewStock;
            // Stok bayrağı yalnız kataloğu açar: stok rotaları satış ekranının da yoludur (barkod, hızlı satış),
            // ana kasada satış stok yetkisi istemez.
            s.CanViewStock = true;
            return s;
        }

        /// <summary>
        /// Only two headers yield tokens: an Authorization value that starts with "Bearer ", whose
        /// first seven characters are cut, and any X-User-Token value. For example, "Bearer  abc "
        /// yields "abc", while Authorization values without the prefix and empty tokens are
        /// skipped.
        /// </summary>
        private static IEnumerable<string> ReadTokens(Dictionary<string, string> headers)
        {
            if (headers == null) yield break;
            foreach (var kv in headers)
            {
                var v = (kv.Value ?? "").Trim();
                if (string.Equals(kv.Key, "Authorization", StringComparison.OrdinalIgnoreCase) &&
                    v.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                    v = v.Substring(7).Trim();
                else if (!string.Equals(kv.Key, "X-User-Token", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (v.Length > 0) yield return v;
            }
        }
    }
}
