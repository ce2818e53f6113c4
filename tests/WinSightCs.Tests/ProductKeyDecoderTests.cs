using WinSightCs.Services;

namespace WinSightCs.Tests;

public class ProductKeyDecoderTests
{
    /// <summary>
    /// Places the 15 key bytes at offset 52, where the registry's DigitalProductId holds them.
    /// </summary>
    private static byte[] DigitalProductId(string keyBytesHex)
    {
        // Offset 52 plus 15 key bytes ends at 67, and every other byte stays zero.
        var id = new byte[164];
        Convert.FromHexString(keyBytesHex).CopyTo(id, 52);
        return id;
    }

    [Theory]
    [InlineData("bb062b23ced01a9aefea0a9a798309", "7QB3P-NXKR2-HYT46-9DMGC-JW8VF")]
    [InlineData("591f614d3c102eaeab82396412b404", "3KQ7R-XVT9D-BM26W-HYJ4P-8CGF2")]
    public void Decode_GivesTheProductKey(string keyBytesHex, string expected)
    {
        Assert.Equal(expected, ProductKeyDecoder.Decode(DigitalProductId(keyBytesHex)));
    }

    [Fact]
    public void Decode_ArrayTooShort_Throws()
    {
        // 60 bytes ends before offset 67, so the key bytes cannot all be read.
        Assert.ThrowsAny<ArgumentException>(() => ProductKeyDecoder.Decode(new byte[60]));
    }
}
