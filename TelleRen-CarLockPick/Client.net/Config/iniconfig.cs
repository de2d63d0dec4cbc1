/*
 * Parses an INI-style settings file from a resource into a flat dictionary when the object is
 * built, then serves typed lookups that each take a fallback. Read walks the file line by line. It
 * tracks the most recent section header and stores each key=value pair under a lowercased
 * "[section]key" string. The Get methods rebuild that same string from their arguments and parse
 * the stored text. They return the fallback when the key is absent or its text does not parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CitizenFX.Core;
using static CitizenFX.Core.Native.API;

namespace Config.Reader
{
    public class iniconfig
    {

        /// <summary>
        /// Values keep their original case; only the "[section]key" string is lowercased. Repeated
        /// keys are kept under numbered suffixes, as Read shows.
        /// </summary>
        Dictionary<string, string> dict = new Dictionary<string, string>(); //[section][key]

        public iniconfig(string resourceName, string file)
        {
            Read(resourceName, file);
        }

        private void Read(string resourceName, string file)
        {
            // If the resource file cannot be loaded or is empty, the dictionary stays empty and
            // every getter returns its fallback.
            string loadedFile = LoadResourceFile(resourceName, file);
            // Pairs that appear before any header are stored with an empty section name, as
            // "[]key".
            string currentSection = "";
            if (loadedFile != null && loadedFile != "")
            {
                using (StringReader sr = new StringReader(loadedFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length == 0)
                            continue;

                        if (!String.IsNullOrEmpty(";") && line.StartsWith(";"))
                            continue;

                        // Text after the first ']' is ignored, so "[ Settings ] x" gives the
                        // section "Settings", which is lowercased later together with the key.
                        if (line.StartsWith("[") && line.Contains("]"))
                            currentSection = line.Substring(1, line.IndexOf(']') - 1).Trim();
                        else if (line.Contains("="))
                        {
                            // Only the first '=' splits the line, so "a = b=c" gives key "a" and
                            // value "b=c". Lines with neither a header nor an '=' are dropped.
                            string key = line.Substring(0, line.IndexOf('=')).Trim();
                            string value = line.Substring(line.IndexOf('=') + 1).Trim();
                            string sectionKey = $"[{currentSection}]{key}".ToLower();

                            // A repeated key is not overwritten. Because i is pre-incremented, the
                            // second occurrence is stored as "[s]k-2" and the third as "[s]k-3".
                            // The getters return only the first one unless the caller passes the
                            // suffixed key.
                            if (dict.ContainsKey(sectionKey))
                            {
                                int i = 1;
                                while (true)
                                {
                                    string currentKey = $"{ sectionKey }-{ (++i) }";
                                    if (!dict.ContainsKey(currentKey))
                                    {
                                        dict.Add(currentKey, value);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dict.Add(sectionKey, value);
                            }
                        }
                    }
                }
            }
        }

        public string GetStringValue(string section, string key, string fallBack)
        {
            // Lowercasing both parts matches how Read built the stored key, so lookups ignore
            // letter case.
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
                return dict["[" + section + "]" + key];

            return fallBack;
        }

        public double GetDoubleValue(string section, string key, double fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            double value;
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // This TryParse overload uses the current culture, so which decimal separator is
                // accepted depends on the client's locale.
                if (Double.TryParse(dict["[" + section + "]" + key], out value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }

        public float GetFloatValue(string section, string key, float fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            float value;
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (float.TryParse(dict["[" + section + "]" + key], out value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }


        public int GetIntValue(string section, string key, int fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            int value;
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // Text such as "1.5" fails to parse as an int and yields the fallback rather than
                // a rounded value.
                if (int.TryParse(dict["[" + section + "]" + key], out value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }

        public bool GetBoolValue(string section, string key, bool fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            bool value;
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                // bool.TryParse accepts only "true" or "false" in any letter case, so values such
                // as "1" or "yes" give the fallback.
                if (bool.TryParse(dict["[" + section + "]" + key], out value))
                {
                    return value;
                }
                else
                {
                    return fallBack;
                }
            }
            return fallBack;
        }

    }
}
