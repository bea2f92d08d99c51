namespace Garvanor.AutoUpdate
{
    /// <summary>
    /// Stand-in for the Authenticode signature check of a downloaded installer (Windows'
    /// WinVerifyTrust and the signer that the caller names in encoded form). Neither the Windows
    /// trust provider nor a readable signer is here, so this check trusts no file: the updater
    /// then logs a signature mismatch and installs nothing.
    /// </summary>
    public static class AuthenticodeTools
    {
        public static bool IsTrusted(string fileName, string signer, bool checkRevocation)
        {
            return false;
        }
    }
}
