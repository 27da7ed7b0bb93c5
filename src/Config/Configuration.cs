namespace Config
{
    using UnityEngine;

    /// <summary>
    /// Default configuration based. Helps to get and set values for the mod.
    /// </summary>
    public class Configuration
    {
        #region Keys

        /// <summary>
        /// The settings are public string properties so the loader can write and read them by
        /// reflection as name=value text. The typed getters below parse them.
        /// </summary>
        public string MapSynchronizationKey { get; set; } = KeyCode.F10.ToString();

        public string PrintResolutionKey { get; set; } = KeyCode.F11.ToString();

        public string ToggleModOnOffKey { get; set; } = KeyCode.F9.ToString();

        public string EnabledOnStartup { get; set; } = true.ToString();

        /// <summary>
        /// Each parsed value is cached on first use. A later change to the matching string property
        /// is not seen by its getter.
        /// </summary>
        private bool? EnabledOnStartupValue = null;
        private KeyCode? MapSynchronizationKeyValue = null;
        private KeyCode? PrintResolutionKeyValue = null;
        private KeyCode? ToggleModOnOffKeyValue = null;

        /// <summary>
        /// Parses the map sync key value.
        /// </summary>
        /// <returns></returns>
        public KeyCode GetMapSyncKey()
        {
            if (MapSynchronizationKeyValue.HasValue) return MapSynchronizationKeyValue.Value;

            //Parse and return from cache
            if (KeyCode.TryParse(MapSynchronizationKey, out KeyCode k))
            {
                MapSynchronizationKeyValue = k;
            }
            else
            {
                // Key names parse case-sensitively, so "f10" fails here and yields F10. A numeric
                // string parses even if it names no defined key.
                MapSynchronizationKeyValue = KeyCode.F10;
            }


            return MapSynchronizationKeyValue.Value;
        }

        /// <summary>
        /// Parses the print resolution data key input value and returns current one.
        /// </summary>
        /// <returns></returns>
        public KeyCode GetPrintResolutionKey()
        {
            if (PrintResolutionKeyValue.HasValue) return PrintResolutionKeyValue.Value;

            //Parse and return from cache
            if (KeyCode.TryParse(PrintResolutionKey, out KeyCode k))
            {
                PrintResolutionKeyValue = k;
            }
            else
            {
                PrintResolutionKeyValue = KeyCode.F11;
            }


            return PrintResolutionKeyValue.Value;
        }

        /// <summary>
        /// Parses the key value that turns mod on/off
        /// </summary>
        /// <returns></returns>
        public KeyCode GetToggleModOnOffKeyValue()
        {
            if (ToggleModOnOffKeyValue.HasValue) return ToggleModOnOffKeyValue.Value;

            //Parse and return from cache
            if (KeyCode.TryParse(ToggleModOnOffKey, out KeyCode k))
            {
                ToggleModOnOffKeyValue = k;
            }
            else
            {
                ToggleModOnOffKeyValue = KeyCode.F9;
            }


            return ToggleModOnOffKeyValue.Value;
        }

        /// <summary>
        /// Gets true if upon game start it will be automatically turned on.
        /// </summary>
        /// <returns></returns>
        public bool GetEnabledOnStartup()
        {
            if (EnabledOnStartupValue.HasValue) return EnabledOnStartupValue.Value;

            //Parse and return from cache
            if (bool.TryParse(EnabledOnStartup, out bool k))
            {
                EnabledOnStartupValue = k;
            }
            else
            {
                // bool.TryParse ignores case and surrounding whitespace, so "true" and " FALSE "
                // both work. Any other text enables the mod.
                EnabledOnStartupValue = true;
            }


            return EnabledOnStartupValue.Value;
        }
        #endregion Keys
    }
}
