/*
 * Wraps FtpWebRequest for one server and login. GetRequest builds every request from a path and an
 * FTP method, GetLines turns a text reply into lines, and the public methods only choose the
 * method and shape the result. Each request opens its own connection. Failures in GetLines reach
 * the caller as WebException, while Download and FtpFileSize turn some failures into return
 * values.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace quavatorTypes
{
    /// <summary>
    /// FTP-Zugriff ueber FtpWebRequest, immer binaer.
    /// Ein Name mit "/" am Anfang gilt ab dem Wurzelverzeichnis, jeder andere ab dem aktuellen Verzeichnis.
    /// </summary>
    public class FTPclient
    {
        public string Hostname { get; private set; }
        private readonly string _username;
        private readonly string _password;
        /// <summary>
        /// Prefix for relative names; it is empty when the three-argument constructor is used.
        /// </summary>
        private readonly string _currentDirectory;

        public FTPclient(string hostname, string username, string password)
            : this(hostname, username, password, "")
        {
        }

        public FTPclient(string hostname, string username, string password, string currentDirectory)
        {
            Hostname = hostname;
            _username = username;
            _password = password;
            _currentDirectory = currentDirectory;
        }

        private FtpWebRequest GetRequest(string pfad, string methode)
        {
            // Example: with current directory "V16", "a.txt" becomes "V16/a.txt"; with an empty
            // one it becomes "/a.txt", and the leading slash is trimmed below so the URI has one
            // slash after the host.
            if (!pfad.StartsWith("/"))
            {
                pfad = _currentDirectory + "/" + pfad;
            }
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + Hostname + "/" + pfad.TrimStart('/'));
            request.Credentials = new NetworkCredential(_username, _password);
            request.Method = methode;
            request.UseBinary = true;
            // KeepAlive off closes the control connection after each response, so calls do not
            // share a connection.
            request.KeepAlive = false;
            return request;
        }

        private List<string> GetLines(string pfad, string methode)
        {
            List<string> zeilen = new List<string>();
            // Disposing the response and the reader together releases the data connection once the
            // last line is read.
            using (WebResponse response = GetRequest(pfad, methode).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string zeile;
                while ((zeile = reader.ReadLine()) != null)
                {
                    zeilen.Add(zeile);
                }
            }
            return zeilen;
        }

        public string[] DownloadLines(string pfad)
        {
            return GetLines(pfad, WebRequestMethods.Ftp.DownloadFile).ToArray();
        }

        public List<string> ListDirectory(string verzeichnis)
        {
            return GetLines(verzeichnis, WebRequestMethods.Ftp.ListDirectory);
        }

        public bool Download(string quelle, string ziel, bool permitOverwrite)
        {
            // Refuses before contacting the server, so an existing target stays untouched.
            if (!permitOverwrite && File.Exists(ziel))
            {
                return false;
            }
            try
            {
                // GetResponse runs before File.Create, so a failed request leaves no new or
                // truncated target file.
                using (WebResponse response = GetRequest(quelle, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream datei = File.Create(ziel))
                {
                    stream.CopyTo(datei);
                }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        // -1, wenn die Datei auf dem Server fehlt
        public long FtpFileSize(string datei)
        {
            // Only the "file unavailable" status maps to -1; every other WebException propagates
            // to the caller.
            try
            {
                using (WebResponse response = GetRequest(datei, WebRequestMethods.Ftp.GetFileSize).GetResponse())
                {
                    return response.ContentLength;
                }
            }
            catch (WebException ex) when ((ex.Response as FtpWebResponse)?.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
                return -1;
            }
        }

        public bool FtpFileExists(string datei)
        {
            // A zero-byte file still counts as present, because only -1 means missing.
            return FtpFileSize(datei) >= 0;
        }
    }
}
