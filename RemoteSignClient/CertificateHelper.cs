/*
 * Lists every certificate object on each slot of a PKCS#11 library that has a token present,
 * without logging in. Each certificate becomes a CertInfo holding its parsed fields, raw value
 * bytes, slot number and a key usage label. The library is loaded single-threaded and released
 * when listing ends, and one read-only session per slot is opened and closed in turn.
 */
using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
public static class CertificateHelper
{
    public class CertInfo
    {
        public string Subject { get; set; }
        public string SerialNumber { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public byte[] RawData { get; set; }
        public string KeyUsageText { get; set; }
        /// <summary>
        /// Slot the certificate was read from; SignXmlDocuments uses it to pick the slot it logs in
        /// to.
        /// </summary>
        public int slotId { get; set; }
    }

    public static List<CertInfo> ListCertificatesWithoutPin(string pkcs11LibraryPath)
    {
        List<CertInfo> certs = new List<CertInfo>();

        var factories = new Pkcs11InteropFactories();
        using (IPkcs11Library pkcs11 = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, pkcs11LibraryPath, AppType.SingleThreaded))
        {
            List<ISlot> slotList = pkcs11.GetSlotList(SlotsType.WithTokenPresent);

            foreach (var slot in slotList)
            {
                // The session has no login, so only objects the token shows without one are found.
                using (ISession session = slot.OpenSession(SessionType.ReadOnly))
                {
                    var searchTemplate = new List<IObjectAttribute>
                    {
                        factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE)
                    };

                    List<IObjectHandle> foundObjects = session.FindAllObjects(searchTemplate);

                    foreach (var obj in foundObjects)
                    {
                        // Only CKA_VALUE is requested, so index 0 is that attribute, and its bytes
                        // are the encoded certificate.
                        List<IObjectAttribute> attrs = session.GetAttributeValue(obj, new List<CKA> { CKA.CKA_VALUE });
                        byte[] certBytes = attrs[0].GetValueAsByteArray();

                        // Bytes that X509Certificate2 cannot parse throw here, and nothing catches
                        // this, so the whole listing ends.
                        X509Certificate2 cert = new X509Certificate2(certBytes);

                        certs.Add(new CertInfo
                        {
                            Subject = cert.Subject,
                            SerialNumber = cert.SerialNumber,
                            NotBefore = cert.NotBefore,
                            NotAfter = cert.NotAfter,
                            RawData = certBytes,
                            KeyUsageText = CertificateHelper.GetKeyUsageText(cert),
                            slotId = Convert.ToInt32(slot.SlotId)
                        });
                    }
                }
            }
        }

        return certs;
    }

    /// <summary>
    /// Scans extensions in order and returns at the first match: a key usage extension with
    /// DigitalSignature set, or an extended key usage listing OID 1.3.6.1.5.5.7.3.3.
    /// </summary>
    public static string GetKeyUsageText(X509Certificate2 cert)
    {
        foreach (X509Extension ext in cert.Extensions)
        {
            // The cast treats this OID as the key usage extension; without the DigitalSignature
            // bit, the loop moves on to later extensions.
            if (ext.Oid.Value == "2.5.29.15")
            {
                X509KeyUsageExtension kuExt = (X509KeyUsageExtension)ext;
                if ((kuExt.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0)
                    return "Dijital imzalama";
            }

            if (ext.Oid.Value == "2.5.29.37")
            {
                X509EnhancedKeyUsageExtension ekuExt = (X509EnhancedKeyUsageExtension)ext;
                foreach (Oid eku in ekuExt.EnhancedKeyUsages)
                {
                    if (eku.Value == "1.3.6.1.5.5.7.3.3")
                        return "Dijital imzalama (EKU)";
                }
            }
        }

        // Reached when there are no extensions or none of them match.
        return "Tanımsız";
    }
}
