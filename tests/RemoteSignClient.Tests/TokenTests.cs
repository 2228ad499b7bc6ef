/*
 * Drives the client against the card in reader 0: reader and ATR discovery, certificate listing
 * through the PKCS#11 library mapped from the ATR, and the MDI form's slide-in, token panel,
 * validity text and signing-request poll. Forms are built and read inside Stand.OnUiThread, with
 * results copied to locals and asserted afterwards, and private MDI members are reached by
 * reflection. Tests that change shared state undo it in finally, so the rest of the collection
 * still sees one unchanged card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Mono.Security.X509.Extensions;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using RemoteSignClient.Properties;
using Xunit;

namespace RemoteSignClient.Tests
{
    [Collection("token")]
    public class TokenTests
    {
        private readonly Card _card;

        public TokenTests(Card card)
        {
            _card = card;
        }

        /// <summary>
        /// The DER file is read again on every access, and the tests treat it as the certificate
        /// the card holds.
        /// </summary>
        private static X509Certificate2 TokenCertificate => new X509Certificate2(System.IO.Path.Combine(Stand.Run, "cert.der"));

        [Fact]
        public void GetAllReaderAtrValues_SeesTheCardAndNoneWhenPulled()
        {
            var inserted = SmartCardHelper.GetAllReaderAtrValues();
            Assert.Equal(Stand.AkisAtr, Assert.Single(inserted).Item2);
            Assert.StartsWith("Virtual PCD", inserted[0].Item1);

            // Reinserting in finally restores the shared fixture even when the assertion fails.
            _card.Pull();
            try
            {
                Assert.Empty(SmartCardHelper.GetAllReaderAtrValues());
            }
            finally
            {
                _card.Insert();
            }
        }

        [Fact]
        public void ListCertificatesWithoutPin_ReturnsTheTokensCertificate()
        {
            // The library comes from the first reader's ATR, so this relies on the card being the
            // only one present.
            string library = TokenDllMapper.GetDllPathByAtr(SmartCardHelper.GetAllReaderAtrValues()[0].Item2);
            var cert = Assert.Single(CertificateHelper.ListCertificatesWithoutPin(library));

            Assert.Equal(TokenCertificate.SerialNumber, cert.SerialNumber);
            Assert.Contains("SERIALNUMBER=" + Stand.Vkn, cert.Subject);
            Assert.Equal("Dijital imzalama", cert.KeyUsageText);
            Assert.Equal(TokenCertificate.RawData, cert.RawData);
            Assert.InRange(cert.slotId, 0, short.MaxValue);
        }

        [Fact]
        public void GetConnectedTokens_ReturnsSlotDescriptionAndLabel()
        {
            string token = Assert.Single(SignatureProvider.GetConnectedTokens(@"C:\Windows\System32\akisp11.dll"));
            Assert.EndsWith(" - MaliMuhur", token);
            // The expected form is "description - label", and this check fails when the
            // description part is empty.
            Assert.False(token.StartsWith(" - "));
        }

        /// <summary>
        /// Collects Text depth-first, each child followed by its own descendants, leaving out the
        /// root's text; a panel holding label "A" and group "B" with button "C" gives A, B, C.
        /// </summary>
        private static List<string> Texts(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c.Text }.Concat(Texts(c))).ToList();

        /// <summary>
        /// An unknown name makes GetField return null so GetValue throws, and a wrong T fails the
        /// cast.
        /// </summary>
        private static T Field<T>(MDI mdi, string name) =>
            (T)typeof(MDI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mdi);

        [Fact]
        public void Mdi_SlidesInAtRightEdgeAndCloseButtonClosesIt()
        {
            Stand.OnUiThread(() =>
            {
                var mdi = new MDI();
                var area = Screen.PrimaryScreen.WorkingArea;
                // The form moves over time, so messages are pumped for up to 100 × 20 ms until its
                // left edge sits 400 pixels in from the working area's right; a working area
                // ending at 1920 gives 1520.
                for (int i = 0; i < 100 && mdi.Left != area.Right - 400; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }

                Assert.Equal(new System.Drawing.Rectangle(area.Right - 400, area.Top, 400, area.Height), mdi.Bounds);
                var texts = Texts(mdi);
                Assert.Contains("MALİ MÜHÜR TERMİNALİ", texts);
                Assert.Contains(TokenCertificate.SerialNumber, texts);

                // PerformClick runs the handler at once on this thread, so the form must already
                // be disposed on the next line.
                Field<Button>(mdi, "btnClose").PerformClick();
                Assert.True(mdi.IsDisposed);
            });
        }

        [Fact]
        public void Mdi_TokenSeenInTwoReadersIsShownAndListedOnce()
        {
            // Runs a second card process alongside the fixture's; finally kills it and waits for
            // one reader, returning to the fixture's state.
            var second = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3", System.IO.Path.Combine(Stand.Root, "stubs", "token", "card.py") + " 35964") { UseShellExecute = false });
            try
            {
                Card.WaitForReaders(2);
                List<string> texts = null;
                int cards = 0, certificates = 0;
                Stand.OnUiThread(() =>
                {
                    var mdi = new MDI();
                    texts = Texts(Field<FlowLayoutPanel>(mdi, "flpTokens"));
                    cards = Field<FlowLayoutPanel>(mdi, "flpTokens").Controls.Count;
                    certificates = Field<List<CertificateHelper.CertInfo>>(mdi, "_connectedCertificates").Count;
                    mdi.Close();
                });

                Assert.Contains(TokenCertificate.SerialNumber, texts);
                Assert.Equal(1, cards);
                Assert.Equal(1, certificates);
            }
            finally
            {
                second.Kill();
                second.WaitForExit();
                Card.WaitForReaders(1);
            }
        }

        [Fact]
        public void Mdi_CertificateEndingLaterTodayIsShownValid()
        {
            var factories = new Pkcs11InteropFactories();
            using (var pkcs11 = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, @"C:\Windows\System32\akisp11.dll", AppType.SingleThreaded))
            using (var session = pkcs11.GetSlotList(SlotsType.WithTokenPresent)[0].OpenSession(SessionType.ReadWrite))
            {
                // With CKA_TOKEN true the object persists on the card, so DestroyObject in finally
                // is what removes it.
                session.Login(CKU.CKU_USER, Stand.Pin);
                byte[] der = Stand.MakeCertificate("CN=BUGUN BITEN, OID.2.5.4.5=" + Stand.Vkn + ", C=TR", DateTime.Today.AddDays(1).AddSeconds(-1),
                    new KeyUsageExtension { KeyUsage = KeyUsages.digitalSignature });
                var endsToday = session.CreateObject(new List<IObjectAttribute>
                {
                    factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                    factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                    factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                    factories.ObjectAttributeFactory.Create(CKA.CKA_SUBJECT, new X509Certificate2(der).SubjectName.RawData),
                    factories.ObjectAttributeFactory.Create(CKA.CKA_VALUE, der)
                });
                try
                {
                    List<string> texts = null;
                    Stand.OnUiThread(() =>
                    {
                        var mdi = new MDI();
                        texts = Texts(Field<FlowLayoutPanel>(mdi, "flpTokens"));
                        mdi.Close();
                    });

                    Assert.Contains(new X509Certificate2(der).SerialNumber, texts);
                    Assert.Contains("Geçerli: " + DateTime.Today.ToString("yyyy-MM-dd"), texts);
                    Assert.DoesNotContain("SÜRESİ DOLMUŞ", texts);
                }
                finally
                {
                    session.DestroyObject(endsToday);
                }
            }
        }

        [Fact]
        public void Poll_OpensSignListWithTheRequestsForTheFirstCertificatesVkn()
        {
            var seen = new List<string>();
            object before = Settings.Default["SignApiEndpoint"];
            // Points the API at the local listener from ServerTests.Answer, which records request
            // paths in seen; finally restores the old value.
            Settings.Default["SignApiEndpoint"] = "http://localhost:19881";
            try
            {
                using (ServerTests.Answer(200, "[{\"kayit_id\": \"5\", \"musteri_sign_xml\": \"<a/>\"}]", seen))
                {
                    List<string> dialog = null;
                    Stand.OnUiThread(() =>
                    {
                        var mdi = new MDI();
                        // A WinForms timer ticks only while messages are pumped, so it is started
                        // before the handler runs and serviced by the DoEvents loop; the first
                        // tick that finds a visible frmSignList copies its texts, stops, and
                        // closes it.
                        var watcher = new Timer { Interval = 50 };
                        watcher.Tick += (s, e) =>
                        {
                            var shown = Application.OpenForms.OfType<frmSignList>().FirstOrDefault(f => f.Visible);
                            if (shown == null) return;
                            dialog = Texts(shown);
                            watcher.Stop();
                            shown.Close();
                        };
                        watcher.Start();
                        typeof(MDI).GetMethod("tmrSignControl_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mdi, new object[] { null, EventArgs.Empty });
                        // Waits up to 250 × 20 ms, about five seconds, for the dialog to be
                        // captured.
                        for (int i = 0; i < 250 && dialog == null; i++)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(20);
                        }
                        mdi.Close();
                    });

                    Assert.Equal("/signrequest?vkntckn=" + Stand.Vkn, Assert.Single(seen));
                    Assert.NotNull(dialog);
                    Assert.Contains("Bekleyen imza isteği: 1", dialog);
                }
            }
            finally
            {
                Settings.Default["SignApiEndpoint"] = before;
            }
        }
    }
}
