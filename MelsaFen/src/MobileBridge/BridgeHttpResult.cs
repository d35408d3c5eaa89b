namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Köprü rotasının yanıtı: gateway'e "response" mesajı olarak dönen durum kodu ve JSON gövde.
    /// Hata metinleri istemcilerin okuduğu "error" alanında gider (DesktopClientApi, MobileGatewayHost).
    /// </summary>
    internal sealed class BridgeHttpResult
    {
        public int Status { get; private set; }
        public object Body { get; private set; }

        public static BridgeHttpResult Ok(object body)
        {
            return new BridgeHttpResult { Status = 200, Body = body ?? new { ok = true } };
        }

        public static BridgeHttpResult Text(int status, string text)
        {
            object body = status >= 400
                ? (object)new { ok = false, error = text ?? "" }
                : new { ok = true, message = text ?? "" };
            return new BridgeHttpResult { Status = status, Body = body };
        }
    }
}
