/*
 * Drives the main borderless window. On construction it slides in at the right edge of the primary
 * screen's working area. On load it builds a three-row dependency panel, fills the token list from
 * the smart card readers and starts an ATR watcher. LoadListPanel is the one rebuild path: it runs
 * on load, on device-change messages and whenever the watcher sees the reader ATR list change. It
 * refills _connectedCertificates and opens a WebSocket connection for each certificate serial not
 * seen before. A designer timer polls pending sign requests for the first listed certificate and
 * shows them in a modal frmSignList, pausing while each poll runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Threading.Tasks;
using RemoteSignClient.Helper;
using RemoteSignClient.Models;
using RemoteSignClient.Properties;
using Timer = System.Windows.Forms.Timer;

namespace RemoteSignClient
{
    public partial class MDI : Form
    {
        // --- Sistem Gereksinim UI Bileşenleri ---
        Panel pnlDependencies;
        /// <summary>
        /// Status and link controls of the requirement rows. They stay null until
        /// CreateDependencyPanel fills them through AddRequirementRow's out parameters, so
        /// CheckDependenciesAndUpdateUi must run after it.
        /// </summary>
        Label lblJavaStatus;
        LinkLabel lnkJavaDownload;
        Label lblAkisStatus;
        LinkLabel lnkAkisDownload;
        Label lblDepoStatus;
        LinkLabel lnkDepoOpen;

        /// <summary>
        /// Last results of the three checks, kept so the link click handlers can read each
        /// DownloadUrl. They are null until CheckDependenciesAndUpdateUi runs, which the handlers
        /// test for.
        /// </summary>
        DependencyCheckResult _javaResult;
        DependencyCheckResult _akisResult;
        DependencyCheckResult _depoResult;


        // ----  Hot Plug yapısı
        List<string> lastTokenAtrList = new List<string>();

        /// <summary>
        /// Created and started by StartTokenWatcher. Each tick compares the reader ATR list with
        /// lastTokenAtrList.
        /// </summary>
        Timer tokenWatcherTimer; // Token izlemek için ek timer

       
 
        /// <summary>
        /// InitializeComponent must run first because ShowFormWithAnimation sizes, moves and shows
        /// the form it builds. Field initializers such as wsHelper and frm have already run before
        /// this body.
        /// </summary>
        public MDI()
        {
            InitializeComponent();

            Logger.Info("MDI", "Program başlatıldı.");
            ShowFormWithAnimation();

        }

        /// <summary>
        /// One WebSocket helper built with a fixed URL. LoadListPanel calls ConnectAsync on it once
        /// for each certificate serial it has not seen before.
        /// </summary>
        WebSocketHelper wsHelper = new WebSocketHelper("ws://localhost:1988/ws");
    

        // Token'lardan okunan sertifikaları ve bağlantılı VKN/TCKN'yi takip etmek için
        private HashSet<string> currentConnectedTokens = new HashSet<string>();
        /// <summary>
        /// LoadListPanel replaces this list with a new one on each rebuild instead of clearing it.
        /// Entries keep the order in which cards were added, and the sign-request poll uses only
        /// the first entry.
        /// </summary>
        private List<CertificateHelper.CertInfo> _connectedCertificates = new List<CertificateHelper.CertInfo>();

        /// <summary>
        /// Built with an empty request list and an empty CertInfo.
        /// FetchAndShowSignRequestsForConnectedTokens disposes it and assigns a new frmSignList
        /// each time it shows requests.
        /// </summary>
        frmSignList frm= new frmSignList(new List<SignRequestViewModel>(), new CertificateHelper.CertInfo());
        /// <summary>
        /// Time the last poll finished. Poll logging runs only when this is more than a minute old.
        /// Starting five minutes back lets the first poll log. With the 7000 ms interval, the next
        /// poll finds SonLog about 7 s old, which is not older than a minute, so it logs nothing.
        /// </summary>
        DateTime SonLog = DateTime.Now.AddMinutes(-5);
        /// <summary>
        /// Order matters here. The dependency panel must exist before the check writes to its
        /// labels. The ATR baseline is taken after the first list build and before the watcher
        /// starts, so the watcher's first tick reloads only if the readers changed since then.
        /// </summary>
        private void MDI_Load(object sender, EventArgs e)
        {
            Logger.Info("MDI.MDI_Load", "MDI formu yükleniyor.");

            // Önce dependency paneli oluştur ve durumları kontrol et
            CreateDependencyPanel();
            CheckDependenciesAndUpdateUi();

            // Token listesi panelini doldur
            LoadListPanel();

            // TOKEN ATR listesi ilk doldurma
            lastTokenAtrList = SmartCardHelper.GetAllReaderAtrValues().Select(c => c.Item2).ToList();
            // Token izleme timerını başlat
            StartTokenWatcher();

            Logger.Info("MDI.MDI_Load", "MDI formu yükleme tamamlandı.");
        }

        private void CreateDependencyPanel()
        {
            // This guard makes the method run once. A second call would otherwise add a second
            // panel and rebind the label fields to new controls.
            if (pnlDependencies != null) return;

            Logger.Info("MDI.CreateDependencyPanel", "Sistem gereksinimleri paneli oluşturuluyor.");

            // Ana panel
            pnlDependencies = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 180,
                Padding = new Padding(10),
                BackColor = Color.FromArgb(48, 48, 48)
            };

            // Kapsayan kart benzeri panel (arka planı ayırmak için)
            var card = new Panel
            {
                BackColor = Color.FromArgb(35, 35, 35),
                Dock = DockStyle.Fill,
                Padding = new Padding(20, 12, 20, 12),
                Margin = new Padding(40, 0, 40, 20)
            };

            // İçerideki tablo
            var table = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                ColumnCount = 4,
                RowCount = 3,
                Padding = new Padding(0, 10, 0, 0)
            };

            // The single Percent column takes all width left after the Absolute columns (26 + 80 +
            // 70 = 176 pixels), whatever its percentage value.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26)); // ikon
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80)); // başlık
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 140)); // status
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70 )); // link

            // Java satırı
            AddRequirementRow(
                table,
                0,
                Resources.icon_java,
                "Java:",
                out lblJavaStatus,
                out lnkJavaDownload);

            // Akis satırı
            AddRequirementRow(
                table,
                1,
                Resources.icon_akis,
                "Akis:",
                out lblAkisStatus,
                out lnkAkisDownload);

            // Sertifika Deposu satırı
            AddRequirementRow(
                table,
                2,
                Resources.icon_certdepo,
                "SVT Deposu:",
                out lblDepoStatus,
                out lnkDepoOpen);

            // Linklerin ilk metinleri (tıkla/indir)
            lnkJavaDownload.Text = "Yükle";
            lnkJavaDownload.LinkColor = Color.FromArgb(0, 193, 138);   // yeşil link rengi
            lnkJavaDownload.ActiveLinkColor = Color.FromArgb(0, 193, 138);
            // The install links start hidden. CheckDependenciesAndUpdateUi shows them only when a
            // check reports NotInstalled with a download URL.
            lnkJavaDownload.Visible = false;
            lnkJavaDownload.LinkClicked += lnkJavaDownload_LinkClicked;

            lnkAkisDownload.Text = "Yükle";
            lnkAkisDownload.LinkColor = Color.FromArgb(0, 193, 138);
            lnkAkisDownload.ActiveLinkColor = Color.FromArgb(0, 193, 138);
            lnkAkisDownload.Visible = false;
            lnkAkisDownload.LinkClicked += lnkAkisDownload_LinkClicked;

            lnkDepoOpen.Text = "Depoyu Aç";
            lnkDepoOpen.LinkColor = Color.FromArgb(0, 193, 138);
            lnkDepoOpen.ActiveLinkColor = Color.FromArgb(0, 193, 138);
            // This link stays visible whatever the check result. Its click opens a page only when
            // _depoResult carries a non-empty DownloadUrl.
            lnkDepoOpen.Visible = true;
            lnkDepoOpen.LinkClicked += lnkDepoOpen_LinkClicked;

            card.Controls.Add(table);
            pnlDependencies.Controls.Add(card);
            this.Controls.Add(pnlDependencies);
            // BringToFront puts the panel at the top of the form's z-order, so it draws over other
            // controls where they overlap.
            pnlDependencies.BringToFront();

            Logger.Info("MDI.CreateDependencyPanel", "Sistem gereksinimleri paneli oluşturuldu.");
        }

        /// <summary>
        /// Fills one table row with icon, title, status and link cells in columns 0 to 3. The
        /// status label and link are handed back through out parameters, which is how the
        /// requirement fields get assigned. Each call appends an AutoSize RowStyle. With the three
        /// calls made by CreateDependencyPanel, rowIndex 0 to 2 stays below the preset RowCount of
        /// 3, so RowCount is not grown.
        /// </summary>
        private void AddRequirementRow(TableLayoutPanel table, int rowIndex,
            Image icon, string titleText,
            out Label statusLabel, out LinkLabel linkLabel)
        {
            // TableLayoutPanel'e satır yoksa otomatik olarak genişlet
            if (table.RowCount <= rowIndex)
                table.RowCount = rowIndex + 1;

            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var picIcon = new PictureBox
            {
                Image = icon,
                SizeMode = PictureBoxSizeMode.Zoom,
                Width = 20,
                Height = 20,
                Margin = new Padding(0, 3, 0, 3),
                Anchor = AnchorStyles.Left
            };
            table.Controls.Add(picIcon, 0, rowIndex);

            var lblTitle = new Label
            {
                Text = titleText,
                Font = new Font("Segoe UI", 9F),
                ForeColor = Color.Gainsboro,
                AutoSize = true,
                Margin = new Padding(5, 4, 0, 4),
                Anchor = AnchorStyles.Left
            };
            table.Controls.Add(lblTitle, 1, rowIndex);

            // Starts as a gray dash. CheckDependenciesAndUpdateUi replaces its text and color with
            // the check result.
            statusLabel = new Label
            {
                Text = "-",
                Font = new Font("Segoe UI", 9F),
                ForeColor = Color.Gray,
                AutoSize = true,
                Margin = new Padding(5, 4, 0, 4),
                Anchor = AnchorStyles.Left
            };
            table.Controls.Add(statusLabel, 2, rowIndex);

            linkLabel = new LinkLabel
            {
                Text = "",
                Font = new Font("Segoe UI", 9F),
                AutoSize = true,
                Margin = new Padding(5, 4, 0, 4),
                Anchor = AnchorStyles.Right
            };
            table.Controls.Add(linkLabel, 3, rowIndex);
        }


        /// <summary>
        /// Runs the three checks one after another on the UI thread, storing each result in its
        /// field and writing its message and status color to its row.
        /// </summary>
        private void CheckDependenciesAndUpdateUi()
        {
            Logger.Info("MDI.CheckDependenciesAndUpdateUi", "Bağımlılıklar kontrol ediliyor.");

            // Java
            _javaResult = DependencyHelper.CheckJava();
            lblJavaStatus.Text = _javaResult.Message;
            lblJavaStatus.ForeColor = GetColorForStatus(_javaResult.Status);
            // The install link appears only for NotInstalled with a non-empty DownloadUrl. An
            // Error result keeps it hidden.
            lnkJavaDownload.Visible = (_javaResult.Status == DependencyStatus.NotInstalled &&
                                        !string.IsNullOrEmpty(_javaResult.DownloadUrl));
            Logger.Info("MDI.CheckDependenciesAndUpdateUi",
                string.Format("Java durumu: {0}, Mesaj: {1}", _javaResult.Status, _javaResult.Message));

            // Akis
            _akisResult = DependencyHelper.CheckAkis();
            lblAkisStatus.Text = _akisResult.Message;
            lblAkisStatus.ForeColor = GetColorForStatus(_akisResult.Status);
            lnkAkisDownload.Visible = (_akisResult.Status == DependencyStatus.NotInstalled &&
                                        !string.IsNullOrEmpty(_akisResult.DownloadUrl));
            Logger.Info("MDI.CheckDependenciesAndUpdateUi",
                string.Format("Akis durumu: {0}, Mesaj: {1}", _akisResult.Status, _akisResult.Message));

            // Sertifika Deposu
            _depoResult = DependencyHelper.UpdateSertifikaDeposu();
            // This row sets only text and color. lnkDepoOpen keeps the visibility set in
            // CreateDependencyPanel.
            lblDepoStatus.Text = _depoResult.Message;
            lblDepoStatus.ForeColor = GetColorForStatus(_depoResult.Status);
            Logger.Info("MDI.CheckDependenciesAndUpdateUi",
                string.Format("SVT Deposu durumu: {0}, Mesaj: {1}", _depoResult.Status, _depoResult.Message));
        }


        /// <summary>
        /// Installed maps to the same green as the links and NotInstalled to OrangeRed. Error and
        /// any other value both map to Goldenrod.
        /// </summary>
        private Color GetColorForStatus(DependencyStatus status)
        {
            switch (status)
            {
                case DependencyStatus.Installed:
                    return Color.FromArgb(0, 193, 138);
                case DependencyStatus.NotInstalled:
                    return Color.OrangeRed;
                case DependencyStatus.Error:
                    return Color.Goldenrod;
                default:
                    return Color.Goldenrod;
            }
        }

        private void lnkJavaDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Logger.Info("MDI.lnkJavaDownload_LinkClicked", "Java yükleme linkine tıklandı.");

            // Link visibility already requires a URL, but each handler checks again, so a click
            // with a null result or empty URL does nothing.
            if (_javaResult != null && !string.IsNullOrEmpty(_javaResult.DownloadUrl))
            {
                DependencyHelper.OpenUrlInBrowser(_javaResult.DownloadUrl);
            }
        }

        private void lnkAkisDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Logger.Info("MDI.lnkAkisDownload_LinkClicked", "Akis yükleme linkine tıklandı.");

            if (_akisResult != null && !string.IsNullOrEmpty(_akisResult.DownloadUrl))
            {
                DependencyHelper.OpenUrlInBrowser(_akisResult.DownloadUrl);
            }
        }

        private void lnkDepoOpen_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Logger.Info("MDI.lnkDepoOpen_LinkClicked", "SVT Deposu linkine tıklandı.");
            if (_depoResult != null && !string.IsNullOrEmpty(_depoResult.DownloadUrl))
            {
                DependencyHelper.OpenUrlInBrowser(_depoResult.DownloadUrl);
            }
        }

        // Token’ı listeleyip, VKN/TCKN’yi hem panelde hem de _connectedCertificates içinde saklıyoruz
        private void LoadListPanel()
        {
            Logger.Info("MDI.LoadListPanel", "Token listesi yenileniyor.");

            // This also removes and disposes the designer's pnlNoTokens; the no-token card shown
            // afterwards is built by CreateNoTokenPanel.
            foreach (Control old in flpTokens.Controls.Cast<Control>().ToList()) old.Dispose();
            flpTokens.Controls.Clear();
            // A fresh list on each rebuild, so certificates no longer present drop out here.
            // currentConnectedTokens, by contrast, keeps every serial seen since start.
            _connectedCertificates = new List<CertificateHelper.CertInfo>();
            // Reset on each rebuild. The same certificate serial read through two readers or two
            // libraries gets one card, and the first one found wins.
            HashSet<string> duplicateDetection = new HashSet<string>();

            var readerAtrList = SmartCardHelper.GetAllReaderAtrValues();
            Logger.Info("MDI.LoadListPanel", string.Format("Bulunan kart/reader sayısı: {0}", readerAtrList.Count));

            // Only an empty reader list adds the no-token card. Readers whose ATR maps to no
            // library, or that yield no matching certificate, leave the panel with no cards.
            if (readerAtrList.Count == 0)
            {
                // Token yoksa bilgi paneli ekle
                Logger.Info("MDI.LoadListPanel", "Hiç mali mühür token bulunamadı, bilgi paneli gösterilecek.");
                var noTokenPanel = CreateNoTokenPanel();
                flpTokens.Controls.Add(noTokenPanel);
            }

            foreach (var tuple in readerAtrList)
            {
                string atr = tuple.Item2;
                // The ATR picks the library used to read certificates. An unknown ATR gives null,
                // and that reader is skipped with a warning.
                string dllPath = TokenDllMapper.GetDllPathByAtr(atr);
                if (dllPath == null)
                {
                    Logger.Warn("MDI.LoadListPanel", "ATR için DLL bulunamadı. ATR: " + atr);
                    continue;
                }

                var certs = CertificateHelper.ListCertificatesWithoutPin(dllPath);
                foreach (var cert in certs)
                {
                    // Only certificates whose KeyUsageText equals this exact literal get a card, a
                    // connection and a place in _connectedCertificates. The string comparison is
                    // ordinal and case-sensitive.
                    if (cert.KeyUsageText == "Dijital imzalama" && !duplicateDetection.Contains(cert.SerialNumber))
                    {
                        Logger.Info("MDI.LoadListPanel", string.Format("Sertifika bulundu. Serial: {0}, Subject: {1}, slotId: {2}", cert.SerialNumber, cert.Subject, cert.slotId));
                        duplicateDetection.Add(cert.SerialNumber);

                        // WebSocket bağlantısını başlat (eğer daha önce başlatmadıysak)
                        if (!currentConnectedTokens.Contains(cert.SerialNumber))
                        {
                            currentConnectedTokens.Add(cert.SerialNumber);
                            Logger.Info("MDI.LoadListPanel", "WebSocket bağlantısı başlatılıyor. Token Serial: " + cert.SerialNumber);
                            // The returned task is not awaited, so building the card goes on while
                            // the connection is made.
                            wsHelper.ConnectAsync(cert.SerialNumber);
                        }

                        // Subject'ten VKN/TCKN'yi ayıkla
                        string displayName = ExtractNameFromSubject(cert.Subject);
                        string vkn = ExtractVknFromSubject(cert.Subject);
                        bool valid = true;

                        DateTime parsedValidityExp = cert.NotAfter;
                        // Formatting to yyyy-MM-dd and parsing back drops the time of day, so
                        // the NotAfter day is compared with today's date: a certificate that
                        // expires later today still shows as valid. If parsing failed, valid
                        // would stay true.
                        if (DateTime.TryParse(cert.NotAfter.ToString("yyyy-MM-dd"), out parsedValidityExp))
                        {
                            if (parsedValidityExp < DateTime.Today)
                            {
                                valid = false;
                            }
                        }

                        // Token paneli oluşturma
                        var card = new Panel
                        {
                            Width = 360,
                            Height = 120,
                            BackColor = Color.FromArgb(56, 56, 56),
                            Margin = new Padding(10, 5, 10, 5),
                            Cursor = Cursors.Hand
                        };

                        // Icon color follows the validity check: LightGreen for valid, OrangeRed
                        // for expired.
                        var lblIcon = new Label
                        {
                            Text = "📱",
                            Font = new Font("Segoe UI", 20F),
                            ForeColor = valid ? Color.LightGreen : Color.OrangeRed,
                            Location = new Point(15, 30),
                            Size = new Size(30, 30),
                            TextAlign = ContentAlignment.MiddleCenter
                        };

                        // Seri numarası üstte
                        var lblSerial = new Label
                        {
                            Text = cert.SerialNumber,
                            Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                            ForeColor = Color.White,
                            Location = new Point(55, 15),
                            Size = new Size(250, 20),
                            AutoEllipsis = true
                        };

                        var lblName = new Label
                        {
                            Text = displayName,
                            Font = new Font("Segoe UI", 9F),
                            ForeColor = Color.LightGray,
                            Location = new Point(55, 35),
                            Size = new Size(280, 15),
                            AutoEllipsis = true
                        };

                        var lblSerialNo = new Label
                        {
                            Text = "Seri No:",
                            Font = new Font("Segoe UI", 8F),
                            ForeColor = Color.Gray,
                            Location = new Point(55, 55),
                            Size = new Size(50, 15)
                        };

                        // Shows at most the last 10 characters. A 16-character serial starts at
                        // index 6; a serial of 10 or fewer characters gives index 0 and shows
                        // whole.
                        var lblSerialNoValue = new Label
                        {
                            Text = cert.SerialNumber.Substring(Math.Max(0, cert.SerialNumber.Length - 10)),
                            Font = new Font("Segoe UI", 8F),
                            ForeColor = Color.White,
                            Location = new Point(105, 55),
                            Size = new Size(100, 15)
                        };
                        // ExtractVknFromSubject returns an empty string when nothing matches, so
                        // this line appears only when a value was found and it differs from the
                        // literal compared here. The bracketed number written before the value is
                        // the certificate's slotId.
                        if (!string.IsNullOrEmpty(vkn) && vkn != "Bilinmiyor")
                        {
                            var lblVkn = new Label
                            {
                                Text = "VKN[" + cert.slotId.ToString() + "]: " + vkn,
                                Font = new Font("Segoe UI", 8F),
                                ForeColor = Color.LightBlue,
                                Location = new Point(55, 75),
                                Size = new Size(150, 15)
                            };
                            card.Controls.Add(lblVkn);

                            Logger.Info("MDI.LoadListPanel", "Token için VKN/TCKN bulundu. Serial: " + cert.SerialNumber + ", VKN/TCKN: " + vkn);

                        }
                        var lblInfo = new Label
                        {
                            Text = "ℹ️",
                            Font = new Font("Segoe UI", 16F),
                            ForeColor = Color.LightBlue,
                            Location = new Point(280, 10),
                            Size = new Size(25, 25),
                            TextAlign = ContentAlignment.MiddleCenter,
                            Cursor = Cursors.Hand
                        };


                        // An expired card shows a warning text instead of a date. A valid card
                        // shows its NotAfter date as yyyy-MM-dd.
                        var lblValidity = new Label
                        {
                            Text = valid ? "Geçerli: " + cert.NotAfter.ToString("yyyy-MM-dd") : "SÜRESİ DOLMUŞ",
                            Font = new Font("Segoe UI", 7F),
                            ForeColor = valid ? Color.LightGray : Color.OrangeRed,
                            Location = new Point(55, 95),
                            Size = new Size(150, 12)
                        };


                        card.Controls.AddRange(new Control[]{
                            lblIcon,
                            lblSerial,
                            lblName,
                            lblSerialNo,
                            lblSerialNoValue,
                            lblInfo,
                            lblValidity
                        });



                        // Cards are added in reader order, then certificate order. That order
                        // decides which certificate ends up first in _connectedCertificates.
                        flpTokens.Controls.Add(card);
                        _connectedCertificates.Add(cert);
                    }
                }
            }
            // The panel count includes the no-token card when one was added, so it can be 1 while
            // the certificate count is 0.
            Logger.Info("MDI.LoadListPanel", string.Format("Token listesi dolduruldu. Panel sayısı: {0}, Sertifika sayısı: {1}", flpTokens.Controls.Count, _connectedCertificates.Count));
        }

        /// <summary>
        /// Polls pending sign requests for one tax number and, when there are any, opens them in a
        /// modal frmSignList owned by this form. ShowDialog runs a nested message loop, so the
        /// returned task does not finish until the dialog closes. Meanwhile, other timers and
        /// device messages keep being handled and may rebuild the token list.
        /// </summary>
        private async Task FetchAndShowSignRequestsForConnectedTokens()
        {
            // The timer tick awaits this method, so an exception escaping it would be raised on
            // the UI thread by the tick. Everything after the await stays inside this try.
            try
            {

                HashSet<string> vknSet = new HashSet<string>();
                CertificateHelper.CertInfo firstCert = new CertificateHelper.CertInfo();

                foreach (var cert in _connectedCertificates)
                {
                    firstCert = cert;
                    string vkn = ExtractVknFromSubject(cert.Subject);
                    // Only the first certificate in _connectedCertificates is examined, because
                    // both branches break. firstCert is therefore that certificate and vknSet
                    // holds at most one tax number. If its subject yields no tax number, this tick
                    // fetches nothing.
                    if (string.IsNullOrWhiteSpace(vkn)) break;
                    vknSet.Add(vkn);
                    break;
                }

                // An empty set returns through the else branch, which skips the assignment after
                // the try, so SonLog keeps its previous value.
                if (vknSet.Count > 0)
                {
                    SignRequestService service = new SignRequestService();
                    List<SignRequestViewModel> allRequests = new List<SignRequestViewModel>();

                    foreach (var vkn in vknSet)
                    {
                        if (SonLog < DateTime.Now.AddMinutes(-1)) Logger.Info("MDI.FetchAndShowSignRequestsForConnectedTokens", "VKN için bekleyen istekler çekiliyor: " + vkn);

                        // Any exception from this call goes to the catch below, which logs it.
                        // SonLog is then still updated after the try.
                        List<SignRequestViewModel> requests = await service.GetPendingRequestsAsync(vkn);
                        if (SonLog < DateTime.Now.AddMinutes(-1)) Logger.Info("MDI.FetchAndShowSignRequestsForConnectedTokens", string.Format("VKN {0} için dönen kayıt sayısı: {1}", vkn, requests.Count));
                        foreach (var r in requests)
                        {
                            // Each returned request is stamped with the tax number it was fetched
                            // for, replacing whatever VknTckn held.
                            r.VknTckn = vkn;
                        }
                        allRequests.AddRange(requests);
                    }

                    if (SonLog < DateTime.Now.AddMinutes(-1)) Logger.Info("MDI.FetchAndShowSignRequestsForConnectedTokens", string.Format("Toplam bekleyen imza isteği sayısı: {0}", allRequests.Count));

                    if (allRequests.Count == 0)
                    {
                        // An empty result sets SonLog here because the return skips the assignment
                        // after the try.
                        SonLog = DateTime.Now;
                        return;
                    }


                    // frm starts as the unshown placeholder from its field, so the first poll
                    // passes this check. A dialog closed after ShowDialog is hidden rather than
                    // disposed, so later polls keep passing, dispose it and open a fresh form.
                    if (frm != null && !frm.IsDisposed && !frm.Visible)
                    {
                        if (SonLog < DateTime.Now.AddMinutes(-1)) Logger.Info("MDI.FetchAndShowSignRequestsForConnectedTokens", "frmSignList gösteriliyor.");
                        // The previous instance is disposed before the field is reassigned. The
                        // new form gets this poll's requests and the first connected certificate.
                        frm.Dispose();
                        frm = new frmSignList(allRequests, firstCert);
                        frm.ShowDialog(this);
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("MDI.FetchAndShowSignRequestsForConnectedTokens", ex.ToString());
            }
            SonLog = DateTime.Now;
        }

        // Yardımcı: Subject içinden SERIALNUMBER veya TCKN alanını yakalamak
        private string ExtractVknFromSubject(string subject)
        {
            // Scans the comma-separated components in order and returns from the first one that,
            // after trimming, starts with SERIALNUMBER=, TCKN= or VKN=, ignoring case. The value
            // is the text between that component's first and second '='. For SERIALNUMBER, only
            // the text before the first space is kept: " SERIALNUMBER=ABC 123" gives "ABC". A
            // value containing a comma is cut at it. No match gives an empty string.
            var parts = subject.Split(',');
            foreach (var p in parts)
            {
                if (p.Trim().StartsWith("SERIALNUMBER=", StringComparison.OrdinalIgnoreCase))
                {
                    string value = p.Split('=')[1].Trim();
                    // "TINTR-9999999999" gibi değerlerde boşluk varsa ilk parçayı al
                    string[] sp = value.Split(' ');
                    // String.Split always returns at least one element, so this test always
                    // passes, and an empty value returns an empty string.
                    if (sp.Length > 0) return sp[0];
                }
                if (p.Trim().StartsWith("TCKN=", StringComparison.OrdinalIgnoreCase) || p.Trim().StartsWith("VKN=", StringComparison.OrdinalIgnoreCase))
                {
                    return p.Split('=')[1].Trim();
                }
            }
            return "";
        }

        private string ExtractNameFromSubject(string subject)
        {
            // Subject örneği: CN=..., O=..., C=TR, SERIALNUMBER=...
            var parts = subject.Split(',');
            // Returns the value of the first component starting with CN=, read between its first
            // and second '='. "CN=Example Name, C=TR" gives "Example Name". A subject with no such
            // component comes back whole, so the card then shows the full subject.
            foreach (var p in parts)
            {
                if (p.Trim().StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                    return p.Split('=')[1].Trim();
            }
            return subject;
        }

        /// <summary>
        /// On WM_DEVICECHANGE arrival or removal, schedules one LoadListPanel a second later on a
        /// new timer. All messages, these included, still pass to base.WndProc. This path does not
        /// update lastTokenAtrList, so if the ATRs changed, the watcher's next tick sees the
        /// difference and rebuilds again.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_DEVICECHANGE = 0x0219;
            const int DBT_DEVICEARRIVAL = 0x8000;
            const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

            if (m.Msg == WM_DEVICECHANGE)
            {
                int eventCode = m.WParam.ToInt32();
                if (eventCode == DBT_DEVICEARRIVAL || eventCode == DBT_DEVICEREMOVECOMPLETE)
                {
                    Logger.Info("MDI.WndProc", string.Format("WM_DEVICECHANGE alındı. wParam: {0}. Token listesi yeniden yüklenecek.", eventCode));

                    // Cihaz geldiğinde veya çıktığında 1000ms sonra listeyi yenile.
                    // Doğrudan metot çağırmak yerine bir Timer kullanıyoruz.
                    Timer delayTimer = new Timer();
                    delayTimer.Interval = 1000;  // 1000 ms
                    delayTimer.Tick += (s, e) =>
                    {
                        // Stopping first makes this timer fire once. Each device event creates its
                        // own timer, so two quick events give two rebuilds.
                        delayTimer.Stop();
                        LoadListPanel();
                    };
                    delayTimer.Start();
                }
            }
            base.WndProc(ref m);
        }

     
        private void StartTokenWatcher()
        {
            Logger.Info("MDI.StartTokenWatcher", "Token watcher timer başlatılıyor.");
            tokenWatcherTimer = new Timer();
            // Every 1500 ms the watcher rereads the ATR list, independently of the WndProc path.
            tokenWatcherTimer.Interval = 1500; // 1,5 saniyede bir
            tokenWatcherTimer.Tick += TokenWatcherTimer_Tick;
            tokenWatcherTimer.Start();
        }

        private void TokenWatcherTimer_Tick(object sender, EventArgs e)
        {
            // Hangi token slot’larında kart var, hangi ATR’ler geliyor?
            var readerAtrList = SmartCardHelper.GetAllReaderAtrValues();
            // The ATR strings keep reader order, and SequenceEqual compares in order. The same
            // ATRs reported in a different order, or one extra duplicate ATR, count as a change
            // and trigger a rebuild.
            var newAtrList = readerAtrList.Select(c => c.Item2).ToList();

            // Yeni bir kart takıldı/çıktı mı?
            if (!lastTokenAtrList.SequenceEqual(newAtrList))
            {
                Logger.Info("MDI.TokenWatcherTimer_Tick", string.Format("Token ATR listesi değişti. Eski: {0}, Yeni: {1}. Liste yeniden yüklenecek.", lastTokenAtrList.Count, newAtrList.Count));
                // A copy is stored as the new baseline before the rebuild.
                lastTokenAtrList = new List<string>(newAtrList);
                // Panel güncelle
                LoadListPanel();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Logger.Info("MDI.btnClose_Click", "MDI formu kapatılıyor.");
            // The designer sets FormBorderStyle to None, so this button is the form's own close
            // control.
            this.Close();
        }


        /// <summary>
        /// Sizes the form to 400 pixels by the full working-area height, places it just past the
        /// right edge and slides it left 20 pixels every 10 ms. Worked example: a Right of 1920
        /// gives a start of 1920 and a target of 1520, reached after 20 ticks. The last step clamps
        /// currentX to the target, even when the distance is not a multiple of 20, then stops and
        /// disposes the timer. Because the constructor calls this, the form is already visible
        /// before the constructor returns.
        /// </summary>
        private void ShowFormWithAnimation()
        {
            Logger.Info("MDI.ShowFormWithAnimation", "Form animasyonlu gösterim başlatılıyor.");

            // Çalışma alanını hesapla
            var screenBounds = Screen.PrimaryScreen.WorkingArea;

            int formWidth = 400; // Genişlik isteğe göre ayarla
            int formHeight = screenBounds.Height; // Ekranın tam yüksekliği

            // EKRANIN SAĞ ÜST KÖŞESİ
            int rightEdge = screenBounds.Right - formWidth;
            int formY = screenBounds.Top; // Görev çubuğunun üstü

            this.Size = new Size(formWidth, formHeight);
            this.Location = new Point(screenBounds.Right, formY); // Sağ kenarın dışında başla
            this.Visible = true;
            this.ShowInTaskbar = true;
            this.WindowState = FormWindowState.Normal;

            // Formu öne getir
            this.BringToFront();
            this.Activate();

            // Kayma animasyonu için Timer
            var slideTimer = new Timer();
            slideTimer.Interval = 10; // 10ms - ÇOK DAHA HIZLI
            int targetX = rightEdge;
            int currentX = this.Location.X;

            slideTimer.Tick += (s, e) =>
            {
                currentX -= 20; // HER SEFERINDE 20 PIXEL kay - ÇOK DAHA HIZLI
                if (currentX <= targetX)
                {
                    currentX = targetX;
                    slideTimer.Stop();
                    slideTimer.Dispose();

                    // ARTIK ONTOP YAPMYORUZ - kullanıcı başka programları kullanabilsin
                    Logger.Info("MDI.ShowFormWithAnimation", "Form animasyonu tamamlandı.");
                }
                this.Location = new Point(currentX, formY);
            };

            slideTimer.Start();
        }

        /// <summary>
        /// Hides the window and removes its taskbar button. The timers keep running, so polling and
        /// token watching go on while it is hidden.
        /// </summary>
        private void HideForm()
        {
            Logger.Info("MDI.HideForm", "Form gizleniyor.");
            this.Visible = false;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Returns a new card on each call, since the previous one is disposed on rebuild. Its
        /// sizes, fonts and texts match those the designer gives pnlNoTokens.
        /// </summary>
        private Panel CreateNoTokenPanel()
        {
            var card = new Panel
            {
                Width = 360,
                Height = 120,
                BackColor = Color.FromArgb(56, 56, 56),
                Margin = new Padding(10, 10, 10, 5)
            };

            var lblIcon = new Label
            {
                Text = "🔌",
                Font = new Font("Segoe UI", 24F),
                ForeColor = Color.Gray,
                Location = new Point(20, 30),
                Size = new Size(50, 50),
                TextAlign = ContentAlignment.MiddleCenter
            };

            var lblMessage = new Label
            {
                Text = "Mali mühür token bulunamadı",
                Font = new Font("Segoe UI", 11F),
                ForeColor = Color.LightGray,
                Location = new Point(80, 35),
                Size = new Size(250, 20)
            };

            var lblSubMessage = new Label
            {
                Text = "USB token takın veya sertifika yükleyin",
                Font = new Font("Segoe UI", 9F),
                ForeColor = Color.Gray,
                Location = new Point(80, 55),
                Size = new Size(250, 20)
            };

            card.Controls.AddRange(new Control[] { lblIcon, lblMessage, lblSubMessage });
            return card;
        }

        /// <summary>
        /// The designer wires this with Enabled true and a 7000 ms interval, so ticks begin once
        /// InitializeComponent has run. The handler is async void to fit the event signature.
        /// </summary>
        private async void tmrSignControl_Tick(object sender, EventArgs e)
        {

            // Polling pauses while a poll, and the sign list dialog it opens, is under way; the
            // timer starts again when it ends.
            if (frm != null && !frm.IsDisposed && frm.Visible)
            {

            }
            else
            {
                tmrSignControl.Stop();
                tmrSignControl.Enabled = false;
                await FetchAndShowSignRequestsForConnectedTokens();
                // Restarting resets the interval, so the next poll comes 7000 ms after this one
                // ends, not after it began.
                tmrSignControl.Start();
                tmrSignControl.Enabled = true;

            }

        }
    }
}
