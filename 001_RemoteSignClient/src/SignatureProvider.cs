using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

public class SignatureProvider
{
    /// <summary>
    /// Returns "slot description - token label" for each slot holding a token; an empty list means
    /// none are inserted.
    /// </summary>
    public static List<string> GetConnectedTokens(string pkcs11LibraryPath)
    {
        List<string> tokenInfos = new List<string>();

        using (Pkcs11 pkcs11 = new Pkcs11(pkcs11LibraryPath, AppType.SingleThreaded))
        {
            List<Slot> slotList = pkcs11.GetSlotList(SlotsType.WithTokenPresent);

            foreach (Slot slot in slotList)
            {
                SlotInfo slotInfo = slot.GetSlotInfo();
                TokenInfo tokenInfo = slot.GetTokenInfo();

                string tokenDetails = slotInfo.SlotDescription.Trim() + " - " + tokenInfo.Label.Trim();

                tokenInfos.Add(tokenDetails);
            }
        }

        return tokenInfos;
    }
}
