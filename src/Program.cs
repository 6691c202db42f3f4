/*
 * Command-line entry point that reads a keyed text file into a MedInfo record and exits with the
 * upload's result code, or tests the connection when no file is named. The single argument carries
 * file name, service root, caller ID, user, password and an optional proxy, separated by '~'. Each
 * input line starts with a six-character key such as EQNUM: followed by its value. FILEN: and
 * FILEC: lines must alternate so that each file's hex content follows its name. Every outcome,
 * including errors and caught exceptions, ends through Environment.Exit with an ErrorCodes value.
 */
namespace Medusa
{
    using System;
    using System.IO;

    internal static class Program
    {
        /// <summary>
        /// Never returns normally; every path ends in Environment.Exit.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Separators for TDATE values, so a value shaped dd/mm/yyyy hh:mm:ss splits into six
            // numbers.
            char[] delimiters = { '/', ' ', ':' };
            string InputFileName = "";
            string Url = "";
            string CallerID = "";
            string UserName = "";
            string Password = "";
            string ProxyDetails = "";
            string line = "";
            string FileName = "";
            // No argument, more than one, or one with fewer than five '~' parts falls through to
            // exit code 3.
            if (args.Length == 1)
            {
                string[] MedData = args[0].Split(new char[] { '~' });
                if (MedData.Length > 4)
                {
                    InputFileName = MedData[0];
                    Url = MedData[1];
                    CallerID = MedData[2];
                    UserName = MedData[3];
                    Password = MedData[4];
                    // A sixth part is the pipe-separated proxy string; any parts beyond it are
                    // ignored.
                    if (MedData.Length > 5)
                        ProxyDetails = MedData[5];
                    try
                    {
                        MedInfo medinfo = new MedInfo(Url, CallerID, UserName, Password, ProxyDetails);
                        // An empty first part, as in an argument beginning with '~', selects a
                        // connection test instead of an upload.
                        if (InputFileName.Length > 0)
                        {
                            StreamReader reader = new StreamReader(InputFileName);
                            while ((line = reader.ReadLine()) != null)
                            {
                                line = line.Trim();
                                // Lines of six characters or fewer, and lines whose value is blank
                                // after trimming, are skipped; keys are compared case-sensitively
                                // and unknown keys are ignored.
                                if (line.Length > 6)
                                {
                                    string key = line.Substring(0, 6);
                                    string keyValue = line.Substring(6).Trim();
                                    if (keyValue.Length != 0)
                                    {
                                        string[] dateFields;
                                        switch (key)
                                        {
                                            case "EQNUM:":
                                                medinfo.EquipmentNo = keyValue;
                                                break;

                                            case "TDATE:":
                                                dateFields = keyValue.Split(delimiters);
                                                // Exactly six fields are required; a doubled space
                                                // between date and time creates an empty field and
                                                // fails this count.
                                                if (dateFields.Length != 6)
                                                {
                                                    Environment.Exit((int)ErrorCodes.INCORRECT_TEST_DATE_FORMAT);
                                                }
                                                try
                                                {
                                                    int[] dateParts = new int[6];
                                                    for (int field = 0; field < 6; field++)
                                                    {
                                                        dateParts[field] = Convert.ToInt32(dateFields[field]);
                                                    }
                                                    // Fields are read as day, month, year, hour, minute
                                                    // and second; an out-of-range value such as month 13
                                                    // throws and becomes exit code 4 below, and the time
                                                    // is marked UTC without conversion.
                                                    medinfo.TestDate = new DateTime(dateParts[2], dateParts[1], dateParts[0], dateParts[3], dateParts[4], dateParts[5], DateTimeKind.Utc);
                                                }
                                                catch (Exception)
                                                {
                                                    Environment.Exit((int)ErrorCodes.INCORRECT_TEST_DATE_FORMAT);
                                                }
                                                break;

                                            case "TENUM:":
                                                medinfo.TestEquipmentNo = keyValue;
                                                break;

                                            case "COMNT:":
                                                medinfo.Comment = keyValue;
                                                break;

                                            case "TSTAT:":
                                                medinfo.Status = keyValue;
                                                break;

                                            case "PERFM:":
                                                medinfo.TestPerformedBy = keyValue;
                                                break;

                                            case "WORKO:":
                                                medinfo.WorkOrderNo = keyValue;
                                                break;

                                            case "FILEN:":
                                                // A second FILEN before its content arrives ends
                                                // with exit code 5.
                                                if (FileName.Length > 0)
                                                {
                                                    Environment.Exit((int)ErrorCodes.DOUBLE_FILENAME);
                                                }
                                                FileName = keyValue;
                                                break;

                                            case "FILEC:":
                                                {
                                                    int byteIndex;
                                                    // Content must follow a FILEN line, otherwise the
                                                    // process exits with code 7.
                                                    if (FileName.Length == 0)
                                                    {
                                                        Environment.Exit((int)ErrorCodes.MISSING_FILENAME);
                                                    }
                                                    // Two hex digits make one byte, so an odd length
                                                    // cannot be decoded and exits with code 6.
                                                    if ((keyValue.Length <= 0) || ((keyValue.Length % 2) != 0))
                                                    {
                                                        Environment.Exit((int)ErrorCodes.FILEDATA_LENGTH);
                                                    }
                                                    byte[] binArray = new byte[keyValue.Length / 2];
                                                    for (byteIndex = 0; byteIndex < binArray.Length; byteIndex++)
                                                    {
                                                        // Each pair is parsed in base 16, so "0AFF" gives
                                                        // bytes 0x0A and 0xFF; a non-hex pair throws and
                                                        // ends with code 19 through the outer catch.
                                                        binArray[byteIndex] = Convert.ToByte(keyValue.Substring(byteIndex * 2, 2), 16);
                                                    }
                                                    medinfo.AddFile(FileName, binArray);
                                                    // Clearing the name means the next file needs its
                                                    // own FILEN line; a final FILEN with no content is
                                                    // simply not sent.
                                                    FileName = "";
                                                    break;
                                                }
                                        }
                                    }
                                }
                            }
                            // Closed before the upload, whose result becomes the process exit
                            // code.
                            reader.Close();
                            Environment.Exit(medinfo.Upload());
                        }
                        else
                        {
                            Environment.Exit(medinfo.TestConnection());
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception not handled above, such as a missing input file or a
                        // failed service call, exits with code 19.
                        Environment.Exit((int)ErrorCodes.EXCEPTION_CAUGHT);
                    }
                }
            }
            // Reached only when the argument shape is wrong, since every path inside the branch
            // exits first.
            Environment.Exit((int)ErrorCodes.INCORRECT_COMMAND_LINE);
        }

        /// <summary>
        /// These values become process exit codes; MEDUSA_ERROR_1 to MEDUSA_ERROR_5 (10 to 14) must
        /// stay consecutive and in the order of MedInfo's phrase list, because Upload computes them
        /// by offset.
        /// </summary>
        public enum ErrorCodes
        {
            OK = 0,
            EXIT_CODE_1 = 1,
            EXIT_CODE_2 = 2,
            INCORRECT_COMMAND_LINE = 3,
            INCORRECT_TEST_DATE_FORMAT = 4,
            DOUBLE_FILENAME = 5,
            FILEDATA_LENGTH = 6,
            MISSING_FILENAME = 7,
            INCOMPLETE_STATUTORY_DATA = 8,
            MEDUSA_UNKNOWN_ERROR = 9,
            MEDUSA_ERROR_1 = 10,
            MEDUSA_ERROR_2 = 11,
            MEDUSA_ERROR_3 = 12,
            MEDUSA_ERROR_4 = 13,
            MEDUSA_ERROR_5 = 14,
            MEDUSA_ERROR_6 = 15,
            MEDUSA_ERROR_7 = 0x10,
            MEDUSA_ERROR_8 = 0x11,
            MEDUSA_ERROR_9 = 0x12,
            EXCEPTION_CAUGHT = 0x13,
            CONNECTION_ERROR = 20,
            CONNECTION_SUCCESS = 0x15,
            KEY_VALUE_VALUE_EMPTY = 0x16,
            EXIT_CODE_126 = 0x17,
            EXIT_CODE_127 = 0x18,
            EXIT_CODE_128 = 0x19,
            EXIT_CODE_129 = 0x1a,
            EXIT_CODE_130 = 0x1b,
            EXIT_CODE_255 = 0x1c
        }
    }
}
