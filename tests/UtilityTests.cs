/*
 * Tests the message queues, alarm ringing, script start, CSV and image saving, and old-folder
 * cleanup. Tests that touch disk work in their own new folder under the temp path, named with a
 * Guid. Tests that wait on a background effect (an alarm ending, a script's output) poll for up to
 * 10 s.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Xml;
using WELLAVIO.EAP.Utility;
using WELLAVIO.EAP.Utlity;
using Xunit;

public class UtilityTests
{
    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "wellavio_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void MessagesQueueByIndexAndPopInOrder()
    {
        // The last argument picks the queue. Each index is expected to pop in push order, apart
        // from the other indexes.
        MessageUtility.PushMessage("T1", "first", MessageEnum.AllOK, 0);
        MessageUtility.PushMessage("T2", "other", MessageEnum.CameraError, 1);
        MessageUtility.PushMessage("T1", "second", MessageEnum.CheckFail, 0);

        MessageItem item;
        Assert.True(MessageUtility.PopMessage(out item, 0));
        Assert.Equal("first", item.Message);
        Assert.True(MessageUtility.PopMessage(out item, 0));
        Assert.Equal(MessageEnum.CheckFail, item.MessageType);
        // An empty queue gives false and sets the out item to null.
        Assert.False(MessageUtility.PopMessage(out item, 0));
        Assert.Null(item);
        Assert.True(MessageUtility.PopMessage(out item, 1));
        Assert.Equal("T2", item.DeviceID);
        Assert.False(MessageUtility.PopMessage(out item, 1));
    }

    static string WriteWav(string folder)
    {
        // 0.2 s of 8 kHz, 8-bit mono PCM silence
        string path = Path.Combine(folder, "ring.wav");
        int samples = 1600;
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            // ToCharArray makes BinaryWriter write just the four ASCII bytes, without the length
            // prefix that Write(string) puts before a string. The RIFF size is 36 + 1600 = 1636.
            w.Write("RIFF".ToCharArray()); w.Write(36 + samples); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
            // Byte rate 8000 is 8000 samples/s × 1 channel × 1 byte, with a block align of 1 and 8
            // bits per sample; 1600 data bytes at 8000 per second play 0.2 s.
            w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write("data".ToCharArray()); w.Write(samples); w.Write(new byte[samples]);
        }
        return path;
    }

    /// <summary>
    /// Two alarms share one wav file. Passing 10 as the second messageID gives both alarms the same
    /// messageID, which AlarmInitRejectsNullNodeAndSharedMessageID expects to be refused.
    /// </summary>
    static XmlNode AlarmsNode(string wav, int secondMessageID)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(string.Format(
            "<Alarms><Alarm id=\"1\" messageID=\"10\" timePlaying=\"1\" path=\"{0}\" text=\"door\" />" +
            "<Alarm id=\"2\" messageID=\"{1}\" timePlaying=\"60\" path=\"{0}\" text=\"laser\" /></Alarms>", wav, secondMessageID));
        return doc.DocumentElement;
    }

    [Fact]
    public void AlarmRingsUntilItsTimeOrStopped()
    {
        string wav = WriteWav(NewFolder());
        AlarmRingManager manager = new AlarmRingManager();
        Assert.True(manager.InitializeFromXmlNode(AlarmsNode(wav, 11)));
        // No alarm has messageID 99.
        Assert.False(manager.StartAlarm(99));

        Assert.True(manager.StartAlarm(10));
        Assert.True(manager.StartAlarm(11));
        // Stopping alarm 11 is expected to leave alarm 10 ringing.
        Assert.True(manager.StopAlarm(11));
        Assert.False(manager.dictMessageIDtoAlarm[11].isRinging);
        Assert.True(manager.dictMessageIDtoAlarm[10].isRinging);
        Stopwatch watch = Stopwatch.StartNew();
        // Alarm 10 has a timePlaying of 1, so it should stop on its own well before this 10 s
        // limit. Alarm 11 (60) is stopped by hand instead.
        while (manager.dictMessageIDtoAlarm[10].isRinging && watch.Elapsed.TotalSeconds < 10)
        {
            Thread.Sleep(100);
        }
        Assert.False(manager.dictMessageIDtoAlarm[10].isRinging);

        Assert.True(manager.StartAlarm(11));
        manager.StopAllAlarm();
        Assert.False(manager.dictMessageIDtoAlarm[11].isRinging);
    }

    [Fact]
    public void AlarmInitRejectsNullNodeAndSharedMessageID()
    {
        AlarmRingManager manager = new AlarmRingManager();
        Assert.False(manager.InitializeFromXmlNode(null));
        Assert.False(manager.InitializeFromXmlNode(AlarmsNode("none.wav", 10)));
    }

    [Fact]
    public void StartBatRunsScriptInFolder()
    {
        string folder = NewFolder();
        string script = Path.Combine(folder, "make.sh");
        File.WriteAllText(script, "#!/bin/sh\necho done > made.txt\n");
        // The script needs its execute bit before StartBat can run it.
        Process.Start("chmod", "+x " + script).WaitForExit();

        Bat.StartBat(folder, script);

        string made = Path.Combine(folder, "made.txt");
        Stopwatch watch = Stopwatch.StartNew();
        // StartBat may return before the script has written made.txt. The file is looked for in
        // the folder, so the script is expected to run with the folder as its working directory.
        while (!File.Exists(made) && watch.Elapsed.TotalSeconds < 10)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(made));
    }

    [Fact]
    public void CsvLinesAppendToDailyFiles()
    {
        // The csv subfolder does not exist yet, so the first save is expected to create it.
        string folder = Path.Combine(NewFolder(), "csv");
        CSVUtil.SaveResultCSV(folder, "SN1,OK");
        CSVUtil.SaveResultCSV(folder, "SN2,NG");
        CSVUtil.SaveProcessingCSV(folder, "SN1,step1");

        string day = DateTime.Now.ToString("yyyy_MM_dd");
        // Lines are appended one per call, in one file per kind per day, named Result or
        // Processing plus yyyy_MM_dd.csv.
        Assert.Equal(new[] { "SN1,OK", "SN2,NG" }, File.ReadAllLines(Path.Combine(folder, "Result" + day + ".csv")));
        Assert.Equal(new[] { "SN1,step1" }, File.ReadAllLines(Path.Combine(folder, "Processing" + day + ".csv")));
    }

    [Fact]
    public void DeleteFileRemovesOnlyOldFolders()
    {
        string folder = NewFolder();
        string old = Directory.CreateDirectory(Path.Combine(folder, "old")).FullName;
        string young = Directory.CreateDirectory(Path.Combine(folder, "new")).FullName;
        // Old is set to 10 days back, against a limit of 7 days; new keeps its current time and
        // must survive.
        Directory.SetLastWriteTime(old, DateTime.Now.AddDays(-10));

        FileHelper.DeleteFile(folder, 7);

        Assert.False(Directory.Exists(old));
        Assert.True(Directory.Exists(young));
    }

    /// <summary>
    /// Encodes a 4×4 bitmap in the given format, so SaveImage has real PNG or JPEG content to name
    /// the file by.
    /// </summary>
    static byte[] ImageBytes(ImageFormat format)
    {
        using (Bitmap bitmap = new Bitmap(4, 4))
        using (MemoryStream ms = new MemoryStream())
        {
            bitmap.Save(ms, format);
            return ms.ToArray();
        }
    }

    [Fact]
    public void SaveImageNamesFileByFormatAndSuffix()
    {
        ImageHelper.path = NewFolder();
        byte[] png = ImageBytes(ImageFormat.Png);

        // The expected name is suffix_id.ext, and just id.ext when the suffix is null; the
        // extension comes from the image's format (png, jpeg).
        string pngFile = ImageHelper.SaveImage("cam1", "NG", png);
        string jpegFile = ImageHelper.SaveImage("cam2", null, ImageBytes(ImageFormat.Jpeg));

        Assert.Equal(Path.Combine(ImageHelper.path, "NG_cam1.png"), pngFile);
        // The bytes are expected to be written unchanged.
        Assert.Equal(png, File.ReadAllBytes(pngFile));
        Assert.Equal(Path.Combine(ImageHelper.path, "cam2.jpeg"), jpegFile);
        Assert.True(File.Exists(jpegFile));
    }
}
