/*
 * Splits a tick file into data, meta, ndat and exep files by tracking START-OF-/END-OF- sections
 * and START SECURITY/END SECURITY blocks line by line. SplitTo2D keeps four section flags and
 * per-line start and end markers. getSectionStatus packs those six booleans into a number from 0
 * to 63, and the switch routes each line by that number. Unlike the other splitters, field names
 * from the fields section are discarded and the meta file carries a fixed list of seven tick
 * columns. Lines outside every section are dropped rather than sent to the exception file.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Service.Import;
using System.IO;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Text.RegularExpressions;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    public class GetTicks : BPS
    {
        public GetTicks(string vendorFileName, Dictionary<string, string> fileProperties)
            : base(vendorFileName, fileProperties)
        { }

        /// <summary>
        ///  Takes a bloomberg tick file and splits it into data we can consume.
        /// </summary>
        /// <param name="dataDelimiter">The delimiter in the file.</param>
        public override List<BBSplitFileNames> SplitTo2D(char dataDelimiter)
        {

            // One BBSplitFileNames entry is added when the vendor file exists; otherwise the list
            // is returned empty.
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
                    Regex fileSectionStart = new Regex(@"^START-OF-FILE");
                    Regex fileSectionEnd = new Regex(@"^END-OF-FILE");
                    bool fieldsSectionON = false;
                    Regex fieldsSectionStart = new Regex(@"^START-OF-FIELDS");
                    Regex fieldsSectionEnd = new Regex(@"^END-OF-FIELDS");
                    bool dataSectionON = false;
                    Regex dataSectionStart = new Regex(@"^START-OF-DATA");
                    Regex dataSectionEnd = new Regex(@"^END-OF-DATA");
                    // The security flag is independent of the data flag, so a row inside a START
                    // SECURITY block within the data section sets both bits.
                    bool securitySectionON = false;
                    // These patterns match at the line start only, and the security markers use a
                    // space rather than hyphens.
                    Regex securitySectionStart = new Regex(@"^START SECURITY");
                    Regex securitySectionEnd = new Regex(@"^END SECURITY");

                    BBSplitFileNames workingFiles = CreateFileNames();
                    splitFiles.Add(workingFiles);

                    StreamWriter dataFile = new StreamWriter(workingFiles.DataFileName, false);
                    StreamWriter metaFile = new StreamWriter(workingFiles.MetaFileName, false);
                    StreamWriter ndatFile = new StreamWriter(workingFiles.NDatFileName, false);
                    StreamWriter exepFile = new StreamWriter(workingFiles.ExepFileName, false);

                    // These seven names are the whole column list, because fields-section rows
                    // (status 48) are never written to the meta file.
                    metaFile.WriteLine("IDENTIFIER");
                    metaFile.WriteLine("MONTH_DAY");
                    metaFile.WriteLine("TIME");
                    metaFile.WriteLine("PRICE");
                    metaFile.WriteLine("VOLUME");
                    metaFile.WriteLine("TICK_CODE");
                    metaFile.WriteLine("CONDITION_CODE");

                    using (StreamReader sr = VendorFile.OpenText())
                    {
                        while ((workLine = sr.ReadLine()) != null)
                        {
                            // Trimming first lets indented markers match and makes whitespace-only
                            // lines empty, so they are skipped along with # lines.
                            workLine = workLine.Trim();
                            rowStatus = 0;
                            sectionStartRow = false;
                            sectionEndRow = false;

                            if (!string.IsNullOrEmpty(workLine)
                                && !commentRow.IsMatch(workLine))
                            {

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

                                // START SECURITY inside the data section gives 32+8+4+2 = 46, one
                                // of the ignored marker statuses.
                                if (securitySectionStart.IsMatch(workLine))
                                {
                                    securitySectionON = true;
                                    sectionStartRow = true;
                                }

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

                                if (securitySectionEnd.IsMatch(workLine))
                                {
                                    sectionEndRow = true;
                                }

                                // Weights are file 32, fields 16, data 8, security 4, start row 2,
                                // end row 1. A tick line inside a security block within the data
                                // section gives 32+8+4 = 44.
                                rowStatus = getSectionStatus(fileSectionON, fieldsSectionON, dataSectionON, securitySectionON, sectionStartRow, sectionEndRow);

                                switch (rowStatus)
                                {
                                    // 32 is a file-section line outside fields and data, such as a
                                    // header line before START-OF-FIELDS.
                                    case 32:
                                        ndatFile.WriteLine(workLine);
                                        break;
                                    case 40:
                                        // TrimEnd removes every trailing delimiter, not just one,
                                        // so "A,B,," becomes "A,B".
                                        workLine = workLine.TrimEnd(new char[] { dataDelimiter });
                                        dataFile.WriteLine(workLine);
                                        break;
                                    // Data rows inside a security block are written exactly like
                                    // those outside one.
                                    case 44:
                                        workLine = workLine.TrimEnd(new char[] { dataDelimiter });
                                        dataFile.WriteLine(workLine);
                                        break;
                                    // 0 is a line outside all sections and is dropped. The rest
                                    // are marker rows (33/34 file, 41/42 data, 45/46 security
                                    // within data, 49/50 fields) plus 48, the field-name lines,
                                    // which are dropped as well.
                                    case 0:
                                    case 33:
                                    case 34:
                                    case 41:
                                    case 42:
                                    case 45:
                                    case 46:
                                    case 48:
                                    case 49:
                                    case 50:
                                        break;
                                    // What remains goes to the exception file, for example a line
                                    // inside a security block but outside the data section, which
                                    // is 32+4 = 36.
                                    default:
                                        exepFile.WriteLine(workLine);
                                        break;
                                }


                                // Flags clear after routing so each end marker row was counted
                                // inside its own section.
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

                                if (securitySectionEnd.IsMatch(workLine))
                                {
                                    securitySectionON = false;
                                }
                            }
                           
                        }
                    }
                    // Close flushes buffered lines, so the outputs are complete only once the loop
                    // has finished and these calls have run.
                    dataFile.Close();
                    metaFile.Close();
                    ndatFile.Close();
                    exepFile.Close();

                    LoggingManager.Debug(string.Format("Finished splitting file."));
                }
                else
                {
                    // A missing file is logged as a business error and the empty list is returned.
                    LoggingManager.LogGalveVoBusinessError(string.Format("Error: Couldn't find the source file: {0}", VendorFileName));
                }


                return splitFiles;
            
        }




        /// <summary>
        /// Packs the flags the same way as the five-flag version, with an extra security bit at
        /// weight 4, so the string has six characters. For example, "101010" is a START-OF-DATA row
        /// and gives 42.
        /// </summary>
        public int getSectionStatus(bool fileSectionActive,
                                                bool FieldsSectionActive,
                                                bool dataSectionActive,
                                                bool securitySectionActive,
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

            if (securitySectionActive)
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
