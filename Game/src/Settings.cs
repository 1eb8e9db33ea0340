/*
 * Keeps the display settings (fullscreen flag and resolution) in the static s_CurrentSettings and
 * moves them to and from a "Settings.sav" XML file in the "Miasma" storage container. Load and
 * Save each first ask for a storage device through GuideWrapper, and return false without touching
 * any file if no connected device is chosen. Load replaces s_CurrentSettings only after a
 * successful deserialisation; otherwise the constructor defaults (1280x720, windowed) stay in use.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

public class Settings
{
    public bool m_Fullscreen;
    public int m_HorizontalResolution;
    public int m_VerticalResolution;

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor; fields absent from the file keep
    /// these defaults.
    /// </summary>
    public Settings()
    {
        m_Fullscreen           = false;
        m_HorizontalResolution = 1280;
        m_VerticalResolution   = 720;
    }

    public static bool Load()
    {
        var result = GuideWrapper.BeginShowStorageDeviceSelector();
        StorageDevice storage_device = GuideWrapper.EndShowStorageDeviceSelector(result);

        bool loaded = false;
        if (storage_device != null && storage_device.IsConnected == true)
        {
            // Open up storage container for "Miasma" folder
            StorageContainer storage = storage_device.OpenContainer("Miasma");

            string file_path = Path.Combine(storage.Path, "Settings.sav");
            // A missing file is not an error: Load returns false and the current settings stay as
            // they were.
            if (File.Exists(file_path))
            {
                FileStream file_stream = File.OpenRead(file_path);

                XmlSerializer serialiser = new XmlSerializer(typeof(Settings));
                try
                {
                    var settings = serialiser.Deserialize(file_stream) as Settings;
                    s_CurrentSettings = settings;
                    loaded = true;
                }
                catch
                {
                    // Whoops, nevermind, start a brand new PLAYER
                    Console.WriteLine("Failed to open settings, creating new profile...");
                }
                file_stream.Close();
            }

            // Dispose of our storage
            storage.Dispose();
        }

        return loaded;
    }

    public static bool Save()
    {
        var result = GuideWrapper.BeginShowStorageDeviceSelector();
        StorageDevice storage_device = GuideWrapper.EndShowStorageDeviceSelector(result);

        bool saved = false;
        if (storage_device != null && storage_device.IsConnected == true)
        {
            // Open up storage container for "Miasma" folder
            StorageContainer storage = storage_device.OpenContainer("Miasma");

            string file_path = Path.Combine(storage.Path, "Settings.sav");

            // FileMode.Create truncates any existing file, so it is wholly replaced by
            // s_CurrentSettings.
            FileStream file_stream = File.Open(file_path, FileMode.Create);
            XmlSerializer serialiser = new XmlSerializer(typeof(Settings));
            serialiser.Serialize(file_stream, s_CurrentSettings);

            saved = true;

            file_stream.Close();

            // Dispose of our storage
            storage.Dispose();
        }

        return saved;
    }

    /// <summary>
    /// Load assigns a new instance here, so code holding the old reference does not see loaded
    /// values.
    /// </summary>
    public static Settings s_CurrentSettings = new Settings();
}
