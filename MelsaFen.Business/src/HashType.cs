/*
 * Names three hash algorithms, MD5, SHA1 and SHA512, as enum values.
 */
using System.Security.Cryptography;

namespace MelsaFen.Business
{
    public enum HashType
    {
        MD5,
        SHA1,
        SHA512
    }
}
