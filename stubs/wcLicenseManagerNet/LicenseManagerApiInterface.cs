// Stand-in of the licence server client stigzler.support.wcLicenseManagerNet: there is no licence server here, so every request is refused.
using System;
using System.Collections.Generic;

namespace stigzler.support.wcLicenseManagerNet
{
    /// <summary>
    /// Each licence request returns an outcome with APIReturnedSuccess false, an empty licence list
    /// and an exception naming the server address and the request type.
    /// </summary>
    public enum LicenseRequestType { Add, Activate, Deactivate, Download, Heartbeat }
    public enum LicenseStatus { Inactive, Active, PendingActivation, Expired, Disabled }

    public class License
    {
        public string LicenseKey { get; set; }
        public LicenseStatus Status { get; set; }
        public int? TimesActivated { get; set; }
        public int? TimesActivatedMax { get; set; }
        public int? ValidFor { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? ExpiresAt { get; set; }
    }

    public class LicenseRequestOutcome
    {
        public bool APIReturnedSuccess { get; internal set; }
        public Exception WebClientException { get; internal set; }
        public List<License> Licences { get; } = new List<License>();
    }

    public class LicenseManagerApiInterface
    {
        readonly string serverUrl;

        public LicenseManagerApiInterface(string serverUrl, string consumerKey, string consumerSecret)
        {
            this.serverUrl = serverUrl;
        }

        /// <summary>Always refuses: no success, no licence, and the reason in WebClientException.</summary>
        public LicenseRequestOutcome LicenseRequest(LicenseRequestType requestType, string licenseKey, License license, object extra) =>
            new LicenseRequestOutcome { WebClientException = new Exception($"Сервер лицензий {serverUrl} отказал в запросе {requestType}.") };
    }
}
