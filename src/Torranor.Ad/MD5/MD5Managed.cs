namespace MD5
{
    // MD5 hash (Silverlight has no MD5 of its own)
    class MD5Managed
    {
        /// <summary>
        /// Returns the 16-byte MD5 digest of buffer. The caller turns it into hex.
        /// </summary>
        public byte[] ComputeHash(byte[] buffer)
        {
            return System.Security.Cryptography.MD5.HashData(buffer);
        }
    }
}
