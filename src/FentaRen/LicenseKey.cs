namespace FentaRen
{
    /// <summary>
    /// The runtime licence key that IClassFactory2.CreateInstanceLic receives, shared by
    /// MediaReveal, BatchEncoder and HDX4MediaConverter.MediaConverter.
    /// </summary>
    internal static class LicenseKey
    {
        /// <summary>
        /// The final key interleaves the seed with the key from RequestLicKey, one character
        /// each, reusing the licence key from its start when it runs out. For example, seed "abc"
        /// with licence key "XY" gives "aXbYcX". The result is always twice the seed length. An
        /// empty licence key makes Substring throw.
        /// </summary>
        internal static string Build(string sSeed, string sLicKey)
        {
            int i = sSeed.Length;
            int j = sLicKey.Length;
            string sKey = "";
            int iCount = 0;
            for (int k = 0; k < i; k++)
            {
                sKey += sSeed.Substring(k, 1);
                if (iCount >= j)
                    iCount = 0;

                sKey += sLicKey.Substring(iCount, 1);
                iCount++;
            }
            return sKey;
        }
    }
}
