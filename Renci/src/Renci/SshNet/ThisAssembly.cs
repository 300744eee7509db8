/*
 * Exposes the package version as a compile-time string constant.
 */
namespace Renci.SshNet
{
    internal static class ThisAssembly
    {
        /// <summary>
        /// As a const, the value is compiled into every referencing site.
        /// </summary>
        public const string NuGetPackageVersion = "2025.0.0";
    }
}
