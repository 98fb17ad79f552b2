/*
 * Loads and saves ToolkitSettings as indented JSON in one file under the application-data folder.
 * A missing file or a file holding JSON null yields default settings, so developer mode starts
 * off.
 */
using System;
using System.IO;
using System.Text.Json;
using TorveVia.Toolkit.Models;

namespace TorveVia.Toolkit.Services;

/// <summary>
/// Keeps the toolkit's settings as JSON in %AppData%\TorveViaToolkit.
/// </summary>
public sealed class ToolkitSettingsService
{
    private readonly string settingsFilePath;

    public ToolkitSettingsService()
    {
        var settingsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorveViaToolkit");

        // Created here, so SaveSettings can write without checking that the folder exists.
        Directory.CreateDirectory(settingsFolder);
        settingsFilePath = Path.Combine(settingsFolder, "ToolkitSettings.json");
    }

    public ToolkitSettings LoadSettings()
    {
        if (!File.Exists(settingsFilePath))
        {
            return new ToolkitSettings();
        }

        var json = File.ReadAllText(settingsFilePath);

        // Malformed JSON is not caught here; JsonSerializer throws on it.
        return JsonSerializer.Deserialize<ToolkitSettings>(json) ?? new ToolkitSettings();
    }

    public void SaveSettings(ToolkitSettings settings)
    {
        var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
        {
            WriteIndented = true
        });

        // Overwrites the whole file with the current settings.
        File.WriteAllText(settingsFilePath, json);
    }
}
