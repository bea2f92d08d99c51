using Qualara.Exceptions;

namespace NorveRel.Licensing
{
    /// <summary>
    /// Stand-in for the cipher of the licence text that the licensing tables hold. The cipher is
    /// not had here, so no licence text is ever decrypted: every call refuses, and the licence
    /// check stays in force.
    /// </summary>
    internal static class Encryptor
    {
        public static string DecryptString(string encryptedText, string password)
        {
            throw new QualaraException("The licence text cannot be decrypted here.");
        }
    }
}
