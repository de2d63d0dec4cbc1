/*
 * Parses an INI-style text file shipped inside a resource into a flat lookup, then serves typed
 * reads from it with a fallback supplied by the caller. The constructor reads and parses once, and
 * the getters only consult the dictionary. Section and key are lowercased both when stored and
 * when looked up, so case in names does not matter, but values keep their case.
 */
using CitizenFX.Core.Native;
using CitizenFX.Core;
using System;
using System.Collections.Generic;
using System.IO;
using static CitizenFX.Core.Native.API;

namespace Config.Reader
{
    public class iniconfig
    {
        /// <summary>
        /// Keys have the form "[section]key" in lower case, and values are trimmed of surrounding
        /// spaces.
        /// </summary>
        private Dictionary<string, string> dict = new Dictionary<string, string>();

        public iniconfig(string resourceName, string file)
        {
            Read(resourceName, file);
        }

        private void Read(string resourceName, string file)
        {
            // A null or empty result leaves dict empty, so every getter returns its fallback.
            var iniContent = Function.Call<string>(Hash.LOAD_RESOURCE_FILE, resourceName, file);

            if (iniContent != null && iniContent != "")
            {
                using (StringReader reader = new StringReader(iniContent))
                {
                    string line;
                    // Keys that appear before any section header are stored as "[]key".
                    string currentSection = "";

                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length == 0)
                        {
                            continue;
                        }
                        else if (!String.IsNullOrEmpty(";") && line.StartsWith(";"))
                        {
                            continue;
                        }

                        if (line.StartsWith("[") && line.Contains("]"))
                        {
                            // The section name is the text between "[" and the first "]", and
                            // anything after "]" is ignored; for example, "[ Licensing ] x" gives
                            // "Licensing", which is lowered below.
                            currentSection = line.Substring(1, line.IndexOf(']') - 1).Trim();
                        }
                        else if (line.Contains("="))
                        {
                            // The line is split at the first "=", so a value may itself contain
                            // "="; for example, "key1 = a=b" gives key "key1" and value "a=b".
                            var key = line.Substring(0, line.IndexOf('=')).Trim();
                            string value = line.Substring(line.IndexOf('=') + 1).Trim();
                            string dictKey = $"[{currentSection}]{key}".ToLower();
                            // Repeated keys are kept, not overwritten: the second gets the suffix
                            // "-2", the third "-3", and so on. Because i starts at 1 and is
                            // pre-incremented, "-1" is never used, and the getters only ever see
                            // the first value.
                            if (dict.ContainsKey(dictKey))
                            {
                                int i = 1;
                                for (; ; )
                                {
                                    string currentKey = $"{dictKey}-{++i}";
                                    if (!dict.ContainsKey(currentKey))
                                    {
                                        dict.Add(currentKey, value);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dict.Add(dictKey, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw value of the key's first occurrence, or fallBack if it is absent.
        /// </summary>
        public string GetStringValue(string section, string key, string fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
                return dict["[" + section + "]" + key];
            else return fallBack;
        }

        /// <summary>
        /// TryParse uses the current culture, so the decimal separator follows the server's locale.
        /// Unparsable text returns fallBack instead of throwing.
        /// </summary>
        public double GetDoubleValue(string section, string key, double fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
                if (double.TryParse(dict["[" + section + "]" + key], out double tryDouble))
                {
                    return tryDouble;
                }
                else
                {
                    return fallBack;
                }
            else return fallBack;
        }

        public float GetFloatValue(string section, string key, float fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
                if (float.TryParse(dict["[" + section + "]" + key], out float tryFloat))
                {
                    return tryFloat;
                }
                else
                {
                    return fallBack;
                }
            else return fallBack;
        }

        /// <summary>
        /// Text such as "2.5" or a value outside the int range fails to parse and yields fallBack.
        /// </summary>
        public int GetIntValue(string section, string key, int fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
                if (int.TryParse(dict["[" + section + "]" + key], out int tryInt))
                {
                    return tryInt;
                }
                else
                {
                    return fallBack;
                }
            else return fallBack;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any letter case, so values such as "1"
        /// or "yes" give fallBack.
        /// </summary>
        public bool GetBoolValue(string section, string key, bool fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
                if (bool.TryParse(dict["[" + section + "]" + key], out bool tryBool))
                {
                    return tryBool;
                }
                else
                {
                    return fallBack;
                }
            else return fallBack;
        }
    }
}
