/*
 * Supplies a fixed catalog of four products defined in code, building a new list on every call so
 * callers can change entries without affecting later calls.
 */
using System;
using System.Collections.Generic;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services
{
    public sealed class ProductRegistryService
    {
        /// <summary>
        /// Market Pulse is marked installed at 0.9.0 against Version 1.0.0, so installing it takes
        /// the Updating state and records 0.9.0 as PreviousVersion; Signal Panel's versions match,
        /// so no PreviousVersion is recorded. None sets DownloadUrl, so ProductInstallService
        /// deploys its placeholder file for each.
        /// </summary>
        public List<ProductManifest> GetProducts()
        {
            return new List<ProductManifest>
            {
                new ProductManifest
                {
                    Id = "market-pulse",
                    Name = "Market Pulse",
                    Description = "Professional market scanner and momentum dashboard.",
                    Type = ProductType.AddOn,
                    Tier = ProductTier.Paid,
                    Version = "1.0.0",
                    InstalledVersion = "0.9.0",
                    IsInstalled = true
                },
                new ProductManifest
                {
                    Id = "signal-panel",
                    Name = "Signal Panel",
                    Description = "Execution and trade management interface.",
                    Type = ProductType.Strategy,
                    Tier = ProductTier.Paid,
                    Version = "1.0.0",
                    InstalledVersion = "1.0.0",
                    IsInstalled = true
                },
                new ProductManifest
                {
                    Id = "bar-timer",
                    Name = "Bar Timer",
                    Description = "Professional bar countdown indicator.",
                    Type = ProductType.Indicator,
                    Tier = ProductTier.Free,
                    Version = "1.0.0",
                    IsInstalled = false
                },
                new ProductManifest
                {
                    Id = "unirenko-advisor",
                    Name = "UniRenko Advisor",
                    Description = "HUD and analytics for UniRenko workflows.",
                    Type = ProductType.Indicator,
                    Tier = ProductTier.Free,
                    Version = "1.0.0",
                    IsInstalled = false
                }
            };
        }
    }
}
