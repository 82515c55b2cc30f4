/*
 * Splits one delimited vendor file into four output files by tracking which START-OF-/END-OF-
 * section each line falls in. SplitTo2D reads lines in order and raises a flag when it sees a
 * section's start marker. getSectionStatus packs the three section flags plus the start-row and
 * end-row markers into a five-bit number. That number routes the line: field names to the meta
 * file, data rows to the data file, other file-section lines to the ndat file, and anything else
 * to the exep file. Section flags are cleared only after routing, so a marker row still counts as
 * inside its own section.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Service.Import;
using System.IO;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Text.RegularExpressions;


namespace TALLENEX.GalveVo.Service.Import.BPS
{
    public class GetData : BPS
    {

        public GetData(string vendorFileName, Dictionary<string, string> fileProperties)
            : base(vendorFileName, fileProperties)
        { }

        /// <summary>
        /// Takes a bloomberg raw file and splits it into data we can consume. 
        /// </summary>
        /// <param name="dataDelimiter">The delimiter in the file. Just add support for a , for now</param>
        public override List<BBSplitFileNames> SplitTo2D(char dataDelimiter)
        {

            // The list gets one BBSplitFileNames entry when the vendor file exists and stays empty
            // when it does not.
            List<BBSplitFileNames> splitFiles = new List<BBSplitFileNames>();
            bool sectionStartRow = false;
            bool sectionEndRow = false;
            FileInfo VendorFile = new FileInfo(VendorFileName);
            LoggingManager.Debug(string.Format("Starting to split file."));

                if (VendorFile.Exists)
                {
                    // Sets the read-only attribute on the vendor file itself before reading, and
                    // the attribute stays set on disk after the method returns.
                    VendorFile.IsReadOnly = true;

                    String workLine = String.Empty;
                    int rowStatus = 0;

                    Regex commentRow = new Regex(@"^#");
                    bool fileSectionON = false;
                    // Each pattern is anchored only at the line start, so a line with extra text
                    // after the marker still counts as that marker.
                    Regex fileSectionStart = new Regex(@"^START-OF-FILE");
                    Regex fileSectionEnd = new Regex(@"^END-OF-FILE");
                    bool fieldsSectionON = false;
                    Regex fieldsSectionStart = new Regex(@"^START-OF-FIELDS");
                    Regex fieldsSectionEnd = new Regex(@"^END-OF-FIELDS");
                    bool dataSectionON = false;
                    Regex dataSectionStart = new Regex(@"^START-OF-DATA");
                    Regex dataSectionEnd = new Regex(@"^END-OF-DATA");

                    BBSplitFileNames workingFiles = CreateFileNames();
                    splitFiles.Add(workingFiles);

                    // Each writer opens with append false, so any earlier output at the same path
                    // is overwritten.
                    StreamWriter dataFile = new StreamWriter(workingFiles.DataFileName, false);
                    StreamWriter metaFile = new StreamWriter(workingFiles.MetaFileName, false);
                    StreamWriter ndatFile = new StreamWriter(workingFiles.NDatFileName, false);
                    StreamWriter exepFile = new StreamWriter(workingFiles.ExepFileName, false);


                    // Three fixed column names come first, and case 24 appends the field names
                    // from the fields section after them.
                    metaFile.WriteLine("IDENTIFIER");
                    metaFile.WriteLine("RCODE");
                    metaFile.WriteLine("NFIELDS");

                    using (StreamReader sr = VendorFile.OpenText())
                    {
                        while ((workLine = sr.ReadLine()) != null)
                        {
                            // Trimming first lets indented markers and comment rows match the
                            // ^-anchored patterns. It also turns whitespace-only lines into empty
                            // ones, which are skipped below along with # lines.
                            workLine = workLine.Trim();
                            rowStatus = 0;
                            sectionStartRow = false;
                            sectionEndRow = false;

                            if (!string.IsNullOrEmpty(workLine)
                                && !commentRow.IsMatch(workLine))                    
                                {

                                    // Start flags are raised before the status is computed so the
                                    // marker row itself reports its section as active;
                                    // START-OF-FILE gives 16+2 = 18.
                                    if (fileSectionStart.IsMatch(workLine))
                                    {
                                        fileSectionON = true;
                                        sectionStartRow = true;
                                    }

                                    if (fieldsSectionStart.IsMatch(workLine))
                                    {
                                        fieldsSectionON = true;
                                        sectionStartRow = true;
                                    }

                                    if (dataSectionStart.IsMatch(workLine))
                                    {
                                        dataSectionON = true;
                                        sectionStartRow = true;
                                    }

                                    // End markers only flag the row here. The section flag stays
                                    // on until after routing, so END-OF-DATA yields 16+4+1 = 21
                                    // rather than 17.
                                    if (fileSectionEnd.IsMatch(workLine))
                                    {
                                        sectionEndRow = true;
                                    }

                                    if (fieldsSectionEnd.IsMatch(workLine))
                                    {
                                        sectionEndRow = true;
                                    }

                                    if (dataSectionEnd.IsMatch(workLine))
                                    {
                                        sectionEndRow = true;
                                    }

                                    // Bit weights are file 16, fields 8, data 4, start row 2, end
                                    // row 1. For example, a field-name line between
                                    // START-OF-FIELDS and END-OF-FIELDS gives 16+8 = 24.
                                    rowStatus = getSectionStatus(fileSectionON, fieldsSectionON, dataSectionON, sectionStartRow, sectionEndRow);

                                    switch(rowStatus)
                                    {
                                        // 16 is a line inside the file section but outside fields
                                        // and data, such as a header line before START-OF-FIELDS
                                        // or a line between END-OF-DATA and END-OF-FILE.
                                        case 16:
                                            ndatFile.WriteLine(workLine);
                                            break;
                                        case 24:
                                            metaFile.WriteLine(workLine);
                                            break;
                                        // 20 (16+4) is a data row. One trailing delimiter is
                                        // stripped, so "ID|0|2|a|b|" becomes "ID|0|2|a|b".
                                        case 20:
                                            workLine = workLine.Trim();
                                            if (workLine.EndsWith(dataDelimiter.ToString()))
                                                workLine = workLine.Substring(0, workLine.Length - 1);
                                            dataFile.WriteLine(workLine);
                                            break;
                                        // Marker rows are written nowhere: 18/17 are
                                        // START-OF-FILE/END-OF-FILE, 26/25 are
                                        // START-OF-FIELDS/END-OF-FIELDS, and 22/21 are
                                        // START-OF-DATA/END-OF-DATA.
                                        case 17:
                                        case 18:
                                        case 21:
                                        case 22:
                                        case 25:
                                        case 26:
                                            break;
                                        // Everything else goes to the exception file, including
                                        // any line before START-OF-FILE or after END-OF-FILE,
                                        // which has status 0.
                                        default:
                                            exepFile.WriteLine(workLine);
                                            break;
                                    }

                                    // Clearing happens after the switch so the closing row was
                                    // routed with its section still on.
                                    if (fileSectionEnd.IsMatch(workLine))
                                    {
                                        fileSectionON = false;
                                    }

                                    if (fieldsSectionEnd.IsMatch(workLine))
                                    {
                                        fieldsSectionON = false; 
                                    }

                                    if (dataSectionEnd.IsMatch(workLine))
                                    {
                                        dataSectionON = false;
                                    }
                                }
                        }

                        // Closing flushes each StreamWriter's buffer, so the output files are
                        // complete only after these calls.
                        dataFile.Close();
                        metaFile.Close();
                        ndatFile.Close();
                        exepFile.Close();

                        LoggingManager.Debug(string.Format("Finished splitting file."));
                    }
                }
                else
                {
                    // A missing vendor file is logged as a business error rather than thrown, and
                    // the empty list is returned.
                    LoggingManager.LogGalveVoBusinessError(string.Format("Error: Couldn't find the source file: {0}", VendorFileName));
                }


                return splitFiles;
            
        }


        /// <summary>
        /// Appends one '0' or '1' per flag, most significant first, and parses the five characters
        /// as base 2, giving a value from 0 to 31. For example, file on, data on and start row on
        /// gives "10110", which is 22.
        /// </summary>
        public int getSectionStatus(bool fileSectionActive,
                                    bool FieldsSectionActive,
                                    bool dataSectionActive,
                                    bool sectionStartRow,
                                    bool sectionEndRow)
        {
            string binary = string.Empty;
            int rowStatus = 0;

            if (fileSectionActive)
            {
                binary = binary + '1';
            }
            else
            {
                binary = binary + '0';
            }

            if (FieldsSectionActive)
            {
                binary = binary + '1';
            }
            else
            {
                binary = binary + '0';
            }

            if (dataSectionActive)
            {
                binary = binary + '1';
            }
            else
            {
                binary = binary + '0';
            }

            if (sectionStartRow)
            {
                binary = binary + '1';
            }
            else
            {
                binary = binary + '0';
            }


            if (sectionEndRow)
            {
                binary = binary + '1';
            }
            else
            {
                binary = binary + '0';
            }

            rowStatus = Convert.ToInt32(binary, 2);

            return rowStatus;
        }

    }

}
