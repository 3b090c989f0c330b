using System;
using CY.Arayuz;
using CY.Veri;

namespace PatiPusula
{
    /// <summary>
    /// Uygulamanın başlangıç noktası. Ortak Baslat.Calistir çağrılır.
    /// </summary>
    public static class Giris
    {
        /// <summary>
        /// WPF needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // The launcher's return value becomes the process exit code.
            return Baslat.Calistir(new PatiPusulaSektoru(), args);
        }
    }
}
