using System;
using System.Diagnostics;
using System.IO;

namespace RemoteSignClient_Start
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // 1. Uygulamanın çalıştığı ana dizini bul
                string appDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // 2. Asıl uygulamanın tam yolunu dinamik olarak oluştur
                // (Ana dizin + Alt klasör adı + Ana Exe adı)
                string targetAppName = "RemoteSignClient_1.0.0.0";
                string realExeName = "RemoteSignClient.exe";
                // BaseDirectory is the starter's own folder, so the path does not depend on the
                // current directory it was called from.
                string realExePath = Path.Combine(appDirectory, targetAppName, realExeName);

                // 3. Dosyanın varlığını kontrol et
                if (!File.Exists(realExePath))
                {
                    Console.WriteLine("HATA: RemoteSignClient.exe bulunamadı.");
                    Console.WriteLine("Beklenen yol: " + realExePath);
                    // A missing file is reported and the starter exits without throwing, so the
                    // catch below only sees launch failures.
                    return;
                }

                Console.WriteLine("Uygulama başlatılıyor: " + realExePath);

                // 4. İşlemi başlat
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = realExePath,
                    
                    // ÇOK ÖNEMLİ: Çalışma dizinini (Working Directory) ana exe'nin
                    // bulunduğu klasör olarak ayarla. Aksi takdirde WebBrowser
                    // gibi bileşenler relative path'leri bulamayabilir.
                    WorkingDirectory = Path.GetDirectoryName(realExePath),
                    
                    UseShellExecute = true // UAC (Yönetici) prompt'unu göstermek için
                };

                // Process.Start returns right away and the console never waits for the client, so
                // "success" only means the launch was handed to the shell, not that the client
                // kept running.
                Process.Start(startInfo);
                Console.WriteLine("Başlatma başarılı.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Başlatma sırasında hata oluştu:");
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
