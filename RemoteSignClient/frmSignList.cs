/*
 * Shows the pending sign requests the caller hands in and takes the token PIN. It signs all their
 * XML documents in one SignatureProvider call, then posts each signed XML through
 * SignRequestService, one at a time. The request list belongs to the caller and is cut down in
 * place to the requests the server did not accept, so pressing İmzala again signs and sends only
 * those. The dialog closes itself once nothing is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Net.Pkcs11Interop.Common;
using RemoteSignClient.Helper;
using RemoteSignClient.Models;

namespace RemoteSignClient
{
    public partial class frmSignList : Form
    {
        /// <summary>
        /// This is the same instance the caller passed in; SignAndSendAsync clears and refills it,
        /// so afterwards the caller holds exactly the unsent requests.
        /// </summary>
        private readonly List<SignRequestViewModel> _requests;
        private readonly CertificateHelper.CertInfo _cert;
        private readonly SignRequestService _service = new SignRequestService();

        public frmSignList(List<SignRequestViewModel> requests, CertificateHelper.CertInfo cert)
        {
            InitializeComponent();
            _requests = requests;
            _cert = cert;

            string subject = cert.Subject ?? "";
            // Shows only the CN part when there is one: a subject "O=Org, CN=Test" splits into
            // "O=Org" and "CN=Test", and Substring(3) leaves "Test". With no CN, the whole subject
            // is shown.
            string name = subject.Split(',').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("CN=", StringComparison.OrdinalIgnoreCase));
            lblCert.Text = "Sertifika: " + (name == null ? subject : name.Substring(3)) + "  (" + cert.SerialNumber + ")";
            FillList();
        }

        private void FillList()
        {
            lvRequests.Items.Clear();
            foreach (var r in _requests)
                lvRequests.Items.Add(new ListViewItem(new[] { r.kayit_id, r.VknTckn }));
            lblCount.Text = "Bekleyen imza isteği: " + _requests.Count;
        }

        private void ShowMessage(string message)
        {
            lblStatus.Text = message;
        }

        private async void btnSign_Click(object sender, EventArgs e)
        {
            await SignAndSendAsync();
        }

        /// <summary>
        /// Signs every listed request on the token with the entered PIN and sends each signed XML
        /// back; a sent request leaves the list and the dialog closes when none is left.
        /// </summary>
        internal async Task SignAndSendAsync()
        {
            // Each wrong login uses up one of the token's tries, so a blocked PIN is not tried again.
            if (Logger.PIN_Blocked)
            {
                ShowMessage("PIN kilitli. Token yöneticinize başvurun.");
                return;
            }
            if (string.IsNullOrEmpty(txtPin.Text))
            {
                ShowMessage("Lütfen token PIN'ini girin.");
                return;
            }

            // Stays off while signing and sending, so a second click cannot start another run. It
            // is not turned back on after a locked PIN.
            btnSign.Enabled = false;
            List<string> signedXmls;
            try
            {
                Logger.Info("frmSignList.SignAndSendAsync", string.Format("{0} istek imzalanıyor. Sertifika: {1}", _requests.Count, _cert.SerialNumber));
                // The result is paired by position with _requests below, so signedXmls[i] must be
                // the signed form of request i, with the same count.
                signedXmls = SignatureProvider.SignXmlDocuments(_cert, txtPin.Text, _requests.Select(r => r.musteri_sign_xml).ToList());
            }
            catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_PIN_INCORRECT)
            {
                Logger.Warn("frmSignList.SignAndSendAsync", "PIN hatalı: " + ex.Message);
                ShowMessage("PIN hatalı. Lütfen tekrar deneyin.");
                btnSign.Enabled = true;
                return;
            }
            catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_PIN_LOCKED)
            {
                Logger.Error("frmSignList.SignAndSendAsync", "PIN kilitli: " + ex.Message);
                ShowMessage("PIN kilitli. Token yöneticinize başvurun.");
                return;
            }
            catch (Exception ex)
            {
                Logger.Error("frmSignList.SignAndSendAsync", ex.ToString());
                ShowMessage("İmzalama sırasında hata oluştu: " + ex.Message);
                btnSign.Enabled = true;
                return;
            }
            finally
            {
                // Runs on every path, so the PIN never stays in the box after an attempt, whether
                // it worked or failed.
                txtPin.Clear();
            }

            var unsent = new List<SignRequestViewModel>();
            // Sends in list order. A false result keeps the request for another try, and kayit_id
            // must parse as an int to build the response.
            for (int i = 0; i < _requests.Count; i++)
            {
                var request = _requests[i];
                bool sent = await _service.SendSignResponseAsync(new SignResponseModel
                {
                    Vkntckn = request.VknTckn,
                    KayitId = Convert.ToInt32(request.kayit_id),
                    SignedXml = signedXmls[i]
                });
                Logger.Info("frmSignList.SignAndSendAsync", string.Format("Kayıt {0} gönderildi: {1}", request.kayit_id, sent));
                if (!sent) unsent.Add(request);
            }

            // For example, with three requests where only the second send fails, the list becomes
            // that one request, the count label shows 1 and the message reports 1 unsent request.
            _requests.Clear();
            _requests.AddRange(unsent);
            FillList();
            btnSign.Enabled = true;

            if (_requests.Count == 0)
            {
                Close();
                return;
            }
            ShowMessage(_requests.Count + " istek gönderilemedi. Tekrar deneyin.");
        }
    }
}
