using System;
using System.IO;
using Xunit;

public class SecurityTests
{
    [Fact]
    public void PayloadCodecRoundTripsTheLoginDeviceInfoAndRejectsAnotherPassword()
    {
        DeviceInfo info = DeviceInfo.Capture();
        string sent = PayloadCodec.SerializeToBase64<DeviceInfo>(info, "B7HH9");

        DeviceInfo back = PayloadCodec.DeserializeFromBase64<DeviceInfo>(sent, "B7HH9");
        Assert.Equal(info.DeviceModel, back.DeviceModel);
        Assert.Equal(info.ProcessorCount, back.ProcessorCount);
        // The cipher really hides the gzip stream: no gzip magic at the start.
        byte[] raw = Convert.FromBase64String(sent);
        Assert.False(raw[0] == 0x1f && raw[1] == 0x8b);
        Assert.Equal(0, raw.Length % 8);

        Assert.ThrowsAny<Exception>(() => PayloadCodec.DeserializeFromBase64<DeviceInfo>(sent, "B7HH8"));
    }

    [Fact]
    public void StorageHelperFilesAreEncryptedAndReadBackOnlyUnderTheirName()
    {
        string name = "foundation_" + Guid.NewGuid().ToString("N");
        StorageHelper.SaveToPersistent<string>("saved text", name);

        Assert.Equal("saved text", StorageHelper.ReadFromPersistent<string>(name));
        byte[] stored = File.ReadAllBytes(Path.Combine(StorageHelper.GetPersistentPath(), name));
        Assert.DoesNotContain("saved text", System.Text.Encoding.UTF8.GetString(stored));
        // The file name is part of the key, so the same bytes under another name do not decode.
        Assert.ThrowsAny<Exception>(() => StorageHelper.DeserializeCompressed<string>(stored, name + "x"));
        File.Delete(Path.Combine(StorageHelper.GetPersistentPath(), name));
    }
}
