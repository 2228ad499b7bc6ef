/*
 * Maps a card's ATR hex string to a PKCS#11 DLL file name by exact, case-sensitive match. It
 * returns the full System32 path, or null when the ATR is not in the table.
 */
using System.Collections.Generic;

public static class TokenDllMapper
{
    private static readonly Dictionary<string, string> atrToDll = new Dictionary<string, string>
        {
            { "3BBA11008131FE4D55454B41452056312E30AE", "akisp11.dll" },
            { "3B9F978131FE4580655443D3228231C073F621808105D3", "akisp11.dll" },
            { "3B9F978131FE4580655443D3230231C073F62180810552", "akisp11.dll" },
            { "3BD5180081313A7D8073C8211030", "eTPKCS11.dll" }
        };

    public static string GetDllPathByAtr(string atr)
    {
        if (atrToDll.TryGetValue(atr, out string dllFile))
        {
            return @"C:\Windows\System32\" + dllFile;
        }
        return null;
    }

}
