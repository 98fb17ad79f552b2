/*
 * Removes an installed product by deleting each file listed in its registry record and then
 * removing the record.
 */
using System.IO;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services
{
    public sealed class ProductUninstallService
    {
        private readonly InstalledProductRegistryService installedRegistry;
        private readonly ToolkitLogger logger;

        public ProductUninstallService()
        {
            installedRegistry = new InstalledProductRegistryService();
            logger = new ToolkitLogger();
        }

        /// <summary>
        /// Unknown ids return quietly and files already gone are skipped. If a delete throws, the
        /// exception escapes before RemoveInstalledProduct, so the record is kept. The version
        /// folder under Packages is left on disk.
        /// </summary>
        public void UninstallProduct(string productId)
        {
            var record = installedRegistry.LoadInstalledProduct(productId);
            if (record == null)
                return;

            foreach (var file in record.InstalledFiles)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                    logger.Info($"Deleted installed file -> {file}");
                }
            }

            installedRegistry.RemoveInstalledProduct(productId);
            logger.Info($"Uninstalled product -> {productId}");
        }
    }
}
