/*
 * A plain FTP client built on raw sockets. Connect resolves the host, opens the control socket,
 * reads the greeting and logs in with USER and PASS. Every later command goes through ExecCmd,
 * which sends ASCII text and reads the reply one byte at a time until IsReplyEnd says it is
 * complete, then raises Reply. LIST, RETR and STOR first open a passive data socket with
 * getDataSocket, send the command and require a 1xx reply, then stream data until the peer closes.
 * After that, CommandReply reads the final completion reply. All commands share mClientSocket, so
 * Connect must succeed before any other call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;


/// <summary>
/// Filled only by ParseList from one line of a Unix-style LIST output. Size and date are kept as
/// the text the server sent.
/// </summary>
public class FtpServerFile
{
    //ﾌｧｲﾙ名
    public string filename;
    //ﾌｧｲﾙｻｲｽﾞ
    public string filesize;
    //ﾌｧｲﾙ作成日
    public string lastupdatedate;
    //ﾌｧｲﾙの場所
    public string fullpath;
    /// <summary>
    /// True only when the permission field starts with 'd'. Symbolic links ('l') stay false.
    /// </summary>
    public bool isdirectory;
}


/// <summary>
/// One server reply. cmd stays null for the completion replies read by CommandReply, because only
/// ExecCmd sets it.
/// </summary>
public class cmdReply
{

    public string cmd;
    //応答ｺｰﾄﾞ
    public string code;
    //返信ﾒｯｾｰｼﾞ
    public string msg;

    //ｺﾏﾝﾄﾞと応答を返す
    public override string ToString()
    {
        // For example, cmd "CWD", code "250" and msg "Done" give "CWD [250]Done". A null cmd
        // prints as empty text.
        return cmd + " [" + code + "]" + msg;
    }
}


/// <summary>
/// Carries one parsed reply to Reply subscribers.
/// </summary>
public class ReplyEventArgs : EventArgs
{

    private cmdReply _reply;

    public ReplyEventArgs(cmdReply reply)
    {
        _reply = reply;
    }
    public cmdReply Reply
    {
        get { return _reply; }
    }
}

public delegate void ReplyEventHandler(object sender, ReplyEventArgs e);

public class Ftp
{

    #region "Event"

    /// <summary>
    /// Raised for the greeting, for each ExecCmd reply and for each non-empty completion reply.
    /// </summary>
    public event ReplyEventHandler Reply;

    #endregion
    #region "OnEvent"

    protected virtual void OnReply(ReplyEventArgs e)
    {

        // With no subscriber, replies are simply dropped and nothing else records them.
        if (Reply != null)
        {
            Reply(this, e);
        }
    }

    #endregion

    #region "ｲﾝｽﾀﾝｽ変数"


    //ﾎｽﾄ名
    private string mFtpServer;

    //TCPﾎﾟｰﾄ番号
    private int mPort;
    //ﾕｰｻﾞ名
    private string mUserID;
    //ﾊﾟｽﾜｰﾄﾞ
    private string mUserPassword;
    //Socket
    private Socket mClientSocket;
    #endregion

    #region "ｺﾝｽﾄﾗｸﾀ"
    /// <summary>
    /// ｺﾝｽﾄﾗｸﾀ
    /// </summary>
    public Ftp() : this(null, null, null)
    {
    }

    /// <param name="server">ﾎｽﾄ名 ex. ftp.xxx.com</param>
    /// <param name="user">ﾕｰｻﾞ名</param>
    /// <param name="pass">ﾊﾟｽﾜｰﾄﾞ</param>
    public Ftp(string server, string user, string pass)
    {
        mFtpServer = server;
        mUserID = user;
        mUserPassword = pass;
        // No member changes the port after this, so every connection goes to port 21.
        mPort = 21; //規定値はFTPﾎﾟｰﾄの21

    }
    #endregion

    /// <summary>
    /// FTP 切断
    /// </summary>
    public void Disconnect()
    {

        // When there is no socket, the method does nothing. Nulling the field makes a second call
        // skip too.
        if (mClientSocket != null)
        {
            // QUIT is sent and its reply read before the socket is shut down.
            ExecCmd("QUIT" + "\r\n");
            mClientSocket.Shutdown(SocketShutdown.Both);
            mClientSocket.Close();
            mClientSocket = null;
        }

    }

    /// <summary>
    /// FTPへ接続
    /// </summary>
    public void Connect()
    {
        //ﾎｽﾄ名またはﾕｰｻﾞ名,ﾊﾟｽﾜｰﾄﾞが指定されていなければ処理を抜ける
        if (string.IsNullOrEmpty(FtpServer) || string.IsNullOrEmpty(UserID) || string.IsNullOrEmpty(Password))
        {
            // Returns without connecting and without an error, so callers must check the three
            // values themselves.
            return;
        }

        IPHostEntry HostEntry = Dns.Resolve(FtpServer);
        // Only the first resolved address is tried.
        IPAddress IPadr = HostEntry.AddressList[0];

        IPEndPoint EPhost = new IPEndPoint(IPadr, mPort); //ｴﾝﾄﾞﾎﾟｲﾝﾄを作成する

        cmdReply reply = new cmdReply();

        try
        {
            mClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            mClientSocket.Connect(EPhost); //Host側－＞FTPｻｰﾊﾞへｺﾈｸﾄする

            byte[] Buffer = new byte[256];
            Buffer.Initialize();
            //FTP接続に成功すると情報を受け取ることができる
            //複数行の応答は最終行まで受け取る
            string retValue = string.Empty;
            int received;
            do
            {
                // Reading one byte at a time stops exactly at the reply's end, so no bytes of a
                // later reply are consumed here. The loop also ends if the server closes the
                // connection (Receive returns 0).
                received = mClientSocket.Receive(Buffer, 1, SocketFlags.None);
                retValue += System.Text.Encoding.ASCII.GetString(Buffer, 0, received);
            } while (received != 0 && !IsReplyEnd(retValue));
            reply.cmd = "CONNECT";
            // For example, "220 Ready\r\n" gives code "220" and msg "Ready". For a multi-line
            // reply, msg holds only the text of the first line.
            reply.code = retValue.Substring(0, 3);
            reply.msg = retValue.Substring(4, retValue.IndexOf("\r\n") - 4);
            OnReply(new ReplyEventArgs(reply));

            //User
            reply = ExecCmd("USER " + SafeArg(UserID) + "\r\n");
            //PASS
            reply = ExecCmd("PASS " + SafeArg(Password) + "\r\n");

            // Only the PASS reply is checked. Any code other than 230 (logged in) throws.
            if (reply.code != "230")
            {
                throw (new Exception("ログインできませんでした"));
            }

        }
        catch (Exception ex)
        {
            throw (ex);
        }
    }

    public void cmdSYST()
    {
        ExecCmd("SYST" + "\r\n");
    }

    /// <summary>
    /// FTP ｻｰﾊﾞのﾌｧｲﾙを削除する
    /// </summary>
    public void RemoveFile(string file)
    {
        // The reply is not checked here, so a failed DELE shows only through the Reply event.
        // RemoveDir and CreateDir behave the same way.
        ExecCmd("DELE " + SafeArg(file) + "\r\n");
    }

    /// <summary>
    /// FTP ｻｰﾊﾞのﾃﾞｨﾚｸﾄﾘを削除する
    /// </summary>
    public void RemoveDir(string dir)
    {
        ExecCmd("RMD " + SafeArg(dir) + "\r\n");
    }

    /// <summary>
    /// FTP ｻｰﾊﾞ上に新規ﾃﾞｨﾚｸﾄﾘを作成する
    /// </summary>
    public void CreateDir(string dir)
    {
        ExecCmd("MKD " + SafeArg(dir) + "\r\n");
    }

    /// <summary>
    /// カレントディレクトリを設定する
    /// </summary>
    public string CurrentDir
    {
        get
        {
            //PWD ｶﾚﾝﾄﾃﾞｨﾚｸﾄﾘの取得
            string retCurDir = ExecCmd("PWD" + "\r\n").msg;
            // Cuts the text up to the first space after the closing quote. For example, "/home/u"
            // is current gives "/home/u" with its quotes. The quotes then become spaces that Trim
            // removes. A space inside the path is kept, because the search starts after the
            // closing quote.
            retCurDir = retCurDir.Substring(0, retCurDir.IndexOf(" ", retCurDir.IndexOf('"', 1) + 1));
            retCurDir = retCurDir.Replace('"', ' ');
            return retCurDir.Trim();

        }
        set
        {
            //CWD ｶﾚﾝﾄﾃﾞｨﾚｸﾄﾘの変更
            cmdReply reply = ExecCmd("CWD " + SafeArg(value) + "\r\n");
            // Any reply other than 250 throws, so a successful return means the server accepted
            // the change.
            if (reply.code != "250") //250=[Requested file action okay, completed (CWD)]
            {
                throw (new Exception("指定されたﾘﾓｰﾄﾃﾞｨﾚｸﾄﾘに移動できません"));
            }
        }

    }

    /// <summary>
    /// FTPｻｰﾊﾞのﾌｧｲﾙ一覧を取得する
    /// </summary>
    public FtpServerFile[] GetList()
    {
        // Sends PWD first, then LIST for that path: two round trips.
        return GetList(CurrentDir);
    }

    /// <summary>
    /// FTPｻｰﾊﾞのﾌｧｲﾙ一覧を取得する
    /// </summary>
    /// <param name="curDir">現在のﾃﾞｨﾚｸﾄﾘ</param>
    public FtpServerFile[] GetList(string curDir)
    {
        FtpServerFile[] files = null; //ﾌｧｲﾙ一覧の配列
        string[] splitBuf = null;
        string allInformation = null;

        //LISTｺﾏﾝﾄﾞの実行
        ExecDataCmd("LIST " + SafeArg(curDir) + "\r\n", ref allInformation);
        // Turns each CRLF into a single CR so the split below needs one separator character.
        allInformation = allInformation.Replace("\r\n", "\r");

        //9項目に満たない行 (空行や "total" の集計行) は除く
        splitBuf = Array.FindAll(allInformation.Split("\r".ToCharArray()), s => s.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Length >= 9);
        files = new FtpServerFile[splitBuf.Length];

        //ﾌｧｲﾙ情報の取得
        for (int i = 0; i < files.Length; i++)
        {
            // Each kept line becomes one entry, in server order.
            files[i] = ParseList(splitBuf[i], curDir);
        }

        return files;
    }

    /// <summary>
    /// ﾌｧｲﾙ一覧の解析
    /// </summary>
    /// <param name="file">ﾌｧｲﾙ一覧の一行ごとの文字列</param>
    /// <param name="dir">一覧を取得したﾃﾞｨﾚｸﾄﾘ</param>
    private FtpServerFile ParseList(string file, string dir)
    {
        //ﾌｧｲﾙ情報の作成
        FtpServerFile fr = new FtpServerFile();

        //文字はﾀﾌﾞではなく複数のｽﾍﾟｰｽだが、Splitで指定できるのは
        //1文字のみなので2度行っている
        string[] splitBuf = file.Split(" ".ToCharArray());

        //作業用StringBuilderｵﾌﾞｼﾞｪｸﾄ
        StringBuilder workString = new StringBuilder();

        // Runs of spaces produce empty items in the split. Skipping them and rejoining with single
        // spaces leaves exactly one space between fields.
        foreach (string s in splitBuf)
        {
            if (s.Trim().Length == 0)
            {
                //空の場合は何もしない
            }
            else
            {
                //StringBuilderに再結合する際、間にｽﾍﾟｰｽを挿入
                workString.Append(s);
                workString.Append(" ");
            }
        }
        //Trimで余計な空白を削除し、ｽﾍﾟｰｽごとにﾌｧｲﾙ情報を分割
        splitBuf = workString.ToString().Trim().Split(" ".ToCharArray());

        //各情報の取得
        fr.isdirectory = (splitBuf[0][0] == 'd');
        // Fields are 0 permissions, 4 size and 5 to 7 date. For example, "Jan", "5" and "12:00"
        // become "Jan 5 12:00".
        fr.filesize = splitBuf[4];
        fr.lastupdatedate = splitBuf[5];
        fr.lastupdatedate += " " + splitBuf[6];
        // Next, the name is cut from the original line by removing the first eight fields with
        // their spaces, so spaces inside names survive. For links, the " -> target" part is also
        // removed.
        fr.lastupdatedate += " " + splitBuf[7];
        //ﾌｧｲﾙ名は9項目目から行末まで (ｽﾍﾟｰｽを含む名前もそのまま、ﾘﾝｸは " -> ﾘﾝｸ先" を除く)
        fr.filename = System.Text.RegularExpressions.Regex.Replace(file, splitBuf[0][0] == 'l' ? @"^\s*(\S+\s+){8}| -> .*$" : @"^\s*(\S+\s+){8}", "");

        //ﾌｧｲﾙのﾌﾙﾊﾟｽを作成
        fr.fullpath = (dir ?? "").TrimEnd('/') + "/" + fr.filename;

        // fullpath joins dir and name with one slash. For example, dir "/pub/" and name "a.txt"
        // give "/pub/a.txt", and a null dir gives "/a.txt".
        return fr;

    }

    #region "Download"
    /// <summary>
    /// ﾀﾞｳﾝﾛｰﾄﾞ実行
    /// </summary>
    /// <param name="serverFile">ﾀﾞｳﾝﾛｰﾄﾞ元ﾌｧｲﾙのﾌﾙﾊﾟｽ</param>
    /// <param name="clientFile">ﾀﾞｳﾝﾛｰﾄﾞ先ﾌｧｲﾙのﾌﾙﾊﾟｽ</param>
    public void Download(string serverFile, string clientFile)
    {
        Socket srvSocket = null;
        FileStream outPutStream = null;
        // Data is copied in chunks of at most 5000 bytes.
        byte[] Buffer = new byte[5000];

        int ContentLength = 0;
        cmdReply reply = null;

        try
        {
            //ﾃﾞｰﾀﾎﾟｰﾄに接続
            srvSocket = getDataSocket();
            //ﾃﾞｰﾀ属性の変更 (ﾊﾞｲﾅﾘ-> (I)mage)
            ExecCmd("TYPE I" + "\r\n");

            //RETRｺﾏﾝﾄﾞの実行 (1xx 以外の応答はｴﾗｰ)
            reply = ExecCmd("RETR " + SafeArg(serverFile) + "\r\n");
            // On this throw, finally still closes the data socket. It skips CommandReply because
            // no 1xx reply was seen.
            if (!reply.code.StartsWith("1"))
            {
                throw (new Exception("ﾌｧｲﾙをﾀﾞｳﾝﾛｰﾄﾞできません"));
            }
            //書き出し用のﾌｧｲﾙｽﾄﾘｰﾑ
            outPutStream = new FileStream(clientFile, FileMode.Create);

            // The end of the file is known only when the server closes the data connection and
            // Receive returns 0.
            while (true)
            {
                Buffer.Initialize();
                ContentLength = srvSocket.Receive(Buffer, Buffer.Length, SocketFlags.None);

                if (ContentLength == 0)
                {
                    break;
                }
                // Only the bytes received in this round are written, so leftover bytes in the
                // buffer never reach the file.
                outPutStream.Write(Buffer, 0, ContentLength);
            }
        }
        finally
        {
            if (outPutStream != null)
            {
                // The file is closed first so it is complete even if shutting down the socket
                // throws.
                outPutStream.Close();
            }
            if (srvSocket != null)
            {
                srvSocket.Shutdown(SocketShutdown.Both);
                srvSocket.Close();
                srvSocket = null;
            }
            //転送完了の応答は 1xx の応答の後にだけ届く
            if (reply != null && reply.code.StartsWith("1"))
            {
                // Reading the completion reply here keeps it from being taken as the reply to the
                // next ExecCmd.
                CommandReply();
            }
        }
    }
    #endregion

    #region "ﾌｧｲﾙのｱｯﾌﾟﾛｰﾄﾞ"
    /// <summary>
    /// ﾌｧｲﾙのｱｯﾌﾟﾛｰﾄﾞ
    /// </summary>
    /// <param name="serverFile">ｱｯﾌﾟﾛｰﾄﾞ先ﾌｧｲﾙのﾌﾙﾊﾟｽ</param>
    /// <param name="clientFile">ｱｯﾌﾟﾛｰﾄﾞ元ﾌｧｲﾙのﾌﾙﾊﾟｽ</param>
    public void Upload(string serverFile, string clientFile)
    {

        Socket srvSocket = null;
        FileStream inputStream = null;
        byte[] Buffer = new byte[5000];

        int ContentLength = 0;
        cmdReply reply = null;

        try
        {
            //ﾃﾞｰﾀﾎﾟｰﾄに接続
            srvSocket = getDataSocket();
            //ﾃﾞｰﾀﾀｲﾌﾟの変更 (ascii から (I)mage に上書き)
            ExecCmd("TYPE I" + "\r\n");
            //読み出し用のﾌｧｲﾙｽﾄﾘｰﾑ (STOR の前に開き、開けなければｻｰﾊﾞのﾌｧｲﾙに触れない)
            inputStream = new FileStream(clientFile, FileMode.Open, FileAccess.Read);
            //STORｺﾏﾝﾄﾞの実行 (1xx 以外の応答はｴﾗｰ)
            reply = ExecCmd("STOR " + SafeArg(serverFile) + "\r\n");
            if (!reply.code.StartsWith("1"))
            {
                throw (new Exception("ﾌｧｲﾙをｱｯﾌﾟﾛｰﾄﾞできません"));
            }
            while (true)
            {
                // Read returns 0 at end of file, which ends the loop. An empty file sends no
                // bytes.
                ContentLength = inputStream.Read(Buffer, 0, Buffer.Length);
                if (ContentLength == 0)
                {
                    break;
                }
                // The server learns the upload is complete only when this socket is closed in
                // finally.
                srvSocket.Send(Buffer, ContentLength, SocketFlags.None);

            }

        }
        finally
        {
            if (inputStream != null)
            {
                inputStream.Close();
            }
            if (srvSocket != null)
            {
                // Shutdown before Close makes the server see the end of data before the completion
                // reply is read.
                srvSocket.Shutdown(SocketShutdown.Both);
                srvSocket.Close();
                srvSocket = null;
            }
            //転送完了の応答は 1xx の応答の後にだけ届く
            if (reply != null && reply.code.StartsWith("1"))
            {
                CommandReply();
            }
        }
    }

    #endregion

    /// <summary>
    /// ﾃﾞｰﾀﾎﾟｰﾄに接続したｿｹｯﾄを返す
    /// </summary>
    private Socket getDataSocket()
    {
        Socket dtpSocket = null;
        string DTPServerIP = null;
        int DTPPortNo = 0;
        cmdReply reply = null;

        //Pasvｺﾏﾝﾄﾞの実行
        reply = ExecCmd("PASV" + "\r\n");
        // The reply text holds "(h1,h2,h3,h4,p1,p2)". The text inside the parentheses is extracted
        // below.
        DTPServerIP = reply.msg;
        //IP情報の抽出
        DTPServerIP = DTPServerIP.Remove(0, DTPServerIP.IndexOf('(') + 1);
        DTPServerIP = DTPServerIP.Substring(0, DTPServerIP.IndexOf(')'));

        string[] IPInfo = DTPServerIP.Split(",".ToCharArray());

        // The first four numbers become the dotted IPv4 address.
        DTPServerIP = IPInfo[0] + "." + IPInfo[1] + "." + IPInfo[2] + "." + IPInfo[3];

        //ﾘｽﾅｰ ﾎﾟｰﾄ番号を算出
        DTPPortNo = int.Parse(IPInfo[4]) * 256 + int.Parse(IPInfo[5]);

        dtpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // The data socket is returned already connected. The caller must shut it down and close
        // it.
        dtpSocket.Connect(new IPEndPoint(IPAddress.Parse(DTPServerIP), DTPPortNo));

        return dtpSocket;

    }

    /// <summary>
    /// ﾃﾞｰﾀﾎﾟｰﾄ経由で必要ﾃﾞｰﾀを取得する（ﾌｧｲﾙ一覧情報など）
    /// </summary>
    private int ExecDataCmd(string cmd, ref string outputData)
    {

        Socket srvSocket = null;
        cmdReply reply = null;
        try
        {
            //ﾃﾞｰﾀﾎﾟｰﾄに接続
            srvSocket = getDataSocket();

            //ｺﾏﾝﾄﾞの実行 (1xx 以外の応答はｴﾗｰ)
            reply = ExecCmd(cmd);
            // A non-1xx reply throws, and outputData keeps its old value.
            if (!reply.code.StartsWith("1"))
            {
                throw (new Exception("ﾃﾞｰﾀを取得できません"));
            }

            byte[] Buffer = new byte[1024];

            StringBuilder stringBuf = new StringBuilder();
            int ContentLength;

            do
            {
                Buffer.Initialize();
                ContentLength = srvSocket.Receive(Buffer, Buffer.Length, SocketFlags.None);
                // ASCII is single-byte, so splitting between chunks never breaks a character.
                // Bytes above 127 decode as '?'.
                stringBuf.Append(Encoding.ASCII.GetString(Buffer, 0, ContentLength));

            } while (ContentLength != 0);

            //文字列ﾊﾞｯﾌｧを文字列化し、返信先の変数に渡す
            outputData = stringBuf.ToString();

        }
        finally
        {
            // The socket is closed before the completion reply is read, as in Download.
            if (srvSocket != null)
            {
                srvSocket.Shutdown(SocketShutdown.Both);
                srvSocket.Close();
                srvSocket = null;
            }
            //転送完了の応答は 1xx の応答の後にだけ届く
            if (reply != null && reply.code.StartsWith("1"))
            {
                CommandReply();
            }
        }

        // Always returns 1. The data itself comes back only through outputData.
        return 1;


    }

    /// <summary>
    /// 応答ｺｰﾄﾞの取得
    /// </summary>
    private void CommandReply()
    {

        string strRetPassive = string.Empty;
        byte[] Buffer = new byte[1024];
        int retValue = 0;
        cmdReply replyResult = new cmdReply();

        do
        {
            Buffer.Initialize();
            // Reads one byte at a time, like ExecCmd, so nothing belonging to the next reply is
            // consumed.
            retValue = mClientSocket.Receive(Buffer, 1, SocketFlags.None);
            strRetPassive += Encoding.ASCII.GetString(Buffer, 0, retValue);
        } while (retValue != 0 && !IsReplyEnd(strRetPassive));

        //応答が無い場合は処理抜け
        if (strRetPassive.Length == 0)
        {
            // An empty text means the connection closed before any byte arrived, so no event is
            // raised.
            return;
        }

        replyResult.code = strRetPassive.Substring(0, 3);
        // Unlike ExecCmd, msg keeps every line of a multi-line reply, trimmed only at its ends.
        replyResult.msg = strRetPassive.Substring(4).Trim();
        OnReply(new ReplyEventArgs(replyResult));

    }

    /// <summary>
    /// 応答を最終行まで受け取ったか (複数行の応答 "xyz-" は "xyz " で始まる行で終わる)
    /// </summary>
    private static bool IsReplyEnd(string reply)
    {
        // "220-Hi\r\n" alone gives false, since the dash marks more lines to come. After
        // "220-Hi\r\n220 Ok\r\n" arrives, it gives true. "331 ok\r\n" gives true at once. Text
        // shorter than four characters counts as ended once it ends with CRLF.
        return reply.EndsWith("\r\n") && (reply.Length < 4 || reply[3] != '-' || reply.Contains("\r\n" + reply.Substring(0, 3) + " "));
    }

    /// <summary>
    /// ｺﾏﾝﾄﾞ引数から改行文字を取り除く
    /// </summary>
    private static string SafeArg(string value)
    {
        if (value == null)
        {
            return null;
        }
        // Removing CR and LF keeps an argument from ending the command line early and starting a
        // second command.
        return value.Replace("\r", "").Replace("\n", "");
    }

    /// <summary>
    /// サーバーにコマンドを発行する
    /// </summary>
    private cmdReply ExecCmd(string cmd)
    {
        byte[] Buffer = new byte[512];
        byte[] retBuffer = new byte[1024];
        int retValue = 0;
        cmdReply replyResult = new cmdReply();
        string retMessage = string.Empty;

        Buffer.Initialize();
        // Buffer is replaced by the encoded command, so its 512-byte size is never used.
        Buffer = Encoding.ASCII.GetBytes(cmd);

        if (mClientSocket.Send(Buffer) != Buffer.Length)
        {
            // When fewer bytes are sent than encoded, the method returns null without reading any
            // reply.
            return null;
        }

        retBuffer.Initialize();
        do
        {
            // Stops at the reply's last line or when the server closes the connection.
            retValue = mClientSocket.Receive(retBuffer, 1, SocketFlags.None);
            retMessage += Encoding.ASCII.GetString(retBuffer, 0, retValue);
        } while (retValue != 0 && !IsReplyEnd(retMessage));

        cmd = cmd.Replace("\r", "");
        cmd = cmd.Replace("\n", "");
        // cmd is stored without CRLF, so ToString shows for example "PWD [257]...".
        replyResult.cmd = cmd;
        replyResult.code = retMessage.Substring(0, 3);
        // Keeps only the first line's text after the code and its separator.
        replyResult.msg = retMessage.Substring(4, retMessage.IndexOf("\r\n") - 4);
        OnReply(new ReplyEventArgs(replyResult));

        return replyResult;

    }
    #region "プロパティ"

    /// <summary>
    /// ホスト名
    /// </summary>
    public string FtpServer
    {
        // Connect reads these properties, so changes take effect at the next Connect.
        get { return mFtpServer; }
        set { mFtpServer = value; }
    }

    /// <summary>
    /// ユーザ名
    /// </summary>
    public string UserID
    {
        get { return mUserID; }
        set { mUserID = value; }
    }

    /// <summary>
    /// パスワード
    /// </summary>
    public string Password
    {
        get { return mUserPassword; }
        set { mUserPassword = value; }
    }
    #endregion


}
