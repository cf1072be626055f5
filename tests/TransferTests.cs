/*
 * Tests the Ftp operations that open a data connection (listing, download and upload) against the
 * shared server, comparing parsed entries and transferred bytes with what is on disk under the
 * fixture's root. Each test works inside its own new directory. mLocal is a temporary local file
 * that Dispose removes after each test. The last test repeats transfers on one login to check that
 * replies and data connections stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// ﾃﾞｰﾀ接続を使う処理 (LIST, RETR, STOR)
/// </summary>
[Collection("FtpServer")]
public class TransferTests : IDisposable
{
    private readonly FtpServerFixture mServer;
    private readonly List<string> mReplies = new List<string>();
    /// <summary>
    /// GetTempFileName creates an empty file, so this path exists before any download writes to it.
    /// </summary>
    private readonly string mLocal = Path.GetTempFileName();

    public TransferTests(FtpServerFixture server)
    {
        mServer = server;
    }

    public void Dispose()
    {
        File.Delete(mLocal);
    }

    //5000ﾊﾞｲﾄのﾊﾞｯﾌｧの数倍のﾗﾝﾀﾞﾑなﾃﾞｰﾀ
    private static byte[] RandomBytes()
    {
        // 23456 bytes is four full 5000-byte buffers plus 3456, so the last read is a partial one.
        byte[] data = new byte[23456];
        new Random().NextBytes(data);
        return data;
    }

    [Fact]
    public void GetList_ParsesEachEntry()
    {
        string dir = mServer.NewDir();
        // Two spaces in the file name and one in the directory name check that list parsing keeps
        // names whole; the size 1234 is compared as a string.
        File.WriteAllBytes(Path.Combine(mServer.Root, dir, "a  b.txt"), new byte[1234]);
        Directory.CreateDirectory(Path.Combine(mServer.Root, dir, "sub dir"));
        Ftp ftp = mServer.Connect(mReplies);

        //ｶﾚﾝﾄ ("/") 以外のﾃﾞｨﾚｸﾄﾘの一覧
        FtpServerFile[] files = ftp.GetList("/" + dir).OrderBy(f => f.filename).ToArray();
        Assert.Equal(new[] { "a  b.txt", "sub dir" }, files.Select(f => f.filename));
        Assert.Equal("1234", files[0].filesize);
        Assert.Equal(new[] { false, true }, files.Select(f => f.isdirectory));
        Assert.All(files, f => Assert.NotEmpty(f.lastupdatedate));
        Assert.Equal(new[] { "/" + dir + "/a  b.txt", "/" + dir + "/sub dir" }, files.Select(f => f.fullpath));

        Exception ex = Assert.Throws<Exception>(() => ftp.GetList("missing"));
        Assert.Equal("ﾃﾞｰﾀを取得できません", ex.Message);
        ftp.CurrentDir = dir + "/sub dir";
        Assert.Empty(ftp.GetList());

        ftp.CurrentDir = "/";
        Assert.Equal("/" + dir, ftp.GetList().Single(f => f.filename == dir).fullpath);
        ftp.Disconnect();
    }

    [Fact]
    public void Download_ArrivesByteIdentical()
    {
        string dir = mServer.NewDir();
        byte[] data = RandomBytes();
        File.WriteAllBytes(Path.Combine(mServer.Root, dir, "down.bin"), data);
        Ftp ftp = mServer.Connect(mReplies);

        Exception ex = Assert.Throws<Exception>(() => ftp.Download("/" + dir + "/missing.bin", mLocal + ".missing"));
        Assert.Equal("ﾌｧｲﾙをﾀﾞｳﾝﾛｰﾄﾞできません", ex.Message);
        // A failed download must not leave a local file behind.
        Assert.False(File.Exists(mLocal + ".missing"));
        ftp.Download("/" + dir + "/down.bin", mLocal);

        Assert.Equal(data, File.ReadAllBytes(mLocal));
        Assert.Contains(" [226]", mReplies.Last());
        ftp.Disconnect();
    }

    [Fact]
    public void Upload_ArrivesByteIdentical()
    {
        string dir = mServer.NewDir();
        byte[] data = RandomBytes();
        File.WriteAllBytes(mLocal, data);
        Ftp ftp = mServer.Connect(mReplies);

        Exception ex = Assert.Throws<Exception>(() => ftp.Upload("/missing/up.bin", mLocal));
        Assert.Equal("ﾌｧｲﾙをｱｯﾌﾟﾛｰﾄﾞできません", ex.Message);
        File.WriteAllText(Path.Combine(mServer.Root, dir, "up.bin"), "kept");
        // A missing local file must throw before the remote file is touched, so its earlier
        // content survives.
        Assert.Throws<FileNotFoundException>(() => ftp.Upload("/" + dir + "/up.bin", mLocal + ".missing"));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(mServer.Root, dir, "up.bin")));
        ftp.Upload("/" + dir + "/up.bin", mLocal);

        Assert.Equal(data, File.ReadAllBytes(Path.Combine(mServer.Root, dir, "up.bin")));
        Assert.Contains(" [226]", mReplies.Last());
        ftp.Disconnect();
    }

    [Fact]
    public void ListDownloadUpload_RepeatedOnOneConnection_StayInStep()
    {
        string dir = mServer.NewDir();
        byte[] data = RandomBytes();
        File.WriteAllBytes(mLocal, data);
        Ftp ftp = mServer.Connect(mReplies);
        ftp.CurrentDir = dir;

        for (int i = 0; i < 3; i++)
        {
            ftp.Upload("f" + i + ".bin", mLocal);
            // After the upload in pass i the directory holds i + 1 files, e.g. two after the
            // second pass.
            Assert.Equal(i + 1, ftp.GetList().Length);
            ftp.Download("f" + i + ".bin", mLocal);
            Assert.Equal(data, File.ReadAllBytes(mLocal));
        }
        // Each pass makes three transfers (STOR, LIST, RETR), and each is expected to end with a
        // 226 reply, giving 3 × 3 = 9.
        Assert.Equal(9, mReplies.Count(r => r.Contains(" [226]")));
        ftp.Disconnect();
        Assert.StartsWith("QUIT [221]", mReplies.Last());
    }
}
