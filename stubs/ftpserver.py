"""Stand-in for the vendor's FTP server (ftp.Strato.com), not the real one.

Serves the folder named on the command line read-only on 127.0.0.1 port 21 with
pyftpdlib, for both logins that the program uses. Run it with Debian's
/usr/bin/python3 (package python3-pyftpdlib). The host name stays as the code
has it; the line "127.0.0.1 ftp.Strato.com" in /etc/hosts points it here.
"""
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

LOGINS = [("<FTP_USER>", "<FTP_PASSWORD>"),              # quavatorVersion
          ("ftp_user@files.example", "<FTP_PASSWORD>")]  # DownloaderInstall


class Handler(FTPHandler):
    # Mono's FtpWebRequest sends no TYPE I before SIZE: answer it in either mode.
    def ftp_SIZE(self, path):
        mode, self._current_type = self._current_type, 'i'
        try:
            return FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = mode


def main():
    authorizer = DummyAuthorizer()
    for user, password in LOGINS:
        authorizer.add_user(user, password, sys.argv[1], perm="elr")
    Handler.authorizer = authorizer
    FTPServer(("127.0.0.1", 21), Handler).serve_forever()


if __name__ == "__main__":
    main()
