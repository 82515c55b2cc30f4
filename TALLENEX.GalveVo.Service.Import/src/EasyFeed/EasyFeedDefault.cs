/*
 * Splits an easy-feed vendor file into data, meta, ndat and exep files under a fixed temp folder,
 * naming each after the vendor file. The meta file is filled from the "fields" header option,
 * split by the first character of "fieldseparator". The lines of the file are then routed by
 * getSectionStatus, which packs the header-section flag and per-line start and end markers into a
 * number from 0 to 7. Everything from a FIELDSEPARATOR= line through the next FIELDS= line goes to
 * ndat, and most other lines go to data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.EasyFeed
{
    public class EasyFeedDefault : EasyFeed
    {
        public EasyFeedDefault(string vendorFileName, Dictionary<string, string> fileHeaderOptions)
            : base(vendorFileName, fileHeaderOptions)
        {
            Console.WriteLine("MyType is: {0}", GetType().Name);
            Console.WriteLine("File: {0}", VendorFileName);
            Console.WriteLine();
        }

        /// <summary>
        /// Returns true after writing the four files, and false with a console message when the
        /// vendor file does not exist.
        /// </summary>
        public override bool SplitTo2D()
        {
            bool sectionStartRow = false;
            bool sectionEndRow = false;

            FileInfo VendorFile = new FileInfo(VendorFileName);

            if (VendorFile.Exists)
            {
                foreach (var KeyValuePair in FileHeaderOptions)
                {
                    Console.WriteLine("{0} = {1}", KeyValuePair.Key, KeyValuePair.Value);
                }

                string vendorFileName = VendorFile.Name;
                string workingTempDirectory = @"c:\temp\easyfeeddefault\";
                string workLine = null;


                int rowStatus = 0;
                Regex commentRow = new Regex(@"^#");
                bool fieldsSectionON = false;
                Regex fieldSeperator = new Regex(@"^FIELDSEPARATOR=");
                Regex fieldsSectionStart = new Regex(@"^FIELDS=");

                // CreateDirectory does nothing if the folder already exists, so repeat runs reuse
                // it. The writers open with append false and overwrite earlier output of the same
                // name.
                Directory.CreateDirectory(workingTempDirectory);

                StreamWriter dataFile = new StreamWriter(workingTempDirectory + vendorFileName + ".Data.txt", false);
                StreamWriter metaFile = new StreamWriter(workingTempDirectory + vendorFileName + ".Meta.txt", false);
                StreamWriter ndatFile = new StreamWriter(workingTempDirectory + vendorFileName + ".NDat.txt", false);
                StreamWriter exepFile = new StreamWriter(workingTempDirectory + vendorFileName + ".Exep.txt", false);

                char workingFieldSeperator;
                string fieldsToAdd;
                string[] tempFieldArray;

                //if our file header options contains these keys, then should be able to integrate columns. 
                if (FileHeaderOptions.ContainsKey("fieldseparator") && Char.TryParse(FileHeaderOptions["fieldseparator"].Substring(0, 1), out workingFieldSeperator) && FileHeaderOptions.ContainsKey("fields"))
                {
                    fieldsToAdd = FileHeaderOptions["fields"];
                    tempFieldArray = fieldsToAdd.Split(workingFieldSeperator);
                    foreach (var field in tempFieldArray)
                    {
                        metaFile.WriteLine(field);
                    }
                }


                using (StreamReader sr = VendorFile.OpenText())
                {
                    while ((workLine = sr.ReadLine()) != null)
                    {
                        workLine = workLine.Trim();
                        rowStatus = 0;
                        sectionStartRow = false;
                        sectionEndRow = false;

                        if (!string.IsNullOrEmpty(workLine)
                            && !commentRow.IsMatch(workLine))
                        {

                            // FIELDSEPARATOR= opens the header section and FIELDS= closes it; the
                            // two prefixes cannot both match one line.
                            if (fieldSeperator.IsMatch(workLine))
                            {
                                fieldsSectionON = true;
                                sectionStartRow = true;
                            }

                            if (fieldsSectionStart.IsMatch(workLine))
                            {
                                sectionEndRow = true;
                            }


                            // Weights are section active 4, start row 2, end row 1. The
                            // FIELDSEPARATOR= line gives 4+2 = 6, the lines after it give 4, and
                            // the FIELDS= line gives 4+1 = 5.
                            rowStatus = getSectionStatus(fieldsSectionON, sectionStartRow, sectionEndRow);

                            switch (rowStatus)
                            {
                                case 6:
                                case 5:
                                case 4:
                                    ndatFile.WriteLine(workLine);
                                    break;
                                // 0 covers every line outside the header section, both before
                                // FIELDSEPARATOR= and after FIELDS=, and these lines are written
                                // unchanged with no delimiter trimming.
                                case 0:
                                    dataFile.WriteLine(workLine);
                                    break;
                                // Only status 1 reaches here: a FIELDS= line when no header
                                // section is open.
                                default:
                                    exepFile.WriteLine(workLine);
                                    break;
                            }



                            // The section closes after routing, so the FIELDS= line itself was
                            // still counted inside it.
                            if (fieldsSectionStart.IsMatch(workLine))
                            {
                                fieldsSectionON = false;
                            }
                        }
                    }

                    dataFile.Close();
                    metaFile.Close();
                    ndatFile.Close();
                    exepFile.Close();

                    return true;
                }
            }
            Console.WriteLine("Can't locate file: {0}", VendorFileName);

            return false;
        }

        /// <summary>
        /// Builds a three-character '0'/'1' string, most significant first, and parses it as base
        /// 2; for example, "101" gives 5.
        /// </summary>
        public int getSectionStatus(bool FieldsSectionActive,
                                                bool sectionStartRow,
                                                bool sectionEndRow)
        {
            string returnVal = string.Empty;
            int rowStatus = 0;

            if (FieldsSectionActive)
            {
                returnVal = returnVal + '1';
            }
            else
            {
                returnVal = returnVal + '0';
            }

            if (sectionStartRow)
            {
                returnVal = returnVal + '1';
            }
            else
            {
                returnVal = returnVal + '0';
            }


            if (sectionEndRow)
            {
                returnVal = returnVal + '1';
            }
            else
            {
                returnVal = returnVal + '0';
            }

            rowStatus = Convert.ToInt32(returnVal, 2);

            return rowStatus;
        }
    }
}
