namespace QEACCOUNT
{
    /// <summary>
    /// The server that the cloud addresses point at: the environment setting QE_CLOUD_SERVER (e.g. http://127.0.0.1:5180)
    /// replaces the scheme, host and port of each address; without it the addresses stay as written.
    /// </summary>
    public static class CloudServer
    {
        public const string SETTING = "QE_CLOUD_SERVER";

        public static string Url(string url)
        {
            string server = Environment.GetEnvironmentVariable(SETTING);
            if (string.IsNullOrWhiteSpace(server))
            {
                return url;
            }
            return server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        public static string[] Urls(string[] urls)
        {
            return Array.ConvertAll(urls, Url);
        }

        /// <summary>
        /// The crash dump upload address is a protected value of the remote config; with the setting given,
        /// the dump upload goes to the setting's server instead (its "/uploads/dump").
        /// </summary>
        public static bool DumpUploadUrl(out string url)
        {
            string server = Environment.GetEnvironmentVariable(SETTING);
            url = string.IsNullOrWhiteSpace(server) ? "" : server.TrimEnd('/') + "/uploads/dump";
            return url.Length != 0;
        }
    }
}
