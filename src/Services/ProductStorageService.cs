/*
 * Persists a list of ProductManifest objects as indented JSON in InstalledProducts.json under the
 * app data TorveViaToolkit folder, which the constructor creates. SaveProducts replaces the whole
 * file each time and LoadProducts reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services
{
    public sealed class ProductStorageService
    {
        private readonly string storageFolder;
        private readonly string storageFilePath;

        public ProductStorageService()
        {
            storageFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TorveViaToolkit");

            storageFilePath = Path.Combine(storageFolder, "InstalledProducts.json");
            Directory.CreateDirectory(storageFolder);
        }

        public void SaveProducts(List<ProductManifest> products)
        {
            var json = JsonSerializer.Serialize(products, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            File.WriteAllText(storageFilePath, json);
        }

        /// <summary>
        /// Returns an empty list when the file is missing or holds JSON null; malformed JSON makes
        /// the deserializer throw.
        /// </summary>
        public List<ProductManifest> LoadProducts()
        {
            if (!File.Exists(storageFilePath))
                return new List<ProductManifest>();

            var json = File.ReadAllText(storageFilePath);
            return JsonSerializer.Deserialize<List<ProductManifest>>(json) ?? new List<ProductManifest>();
        }
    }
}
