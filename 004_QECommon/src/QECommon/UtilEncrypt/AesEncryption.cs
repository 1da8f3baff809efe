namespace QECommon
{
public static partial class UtilEncrypt
{
    /// <summary>
    /// Decryption of the protected cloud keys. The key material is not part of this build:
    /// every value stays protected, Decrypt reports failure and the callers take their own error path.
    /// </summary>
    public static class AesEncryption
    {
        public static bool Decrypt(string encrypted, out string value)
        {
            value = string.Empty;
            return false;
        }
    }
}
}
