/*
 * Exercises the Ftp operations that use only the control connection against the shared live
 * server, checking both the effects in the server's root folder and the reply strings delivered
 * through the Reply event. Each test collects replies in its own list. A fresh login yields three
 * entries (connect, USER, PASS), so any later reply is read from index 3 onward. Tests that log in
 * end with Disconnect so the server sees QUIT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// 制御接続だけを使う処理 (接続, SYST, PWD/CWD, MKD/RMD, DELE, QUIT)
/// </summary>
[Collection("FtpServer")]
public class CommandTests
{
    private readonly FtpServerFixture mServer;
    /// <summary>
    /// xUnit builds a new instance for each test, so this list starts empty every time.
    /// </summary>
    private readonly List<string> mReplies = new List<string>();

    public CommandTests(FtpServerFixture server)
    {
        mServer = server;
    }

    [Fact]
    public void Connect_LogsInAndReportsEachReply()
    {
        Ftp ftp = mServer.Connect(mReplies);

        Assert.StartsWith("CONNECT [220]", mReplies[0]);
        Assert.StartsWith("USER " + FtpServerFixture.User + " [331]", mReplies[1]);
        Assert.StartsWith("PASS " + FtpServerFixture.Pass + " [230]", mReplies[2]);
        ftp.Disconnect();
        Assert.StartsWith("QUIT [221]", mReplies[3]);
    }

    [Fact]
    public void Connect_WrongPassword_Throws()
    {
        Ftp ftp = new Ftp("localhost", FtpServerFixture.User, "wrong");

        Exception ex = Assert.Throws<Exception>(() => ftp.Connect());
        Assert.Equal("ログインできませんでした", ex.Message);
    }

    [Fact]
    public void Connect_MissingHostUserOrPassword_ReturnsWithoutConnecting()
    {
        // Both an Ftp with no settings and one with an empty password are expected to skip
        // connecting, so neither Connect nor Disconnect may raise any reply.
        foreach (Ftp ftp in new[] { new Ftp(), new Ftp("localhost", FtpServerFixture.User, "") })
        {
            ftp.Reply += (sender, e) => mReplies.Add(e.Reply.ToString());
            ftp.Connect();
            ftp.Disconnect();
        }

        Assert.Empty(mReplies);
    }

    [Fact]
    public void CmdSYST_ReportsSystemReply()
    {
        Ftp ftp = mServer.Connect(mReplies);

        ftp.cmdSYST();

        Assert.StartsWith("SYST [215]", mReplies[3]);
        ftp.Disconnect();
    }

    [Fact]
    public void CurrentDir_ReadsAndChangesRemoteDirectory()
    {
        // The space in the name checks that the directory path survives intact; the server reports
        // it back with a leading slash.
        string dir = mServer.NewDir() + "/my dir";
        Directory.CreateDirectory(Path.Combine(mServer.Root, dir));
        Ftp ftp = mServer.Connect(mReplies);

        Assert.Equal("/", ftp.CurrentDir);
        ftp.CurrentDir = dir;
        Assert.Equal("/" + dir, ftp.CurrentDir);
        Exception ex = Assert.Throws<Exception>(() => ftp.CurrentDir = "missing");
        Assert.Equal("指定されたﾘﾓｰﾄﾃﾞｨﾚｸﾄﾘに移動できません", ex.Message);
        ftp.Disconnect();
    }

    [Fact]
    public void CreateDirRemoveDirRemoveFile_ChangeServerFolder()
    {
        string dir = Path.Combine(mServer.Root, "made");
        string file = Path.Combine(mServer.Root, "gone.txt");
        File.WriteAllText(file, "x");
        Ftp ftp = mServer.Connect(mReplies);

        ftp.CreateDir("made");
        Assert.True(Directory.Exists(dir));
        ftp.RemoveDir("made");
        Assert.False(Directory.Exists(dir));
        ftp.RemoveFile("gone.txt");
        Assert.False(File.Exists(file));
        ftp.Disconnect();
    }

    [Fact]
    public void Disconnect_SendsQuitOnce()
    {
        Ftp ftp = mServer.Connect(mReplies);

        ftp.Disconnect();
        ftp.Disconnect();

        // Three login replies plus one QUIT: the second Disconnect must add nothing.
        Assert.Equal(4, mReplies.Count);
        Assert.StartsWith("QUIT [221]", mReplies[3]);
    }
}
