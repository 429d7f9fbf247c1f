/*
 * Reads display strings from a text file into a shared list and returns them by integer index. The
 * constants are those indices, so each must match its string's zero-based line in the file. If
 * loading fails, every lookup returns the fallback text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Localization
{
    public class DDText
    {
        /// <summary>
        /// For example, TEXT_Seconds (5) reads the sixth line of the file.
        /// </summary>
        public const int TEXT_Language = 0;
        public const int TEXT_UpdatingName = 1;
        public const int TEXT_Updating = 2;
        public const int TEXT_UpdaterVersion = 3;
        public const int TEXT_Downloading = 4;
        public const int TEXT_Seconds = 5;
        public const int TEXT_AlreadyRunning = 6;

        public const int TEXT_StrongholdKingdomsUpdater = 7;
        public const int TEXT_NewUpdater1 = 8;
        public const int TEXT_NewUpdater2 = 9;
        public const int TEXT_NewUpdater3 = 10;
        public const int TEXT_NewUpdater4 = 11;

        public const int TEXT_UpdateFailed = 12;
        public const int TEXT_UpdateFailedHeader = 13;
        public const int TEXT_FailedToConnect = 14;
        public const int TEXT_ConnectionProblems = 15;
        public const int TEXT_FailedToComplete = 16;
        public const int TEXT_UpdateCancelled = 17;
        public const int TEXT_UnexpectedError = 18;

        public const int TEXT_CheckingForUpdates = 19;
        public const int TEXT_PreparingForDownload = 20;
        public const int TEXT_UpdatingFiles = 21;
        public const int TEXT_ErrorOccured = 22;

        public const int TEXT_STEAM = 23;

        private static List<string> strings = new List<string>();

		public static void loadText( String path)
        {
            // Any failure, such as a missing file, is ignored and leaves the list unchanged.
            try
            {
                Encoding ansi = Encoding.GetEncoding(1252);
                // The path is joined directly to the file name, so it needs its own trailing
                // separator. Lines are decoded as Windows-1252.
                string[] str = File.ReadAllLines(path + "local.txt", ansi);
                if (str.Length > 0)
                {
                    foreach (string s in str)
                    {
                        strings.Add(s);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static string getText(int stringID)
        {
            if (strings != null)
            {
                // A negative ID, or one past the last loaded line, falls through to the fallback
                // instead of throwing.
                if (stringID >= 0 && stringID < strings.Count)
                {
                    return strings[stringID];
                }
            }

            return "MISSING TEXT";
		}
    
    }
}
