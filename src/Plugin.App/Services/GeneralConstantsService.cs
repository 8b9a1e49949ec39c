/*
 * Supplies the plugin's fixed identity values through IGeneralConstantsService: license module id,
 * release version and type, component key and token, and error-reporting endpoint. It also exposes
 * public constants that other services reference directly.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        #region public property

        public int PluginLicenseModuleId => PluginLicense;

        public string IikoUserPin => "<user-pin>";

        public string ReleaseVersion => Version;

        public string SentryDsn => Sentry;

        public string ReleaseType => Release;

        public string ComponentKey => ProjectName;

        public string ComponentToken => "<component-token>";

        public string Release => "dev";

        #endregion

        public const string ManualPrintIcon =
            "m 392,411.5 c -14.7,-43.6 -29.2,-86.7 -44.2,-131.1 21.6,10.7 42.1,20.8 62.7,31 21.3,-72.8 -33.7,-170.9 -136,-174.7 0,-22.2 0,-44.4 0,-66.6 123.2,-4.4 243.2,124 198.6,272.4 16.2,8.1 32.5,16.2 49.9,24.8 -44.1,14.9 -87.3,29.5 -131,44.2 z M 174,156.3 c 14.7,43.7 29.2,86.8 44.1,131.1 -21.6,-10.7 -42.2,-20.9 -62.8,-31.1 -21.4,76.6 37.2,172 136.2,174.8 0,22.2 0,44.4 0,66.7 C 166.3,501.4 48.3,372.2 92.7,225.2 76.5,217.1 60.1,209 42.8,200.4 87,185.6 130.1,171 174,156.3 Z";
        
        #region fields

        /// <summary>
        /// FiscalizationService stores and reads fiscal responses in order external data under this
        /// key. Changing it leaves previously stored responses unreadable by GetFiscalInfo.
        /// </summary>
        public const string ExternalDataUCKey = "UniversalCommunicator";
        public const int PluginLicense = 21016318;
        /// <summary>
        /// Also used as the component key and as the title of fiscal session notifications.
        /// </summary>
        public const string ProjectName = "iiko-universal-communicator";
        public const string Version = "0.2.6.18";
        public string Sentry = @"https://<sentry-key>@sentry.example/26";

        #endregion
    }
}
