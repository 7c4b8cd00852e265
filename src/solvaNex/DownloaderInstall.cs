/*
 * Updates a local installation folder from an FTP server. The constructor resolves the program,
 * root and install folders and reads the installed and server versions. DownloadInstall compares
 * these versions, clears the install folder, and downloads each catalogue file that the server
 * listing contains. Assigning quavatorRoot is what creates the root and install folders and
 * reloads VersionDir, so it must follow the setting of ProgDir. Messages pass through DoInfo,
 * which prefixes them by type, counts errors and feeds a per-run log written as Download.log, plus
 * an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Helper.Utils;

namespace solvaNex
{
  public class DownloaderInstall
  {
    // Install is in quavatorRoot\InstallDir
    // Read all files from ftp \V{AktVersion}
    // loop all Files and check names (save cyriTo.exe)
    // write files in install...
    // delete all files except cyriTo.exe

    public int AktVersion { get; set; }

    /// <summary>
    /// Taken from the process's current working directory, not from the executable's location.
    /// </summary>
    public string ProgDir { get; protected set; }

    public string InstallDir { get; protected set; }

    private string _rootDir = "";

    public string quavatorRoot
    {
      get { return _rootDir; }
      set
      {
        _rootDir = value;
        // An empty root falls back to the drive of ProgDir. Appending C:\ before taking three
        // characters guarantees a prefix, so ProgDir D:\Apps gives D:\<root folder>, and an empty
        // ProgDir gives C:\.
        if (_rootDir?.Length == 0)
        {
          // C:\\quavatorSystems
          _rootDir = (ProgDir + "C:\\").Substring(0, 3) + "quavatorSystems";
        }
        InstallDir = Path.Combine(quavatorRoot, "InstallDir");
        // IsNew is read before MakePath creates the folder, so it tells whether the install folder
        // existed before this assignment.
        IsNew = !Directory.Exists(InstallDir);
        Dir.MakePath(quavatorRoot);
        Dir.MakePath(InstallDir);
        VersionDir = quavatorVersion.CreateVersion_Dir(InstallDir);
      }
    }

    public quavatorVersion VersionFTP { get; protected set; }

    public quavatorVersion VersionDir { get; protected set; }

    // Log

    private StringBuilder _logger;
    public string Log
    {
      get { return _logger?.ToString() ?? ""; }
    }

    /// <summary>
    /// Server file names from the most recent listing, minus "..". It is null until DownloadInstall
    /// or DownloadTest fills it, so GetVorhanden depends on one of them running first.
    /// </summary>
    private List<string> _vorhanden;
    /// <summary>
    /// Case-insensitive lookup that returns the server's own spelling, so downloads use the exact
    /// remote name. A catalogue entry Setup.EXE matches a listed setup.exe and returns setup.exe;
    /// no match gives "".
    /// </summary>
    protected string GetVorhanden(string datei)
    {
      foreach (string f in _vorhanden)
      {
        if (f.ToUpper() == datei.ToUpper())
        {
          return f;
        }
      }
      return "";
    }

    private Action<string> _writeLine;

    /// <summary>
    /// Raised for every E or F message and never reset, so the count builds up across runs on one
    /// instance.
    /// </summary>
    public int AnzError { get; protected set; }

    public bool Debug { get; set; }

    public bool Force { get; set; }

    /// <summary>
    /// Null or empty text is ignored. 'D' messages are dropped unless Debug is set. E and F get "!
    /// " and raise AnzError, W gets "# ", and any other type passes unchanged to the log and the
    /// callback.
    /// </summary>
    private void DoInfo(string Text, char Typ = ' ')
    {
      string info = Text ?? "";
      if (info.Length > 0)
      {
        switch (Typ)
        {
          case 'D':
          case 'd':
            if (!Debug)
            {
              info = "";
              break;
            }
            info = "; " + Text;
            break;
          case 'E':
          case 'F':
          case 'e':
          case 'f':
            info = "! " + Text;
            AnzError++;
            break;
          case 'W':
          case 'w':
            info = "# " + Text;
            break;
          default:
            info = Text;
            break;
        }
      }
      if (info?.Length > 0)
      {
        if (_logger != null)
        {
          _logger.AppendLine(info);
        }

        if (_writeLine != null)
        {
          _writeLine(info);
        }
      }
    }

    public bool IsNew;

    public DownloaderInstall(int Version = 0)
    {
      // CreateVersion_Dir
      // Has to be called after Init all Pathes
      // -------------------------------------------
      this.AktVersion = (Version > 0) ? Version : ralneVel.aktVersion.MajorVersion;
      ProgDir = Directory.GetCurrentDirectory();
      // This assignment runs the quavatorRoot setter, which needs the ProgDir set just above.
      quavatorRoot = Dir.GetQuavatorRoot();
      if (quavatorRoot?.Length == 0)
      {
        quavatorRoot = ProgDir.Substring(0, 3) + @"\quavator systems";
        Dir.MakePath(quavatorRoot);
      }
      Dir.MakePath(InstallDir);
      VersionDir = quavatorVersion.CreateVersion_Dir(InstallDir);
      VersionFTP = quavatorVersion.CreateVersion_Ftp(AktVersion);
    }

    public bool IsInTarget
    {
      // A plain case-insensitive string comparison, so a trailing separator or a relative form on
      // either side gives false.
      get { return (ProgDir.ToUpper() == InstallDir.ToUpper()); }
    }

    public string NewVersion()
    {
      try
      {
        // A server version of 0 or less is never new, even with Force. Otherwise Force skips the
        // comparison with the installed version.
        if (VersionFTP.NumVersion() > 0)
        {
          string version = VersionFTP.FrmVersion();

          if (Force)
          {
            return version;
          }
          //------ V7.9.47 > V7.9.46
          if (VersionFTP.NumVersion() > VersionDir.NumVersion())
          {
            return version;
          }
        }
      }
      catch (Exception exe)
      {
        DoInfo("NewVersion: " + exe.Message, 'E');
      }
      return "";
    }

    public void DeleteDateien(string installDir, string behalten = "")
    {
      // Deletes files in every subfolder but leaves the folders. The kept name is matched against
      // each file's name in any folder. Delete errors are ignored.
      string[] Dateien = Directory.GetFiles(installDir, "*.*", SearchOption.AllDirectories);
      foreach (string datei in Dateien)
      {
        if ((behalten.Length > 0) && (datei.FileName().ToUpper() == behalten.ToUpper()))
        {
          continue;
        }
        try
        {
          File.Delete(datei);
        }
        catch
        { }
      }
    }

    //------------------------------------------

    /// <summary>
    /// 1. Alle Dateien aus InstallDir loeschen, im Ziel ausser cyriTo.exe
    /// 2. Alle Dateien des Katalogs per Ftp in InstallDir laden
    /// 3. Download.log in InstallDir schreiben
    /// </summary>
    /// <param name="Out">Ausgabe der Meldungen</param>
    /// <returns>Anzahl heruntergeladener Dateien, -1 bei Fehler</returns>
    public int DownloadInstall(Action<string> Out = null)
    {
      int Result = -1;
      string Zeile = "";
      // Each run starts a fresh log and replaces the callback, so Log shows only the latest run.
      _logger = new StringBuilder();
      _writeLine = Out;
      try
      {
        if (Directory.Exists(InstallDir))
        {
          quavatorTypes.FTPclient VersFTP = new quavatorTypes.FTPclient("ftp.Strato.com", "ftp_user@files.example",
                                            "<FTP_PASSWORD>",
                                            string.Format("V{0}", AktVersion));
          DoInfo("Verbunden mit: " + VersFTP.Hostname);
          DoInfo("Ziel:         " + InstallDir);
          DoInfo("Inst.Version: " + VersionDir.FrmVersion());
          DoInfo("Ftp  Version: " + VersionFTP.FrmVersion());
          // An empty string means nothing newer on the server; that path ends with 0, not -1.
          string version = NewVersion();
          if (version?.Length > 0)
          {
            DoInfo("Neue Version: " + version);
            string[] Dateien = quavatorVersion.K_Prog;
            // When the current directory is the install folder, the kept executable is neither
            // deleted nor downloaded.
            if (IsInTarget)
            {
              Dateien = Dateien
                .Where(datei => (datei.ToLower() != "cyriTo.exe".ToLower())).ToArray();
              DeleteDateien(this.InstallDir, "cyriTo.exe"); // Katalog loeschen aber cyriTo behalten
            }
            else
            {
              DeleteDateien(this.InstallDir);
            }
            DoInfo(string.Format("Anzahl Dateien: {0}", Dateien.Length), 'D');
            DoInfo("Download Installationsdateien in " + this.InstallDir, 'D');
            List<string> Vorhanden = VersFTP.ListDirectory("");
            _vorhanden = Vorhanden.Where(x => x != "..").ToList();
            Result = 0;
            foreach (string item in Dateien)
            {
              string s = GetVorhanden(item);
              if (s?.Length > 0)
              {
                // Counts catalogue files found on the server, raised before the download, so a
                // failed download still counts. A download that returns false is tried once more.
                Result++;
                Zeile = Result.ToString().PadLeft(2, ' ')
                        + ". " + s;
                string d = Path.Combine(InstallDir, s);
                try
                {
                  if (VersFTP.Download(s, d, true))
                  {
                    Zeile = "+ " + Zeile;
                  }
                  else if (VersFTP.Download(s, d, true))
                  {
                    Zeile = "+ " + Zeile;
                  }
                  else
                  {
                    Zeile = "- " + Zeile;
                  }
                  // Per-file lines are debug-level, so without Debug only exceptions show.
                  DoInfo(Zeile, 'D');
                }
                catch (Exception exe)
                {
                  DoInfo(Zeile + " ==> " + exe.Message, 'E');
                }
              }
            }
          }
          else
          {
            DoInfo("Kein Update notwendig - neuere Version vorhanden", 'W');
            Result = 0;
          }
        }
        else
        {
          DoInfo("Installationsverzeichnis " + InstallDir + " nicht vorhanden", 'E');
        }
      }
      catch (Exception exe)
      {
        Result = -1;
        DoInfo("! Anwendungsfehler: " + exe.Message, 'E');
      }
      // 0 covers both "no update needed" and "no catalogue file on the server". The "! " here is
      // literal text, not type E, so AnzError is unchanged.
      if (Result == 0)
      {
        DoInfo("! Keine Dateien heruntergeladen");
      }
      else if (Result > 0)
      {
        DoInfo(string.Format("{0} Dateien heruntergeladen", Result));
        // Reading the version back from the install folder shows what the newly downloaded files
        // report.
        quavatorVersion Neu = quavatorVersion.CreateVersion_Dir(InstallDir);
        DoInfo("Neue InstDir Version: " + Neu.FrmVersion());
      }

      // The log is written on every outcome, including -1, and replaces any earlier Download.log.
      string log = Path.Combine(InstallDir, @"Download.log");
      log = Path.Combine(InstallDir, log);
      Dir.FDel(log);
      File.WriteAllText(log, this.Log);
      return Result;
    }
    
    //------------------------------------------
    private void CheckDatei(quavatorTypes.FTPclient FTP, string datei)
    {
      long Len = FTP.FtpFileSize(datei);
      DoInfo(string.Format("{0} ==> {1}", datei, Len));
    }
    public void DownloadTest(Action<string> Out = null)
    {
      _writeLine = Out;
      // A diagnostic run against the fixed remote folder V14, whatever AktVersion is. No log is
      // created, so output reaches only Out.
      quavatorTypes.FTPclient VersFTP = new quavatorTypes.FTPclient("ftp.Strato.com", "ftp_user@files.example",
                                       "<FTP_PASSWORD>",
                                       "V14");
      DoInfo("Ziel:         " + InstallDir, 'D');
      DoInfo("Inst.Version: " + VersionDir.FrmVersion(), 'D');
      DoInfo("Ftp  Version: " + VersionFTP.FrmVersion(), 'D');

      List<string> Dateien = quavatorVersion.K_Prog.OrderBy(z => z).ToList();
      DoInfo(string.Format("Anzahl Dateien: {0}", Dateien.Count), 'D');
      VersFTP.ListDirectory(@"/");
      List<string> Akt = VersFTP.ListDirectory(@"");
      // The CheckDatei calls below index entries 5 to 8, so the listing needs at least nine
      // entries or an ArgumentOutOfRangeException follows.
      _vorhanden = Akt.Where(z => z != "..").ToList();
      // TESTE Download
      string d = Path.Combine(InstallDir, "quavatorAufInstall.exe");
      //--- aus Unterverzeichnis  V14
      if (VersFTP.Download("quavatorAufInstall.exe", d, true))
      {
        DoInfo("+");
      }
      else
      {
        DoInfo("-");
      }
      //--- zweiter Aufruf
      if (VersFTP.Download("quavatorAufInstall.exe", d, true))
      {
        DoInfo("+");
      }
      else
      {
        DoInfo("-");
      }
      //--- dritter Aufruf
      if (VersFTP.Download("quavatorAufInstall.exe", d, true))
      {
        DoInfo("+");
      }
      else
      {
        DoInfo("-");
      }
      //--- Dateilaenge ermitteln
      CheckDatei(VersFTP, _vorhanden[5]);
      CheckDatei(VersFTP, _vorhanden[6]);
      CheckDatei(VersFTP, "x.cs2");
      CheckDatei(VersFTP, _vorhanden[7]);
      CheckDatei(VersFTP, _vorhanden[8]);

      string src = "";
      int i = 1;
      foreach (string item in Dateien)
      {
        src = GetVorhanden(item);
        if (src?.Length > 0)
        {
          // This pass queries absolute /V{AktVersion}/ paths and the next pass queries plain
          // names, so the two outputs can be compared. i counts every catalogue entry, so the
          // numbers skip files missing on the server.
          src = string.Format(@"/V{0}/{1}", AktVersion, src);
          bool exists = VersFTP.FtpFileExists(src);
          long len = VersFTP.FtpFileSize(src);
          DoInfo(string.Format("{0} {1} {2} ==> {3}", i, exists, src, len), 'D');
        }
        i++;
      }
      i = 1;
      foreach (string item in Dateien)
      {
        src = GetVorhanden(item);
        if (src?.Length > 0)
        {
          bool exists = VersFTP.FtpFileExists(src);
          long len = VersFTP.FtpFileSize(src);
          DoInfo(string.Format("{0} {1} {2} ==> {3}", i, exists, src, len), 'D');
        }
        i++;
      }
      // Ende
    }
  } // End of INstall
}
