/*
 * Keeps one JSON record per installed product in a folder under the user's Documents folder, and a
 * product counts as installed exactly when its record file exists. Saving writes that file,
 * loading and the installed check look up the same path, removing deletes it, and listing reads
 * every .json file in the folder. Every lookup goes through GetInstalledRecordPath, so the file
 * name derived from the product id is the key all methods share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services;

/// <summary>
/// Local registry of software packages installed by the Toolkit.
///
/// This avoids the toolkit pretending it installed something
/// when it actually did not.
/// </summary>
public sealed class InstalledProductRegistryService
{
    private readonly string registryFolder;

    public InstalledProductRegistryService()
    {
        var documents =
            Environment.GetFolderPath(
                Environment.SpecialFolder.MyDocuments);

        registryFolder =
            Path.Combine(
                documents,
                "TorveViaToolkit",
                "InstalledProducts");

        // CreateDirectory does nothing when the folder already exists. Creating it here lets
        // GetInstalledProducts enumerate the folder on a first run without throwing.
        Directory.CreateDirectory(registryFolder);
    }

    public void SaveInstalledProduct(InstalledProductRecord record)
    {
        if (record == null)
        {
            throw new ArgumentNullException(nameof(record));
        }

        var json =
            JsonSerializer.Serialize(
                record,
                new JsonSerializerOptions
                {
                    WriteIndented = true
                });

        var path = GetInstalledRecordPath(record.ProductId);

        // WriteAllText replaces any earlier record with the same ProductId, so saving again
        // updates the entry rather than adding a second one.
        File.WriteAllText(path, json);
    }

    public InstalledProductRecord? LoadInstalledProduct(string productId)
    {
        var path = GetInstalledRecordPath(productId);

        if (!File.Exists(path))
        {
            // A missing record returns null rather than throwing, so callers can read null as "not
            // installed".
            return null;
        }

        var json = File.ReadAllText(path);

        return JsonSerializer.Deserialize<InstalledProductRecord>(json);
    }

    public bool IsProductInstalled(string productId)
    {
        return File.Exists(GetInstalledRecordPath(productId));
    }

    public void RemoveInstalledProduct(string productId)
    {
        var path = GetInstalledRecordPath(productId);

        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// The id is used unchanged as the file name, e.g. "bar-timer" maps to
    /// ...\TorveViaToolkit\InstalledProducts\bar-timer.json.
    /// </summary>
    private string GetInstalledRecordPath(string productId)
    {
        return Path.Combine(
            registryFolder,
            $"{productId}.json");
    }

    public List<InstalledProductRecord> GetInstalledProducts()
    {
        var records = new List<InstalledProductRecord>();

        var files = Directory.GetFiles(registryFolder, "*.json");

        foreach (var file in files)
        {
            var json = File.ReadAllText(file);

            var record =
                JsonSerializer.Deserialize<InstalledProductRecord>(json);

            // A file whose JSON is the literal null deserializes to null and is left out of the
            // list.
            if (record != null)
            {
                records.Add(record);
            }
        }

        return records;
    }
}
