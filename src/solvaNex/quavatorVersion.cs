/*
 * Reads a release description, made of a version line, an install-date line and a file list,
 * either from a local directory or from a server folder over FTP, and compares versions. Each
 * instance starts from ResetVersion's defaults: the current major, the first of January this year,
 * and no files. The GetVersionFrom* methods all lead into GetVersionFromListe, which replaces
 * those defaults only when the first two lines parse. IsNewerVersion combines both sources and
 * reports the server version when its NumVersion is higher. Str2Int and Str2Date turn malformed
 * text into 0 and DateTime.MinValue instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;


namespace solvaNex
   {
    public class quavatorVersion
        {
        /// <summary>
        /// Die aktuelle Version steht hinter V Versionsnummer
        /// ! Aktuell Version: V 3.54
        /// ! installiert am 28.03.2016 um 13:19:49
        /// 
        /// relative Pfade auf Programme
        /// </summary>
        public const string K_Dateiliste = "Dateiliste.txt";
        /// <summary>
        /// Server and login that GetVersionFromFtp passes to the FTP client.
        /// </summary>
        public const string FTP_Server = "ftp.Strato.com";
        public const string FTP_InstallUser = "<FTP_USER>";
        public const string FTP_InstallPwd = "<FTP_PASSWORD>";


        /// <summary>
        /// Returns the formatted server version when it is above zero and above the local one, and
        /// "" otherwise. Example: server 16.3.12 against local 16.2.40 gives "V 16.3.0012". A
        /// server major above a non-zero local major is wrapped as "!!! ... !!!". A failed download
        /// leaves the server side at its reset value Major.0.0, which never exceeds a local reset
        /// value.
        /// </summary>
        static public string IsNewerVersion(string InstallDir)
            {
            // gib die aktelle Version vom FTP Server
            quavatorVersion FTPversion = CreateVersion_Ftp();
            // gib die lokale Versionsnummer
            // falls leere InstallDir: quavatorVersion aus aktuellem Verzeichnis
            quavatorVersion LocalVersion = CreateVersion_Dir(InstallDir);
            // With an empty InstallDir the local side keeps the reset value Major.0.0, so any
            // server release read successfully with the same major and a higher minor or build
            // counts as newer.
            if (FTPversion.NumVersion() > 0 && FTPversion.NumVersion() > LocalVersion.NumVersion())
                {
                string VersionString = FTPversion.FrmVersion();
                if (LocalVersion.AktVersion.Major > 0 && FTPversion.AktVersion.Major > LocalVersion.AktVersion.Major)
                    VersionString = "!!! " + VersionString + " !!!";
                return VersionString;
                }
            else
                return "";
            }


        /// <summary>
        /// Reads the list only for a non-empty path. Otherwise, or when no list is found, the
        /// returned instance keeps its reset values.
        /// </summary>
        static public quavatorVersion CreateVersion_Dir(string InstallDir)
            {
            quavatorVersion quavatorVers = new quavatorVersion();
            if (InstallDir?.Length > 0)
                {
                quavatorVers.GetVersionFromDir(InstallDir);
                }
            return quavatorVers;
            }


        /// <summary>
        /// Version 0 selects the major version of ralneVel.aktVersion and thereby the server folder
        /// "V&lt;major&gt;".
        /// </summary>
        static public quavatorVersion CreateVersion_Ftp(int Version = 0)
            {
            // A failed download shows only in LastError, and the instance still carries its reset
            // values.
            quavatorVersion quavatorVers = new quavatorVersion();
            if (Version == 0) Version = ralneVel.aktVersion.MajorVersion;
            quavatorVers.GetVersionFromFtp(Version);
            return quavatorVers;
            }


        /// <summary>
        /// Parses a decimal integer, giving 0 for empty text, malformed text or values outside the
        /// int range. The input must not be null, since its length is read before the try.
        /// </summary>
        static public int Str2Int(string Input)
            {
            int Value = 0;
            if (Input.Length > 0) try
                {
                Value = int.Parse(Input);
                }
            catch
                {
                Value = 0;
                }
            return Value;
            }


        /// <summary>
        /// Tries the current culture first, then the "en-EN" culture. If both fail, or the text is
        /// empty, the result is DateTime.MinValue, which later yields year 1, January 1. The input
        /// must not be null.
        /// </summary>
        static public DateTime Str2Date(string Datum)
            {
            DateTime Value = DateTime.MinValue;
            if (Datum.Length > 0)
                {
                try
                    {
                    Value = DateTime.Parse(Datum);
                    }
                catch {
                    try
                        {
                        CultureInfo ci = new CultureInfo("en-EN");
                        Value = DateTime.Parse(Datum, ci.DateTimeFormat);
                        }
                    catch
                        {
                        Value = DateTime.MinValue;
                        }
                    }
                }
            return Value;
            }


        /// <summary>
        /// Builds a per-directory file name in the temp folder by removing all slashes and
        /// backslashes from the path and appending the list name. For example, "Prog\Auf" becomes
        /// "ProgAufDateiliste.txt" inside the temp path.
        /// </summary>
        static public string TempDatei(string Pfad)
            {
            string Datei = Pfad.Replace("\\", "");
            Datei = Datei.Replace("/", "");
            return Path.Combine(Path.GetTempPath(), Datei + K_Dateiliste);
            }


        /// <summary>
        /// Filled from the list's first line. ResetVersion sets Major to the current major and
        /// Minor and Build to 0.
        /// </summary>
        public System.Version AktVersion { get; private set; }
        /// <summary>
        /// Install time from the second list line. It defaults to the first of January of the
        /// current year.
        /// </summary>
        public DateTime AktDatum { get; private set; }
        /// <summary>
        /// Holds only the entries that pass the filter in GetVersionFromListe, each combined with
        /// AktPfad.
        /// </summary>
        public List<string> AktDateien { get; private set; } // mit vollem Pfad
        /// <summary>
        /// Directory the list was read from. It is "" when the directory or file was not found, and
        /// it is not set by the FTP path.
        /// </summary>
        public string AktPfad { get; private set; }

        /// <summary>
        /// Set only by GetVersionFromFtp, which clears it before each attempt and stores the
        /// exception message on failure.
        /// </summary>
        public string LastError { get; private set; }


        public static readonly string[] K_Prog =
                                             {
                                            "quavatorControlCenter.exe",
                                            "quavatorControlCenter.exe.config",
                                            "AufDB.repos",
                                            "Dateiliste.txt",
                                            "cyriTo.exe",
                                            "quavatorAufInstall.exe",
                                            "quavatorAufInstall.exe.config",
                                            "quavatorDok.DBS.dll",
                                            "log4net.dll",
                                            "ICSharpCode.SharpZipLib.dll",
                                            "Newtonsoft.Json.dll",
                                             "System.Net.Http.dll",
                                            "ralneVel.zip",
                                            "AufServiceNT.zip",
                                            "Admin.zip", 
                                            "LLRedist.zip",
                                            "LLRedist64.zip",
                                            "PSwoyTask.zip",
                                            "PSsolvaNex.zip",
                                            "SharedManagementObjects.msi",
                                            "SQLSysClrTypes.msi"
                                             };

        /// <summary>
        /// Lines of the last list given to GetVersionFromListe. ResetVersion does not clear them.
        /// </summary>
        protected string[] Zeilen;

        public quavatorVersion()
            {
            ResetVersion();
            }


        /// <summary>
        /// Uses the given version instead of the default. The date and file list keep their reset
        /// values.
        /// </summary>
        public quavatorVersion(Version Aktuell)
            {
            ResetVersion();
            AktVersion = Aktuell;
            }


        /// <summary>
        /// Does not reset AktPfad, so a path set before GetVersionFromListe survives its reset.
        /// </summary>
        void ResetVersion()
            {
            AktDateien = new List<string>();
            AktDatum = new System.DateTime(System.DateTime.Now.Year, 1, 1);
            AktVersion = new System.Version(ralneVel.aktVersion.MajorVersion, 0, 0);
            }

        
        /// <summary>
        /// Formats Major.Minor with the build padded to four digits, so 3.54.7 gives "V 3.54.0007",
        /// and an all-zero version gives "???". After a reset with major 16 the result is "V
        /// 16.0.0000", not "???".
        /// </summary>
        public string FrmVersion()
            {
            return (AktVersion.Major > 0 || AktVersion.Minor > 0 || AktVersion.Build > 0) ?
                "V " + AktVersion.Major.ToString() +
                "." + AktVersion.Minor.ToString() +
                "." + AktVersion.Build.ToString().PadLeft(4, '0')
            : "???";
            }


        public override string ToString()
            {
            return FrmVersion();
            }


        /// <summary>
        /// Ignores Major, because every reset sets it to the current major. A version counts as
        /// empty when Minor and Build are both 0.
        /// </summary>
        public bool IsEmpty()
            {
            if (AktVersion == null)
                return true;
            return (AktVersion.Minor == 0 && AktVersion.Build == 0);
            }


        /// <summary>
        /// Packs the parts into one comparable number, for example 16.2.5 gives 16020005. This
        /// order matches the version order only while Minor stays below 100 and Build below 10000.
        /// </summary>
        public int NumVersion()
            {
            // Version als Zahl zB 3040023
            return AktVersion.Major * 1000000 + AktVersion.Minor * 10000 + AktVersion.Build;
            }


        /// <summary>
        /// Downloads V&lt;major&gt;/Dateiliste.txt, for example "V16/Dateiliste.txt" for version
        /// 16, or for 0, which falls back to the current major. Any exception from connecting or
        /// downloading is caught into LastError and gives false. An empty download also gives
        /// false, without a message.
        /// </summary>
        public bool GetVersionFromFtp(int Version)
            {
            try
                {
                LastError = "";
                if (Version == 0) Version = ralneVel.aktVersion.MajorVersion;
                quavatorTypes.FTPclient Client = new quavatorTypes.FTPclient(FTP_Server, FTP_InstallUser, FTP_InstallPwd);
                string ftpPfad = string.Format("V{0}/{1}", 
                                        Version,
                                        K_Dateiliste);
                try
                    {
                    string[] Lines = Client.DownloadLines(ftpPfad);
                    if (Lines != null && Lines.Length > 0)
                        return GetVersionFromListe(Lines);
                    }
                catch (Exception xx) { LastError = xx.Message; }
                }
            catch (Exception ex) { LastError = ex.Message; }
            return false;
            }

        /// <summary>
        /// lese die Revisionsdatei vom aktuellen Verzeichnis
        /// </summary>
        /// <returns></returns>
        public bool GetVersionFromDir(string Pfad)
            {
            // AktPfad is cleared first, so a failed lookup does not keep an earlier path. The list
            // must be found exactly once in the top directory; otherwise the result is false and
            // the version fields are left as they were.
            AktPfad = "";
            if (Directory.Exists(Pfad))
                {
                AktPfad = Pfad;
                string[] Dateien = Directory.GetFiles(Pfad, K_Dateiliste, SearchOption.TopDirectoryOnly);
                if (Dateien != null && Dateien.Length == 1)
                    return GetVersionFromDatei(Dateien[0]);
                }
            return false;
            }


        public bool GetVersionFromDatei(string DateiName)
            {
            bool OK = false;
            AktPfad = "";
            // Sets AktPfad to the file's directory before parsing, so GetVersionFromListe prefixes
            // each listed file with it.
            if (File.Exists(DateiName))
                {
                AktPfad = Path.GetDirectoryName(DateiName);
                string[] Lines = File.ReadAllLines(DateiName);
                OK = GetVersionFromListe(Lines);
                }
            return OK;
            }


        public bool GetVersionFromListe(IEnumerable<string> Liste, string AktPfad = "")
            {
            bool OK = false;
            if (Liste != null)
                {
                ResetVersion();
                Zeilen = Liste.ToArray();
                if (Zeilen.Length > 2)
                    {
                    ///-------------------------------------------------------
                    /// Version erfassen
                    ///-------------------------------------------------------
                    string[] Parts;
                    if (Zeilen[0].StartsWith("!"))
                        {
                        int Pos = Zeilen[0].IndexOf("V ");
                        if (Pos > 0)
                            {
                            // The text after "V" has underscores turned into dots and ".0.0.0"
                            // appended, so three parts always exist. For example, "! Version V
                            // 4_12_7" yields " 4.12.7.0.0.0" and Version 4.12.7, because int.Parse
                            // accepts the leading space; "V 5" alone yields 5.0.0.
                            Parts = (Zeilen[0].Substring(Pos + 1).Replace("_", ".") + ".0.0.0").Split('.');
                            if (Parts != null)
                                {
                                AktVersion = new Version(Str2Int(Parts[0]), Str2Int(Parts[1]), Str2Int(Parts[2]));
                                OK = true;
                                }
                            }
                        }
                    ///-------------------------------------------------------
                    /// DatumZeit erfassen
                    ///-------------------------------------------------------
                    if (Zeilen[1].StartsWith("!") & OK)
                        {
                        // Without a '!' second line, or without a parsed version, the list is
                        // rejected. Splitting on " am " and " um " turns "! installiert am <date>
                        // um 13:19" into three parts: prefix, date text and time text. With fewer
                        // parts the default date stays and the list is still valid.
                        Parts = Zeilen[1].Replace(" am ", "|")
                                .Replace(" um ", "|")
                                .Split('|');
                        if (Parts.Length >= 3)
                            {
                            DateTime DatumA = Str2Date(Parts[1]);
                            // Commas become colons and "::::" pads missing fields, so " 08:15"
                            // gives hour 8, minute 15, second 0. An unparsable date contributes
                            // year 1, January 1.
                            Parts = (Parts[2].Replace(",", ":") + "::::").Split(':');
                            AktDatum = new DateTime(DatumA.Year, DatumA.Month, DatumA.Day,
                                               Str2Int(Parts[0]), Str2Int(Parts[1]), Str2Int(Parts[2]));
                            }
                        }
                    else OK = false;    // keine gueltige Datei

                    // The parameter fills in only when the instance has no path yet. A read from a
                    // file keeps its directory. On a fresh instance read from the server, AktPfad
                    // is still null, so the parameter ("" by default) is used and entries stay
                    // relative.
                    if (this.AktPfad == null) this.AktPfad = AktPfad;
                    if (OK)
                        {
                        try
                            {
                            // Keeps entries that are not comments and contain a dot. It drops
                            // setup files, lokal.config, vshost, rdm.log and manifest entries, and
                            // extensions containing PDB or RELEASE. For example, "App.exe" read
                            // from C:\Prog becomes C:\Prog\App.exe.
                            IEnumerable<string> LiObj = from Datei in Zeilen
                                                        // verwerfe alle Kommentarzeilen
                                                        // und müllige Zeilen
                                                        where Datei.StartsWith("!") == false
                                                        && Datei.Contains(".")
                                                        && Datei.Length > 0
                                                        && Path.GetFileNameWithoutExtension(Datei).ToUpper() != "SETUP"
                                                        && Path.GetFileName(Datei).ToUpper() != "LOKAL.CONFIG"
                                                        && Datei.ToUpper().Contains(".VSHOST") == false
                                                        && Datei.ToUpper().Contains("RDM.LOG") == false
                                                        && Datei.ToUpper().Contains(".MANIFEST") == false
                                                        && Path.GetExtension(Datei).ToUpper().Contains("PDB") == false
                                                        && Path.GetExtension(Datei).ToUpper().Contains("RELEASE") == false
                                                        // und pack den Pfad dran
                                                        select Path.Combine(this.AktPfad, Datei);
                            // ToList runs the query here, so any exception while filtering or
                            // combining paths is caught below. That leaves an empty file list
                            // while the version still counts as valid.
                            AktDateien = LiObj.ToList<string>();
                            }
                        catch { AktDateien = new List<string>(); }
                        }
                    }
                }
            return OK;
            }


        /// <summary>
        /// entferne alle Dateien aus Install-Dir
        /// </summary>
        public void DeleteInstallDir(string InstallDir)
            {
            // Deletes only files directly in the directory. Subdirectories and their contents
            // stay, and files that cannot be deleted are skipped silently.
            if (InstallDir?.Length > 0 && Directory.Exists(InstallDir))
                {
                string[] Dateien = Directory.GetFiles(InstallDir);
                if (Dateien != null && Dateien.Length > 0)
                    {
                    foreach (string Datei in Dateien)
                        {
                        try
                            {
                            File.Delete(Datei);
                            }
                        catch { }
                        }
                    }
                }
            }
        }
    }
