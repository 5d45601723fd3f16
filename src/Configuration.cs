/*
 * Holds process-wide settings: download switches and a page limit set in the static constructor,
 * plus values read from appSettings on first access and cached in static fields, so later edits to
 * the config file are not seen. Missing or blank settings fall back to defaults, and
 * InProgressFolder is resolved against BackupFolder.
 */
using System;
using System.IO;

namespace FeedBack
{
    public static class Configuration
    {
        public static bool DownloadStatus { get; set; }
        public static bool DownloadLink { get; set; }
        public static bool DownloadVideo { get; set; }
        public static bool DownloadPhoto { get; set; }
        public static bool Overwrite { get; set; }
        public static int Limit { get; set; }

        /// <summary>
        /// Overwrite is not set here, so it stays false while the four download switches start
        /// true; Limit 25 is the page size FeedProcessor appends to feed requests.
        /// </summary>
        static Configuration()
        {
            DownloadPhoto = true;
            DownloadLink = true;
            DownloadVideo = true;
            DownloadStatus = true;
            Limit = 25;
        }

        static string[] processDomains;
        public static string[] ProcessDomains
        {
            get
            {
                if (processDomains == null)
                {
                    var text = System.Configuration.ConfigurationManager.AppSettings["ProcessDomains"];
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        processDomains = new string[] { };
                    }
                    else
                    {
                        // Entries are kept as written, so "a.com;b.com;" gives three entries, the
                        // last one empty; the link downloader compares them with host names by
                        // exact match.
                        processDomains = text.Split(';');
                    }
                }

                return processDomains;
            }
        }

        static string[] skipDomains;
        public static string[] SkipDomains
        {
            get
            {
                if (skipDomains == null)
                {
                    var text = System.Configuration.ConfigurationManager.AppSettings["SkipDomains"];
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        skipDomains = new string[] { };
                    }
                    else
                    {
                        skipDomains = text.Split(';');
                    }
                }

                return skipDomains;
            }
        }

        static string backupFolder;
        public static string BackupFolder
        {
            get
            {
                if (backupFolder == null)
                {
                    // A missing key reads as null, which the blank check below turns into the
                    // working directory.
                    backupFolder = System.Configuration.ConfigurationManager.AppSettings["BackupFolder"];


                    if (string.IsNullOrWhiteSpace(backupFolder))
                    {
                        //Backup folder is the current folder
                        backupFolder = Environment.CurrentDirectory;
                    }
                }
                return backupFolder;
            }
        }

        static string inProgressFolder;
        public static string InProgressFolder
        {
            get
            {
                if (inProgressFolder == null)
                {
                    inProgressFolder = System.Configuration.ConfigurationManager.AppSettings["InProgressFolder"];


                    if (string.IsNullOrWhiteSpace(inProgressFolder))
                    {
                        //In progress folder is the current folder
                        inProgressFolder = Environment.CurrentDirectory;
                    }


                    // Path.Combine keeps a relative setting under the backup folder, e.g. "work"
                    // with backup "D:\fb" gives "D:\fb\work", while an absolute value, including
                    // the current-directory default, replaces it.
                    inProgressFolder = Path.Combine(BackupFolder, inProgressFolder);

                }

                return inProgressFolder;
            }
        }

        static DateTime? processFileUntil;
        public static DateTime ProcessFileUntil
        {
            get
            {
                if (processFileUntil == null)
                {
                    var date = DateTime.Now.AddHours(1); // Default date is Now time + 1 hour
                    // Stored before parsing because TryParse sets date to DateTime.MinValue on
                    // failure; a missing or unparsable setting keeps the one-hour default, which
                    // is fixed at the first read and not recomputed.
                    processFileUntil = date;
                    if (DateTime.TryParse(System.Configuration.ConfigurationManager.AppSettings["ProcessFileUntil"], out date))
                    {
                        processFileUntil = date;
                    }
                }

                return processFileUntil.Value;

            }
        }

        static int? concurrentDownload;
        public static int ConcurrentDownload
        {
            get
            {
                if (concurrentDownload == null)
                {
                    var value = 4; // default 4 concurrent download
                    // Same pattern: TryParse zeroes value on failure, so the 4 is kept for a
                    // missing or bad setting, while a valid "0" is taken as given.
                    concurrentDownload = value;

                    if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["ConcurrentDownload"], out value))
                    {
                        concurrentDownload = value;
                    }
                }

                return concurrentDownload.Value;

            }
        }





    }
}
