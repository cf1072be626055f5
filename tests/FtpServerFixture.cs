/*
 * Runs one real FTP server for the whole "FtpServer" test collection, serving a fresh temporary
 * folder as the home of a single account, and tears it down afterwards. The constructor launches
 * Python with an inline script, then polls the port until a TCP connection succeeds. Tests reach
 * the files directly through Root and over FTP through Connect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// テスト全体で共有する本物の FTP ｻｰﾊﾞ (Debian の python3-pyftpdlib)
/// </summary>
public class FtpServerFixture : IDisposable
{
    public const string User = "tester";
    public const string Pass = "secret";
    public readonly string Root;
    private readonly Process mServer;

    public FtpServerFixture()
    {
        Root = Path.Combine(Path.GetTempPath(), "ftptest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        //ﾊﾞﾅｰとﾛｸﾞｲﾝの応答は長く、複数行 ("220-", "230-") で届く
        ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", "-c \"import sys; from pyftpdlib import authorizers, handlers, servers; " +
            "a = authorizers.DummyAuthorizer(); a.add_user(sys.argv[1], sys.argv[2], sys.argv[3], perm='elradfmwMT', msg_login='Welcome ' * 20); " +
            "handlers.FTPHandler.authorizer = a; handlers.FTPHandler.banner = 'Banner ' * 50; " +
            "servers.FTPServer(('127.0.0.1', 21), handlers.FTPHandler).serve_forever()\" " + User + " " + Pass + " " + Root);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        mServer = Process.Start(info);
        // Redirected output is drained asynchronously so the server process cannot stall on a full
        // pipe.
        mServer.BeginOutputReadLine();
        mServer.BeginErrorReadLine();

        // Up to 100 tries 100 ms apart, about ten seconds in all; the loop stops early if the
        // process has already exited, and then cleans up before throwing.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (TcpClient probe = new TcpClient("127.0.0.1", 21))
                {
                    return;
                }
            }
            catch (SocketException)
            {
                if (mServer.HasExited)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }
        Dispose();
        throw new Exception("FTP ｻｰﾊﾞがﾎﾟｰﾄ21で起動しません");
    }

    /// <summary>
    /// ﾛｸﾞｲﾝ済みの Ftp を返す。応答は replies に ToString() の形で入る
    /// </summary>
    public Ftp Connect(List<string> replies)
    {
        Ftp ftp = new Ftp("localhost", User, Pass);
        ftp.Reply += (sender, e) => replies.Add(e.Reply.ToString());
        ftp.Connect();
        return ftp;
    }

    /// <summary>
    /// ｻｰﾊﾞのﾙｰﾄに新しい空のﾃﾞｨﾚｸﾄﾘを作り、その名前を返す
    /// </summary>
    public string NewDir()
    {
        // Eight hex characters of a GUID keep names distinct between tests that share one root.
        string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Directory.CreateDirectory(Path.Combine(Root, name));
        return name;
    }

    public void Dispose()
    {
        // Kill is skipped when the server has already exited, as on the startup failure path.
        if (!mServer.HasExited)
        {
            mServer.Kill();
            mServer.WaitForExit();
        }
        Directory.Delete(Root, true);
    }
}

[CollectionDefinition("FtpServer")]
public class FtpServerCollection : ICollectionFixture<FtpServerFixture>
{
}
