/*
 * Static file-system helpers that find the installation root by probing fixed drives for a
 * configuration file, build per-user and machine-wide settings paths, and create, empty, remove,
 * rename, copy, read and append to files and folders. Most methods catch exceptions and signal
 * failure with false, 0 or an empty string instead of throwing. MakePath and FileKopieren also
 * store the message in the shared static LastError. PfadKopieren calls FileKopieren for every file
 * while recursing through subfolders, DeletePath recreates the folder through MakePath, and
 * RenamePath clears the target through RemovePath. Several builders append names straight after
 * FullPath(), so they rely on its result ending in a separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text;


namespace Helper.Utils
{
    public class Dir
    {
        /// <summary>
        /// Shared by every caller and thread. MakePath and FileKopieren write it, and only the
        /// start of FileKopieren resets it, so a message from an earlier, unrelated call can still
        /// be there.
        /// </summary>
        public static string LastError = "";

        //---------------------------------------------------------------
        // Current root dir with file "quavatorService.json"
        //
        public static string GetQuavatorRoot()
        {
            // Only ready, fixed drives are probed. On each one the candidate path is the drive
            // root joined with the fixed root folder name and sufix.
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            Dictionary<string, DateTime> rootDirs = new Dictionary<string, DateTime>();
            string sufix = @"\Config\quavatorService.json";
            foreach (DriveInfo d in allDrives)
            {
                if ((d.IsReady == true) && (d.DriveType == DriveType.Fixed))
                {
                    string testName = Path.Combine(d.Name, "quavatorSystems" + sufix);
                    if (File.Exists(testName))
                    {
                        FileInfo fi = new FileInfo(testName);
                        // Keys are full file paths, one per drive, so Add cannot hit a duplicate.
                        // The last access time is kept to choose between several installations.
                        rootDirs.Add(testName, fi.LastAccessTime);
                    }
                }
            }
            string rootDir = "";
            switch (rootDirs.Count)
            {
                case 0: return "";
                case 1:
                    // The single entry is taken, and the break leaves the loop after its first
                    // item.
                    foreach (var item in rootDirs)
                    {
                        rootDir = item.Key;
                        break;
                    }
                    break;
                default:
                    // The latest access time wins, for example an installation on D: used more
                    // recently than one on C:. The start value lies twelve years back, so if every
                    // candidate is older than that, rootDir stays empty and the Exists check below
                    // returns "".
                    DateTime last_time = DateTime.Now.AddYears(-12);
                    foreach (var item in rootDirs)
                    {
                        if (item.Value > last_time)
                        {
                            rootDir = item.Key;
                            last_time = item.Value;
                        }
                    }
                    break;
            }
            // Removing sufix turns the configuration file path back into the root folder, for
            // example D:\<root folder>\Config\quavatorService.json becomes D:\<root folder>.
            rootDir = rootDir.Replace(sufix, "");
            return (Directory.Exists(rootDir)) ? rootDir : "";
        }

        //---------------------------------------------------------------
        // Anwendungsordner
        //---------------------------------------------------------------
        public static string GetApplicationFolderName()
        {
            string result = "";
            // If the entry assembly or its location cannot be read, the fallback is Bin\Release
            // under the root. With an empty root, Path.Combine gives the relative path
            // Bin\Release.
            try
            {
                FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                result = fi.DirectoryName.FullPath();
            }
            catch
            {
                result = GetQuavatorRoot();
                result = Path.Combine(result, "Bin", "Release");
            }
            return result;
        }

        public static string UserPfadOS
        {
            get
            {
                // The per-user roaming folder with the company subfolder appended. ProgPfadOS and
                // PublicDokuments build the same subfolder under the machine-wide
                // CommonApplicationData and CommonDocuments folders.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).FullPath() + @"quavator systems\";
            }
        }
        public static string ProgPfadOS
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).FullPath() + @"quavator systems\";
            }
        }
        /// <summary>
        /// An empty ApplName returns the base folder unchanged. Otherwise the default "Auftrag"
        /// gives &lt;CommonApplicationData&gt;\&lt;company&gt;\Auftrag, normalised by FullPath.
        /// </summary>
        public static string LokalKonfigPfad(string ApplName = "Auftrag")
        {
            string Result = ProgPfadOS;
            if (ApplName.Length > 0)
            {
                Result = (Result + ApplName).FullPath();
            }
            return Result;
        }

        public static string GetApplicationFilename()
        {
            return new FileInfo(Assembly.GetEntryAssembly().Location)
                       .Name.Trim().FileNameOhne();
        }
        public static string LokalKonfigDatei(string applikation)
        {
            // With a name, the file goes in that subfolder, so "Auftrag" gives
            // ...\Auftrag\Lokal.Config. With an empty name, the entry assembly's name (after
            // FileNameOhne) is placed directly before Lokal.Config with no separator, in the base
            // folder.
            string Result = ProgPfadOS + ((applikation.Length > 0) ? applikation + @"\" : GetApplicationFilename());
            return Result + "Lokal.Config";
        }

        public static string[] GetAllDrives()
        {
            List<string> Result = new List<string>();
            foreach (DriveInfo info in DriveInfo.GetDrives())
            {
                // Only fixed and network drives are listed; removable, optical and RAM drives are
                // skipped. Unlike GetQuavatorRoot, readiness is not checked.
                if ((info.DriveType == DriveType.Fixed) || (info.DriveType == DriveType.Network))
                {
                    Result.Add(info.Name);
                }
            }
            Result = Result.OrderBy(x => x).ToList();
            return Result.ToArray();
        }

        public static string ProgramFilesx86()
        {
            // An 8-byte IntPtr means a 64-bit process. PROCESSOR_ARCHITEW6432 is set only for a
            // 32-bit process running on 64-bit Windows. In both cases the 32-bit folder is read
            // from ProgramFiles(x86); otherwise from ProgramFiles.
            if ((8 == IntPtr.Size)
                || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public static string SystemDir()
        {
            return Environment.SystemDirectory.FullPath();
        }
        public static string WindowsDir()
        {
            // The Windows folder is derived by removing system32\ from the normalised system
            // folder, for example C:\Windows\system32\ becomes C:\Windows\. The Replace matches
            // only the lower-case spelling.
            return Environment.SystemDirectory.FullPath().Replace(@"system32\", "");
        }
        public static string FavoritesDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Favorites).FullPath();
        }
        public static string PublicDokuments
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments).FullPath() + @"quavator systems\"; }
        }

        public static string TempDir()
        {
            return Path.GetTempPath().FullPath();
        }
        public static string ProgrammDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).FullPath();
        }
        public static string AutoStartDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Startup).FullPath();
        }

        /// <summary>
        /// Empties a folder by deleting it recursively and recreating it, returning MakePath's
        /// result. A missing folder is only created and reported true whatever MakePath returns. A
        /// failed delete is swallowed and returns false, possibly after part of the contents is
        /// already gone.
        /// </summary>
        public static bool DeletePath(string Zielpfad)
        {
            if (Zielpfad.Length > 0)
            {
                string Ziel = Zielpfad.FullPath();
                if (Directory.Exists(Ziel))
                {
                    try
                    {
                        Directory.Delete(Ziel, true);
                        return MakePath(Ziel);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    MakePath(Ziel);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike DeletePath, the folder is not recreated. A missing folder counts as success, and
        /// an empty path returns false.
        /// </summary>
        public static bool RemovePath(string Zielpfad)
        {
            if (Zielpfad.Length > 0)
            {
                string Ziel = Zielpfad.FullPath();
                if (Directory.Exists(Ziel))
                {
                    try
                    {
                        Directory.Delete(Ziel, true);
                        return !Directory.Exists(Ziel);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// An existing target is removed first. If that removal fails, the target still exists, so
        /// nothing is moved and false is returned. Exceptions from Directory.Move reach the caller.
        /// </summary>
        public static bool RenamePath(string QuellDir, string ZielDir)
        {
            if (Directory.Exists(QuellDir))
            {
                if (Directory.Exists(ZielDir))
                {
                    RemovePath(ZielDir);
                }
                if (!Directory.Exists(ZielDir))
                {
                    Directory.Move(QuellDir, ZielDir);
                    return Directory.Exists(ZielDir);
                }
            }
            return false;
        }

        /// <summary>
        /// CreateDirectory also builds every missing parent, so a deep path needs one call. Errors
        /// such as invalid characters or denied access go to LastError and return false.
        /// </summary>
        public static bool MakePath(string Zielpfad)
        {
            if (Zielpfad.Length > 0)
            {
                try
                {
                    if (Directory.Exists(Zielpfad.FullPath()))
                    {
                        return true;
                    }
                    string Ziel = Zielpfad.FullPath();
                    Directory.CreateDirectory(Ziel);
                    return Directory.Exists(Ziel);
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the matching files in the top folder only, through the single-file overload. It
        /// returns the matched names whether or not each delete succeeded. A missing folder makes
        /// GetFiles throw to the caller.
        /// </summary>
        public static string[] FDel(string Pfad, string Muster)
        {
            string[] prozDatei = Directory.GetFiles(Pfad, Muster, SearchOption.TopDirectoryOnly);
            if (prozDatei != null)
            {
                foreach (string datei in prozDatei)
                {
                    FDel(datei);
                }
            }
            return prozDatei;
        }

        /// <summary>
        /// A missing file counts as deleted. A first failure is retried after resetting the
        /// attributes to Normal, which lets read-only files go. Any remaining error is swallowed,
        /// and the result comes from checking existence afterwards.
        /// </summary>
        public static bool FDel(string FileName)
        {
            if (File.Exists(FileName))
            {
                try
                {
                    File.Delete(FileName);
                }
                catch
                {
                    try
                    {
                        File.SetAttributes(FileName, FileAttributes.Normal);
                        File.Delete(FileName);
                    }
                    catch
                    {
                    }
                }
                return (!File.Exists(FileName));
            }
            return true;
        }

        public static long FileSize(string Datei)
        {
            if (Datei.Length > 0)
            {
                long Result = 0;
                try
                {
                    FileInfo info = new FileInfo(Datei);
                    Result = info.Length;
                }
                catch
                {
                    Result = 0;
                }
                if (Result > 0)
                {
                    // Whole kilobytes, truncated: 1500 bytes gives 1 and 1023 bytes gives 0.
                    // Missing or unreadable files also give 0.
                    Result /= 1024;
                }
                return Result;
            }
            return 0;
        }

        public static bool FileRename(string sourceFile, string destFile)
        {
            // The destination is removed first so File.Move does not fail on an existing file.
            // With no source, nothing moves and the result only reports whether destFile exists.
            FDel(destFile);
            if (File.Exists(sourceFile))
            {
                File.Move(sourceFile, destFile);
            }
            return destFile.IsFile();
        }

        public static bool FileKopieren(string sourceFile, string destFile,
                                        bool Neuer = true, bool Verifiy = true)
        {
            bool Result = (sourceFile.Length > 0 && destFile.Length > 0);

            DateTime DateiDSNeu = DateTime.MinValue;
            DateTime DateiDSAlt = DateTime.MinValue;

            LastError = "";

            // With Neuer, an existing destination is overwritten only when the source's last write
            // time is strictly later. Source 10:05 against destination 10:00 copies; equal times
            // return false at once. If the destination time cannot be read, the copy goes ahead.
            if (Result && Neuer)
            {
                if (File.Exists(destFile))
                {
                    try
                    {
                        DateiDSAlt = File.GetLastWriteTime(destFile);
                    }
                    catch
                    {
                        DateiDSAlt = DateTime.MinValue;
                    }
                    try
                    {
                        DateiDSNeu = File.GetLastWriteTime(sourceFile);
                    }
                    catch
                    {
                        DateiDSNeu = DateTime.MinValue;
                    }
                    //------------------------
                    if (DateiDSAlt > DateTime.MinValue)
                    {
                        Result = (DateiDSNeu > DateiDSAlt);
                        if (Result == false)
                        {
                            return false;
                        }
                    }
                }
            }

            if (Result)
            {
                try
                {
                    File.Copy(sourceFile, destFile, true);
                }
                catch (Exception ex)
                {
                    LastError = ex.ToString();
                    Result = false;
                }
            }
            //---------------------
            if (Result && Verifiy)
            {
                // Verification compares byte lengths only, not content. An unopenable destination
                // fails. An unreadable source gives -1, which never equals a real length, so it
                // fails as well.
                long ZielLen;
                long QuellLen;
                try
                {
                    FileStream quelle = File.Open(sourceFile, FileMode.Open, FileAccess.Read);
                    QuellLen = quelle.Length;
                    quelle.Close();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    QuellLen = -1;
                }
                //--------- Ziel ermitteln
                try
                {
                    FileStream ziel = File.Open(destFile, FileMode.Open, FileAccess.Read);
                    ZielLen = ziel.Length;
                    ziel.Close();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    ZielLen = -1;
                }
                //------------
                if (ZielLen < 0)
                {
                    Result = false;
                }
                else
                {
                    Result = (ZielLen == QuellLen);
                }
            }
            return Result;
        }

        /// <summary>
        /// Mirrors a folder tree and returns how many files FileKopieren reported as copied. Under
        /// its default newer-only rule, files not newer than their targets are not counted. The
        /// target folder is created even when the source is missing, and the result is then 0. Each
        /// visited folder is reported through ausgabe before its files.
        /// </summary>
        public static int PfadKopieren(string quelle, string ziel, Action<string> ausgabe = null)
        {
            int Result = 0;
            MakePath(ziel.FullPath());
            if (quelle.IsDir())
            {
                string[] arr = Directory.GetFiles(quelle);
                if (ausgabe != null)
                {
                    ausgabe("+- " + ziel);
                }
                if (arr != null)
                {
                    for (int i = 0; i < arr.Length; i++)
                    {
                        string dest = ziel.FullPath() + arr[i].FileName();
                        if (FileKopieren(arr[i], dest))
                        {
                            Result++;
                        }
                    }
                }
                //---------- Unterverzeichnisse
                arr = Directory.GetDirectories(quelle);
                if (arr != null)
                {
                    for (int i = 0; i < arr.Length; i++)
                    {
                        string dir = arr[i];
                        // The subfolder target gets a trailing backslash, for example ziel
                        // D:\Backup\ and source folder C:\Data\Sub give D:\Backup\Sub\.
                        string part = ziel.FullPath() + dir.FileName() + @"\";
                        dir = arr[i].FullPath();
                        Result += PfadKopieren(dir, part, ausgabe);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Appends the text and a line break, creating the file if needed. Only a failure to open
        /// is caught and returns false; write errors propagate after both streams are closed.
        /// Encoding.Default depends on the runtime and the system.
        /// </summary>
        public static bool WriteTextFile(string FileName, string Inhalt)
        {
            bool Result = true;
            FileStream file = null;
            try
            {
                file = new FileStream(FileName, FileMode.Append, FileAccess.Write);
            }
            catch
            {
                Result = false;
            }
            if (Result)
            {
                StreamWriter writer = new StreamWriter(file, Encoding.Default);
                try
                {
                    writer.WriteLine(Inhalt);
                }
                finally
                {
                    writer.Close();
                    file.Close();
                }
            }
            return Result;
        }

        /// <summary>
        /// Any failure, including a missing file, yields "", so an empty file and an error look the
        /// same.
        /// </summary>
        public static string ReadTextFile(string FileName)
        {
            string Result = "";

            FileStream file = null;

            try
            {
                file = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                StreamReader reader = new StreamReader(file);
                Result = reader.ReadToEnd();
                reader.Close();
            }
            catch
            {
                Result = "";
            }
            finally
            {
                file?.Close();
            }
            return Result;
        }

    }
}
