/*
 * Holds the service's addresses as static strings, each read from appSettings once, when Urls is
 * first used. A key missing from App.config leaves its field null.
 */
using System.Configuration;

namespace MisKuentas
{
    /// <summary>
    /// Addresses of the accounting service, read once from appSettings in App.config.
    /// </summary>
    public static class Urls
    {
        /// <summary>
        /// Browser opens this address by default and sets its cookies under it. The tests also
        /// listen on it with HttpListener, so it must end in a slash.
        /// </summary>
        public static readonly string Servidormk = ConfigurationManager.AppSettings["Servidormk"];
        public static readonly string ElnonoContabilidad = ConfigurationManager.AppSettings["ElnonoContabilidad"];
        public static readonly string ServidormkScriptLogin = ConfigurationManager.AppSettings["ServidormkScriptLogin"];
        public static readonly string SignUp = ConfigurationManager.AppSettings["SignUp"];
        public static readonly string RecoveryPassword = ConfigurationManager.AppSettings["RecoveryPassword"];
        public static readonly string About = ConfigurationManager.AppSettings["About"];
    }
}
