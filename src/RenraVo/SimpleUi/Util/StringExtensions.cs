using System;
using System.Security.Cryptography;
using System.Text;

// String helpers, global so that every file reaches them.
public static class StringExtensions {
    public static bool isNullOrEmpty(this string self) { return string.IsNullOrEmpty(self); }

    public static bool isNotNullOrEmpty(this string self) { return !string.IsNullOrEmpty(self); }

    // Lower-case hex SHA-1 of the UTF-8 text.
    public static string aEx_GetSHA1Hash(this string self) {
        using (var sha = SHA1.Create()) {
            var sb = new StringBuilder();
            foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(self ?? ""))) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    // How often part occurs (without overlaps).
    public static int CountContains(this string self, string part) {
        if (self.isNullOrEmpty() || part.isNullOrEmpty()) return 0;
        int n = 0;
        for (int i = self.IndexOf(part, StringComparison.Ordinal); i >= 0; i = self.IndexOf(part, i + part.Length, StringComparison.Ordinal)) n++;
        return n;
    }

    // From start up to the last occurrence of endMarker (or the end when it is missing).
    public static string Substring(this string self, int start, string endMarker) {
        var end = self.LastIndexOf(endMarker, StringComparison.Ordinal);
        return end < start ? self.Substring(start) : self.Substring(start, end - start);
    }
}
