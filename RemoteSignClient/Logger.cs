/*
 * Appends timestamped, multi-line entries to one text file per process, in a log folder beside the
 * executable, and raises the shared PIN_Blocked flag when a message reports a locked PIN. The
 * static constructor fixes the file name once from the start time. Info, Warn and Error all go
 * through Write, which serializes appends with a lock and swallows any failure to write.
 */
using System;
using System.IO;
using System.Text;

public static class Logger
{
    private static readonly object _lockObj = new object();
    private static string _logDirectory;
    private static string _logFilePath;
    /// <summary>
    /// Set by Write and read outside this class; nothing here clears it.
    /// </summary>
    public static bool PIN_Blocked = false;

    static Logger()
    {
        _logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
        try
        {
            if (!Directory.Exists(_logDirectory))
                Directory.CreateDirectory(_logDirectory);
        }
        catch
        {
            // Klasör açılamazsa yazmalar Write içinde yutulur
        }
        // The name has second resolution, so two processes started in the same second share one
        // file.
        string logFileName = $"log_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
        _logFilePath = Path.Combine(_logDirectory, logFileName);
    }

    /// <summary>
    /// Folds the six Turkish letters to ASCII before upper-casing, so 'Pin kilitli' and 'PİN
    /// KİLİTLİ' both become 'PIN KILITLI'. Null or empty input is returned unchanged.
    /// </summary>
    public static string ToEnglishUpper(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;

        string result = text;

        // Türkçe harfleri İngilizce'ye çevir
        result = result.Replace("ç", "c").Replace("Ç", "C");
        result = result.Replace("ğ", "g").Replace("Ğ", "G");
        result = result.Replace("ı", "i").Replace("İ", "I");
        result = result.Replace("ö", "o").Replace("Ö", "O");
        result = result.Replace("ş", "s").Replace("Ş", "S");
        result = result.Replace("ü", "u").Replace("Ü", "U");

        // Hepsini büyük harfe çevir
        return result.ToUpperInvariant();
    }


    public static void Write(string function, string message, string level = "INFO")
   {
        // Matching runs on the folded text, so case and Turkish letters don't matter. It happens
        // outside the lock, before the entry is written.
        if (ToEnglishUpper(message).IndexOf("PIN KILITLI") != -1 || ToEnglishUpper(message).IndexOf("PIN BLOCK") != -1)
        {
            PIN_Blocked = true;
        }

        lock (_lockObj)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("--------------------------------------------------------");
                sb.AppendLine($"Tarih    : {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
                sb.AppendLine($"Seviye   : {level}");
                sb.AppendLine($"Fonksiyon: {function}");
                sb.AppendLine($"Mesaj    : {message}");
                sb.AppendLine();

                File.AppendAllText(_logFilePath, sb.ToString(), Encoding.UTF8);
            }
            catch
            {
                // Log yazma başarısız olursa yut
            }
        }
    }

    public static void Info(string function, string message)
    {
        Write(function, message, "INFO");
    }

    public static void Warn(string function, string message)
    {
        Write(function, message, "WARN");
    }

    public static void Error(string function, string message)
    {
        Write(function, message, "ERROR");
    }
}
