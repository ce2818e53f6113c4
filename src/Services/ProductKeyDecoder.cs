namespace WinSightCs.Services;

/// <summary>
/// Turns the registry's DigitalProductId into a product key of the form
/// "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX".
/// </summary>
public static class ProductKeyDecoder
{
    private const string Digits = "BCDFGHJKMPQRTVWXY2346789";
    private const int KeyOffset = 52;
    private const int KeyLength = 15;

    /// <summary>
    /// The 15 bytes at offset 52 are a base-24 number, byte 66 the most significant. Keys of
    /// Windows 8 and later are marked in byte 66 and hold an "N" that the number does not carry.
    /// An array shorter than 67 bytes throws.
    /// </summary>
    public static string Decode(byte[] digitalProductId)
    {
        var number = digitalProductId[KeyOffset..(KeyOffset + KeyLength)];
        var hasN = ((number[KeyLength - 1] / 6) & 1) == 1;
        if (hasN)
            number[KeyLength - 1] &= 0xF7;

        var digits = new char[25];
        var firstDigit = 0;
        for (var i = digits.Length - 1; i >= 0; i--)
        {
            // Divides the whole number by 24; the remainder is the next digit from the right.
            var remainder = 0;
            for (var j = KeyLength - 1; j >= 0; j--)
            {
                remainder = remainder * 256 + number[j];
                number[j] = (byte)(remainder / 24);
                remainder %= 24;
            }

            digits[i] = Digits[remainder];
            firstDigit = remainder;
        }

        var key = new string(digits);
        // The first digit's value is where the "N" goes, and the digit itself is dropped.
        if (hasN)
            key = key[1..].Insert(firstDigit, "N");

        return string.Join("-", Enumerable.Range(0, 5).Select(i => key.Substring(i * 5, 5)));
    }
}
