namespace AldaVex
{
    internal static class AppInfo
    {
        /// <summary>
        /// ToString(3) keeps major, minor and build, e.g. 1.4.2 from 1.4.2.0.
        /// </summary>
        public static readonly string Version = typeof(AppInfo).Assembly.GetName().Version.ToString(3);
        public const string UpdateCheckUrl = "https://colorpicker.example/app/atualizacoes";
    }
}
