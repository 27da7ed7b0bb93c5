/*
 * Loads a Configuration from a settings file beside the executing assembly, or creates that file
 * from a fresh Configuration when it is missing. GetSettingsFromConfiguration turns each public
 * property into a "name=value" line for the new file. On later loads, each "name=value" line is
 * written back onto the property of that name by reflection, so property names double as setting
 * keys. Failures fall back to default values instead of throwing: a bad line is skipped, and any
 * other error returns a fresh Configuration.
 */
namespace Config
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Handles loading of the mod's configuration file.
    /// </summary>
    public class ConfigurationLoader
    {
        #region Configurations

        /// <summary>
        /// This method tries to load configuration from the mod's configuration file.
        /// If the file doesn`t exists, create one with default values.
        /// If there is any problem, return the default value set.
        /// </summary>
        /// <returns></returns>
        public static Configuration LoadConfiguration()
        {
            try
            {
                // The file is located relative to the directory of the loaded assembly, not the
                // process working directory.
                String dllLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                String configFile = "MapSyncMod.config";
                String filePath = Path.Combine(dllLocation, configFile);

                String createFileHeader1 = "# Use '#' to comment whole lines. Only use it at the start of the line.";
                String createFileHeader2 = "# Every line must be settings=value format.";
                String createFileHeader3 = "# Do not change the name of the settings, only the value after the '=' !";
                String createFileHeader4 = "# If you want to reset this configuration, delete this file and join a game. It will be automatically recreated.";
                String createFileHeader5 = "# You can find the possible values for key IDs in the Properties table here: https://docs.unity3d.com/ScriptReference/KeyCode.html";
                String createFileHeader6 = "# Use True/False values for logical types.";
                String createFileHeader7 = "# If the value item for the setting is faulted, the default will be used in the game.";

                // This object is both the fallback and the target of parsing: any property the
                // file does not mention keeps its initializer value.
                Configuration default_config = new Configuration();

                List<String> configLines;


                /**
                 * If there is no configuration file, the game creates one with default values
                 *
                 */
                if (!File.Exists(filePath))
                {
                    // A new file gets the header comments, two blank lines, then one line per
                    // property; the defaults are returned without reading the file back.
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        // Only public properties are emitted, so the private nullable cache fields
                        // never appear in the file.
                        configLines = GetSettingsFromConfiguration(default_config);

                        sw.WriteLine(createFileHeader1);
                        sw.WriteLine(createFileHeader2);
                        sw.WriteLine(createFileHeader3);
                        sw.WriteLine(createFileHeader4);
                        sw.WriteLine(createFileHeader5);
                        sw.WriteLine(createFileHeader6);
                        sw.WriteLine(createFileHeader7);
                        sw.WriteLine();
                        sw.WriteLine();

                        foreach (String line in configLines)
                        {
                            sw.WriteLine(line);
                        }

                    }

                    return default_config;
                }

                Type sourceType = typeof(Configuration);

                using (StreamReader sr = new StreamReader(filePath))
                {
                    while (!sr.EndOfStream)
                    {
                        String line = sr.ReadLine();
                        line = line.Trim();
                        // Lines are trimmed first, so indented '#' lines and whitespace-only lines
                        // are skipped as well.
                        if (line.StartsWith("#") || string.IsNullOrEmpty(line))
                        {
                            // Comment
                        }
                        else
                        {
                            try
                            {
                                // Splitting on every '=' means "A=B=C" keeps only "B"; a line with
                                // no '=' throws on index 1 and is silently skipped by the inner
                                // catch.
                                String[] line_data = line.Split('=');
                                String left = line_data[0].Trim();
                                String right = line_data[1].Trim();
                                // A lone lowercase letter such as "m" becomes "M", which is how
                                // letter names are written in the KeyCode enum.
                                if (right.Length == 1)
                                {
                                    if (Char.IsLower(right[0]))
                                    {
                                        right = Char.ToUpper(right[0]).ToString();
                                    }
                                }

                                // An unknown setting name makes GetProperty return null, so
                                // SetValue throws and only this line is ignored. Values are stored
                                // as raw strings; Configuration's getters parse them later and use
                                // their own defaults if parsing fails.
                                sourceType.GetProperty(left).SetValue(default_config, right);

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                if (default_config == null)
                    default_config = new Configuration();

                return default_config;
            }
            catch (Exception ex)
            {
                // An error outside the per-line handling, such as a directory that cannot be
                // written, is logged as two console error events before defaults are returned.
                new BepInEx.Logging.ConsoleLogListener().LogEvent(new object(), new BepInEx.Logging.LogEventArgs(ex.Message, BepInEx.Logging.LogLevel.Error, new BepInEx.Logging.ManualLogSource("MapSync Mod")));
                new BepInEx.Logging.ConsoleLogListener().LogEvent(new object(), new BepInEx.Logging.LogEventArgs("####DEFAULT CONFIGURATION WILL BE USED#####", BepInEx.Logging.LogLevel.Error, new BepInEx.Logging.ManualLogSource("MapSync Mod")));
                Configuration default_config = new Configuration();
                return default_config;
            }
        }

        /// <summary>
        /// Handles data transformation from configuration original object fields to configuration key-value pair format.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        private static List<String> GetSettingsFromConfiguration(Configuration configuration)
        {
            // Properties are read from the Configuration type itself, not from the runtime type of
            // the argument.
            Type sourceType = typeof(Configuration);

            List<String> setting_lines = new List<String>();

            // Reflection does not guarantee property order, so the order of lines in a newly
            // written file follows whatever order GetProperties returns.
            foreach (PropertyInfo property in sourceType.GetProperties())
            {
                // For example, the default MapSynchronizationKey holds KeyCode.F10.ToString(),
                // which is "F10", giving the line "MapSynchronizationKey=F10".
                setting_lines.Add(
                    String.Format(
                        "{0}={1}",
                        property.Name,
                        property.GetValue(configuration)
                    )
                );
            }
            return setting_lines;
        }

        #endregion Configurations
    }
}
