/*
 * Sets up the shared ground for the token tests: paths and token values from environment
 * variables, one STA thread that runs all form code in queue order, a self-signed certificate
 * builder, and a Card fixture that starts and stops the card process. One Card instance serves
 * every test in the "token" collection, and the assembly-wide serial setting keeps its Pull and
 * Insert from racing other tests.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;
using Mono.Security.X509;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteSignClient.Tests
{
    /// <summary>Where the stand-ins brought up by stubs/up.sh are, and certificates made here.</summary>
    static class Stand
    {
        public static readonly string Root = FindRoot();
        public static readonly string Run = Environment.GetEnvironmentVariable("STUBS_RUN") ?? "/tmp/remotesign-stubs";
        public static readonly string Pin = Environment.GetEnvironmentVariable("TOKEN_PIN");
        public static readonly string Vkn = Environment.GetEnvironmentVariable("TOKEN_VKN");
        public const string AkisAtr = "3BBA11008131FE4D55454B41452056312E30AE";

        /// <summary>
        /// Walks up from the test binaries' folder until one holds RemoteSignClient.sln; if none
        /// does, dir becomes null past the filesystem root and the loop throws.
        /// </summary>
        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "RemoteSignClient.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            // Runs queued actions one at a time in the order added, for the whole process
            // lifetime, so an action that blocks holds up every later call.
            var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>
        /// Runs forms on one thread, as the program's UI thread does: Mono's WinForms sends every
        /// await's continuation to the thread that first made a form.
        /// </summary>
        public static void OnUiThread(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                // The exception is caught here so the UI thread keeps running, and it is rethrown
                // on the caller with its original stack once done is set.
                UiWork.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// The certificate is self-signed with subject as its own issuer, signed with SHA-256 by a
        /// fresh 1024-bit RSA key, and valid from a day ago until notAfter.
        /// </summary>
        public static byte[] MakeCertificate(string subject, DateTime notAfter, params X509Extension[] extensions)
        {
            var key = new RSACryptoServiceProvider(1024);
            byte[] serial = Guid.NewGuid().ToByteArray();
            // Both ends of the GUID bytes are forced to 1, so whichever end is read as most
            // significant is nonzero with its high bit clear, and the serial stays positive at
            // full length.
            serial[0] = serial[15] = 1;
            var builder = new X509CertificateBuilder(3)
            {
                SerialNumber = serial,
                IssuerName = subject,
                SubjectName = subject,
                SubjectPublicKey = key,
                NotBefore = DateTime.Now.AddDays(-1),
                NotAfter = notAfter,
                Hash = "SHA256"
            };
            foreach (var extension in extensions)
                builder.Extensions.Add(extension);
            return builder.Sign(key);
        }
    }

    /// <summary>The token's card (stubs/token/card.py) in reader 0 while the "token" tests run.</summary>
    public class Card : IDisposable
    {
        private Process _process;

        public Card()
        {
            Insert();
        }

        public void Insert()
        {
            // The previous process reference is overwritten, so a card must be pulled before it is
            // inserted again.
            _process = Process.Start(new ProcessStartInfo("python3", Path.Combine(Stand.Root, "stubs", "token", "card.py")) { UseShellExecute = false });
            WaitForReaders(1);
        }

        public void Pull()
        {
            _process.Kill();
            _process.WaitForExit();
            WaitForReaders(0);
        }

        /// <summary>
        /// Polls up to 50 times, 200 ms apart (about 10 seconds), and returns quietly if the count
        /// never matches, so the calling test's own assertions are what fail.
        /// </summary>
        internal static void WaitForReaders(int count)
        {
            for (int i = 0; i < 50 && SmartCardHelper.GetAllReaderAtrValues().Count != count; i++)
                Thread.Sleep(200);
        }

        public void Dispose()
        {
            Pull();
        }
    }

    [CollectionDefinition("token")]
    public class TokenCollection : ICollectionFixture<Card> { }
}
