using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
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

        var factories = new Pkcs11InteropFactories();
        using (IPkcs11Library pkcs11 = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, pkcs11LibraryPath, AppType.SingleThreaded))
        {
            List<ISlot> slotList = pkcs11.GetSlotList(SlotsType.WithTokenPresent);

            foreach (ISlot slot in slotList)
            {
                ISlotInfo slotInfo = slot.GetSlotInfo();
                ITokenInfo tokenInfo = slot.GetTokenInfo();

                string tokenDetails = slotInfo.SlotDescription.Trim() + " - " + tokenInfo.Label.Trim();

                tokenInfos.Add(tokenDetails);
            }
        }

        return tokenInfos;
    }

    /// <summary>
    /// Signs each XML document on the token that holds cert: the library is found as MDI finds it
    /// (reader ATR, then TokenDllMapper), the user logs in to cert.slotId with pin, and the private
    /// key is the one whose CKA_ID is that of the certificate object holding cert.RawData. Each
    /// document gets an enveloped RSA-SHA256 XML-DSig signature computed by the token (C_Sign).
    /// A wrong or locked PIN throws Pkcs11Exception with CKR_PIN_INCORRECT or CKR_PIN_LOCKED.
    /// </summary>
    public static List<string> SignXmlDocuments(CertificateHelper.CertInfo cert, string pin, List<string> xmlDocuments)
    {
        string pkcs11LibraryPath = SmartCardHelper.GetAllReaderAtrValues()
            .Select(t => TokenDllMapper.GetDllPathByAtr(t.Item2)).FirstOrDefault(p => p != null);
        if (pkcs11LibraryPath == null)
            throw new InvalidOperationException("Takılı mali mühür token bulunamadı.");

        var factories = new Pkcs11InteropFactories();
        using (IPkcs11Library pkcs11 = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, pkcs11LibraryPath, AppType.SingleThreaded))
        {
            ISlot slot = pkcs11.GetSlotList(SlotsType.WithTokenPresent).First(s => s.SlotId == (ulong)cert.slotId);
            using (ISession session = slot.OpenSession(SessionType.ReadOnly))
            {
                session.Login(CKU.CKU_USER, pin);
                try
                {
                    IObjectHandle certObject = session.FindAllObjects(new List<IObjectAttribute>
                    {
                        factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                        factories.ObjectAttributeFactory.Create(CKA.CKA_VALUE, cert.RawData)
                    }).First();
                    byte[] id = session.GetAttributeValue(certObject, new List<CKA> { CKA.CKA_ID })[0].GetValueAsByteArray();
                    IObjectHandle privateKey = session.FindAllObjects(new List<IObjectAttribute>
                    {
                        factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                        factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id)
                    }).First();

                    var x509 = new X509Certificate2(cert.RawData);
                    var key = new TokenRsa(session, privateKey, factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS), x509.GetRSAPublicKey());
                    return xmlDocuments.Select(xml => SignXml(xml, key, x509)).ToList();
                }
                finally
                {
                    session.Logout();
                }
            }
        }
    }

    private static string SignXml(string xml, RSA key, X509Certificate2 cert)
    {
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(xml);

        var signedXml = new SignedXml(doc) { SigningKey = key };
        signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
        var reference = new Reference("") { DigestMethod = SignedXml.XmlDsigSHA256Url };
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        signedXml.KeyInfo = new KeyInfo();
        signedXml.KeyInfo.AddClause(new KeyInfoX509Data(cert));
        signedXml.ComputeSignature();

        doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
        return doc.OuterXml;
    }

    /// <summary>
    /// An RSA key whose private operation is the token's C_Sign (CKM_RSA_PKCS over the DigestInfo);
    /// the key never leaves the token. .NET Framework calls SignHash; Mono pads the DigestInfo itself
    /// and calls DecryptValue, whose padding is taken off again before C_Sign.
    /// </summary>
    private class TokenRsa : RSA
    {
        private static readonly byte[] Sha256DigestInfo = { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
        private readonly ISession _session;
        private readonly IObjectHandle _privateKey;
        private readonly IMechanism _mechanism;
        private readonly RSA _publicKey;

        public TokenRsa(ISession session, IObjectHandle privateKey, IMechanism mechanism, RSA publicKey)
        {
            _session = session;
            _privateKey = privateKey;
            _mechanism = mechanism;
            _publicKey = publicKey;
            KeySizeValue = publicKey.KeySize;
        }

        public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            if (hashAlgorithm != HashAlgorithmName.SHA256 || padding != RSASignaturePadding.Pkcs1)
                throw new NotSupportedException();
            return _session.Sign(_mechanism, _privateKey, Sha256DigestInfo.Concat(hash).ToArray());
        }

        public override byte[] DecryptValue(byte[] rgb)
        {
            // rgb is 00 01 FF .. FF 00 DigestInfo (the leading 00 may be missing).
            int separator = Array.IndexOf(rgb, (byte)0, 1);
            return _session.Sign(_mechanism, _privateKey, rgb.Skip(separator + 1).ToArray());
        }

        public override RSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (includePrivateParameters)
                throw new CryptographicException("Özel anahtar token dışına çıkarılamaz.");
            return _publicKey.ExportParameters(false);
        }

        public override void ImportParameters(RSAParameters parameters) => throw new NotSupportedException();
    }
}
