/*
 * Runs end-to-end signing tests that drive frmSignList against the token and the request server.
 * SignWithPin builds the dialog on the UI thread, sets its private PIN box, runs SignAndSendAsync
 * while pumping messages, and returns the status text. The tests share the token's PIN tries and
 * the server's queue, so the class sits in the token collection, whose tests xUnit runs one at a
 * time.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using RemoteSignClient.Helper;
using Xunit;

namespace RemoteSignClient.Tests
{
    [Collection("token")]
    public class SignTests
    {
        /// <summary>
        /// Single requires exactly one certificate on the token; none or several fail every test.
        /// </summary>
        private static CertificateHelper.CertInfo TokenCertificate =>
            CertificateHelper.ListCertificatesWithoutPin(@"C:\Windows\System32\akisp11.dll").Single();

        /// <summary>Opens the dialog on the server's pending requests for vkn, enters pin and presses İmzala.</summary>
        private static async Task<string> SignWithPin(string vkn, string pin)
        {
            var requests = await new SignRequestService().GetPendingRequestsAsync(vkn);
            var certificate = TokenCertificate;
            string status = null;
            Stand.OnUiThread(() =>
            {
                using (var form = new frmSignList(requests, certificate))
                {
                    // txtPin and lblStatus are private designer fields, so they are reached by
                    // reflection.
                    Control Field(string name) => (Control)typeof(frmSignList).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    Field("txtPin").Text = pin;
                    // The form's awaits come back through the WinForms message loop, pumped here.
                    Task signing = form.SignAndSendAsync();
                    while (!signing.IsCompleted)
                        Application.DoEvents();
                    // GetResult rethrows any exception from SignAndSendAsync unwrapped, and the
                    // status is read before the form is disposed.
                    signing.GetAwaiter().GetResult();
                    status = Field("lblStatus").Text;
                }
            });
            return status;
        }

        private static async Task<int> Pending(string vkn) => (await new SignRequestService().GetPendingRequestsAsync(vkn)).Count;

        [Fact]
        public async Task RightPin_SignsEachRequestOnTheTokenAndSendsItBack()
        {
            // Stand.Vkn starts with two pending requests, 101 and 102, and must have none once
            // both are signed and sent.
            Assert.Equal(2, await Pending(Stand.Vkn));

            await SignWithPin(Stand.Vkn, Stand.Pin);

            Assert.Equal(0, await Pending(Stand.Vkn));
            var certificate = new X509Certificate2(TokenCertificate.RawData);
            foreach (string kayitId in new[] { "101", "102" })
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(Path.Combine(Stand.Run, "signed", kayitId + ".xml"));
                var signed = new SignedXml(doc);
                signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
                Assert.Equal(SignedXml.XmlDsigRSASHA256Url, signed.SignatureMethod);
                // The true argument checks only the signature value against the certificate's key,
                // not the certificate's chain.
                Assert.True(signed.CheckSignature(certificate, true));

                // Appending X to the first child's text must break the check, which shows that the
                // signature covers the document's content.
                doc.DocumentElement.FirstChild.InnerText += "X";
                signed = new SignedXml(doc);
                signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
                Assert.False(signed.CheckSignature(certificate, true));
            }
        }

        [Fact]
        public async Task EmptyOrWrongPin_SignsAndSendsNothing()
        {
            Assert.Equal("Lütfen token PIN'ini girin.", await SignWithPin("9876543210", ""));
            // A wrong PIN spends one of the token's tries; after both attempts, request 201 is
            // still pending and no signed file exists for it.
            Assert.Equal("PIN hatalı. Lütfen tekrar deneyin.", await SignWithPin("9876543210", "000000"));

            Assert.Equal(1, await Pending("9876543210"));
            Assert.False(File.Exists(Path.Combine(Stand.Run, "signed", "201.xml")));
        }

        [Fact]
        public async Task BlockedPin_StopsBeforeAnyLogin()
        {
            Logger.PIN_Blocked = true;
            try
            {
                // With the flag set, the form stops before any login, so even the right PIN spends
                // no try and the request stays pending.
                Assert.StartsWith("PIN kilitli.", await SignWithPin("9876543210", Stand.Pin));
            }
            finally
            {
                Logger.PIN_Blocked = false;
            }
            Assert.Equal(1, await Pending("9876543210"));
        }
    }
}
