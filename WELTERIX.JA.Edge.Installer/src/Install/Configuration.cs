using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WELTERIX.JA.Common.Enums;

namespace WELTERIX.JA.Edge.Install.Definitions.Configuration
{
    public class InstallConfig
    {
        public const string SectionName = "InstallConfig";

        // Left out of install.json while unset, so it does not blank the endpoint that
        // appsettings.json gives.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ApiEndpoint { get; set; }
        public ApiClientConfig ApiClient { get; set; } = new ApiClientConfig();
        public List<InstallDetail> Installs { get; set; } = new List<InstallDetail>();
    }

    public class ApiClientConfig
    {
        public const string SectionName = "ApiClient";

        public SignInConfig SignIn { get; set; } = new SignInConfig();
    }

    public class SignInConfig
    {
        public Guid DcaInstanceID { get; set; }
        public string InstallKey { get; set; }
    }

    /// <summary>
    /// The shape of install.json: the install section at its top.
    /// </summary>
    public class InstallConfigWrapper
    {
        public InstallConfig InstallConfig { get; set; } = new InstallConfig();
    }

    public class InstallDetail
    {
        public ProductType_Values Product { get; set; }
        public string Folder { get; set; }
        public string ServiceName { get; set; }
        public string ServiceExe { get; set; }
        public string BuildRID { get; set; }

        public override string ToString() => $"{Product} ({ServiceName})";
    }
}

namespace WELTERIX.JA.Edge.Client.Configuration
{
    /// <summary>Default settings file of the Updater, written by install.</summary>
    public class UpdaterSettingsWrapper
    {
    }

    /// <summary>Default settings file of Edge, written by install.</summary>
    public class EdgeSettingsWrapper
    {
    }

    /// <summary>Default settings file of Edge UI, written by install.</summary>
    public class EdgeUiSettingsWrapper
    {
    }

    /// <summary>Default settings file of Edge Writer, written by install.</summary>
    public class EdgeWriterSettingsWrapper
    {
    }
}

namespace WELTERIX.JA.Edge.Api.DcaConfig.Definition
{
    /// <summary>Default config file, written by install.</summary>
    public class DcaConfiguration
    {
    }
}
