/*
 * Collects the ATR of each card reader that accepts a shared connection, as (reader name, hex
 * string) pairs. Readers that fail to connect or return no ATR are left out, and exceptions while
 * reading the attribute are swallowed. The hex form is uppercase with no separators, so bytes 3B
 * 9F give "3B9F", which is the key format TokenDllMapper looks up.
 */
using System;
using System.Collections.Generic;
using PCSC;

public static class SmartCardHelper
{
    public static List<Tuple<string, string>> GetAllReaderAtrValues()
    {
        var results = new List<Tuple<string, string>>();

        using (var context = ContextFactory.Instance.Establish(SCardScope.System))
        {
            string[] readerNames = context.GetReaders();

            foreach (string readerName in readerNames)
            {
                using (var reader = new SCardReader(context))
                {
                    SCardError connectResult = reader.Connect(readerName, SCardShareMode.Shared, SCardProtocol.Any);

                    if (connectResult == SCardError.Success)
                    {
                        try
                        {
                            byte[] atr;
                            SCardError attrResult = reader.GetAttrib(SCardAttribute.AtrString, out atr);

                            if (attrResult == SCardError.Success && atr != null && atr.Length > 0)
                            {
                                string hex = BitConverter.ToString(atr).Replace("-", "");
                                results.Add(Tuple.Create(readerName, hex));
                            }
                        }
                        catch
                        {
                        }

                        // Leave keeps the card's state as it was for other applications.
                        reader.Disconnect(SCardReaderDisposition.Leave);
                    }
                }
            }
        }

        return results;
    }
}
