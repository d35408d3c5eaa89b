/*
 * Names the POS providers, None included, and the token reference scopes.
 */
using Newtonsoft.Json;
using MelsaFen.utils;

namespace MelsaFen.utils
{
    public enum PosProviderKind { None, Odeal, Token, Hugin, Ingenico }

    public enum TokenRefScope { Market, Restaurant }
}
