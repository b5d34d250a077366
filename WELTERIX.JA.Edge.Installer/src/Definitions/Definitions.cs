/*
 * Declares the installer's top-level contracts: install and uninstall services that take the
 * parsed verb options and return an int, a product list provider, and a machine-description
 * marker, plus the shared product enum and a logging constant.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELTERIX.JA.Common.Enums;
using WELTERIX.JA.Edge.Installer.Definitions.Options;

namespace WELTERIX.JA.Edge.Installer.Definitions
{
    public interface IInstallService
    {
        Task<int> Install(InstallOptions installOptions, CancellationToken ct);
    }

    public interface IUninstallService
    {
        Task<int> Uninstall(UninstallOptions options, CancellationToken ct);
    }

    public interface IProductListProvider
    {
        List<ProductType_Values> Products { get; }
    }

    /// <summary>
    /// Describes the machine; the installer logs it through ToString.
    /// </summary>
    public interface ISystemInfoService
    {
    }
}

namespace WELTERIX.JA.Common.Enums
{
    /// <summary>
    /// ToString turns each value into a product folder name and part of a service name, so renaming
    /// a value moves both.
    /// </summary>
    public enum ProductType_Values
    {
        Updater,
        Edge,
        EdgeUi,
        EdgeWriter,
    }
}

namespace WELTERIX.JA.Edge.Logging
{
    public static class Constants
    {
        public const string LINE_STARS = "********************************************************************************";
    }
}
