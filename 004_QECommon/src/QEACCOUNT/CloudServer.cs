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
    }
}
