/*
 * Stores application settings as plain key=value text files, one per config name, under the user's
 * application-data folder in a VioLet Composer/config directory. Each call opens the file afresh:
 * the whole file is parsed into a flat list of alternating keys and values, then looked up or
 * changed in memory. For writes, the file is then truncated and rewritten in full, and no state is
 * kept between calls.
 */
using System;

namespace Wavelet_Tracker
{
    public class Preferences
    {
        public Preferences() { 
        }

        /// <summary>
        /// Passes create as false so checking does not create the file, although the folders are
        /// still created.
        /// </summary>
        public static bool configExists(String configName)
        {
            return System.IO.File.Exists(fileName(configName, false));
        }
        public static void createConfig(String configName)
        {
            System.IO.FileStream fStream = System.IO.File.Create(fileName(configName));
            fStream.Close();
        }

        /// <summary>
        /// Returns null when the key is absent. A missing file is first created empty by fileName.
        /// </summary>
        public static String getConfigString(String configName, String valueName)
        {
            System.IO.FileStream fStream = System.IO.File.OpenRead(fileName(configName));
            System.Collections.ArrayList vals = getConfigVals(fStream);
            fStream.Close();
            return getValueFromList(vals, valueName);
        }

        /// <summary>
        /// The file is read and closed, then reopened with FileMode.Create, which truncates it, and
        /// all pairs are written back.
        /// </summary>
        public static void setConfigString(String configName, String valueName, String configValue)
        {
            System.IO.FileStream fStream = System.IO.File.Open(fileName(configName), System.IO.FileMode.Open);
            System.Collections.ArrayList vals = getConfigVals(fStream);
            changeValueFromList(vals, valueName, configValue);
            fStream.Close();
            fStream = System.IO.File.Open(fileName(configName), System.IO.FileMode.Create);
            writeConfigVals(fStream, vals);
            fStream.Close();
        }
        /// <summary>
        /// Example: config "main" maps to &lt;ApplicationData&gt;/VioLet Composer/config/main.cfg.
        /// The folders are always created; the empty file is created only when create is true.
        /// </summary>
        private static String fileName(String configName, bool create = true) {
            String appFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            System.IO.Directory.CreateDirectory(appFolder + "/VioLet Composer");
            System.IO.Directory.CreateDirectory(appFolder + "/VioLet Composer/config");
            String path = appFolder + "/VioLet Composer/config/" + configName + ".cfg";
            if(create && !System.IO.File.Exists(path))
                System.IO.File.Create(path).Close();
            return path;
        }
        private static System.Collections.ArrayList getConfigVals(System.IO.FileStream f)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            f.Seek(0, System.IO.SeekOrigin.Begin);
            System.IO.StreamReader rdr = new System.IO.StreamReader(f);
            String allText = rdr.ReadToEnd();
            if (allText != null && allText.Length > 0)
            {
                String[] lines = allText.Split('\n');
                foreach (String line in lines)
                {
                    // Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c".
                    // Lines without '=' are dropped, and since lines split on '\n' alone, a
                    // trailing '\r' stays in the value.
                    String[] sides = line.Split(new Char[] {'='}, 2);
                    if (sides.Length == 2)
                    {
                        list.Add(sides[0]);
                        list.Add(sides[1]);
                    }
                }
            }
            return list;
        }
        private static void writeConfigVals(System.IO.FileStream f, System.Collections.ArrayList vals)
        {
            // Truncating first ensures no bytes from a longer previous file remain after the
            // rewrite.
            f.SetLength(0);
            System.IO.StreamWriter wrt = new System.IO.StreamWriter(f);
            Object[] list = vals.ToArray();
            for (int i = 0; i < list.Length; i+=2)
            {
                wrt.Write(list[i] + "=" + list[i + 1] + "\n");
            }
            wrt.Flush();
            f.Flush();
        }
        private static String getValueFromList(System.Collections.ArrayList list, String valueName)
        {
            Object[] vals = list.ToArray();
            for (int i = 0; i < vals.Length; i += 2)
            {
                // Keys sit at even positions and values at the following odd ones; the first
                // matching key wins.
                if (vals[i].Equals(valueName))
                    return (String)vals[i + 1];
            }
            return null;
        }
        private static void changeValueFromList(System.Collections.ArrayList list, String valueName,String configValue)
        {
            bool changed = false;
            Object[] vals = list.ToArray();
            // Every entry with the key has its value replaced, and RemoveAt plus Insert keep the
            // list length unchanged, so the snapshot's indices stay aligned. A key not found is
            // appended as a new pair.
            for (int i = 0; i < vals.Length; i += 2)
            {
                if (vals[i].Equals(valueName))
                {
                    list.RemoveAt(i + 1);
                    list.Insert(i + 1, configValue);
                    changed = true;
                }
            }
            if (!changed)
            {
                list.Add(valueName);
                list.Add(configValue);
            }
        }
    }
}
