/*
 * Reads each listed file as lines of name=value settings, then gives the file path and those
 * settings to a new EasyFeedDefault and calls its SplitTo2D, one file at a time in list order.
 * Settings are read fresh for every file and not carried over to the next one.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using System.IO;

namespace TALLENEX.GalveVo.Service.Import.EasyFeed
{
    public class EasyFeedTools
    {
        /// <summary>
        /// Each file in the list is scanned for its settings and split in turn.
        /// </summary>
        public void ImportEasyFeedFiles(List<string> easyFeedFiles)
        {
            Dictionary<string, string> settings;
            EasyFeedDefault easyFeedHandler;

            foreach (string filePath in easyFeedFiles)
            {

                settings = ScanEasyFeedFileForVariables(filePath);

                easyFeedHandler = new EasyFeedDefault(filePath, settings);
                easyFeedHandler.SplitTo2D();
            }
        }

        public Dictionary<string, string> ScanEasyFeedFileForVariables(string sourceFile)
        {
            FileInfo fileInfo = new FileInfo(sourceFile);
            Dictionary<string, string> settings = new Dictionary<string, string>();
            int indexPos = 0;
            if (fileInfo != null)
            {
                
                using (StreamReader sr = fileInfo.OpenText())
                {
                    String s = "";
                    while ((s = sr.ReadLine()) != null)
                    {

                        // Lines with no '=' or that start with '=' are skipped. The key is the
                        // text before the first '=', so "Sep=a=b" gives key "sep" and value "a=b".
                        if (s.IndexOf("=") > 0)
                        {
                            indexPos = s.IndexOf("=");
                            // An '=' at position 40 or later is not read as a setting.
                            // Dictionary.Add throws if a key appears twice, and keys are compared
                            // after lowercasing.
                            if (indexPos < 40)
                            {
                                settings.Add((s.Substring(0, indexPos)).ToLower(), (s.Substring(indexPos + 1, s.Length - (indexPos + 1))).ToLower());
                            }
                        }
                    }
                }
                return settings;

            }
            Console.WriteLine("!!! Couldn't find the source file: {0}", sourceFile);
            return null;
        }
    }
}
