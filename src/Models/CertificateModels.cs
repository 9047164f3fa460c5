/*
 * Plain data carriers for issuing and checking typing certificates. A request carries a user's
 * typing results. A response reports success with a certificate id and verification link, or an
 * error. Verification data reports whether a certificate is valid, along with its recorded
 * results. Certificate data holds a full stored record. None of these classes contain logic, and
 * issue dates are kept as strings rather than DateTime.
 */
namespace BribeRo.Models
{
    public class CertificateRequest
    {
        public string UserName { get; set; }
        public double Wpm { get; set; }
        public double Accuracy { get; set; }
        public int LevelsCompleted { get; set; }
        public string DateIssued { get; set; }
        public int TotalDrillsCompleted { get; set; }
        public int XP { get; set; }
        public string AppVersion { get; set; }
    }

    public class CertificateResponse
    {
        public bool Success { get; set; }
        public string CertificateId { get; set; }
        public string VerificationUrl { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
    }

    public class CertificateVerificationData
    {
        public bool IsValid { get; set; }
        public string CertificateId { get; set; }
        public string UserName { get; set; }
        public double Wpm { get; set; }
        public double Accuracy { get; set; }
        public int LevelsCompleted { get; set; }
        public string DateIssued { get; set; }
        public string Error { get; set; }
    }

    public class CertificateData
    {
        public string CertificateId { get; set; }
        /// <summary>
        /// Unlike the request, the stored record pairs a UserId with the display name and adds the
        /// verification link and a registration flag.
        /// </summary>
        public string UserId { get; set; }
        public string UserName { get; set; }
        public double Wpm { get; set; }
        public double Accuracy { get; set; }
        public int LevelsCompleted { get; set; }
        public int TotalDrillsCompleted { get; set; }
        public int XP { get; set; }
        public string DateIssued { get; set; }
        public string VerificationUrl { get; set; }
        public bool IsRegistered { get; set; }
    }
}
