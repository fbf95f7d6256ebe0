/*
 * Decides whether a server certificate is accepted: it returns true only when the reported
 * certificate problem code is zero.
 */
namespace JALMENIA.SourceControl.SVN
{
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    internal class AcceptAllCertificatePolicy : ICertificatePolicy
    {
        public AcceptAllCertificatePolicy()
        {
        }

        public bool CheckValidationResult(ServicePoint sPoint, X509Certificate cert, WebRequest wRequest, int certProb)
        {
            return certProb == 0;
        }
    }
}
