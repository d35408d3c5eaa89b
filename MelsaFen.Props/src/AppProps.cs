/*
 * Compile-time constants: a test flag, a support phone number, a database name and a key string.
 */
namespace MelsaFen.Props
{
    public class AppProps
    {
        public const bool TEST = false;
        public const string SupportPhoneNo = "0212 555 01 23";

        public const string DBGarnerixName = "tboxdb";

        public const string key = "<RSA_PRIVATE_KEY>";
    }

    
}
