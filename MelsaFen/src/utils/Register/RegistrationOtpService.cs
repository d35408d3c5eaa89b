using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MelsaFen.Business;
using MelsaFen.Data;
using MelsaFen.Model.Api.Response;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// SMS number verification for the registration wizard (owner and
    /// installer). Keeps a client-side resend cooldown, a per-number send cap
    /// and a wrong-attempt lockout, and probes the service once so the wizard
    /// can continue without verification when the service is not there.
    /// </summary>
    public static class RegistrationOtpService
    {
        /// <summary>Two codes to the same number must be at least this far apart.</summary>
        public const int ResendCooldownSeconds = 60;

        /// <summary>Hard cap on how many codes may go out to one number per wizard run.</summary>
        public const int MaxSendsPerNumber = 5;

        /// <summary>Wrong verification attempts allowed before that number locks out.</summary>
        public const int MaxWrongAttempts = 3;

        /// <summary>Endpoint used to probe whether the SMS verification service exists.</summary>
        private static string ProbeUrl => LicenseHelper.ServerUrl("OTP_SERVICE_BASEURL",
            "https://sms.otp-service.example/api/InventoryRegistration/ClientPhoneControl");

        private static bool? _serviceAvailable;

        /// <summary>
        /// True when the SMS verification service is DEFINITIVELY unreachable,
        /// so the wizard can offer registering without code verification.
        /// </summary>
        public static bool IsServiceUnavailable
        {
            get
            {
                lock (Gate)
                {
                    return _serviceAvailable == false;
                }
            }
        }

        /// <summary>
        /// Decides once whether the SMS verification service exists. When the
        /// probe cannot be made at all (no network etc.) the service counts as
        /// available and the result is not cached.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> ProbeServiceAsync()
        {
            // Bir kez karar ver — her SendCode'da prob atmasın.
            lock (Gate)
            {
                if (_serviceAvailable.HasValue)
                {
                    return _serviceAvailable.Value;
                }
            }

            bool available = true;
            try
            {
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                using (HttpClient client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                    using (StringContent content = new System.Net.Http.StringContent("{}", Encoding.UTF8, "application/json"))
                    using (HttpResponseMessage response = await client
                        .PostAsync(ProbeUrl, content)
                        .ConfigureAwait(false))
                    {
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false) ?? "";
                        int code = (int)response.StatusCode;
                        // SPA varsayılan sayfası ya da HTTP 404/405 = servis yok
                        bool spaFallback = body.IndexOf("SPA default page", StringComparison.OrdinalIgnoreCase) >= 0
                            || body.IndexOf("could not return the default page", StringComparison.OrdinalIgnoreCase) >= 0;
                        available = !spaFallback && code != 404 && code != 405;
                        Logger.Info("RegistrationOtp:Probe",
                            "HTTP " + code + " spaFallback=" + spaFallback + " -> servis " + (available ? "VAR" : "YOK"));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("RegistrationOtp:Probe",
                    "sinama yapilamadi: " + ex.Message);
                return true;
            }

            lock (Gate)
            {
                _serviceAvailable = available;
            }
            return available;
        }

        /// <summary>Settings key of the provisional record id.</summary>
        private const string ProvisionalIdSettingKey = "REGISTER_PROVISIONAL_ID";

        private static string _provisionalId;

        /// <summary>
        /// Provisional record id used until the server hands back a real one.
        /// It is generated once, stored in the settings table and reused on
        /// every later call; if the settings table cannot be used, an
        /// in-memory id is generated instead.
        /// </summary>
        public static string ProvisionalCompanyId
        {
            get
            {
                if (!string.IsNullOrEmpty(_provisionalId))
                {
                    return _provisionalId;
                }

                lock (Gate)
                {
                    if (!string.IsNullOrEmpty(_provisionalId))
                    {
                        return _provisionalId;
                    }

                    try
                    {
                        DBOperations db = new DBOperations();
                        string saved = db.GetSetting(ProvisionalIdSettingKey);
                        if (string.IsNullOrWhiteSpace(saved))
                        {
                            saved = "PROV-" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                            db.UpdateSetting(ProvisionalIdSettingKey, saved);
                            Logger.Info("RegistrationOtp", "Geçici kayıt kimliği üretildi: " + saved);
                        }
                        _provisionalId = saved.Trim();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("RegistrationOtp:ProvisionalId", ex.Message);
                        _provisionalId = "PROV-" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                    }

                    return _provisionalId;
                }
            }
        }

        /// <summary>What kind of party is asking for verification.</summary>
        public enum Target
        {
            /// <summary>Business owner.</summary>
            Owner,

            /// <summary>Installing person.</summary>
            Installer,
        }

        /// <summary>Outcome of a send or verify attempt, ready to show the operator.</summary>
        public sealed class OtpResult
        {
            public bool Success { get; internal set; }

            /// <summary>Short operator-readable Turkish message.</summary>
            public string Message { get; internal set; }

            /// <summary>The server's raw message.</summary>
            public string RawMessage { get; internal set; }

            /// <summary>True when the service could not be reached at all.</summary>
            public bool IsTransport { get; internal set; }

            /// <summary>True when the operator may continue without verification.</summary>
            public bool ServiceUnavailable { get; internal set; }
        }

        // ---- per number bookkeeping --------------------------------------

        private sealed class SendState
        {
            public DateTime LastSentUtc;
            public int SendCount;
            public int WrongAttempts;
        }

        private static readonly Dictionary<string, SendState> States =
            new Dictionary<string, SendState>(System.StringComparer.Ordinal);

        private static readonly object Gate = new object();

        private static string KeyOf(Target target, string phone10)
        {
            return (target == Target.Owner ? "O:" : "I:") + phone10;
        }

        private static SendState StateOf(Target target, string phone10)
        {
            string key = KeyOf(target, phone10);
            lock (Gate)
            {
                SendState state;
                if (!States.TryGetValue(key, out state))
                {
                    state = new SendState { LastSentUtc = DateTime.MinValue };
                    States[key] = state;
                }
                return state;
            }
        }

        /// <summary>Seconds the operator must still wait before resending; 0 = may send.</summary>
        public static int SecondsUntilResend(Target target, string phone10)
        {
            SendState state = StateOf(target, phone10);
            lock (Gate)
            {
                if (state.LastSentUtc == DateTime.MinValue)
                {
                    return 0;
                }
                double elapsed = (DateTime.UtcNow - state.LastSentUtc).TotalSeconds;
                int remaining = ResendCooldownSeconds - (int)Math.Floor(elapsed);
                return remaining > 0 ? remaining : 0;
            }
        }

        /// <summary>True while the client-side per-number send cap has not been reached.</summary>
        public static bool CanSend(Target target, string phone10)
        {
            SendState state = StateOf(target, phone10);
            lock (Gate)
            {
                return state.SendCount < MaxSendsPerNumber;
            }
        }

        /// <summary>True once the per-number wrong attempts are exhausted.</summary>
        public static bool IsLockedOut(Target target, string phone10)
        {
            SendState state = StateOf(target, phone10);
            lock (Gate)
            {
                return state.WrongAttempts >= MaxWrongAttempts;
            }
        }

        /// <summary>Remaining verification attempts for this number (UI hint).</summary>
        public static int RemainingAttempts(Target target, string phone10)
        {
            SendState state = StateOf(target, phone10);
            lock (Gate)
            {
                return Math.Max(0, MaxWrongAttempts - state.WrongAttempts);
            }
        }

        /// <summary>Forgets the bookkeeping for this number.</summary>
        public static void Reset(Target target, string phone10)
        {
            lock (Gate)
            {
                States.Remove(KeyOf(target, phone10));
            }
        }

        /// <summary>
        /// Sends a verification code to the given number.
        /// </summary>
        /// <param name="target">Owner or installer.</param>
        /// <param name="companyId">Record id sent with the request.</param>
        /// <param name="fullName">Contact name — sent by the owner request.</param>
        /// <param name="phone10">10-digit number without the leading 0.</param>
        public static async Task<OtpResult> SendCodeAsync(Target target, string companyId, string fullName, string phone10)
        {
            string phone = TurkishGsmInput.NormalizeTo10Digits(phone10);
            if (!PhoneDisplayFormat.IsValidMobile(phone))
            {
                return Fail("Numara 10 haneli ve 5 ile başlayan bir cep telefonu olmalı.", false);
            }

            int wait = SecondsUntilResend(target, phone);
            if (wait > 0)
            {
                return Fail("Yeni kod için " + wait + " saniye bekleyin.", false);
            }
            if (!CanSend(target, phone))
            {
                return Fail("Bu numaraya çok fazla kod gönderildi. Numarayı kontrol edin veya destek ekibiyle görüşün.", false);
            }

            try
            {
                CompanyOwnerModel model = await Task.Run(() =>
                {
                    if (target == Target.Owner)
                    {
                        SendCompanyOwnerModel request = new SendCompanyOwnerModel
                        {
                            COMPANYID = companyId,
                            FULLNAME = (fullName ?? "").Trim(),
                            PHONE = PhoneDisplayFormat.ToInternational(phone),
                            LANGUAGE = "tr",
                        };
                        return LicenseHelper.SendCompanyOwner(request);
                    }

                    SendInstallerModel installer = new SendInstallerModel
                    {
                        COMPANYID = companyId,
                        PHONE = PhoneDisplayFormat.ToInternational(phone),
                        LANGUAGE = "tr",
                    };
                    return LicenseHelper.SendInstallerPerson(installer);
                }).ConfigureAwait(true);

                string raw = model?.message ?? "";
                bool success = model != null && model.is_success && !LooksLikeFailureMessage(raw);
                Logger.Info("RegistrationOtp:Send", target + " phone=" + Mask(phone) + " ok=" + success + " msg=" + Truncate(raw, 160));

                if (success)
                {
                    SendState state = StateOf(target, phone);
                    lock (Gate)
                    {
                        state.LastSentUtc = DateTime.UtcNow;
                        state.SendCount++;
                        state.WrongAttempts = 0;
                    }
                    return new OtpResult
                    {
                        Success = true,
                        Message = "Doğrulama kodu " + PhoneDisplayFormat.Format(phone) + " numarasına gönderildi.",
                        RawMessage = raw,
                    };
                }

                // Gönderim reddedildi: servis hiç yoksa operatör doğrulamasız
                // devam edebilir, varsa sunucunun mesajı gösterilir.
                if (!await ProbeServiceAsync().ConfigureAwait(true))
                {
                    return new OtpResult
                    {
                        Success = false,
                        ServiceUnavailable = true,
                        Message = "SMS doğrulama servisi şu anda yayında değil. Kaydınıza doğrulama olmadan devam edebilirsiniz; operasyon ekibi ek kontrol yapacak.",
                        RawMessage = raw,
                    };
                }

                return Fail(string.IsNullOrWhiteSpace(raw) ? "Kod gönderilemedi. Numarayı kontrol edip tekrar deneyin." : raw, false);
            }
            catch (Exception ex)
            {
                Logger.Error("RegistrationOtp:Send", ex.Message);
                if (!await ProbeServiceAsync().ConfigureAwait(true))
                {
                    return new OtpResult
                    {
                        Success = false,
                        ServiceUnavailable = true,
                        Message = "SMS doğrulama servisi şu anda yayında değil. Kaydınıza doğrulama olmadan devam edebilirsiniz; operasyon ekibi ek kontrol yapacak.",
                        RawMessage = ex.Message,
                    };
                }
                return Fail("SMS servisine ulaşılamadı. İnternet bağlantınızı kontrol edip tekrar deneyin.", true);
            }
        }

        /// <summary>
        /// Verifies the code the operator typed. Every rejected code counts as
        /// a wrong attempt for this number.
        /// </summary>
        public static async Task<OtpResult> VerifyCodeAsync(Target target, string companyId, string fullName, string phone10, string code)
        {
            string phone = TurkishGsmInput.NormalizeTo10Digits(phone10);
            string digits = TurkishIdentityValidator.OnlyDigits(code);
            if (IsLockedOut(target, phone))
            {
                return Fail("Çok fazla yanlış deneme yaptınız. Yeni kod isteyin.", false);
            }
            if (digits.Length == 0)
            {
                return Fail("Doğrulama kodunu girin.", false);
            }

            try
            {
                CompanyOwnerModel model = await Task.Run(() =>
                {
                    if (target == Target.Owner)
                    {
                        CheckForgotPasswordModel request = new CheckForgotPasswordModel
                        {
                            COMPANYID = companyId,
                            FULLNAME = (fullName ?? "").Trim(),
                            PHONE = PhoneDisplayFormat.ToInternational(phone),
                            CODE = digits,
                            LANGUAGE = "tr",
                        };
                        return LicenseHelper.CheckOwnerCodeControl(request);
                    }

                    CheckInstallerControlModel installer = new CheckInstallerControlModel
                    {
                        COMPANYID = companyId,
                        PHONE = PhoneDisplayFormat.ToInternational(phone),
                        CODE = digits,
                        LANGUAGE = "tr",
                    };
                    return LicenseHelper.CheckInstallerCodeControl(installer);
                }).ConfigureAwait(true);

                string raw = model?.message ?? "";
                bool success = model != null && model.is_success && !LooksLikeFailureMessage(raw);
                Logger.Info("RegistrationOtp:Verify", target + " phone=" + Mask(phone) + " ok=" + success + " msg=" + Truncate(raw, 160));

                if (success)
                {
                    return new OtpResult { Success = true, Message = "Numara doğrulandı.", RawMessage = raw };
                }

                SendState state = StateOf(target, phone);
                int remaining;
                lock (Gate)
                {
                    state.WrongAttempts++;
                    remaining = Math.Max(0, MaxWrongAttempts - state.WrongAttempts);
                }
                return Fail(remaining > 0
                    ? "Kod doğrulanamadı. Kalan deneme: " + remaining + "."
                    : "Kod doğrulanamadı. Yeni kod isteyin.", false);
            }
            catch (Exception ex)
            {
                Logger.Error("RegistrationOtp:Verify", ex.Message);
                return Fail("SMS servisine ulaşılamadı. İnternet bağlantınızı kontrol edip tekrar deneyin.", true);
            }
        }

        /// <summary>
        /// True when the server's message contains a typical failure word, even
        /// though the response reported success.
        /// </summary>
        private static bool LooksLikeFailureMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return false;
            }

            string folded = TurkishAddressData.NormalizeKey(message);
            string[] hints =
            {
                "hatali", "yanlis", "gecersiz", "bulunamadi", "basarisiz",
                "suresi dolmus", "expired", "invalid", "not found", "failed",
                "error", "limit",
            };
            for (int i = 0; i < hints.Length; i++)
            {
                if (folded.IndexOf(hints[i], StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static OtpResult Fail(string message, bool transport)
        {
            return new OtpResult { Success = false, Message = message, IsTransport = transport, RawMessage = "" };
        }

        private static string Mask(string phone10)
        {
            if (string.IsNullOrEmpty(phone10) || phone10.Length < 10)
            {
                return "<gecersiz>";
            }
            return phone10.Substring(0, 3) + "***" + phone10.Substring(8);
        }

        private static string Truncate(string s, int max)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            return s.Length <= max ? s : s.Substring(0, max) + "...";
        }
    }
}
