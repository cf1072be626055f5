/*
 * Logs in to the host named on the command line with the given user and password, echoes every
 * server reply to the console, prints one tab-separated line per entry of the current remote
 * directory, then disconnects.
 */
using System;

/// <summary>
/// 使用例: ﾛｸﾞｲﾝしてｶﾚﾝﾄﾃﾞｨﾚｸﾄﾘの一覧を表示する
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.WriteLine("usage: Example HOST USER PASSWORD");
            return;
        }

        Ftp ftp = new Ftp(args[0], args[1], args[2]);
        ftp.Reply += (sender, e) => Console.WriteLine(e.Reply);
        ftp.Connect();

        foreach (FtpServerFile file in ftp.GetList())
        {
            Console.WriteLine("{0}\t{1}\t{2}\t{3}", file.filename, file.filesize, file.lastupdatedate,
                file.isdirectory ? "directory" : "file");
        }

        ftp.Disconnect();
    }
}
