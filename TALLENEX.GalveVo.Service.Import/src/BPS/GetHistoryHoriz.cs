/*
 * Splits one delimited history file into data, meta, ndat and exep files by tracking
 * START-OF-/END-OF- sections line by line. SplitTo2D keeps three section flags and marks whether
 * the current line is a start or end marker. getSectionStatus packs those five booleans into a
 * number that picks the output file. The four writers are closed in a finally block, so they close
 * even when reading throws. The meta file opens with four fixed column names, DATE among them,
 * before the field names taken from the file.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Service.Import;
using System.IO;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Text.RegularExpressions;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    public class GetHistoryHoriz : BPS
    {
        public GetHistoryHoriz(string vendorFileName, Dictionary<string, string> fileProperties)
            : base(vendorFileName, fileProperties)
        { }

        /// <summary>
        /// Takes a bloomberg raw file and splits it into data we can consume. 
        ///     Used for the Get History HistHoriz format
        /// </summary>
        /// <param name="dataDelimiter">The delimiter in the file.</param>
        public override List<BBSplitFileNames> SplitTo2D(char dataDelimiter)
        {
            // The list gets one BBSplitFileNames entry only when the vendor file exists; a missing
            // file yields an empty list and a logged business error.
            List<BBSplitFileNames> splitFiles = new List<BBSplitFileNames>();
            bool sectionStartRow = false;
            bool sectionEndRow = false;

            LoggingManager.Debug(string.Format("Starting to split file."));

            FileInfo VendorFile = new FileInfo(VendorFileName);

                if (VendorFile.Exists)
                {
                    String workLine = null;
                    int rowStatus = 0;

                    Regex commentRow = new Regex(@"^#");
                    bool fileSectionON = false;
                    // Each marker pattern is anchored at the line start only, so trailing text
                    // after the marker does not stop a match.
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

                    // Writers start as null so the finally block closes just those that were
                    // created if a constructor throws partway through.
                    StreamWriter dataFile = null;
                    StreamWriter metaFile = null;
                    StreamWriter ndatFile = null;
                    StreamWriter exepFile = null;
                    try
                    {
                    dataFile = new StreamWriter(workingFiles.DataFileName, false);
                    metaFile = new StreamWriter(workingFiles.MetaFileName, false);
                    ndatFile = new StreamWriter(workingFiles.NDatFileName, false);
                    exepFile = new StreamWriter(workingFiles.ExepFileName, false);


                    // These four names precede the field names that case 24 appends, so
                    // IDENTIFIER, RCODE, NFIELDS and DATE are always the first meta lines.
                    metaFile.WriteLine("IDENTIFIER");
                    metaFile.WriteLine("RCODE");
                    metaFile.WriteLine("NFIELDS");
                    metaFile.WriteLine("DATE");
                  

                    using (StreamReader sr = VendorFile.OpenText())
                    {
                        while ((workLine = sr.ReadLine()) != null)
                        {
                           
                            // Trimming before matching lets indented markers and # comments match,
                            // and it turns whitespace-only lines into empty ones that are skipped.
                            workLine = workLine.Trim();
                            rowStatus = 0;
                            sectionStartRow = false;
                            sectionEndRow = false;

                            if (!string.IsNullOrEmpty(workLine)
                                && !commentRow.IsMatch(workLine))
                            {

                                // Start flags go on before routing so the marker row sees its own
                                // section; START-OF-FIELDS inside the file section gives 16+8+2 =
                                // 26.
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

                                // End markers only set sectionEndRow here. The matching section
                                // flag stays on until after routing, so END-OF-FIELDS gives 16+8+1
                                // = 25.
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

                                // Weights are file 16, fields 8, data 4, start row 2, end row 1;
                                // an ordinary data line gives 16+4 = 20.
                                rowStatus = getSectionStatus(fileSectionON, fieldsSectionON, dataSectionON, sectionStartRow, sectionEndRow);

                                switch (rowStatus)
                                {
                                    // 16 covers file-section lines outside fields and data, such
                                    // as header lines before START-OF-FIELDS or lines after
                                    // END-OF-DATA.
                                    case 16:
                                        ndatFile.WriteLine(workLine);
                                        break;
                                    case 24:
                                        metaFile.WriteLine(workLine);
                                        break;
                                    // Only one trailing delimiter is removed here; the row was
                                    // already trimmed above. For example, "a,b,," becomes "a,b,".
                                    case 20:
                                        if (workLine.EndsWith(dataDelimiter.ToString()))
                                            workLine = workLine.Substring(0, workLine.Length - 1);
                                        dataFile.WriteLine(workLine);
                                        break;
                                    // Each of these is a section marker row (17/18 file, 25/26
                                    // fields, 21/22 data), and marker rows are written nowhere.
                                    case 17:
                                    case 18:
                                    case 21:
                                    case 22:
                                    case 25:
                                    case 26:
                                        break;
                                    // Any other status goes to the exception file, for example a
                                    // line before START-OF-FILE or after END-OF-FILE, which has
                                    // status 0.
                                    default:
                                        exepFile.WriteLine(workLine);
                                        break;
                                }

                                // Sections close only after the row has been routed, so the next
                                // line is the first one treated as outside the section.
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
                    }
                    }
                    finally
                    {
                        // Close flushes each writer's buffer. The null checks cover writers that
                        // were never opened because an earlier constructor threw.
                        if (dataFile != null) dataFile.Close();
                        if (metaFile != null) metaFile.Close();
                        if (ndatFile != null) ndatFile.Close();
                        if (exepFile != null) exepFile.Close();
                    }

                    // Reached only when splitting finished without an exception, because an
                    // exception leaves through the finally block and skips this line.
                    LoggingManager.Debug(string.Format("Finished splitting file."));
                }
                else
                {
                    // A missing vendor file is logged, not thrown, and the empty list is returned.
                    LoggingManager.LogGalveVoBusinessError(string.Format("Error: Couldn't find the source file: {0}", VendorFileName));
                }

                return splitFiles;
            }

        /// <summary>
        /// Appends one '0' or '1' per flag, most significant first, then parses the five characters
        /// as base 2. For example, file and fields active on an end row gives "11001", which is 25.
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
