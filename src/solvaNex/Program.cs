/*
 * Command-line entry: registers four typed options, parses them, configures a DownloaderInstall,
 * then runs either the connection test, which exits 0, or the install, which exits 1 only when it
 * returns -1.
 */
using melvaVel.CmdLine;

namespace solvaNex
{
  public class Program
  {
    public static int Main()
    {
      ProgMngr prog = new ProgMngr();
      prog.AddParam("Version", "Hauptversion, Verzeichnis V<Zahl>", 'I', 0);
      prog.AddParam("Force", "Download auch ohne neuere Version", 'B', false);
      prog.AddParam("Debug", "Alle Meldungen anzeigen", 'B', false);
      prog.AddParam("Test", "Verbindungstest", 'B', false);
      prog.GetOptions();

      DownloaderInstall install = new DownloaderInstall((int)prog["Version"]);
      install.Force = (bool)prog["Force"];
      install.Debug = (bool)prog["Debug"];
      if ((bool)prog["Test"])
      {
        install.DownloadTest(z => prog.WriteInfo(z));
        return 0;
      }
      return (install.DownloadInstall(z => prog.WriteInfo(z)) == -1) ? 1 : 0;
    }
  }
}
