/*
 * Talks to a certificate server over HTTP and keeps one certificate record in a JSON file under
 * the user's application data folder. The constructor reads the server base URL from settings
 * once, through its own DataService, and every request URL is built from it. The network methods
 * do not throw. They turn non-success status codes, bad JSON and exceptions into result objects
 * with Success or IsValid set to false and an Error message. HasCertificate builds on
 * LoadCertificateLocal, which reads the file that SaveCertificateLocal writes.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BribeRo.Models;

namespace BribeRo.Services
{
    public class CertificateService
    {
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;
        private readonly DataService _dataService;

        public CertificateService()
        {
            _httpClient = new HttpClient();
            // Requests that take longer than 30 seconds are cancelled. The resulting exception
            // lands in the general catch blocks below and comes back as an Error message.
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
            _dataService = new DataService();
            // The URL is read once here. A ServerBaseUrl changed in settings afterwards is not
            // seen by this instance.
            _baseUrl = _dataService.GetSettings().ServerBaseUrl;
        }

        /// <summary>
        /// Register a certificate with the server
        /// </summary>
        public async Task<CertificateResponse> RegisterCertificateAsync(CertificateRequest request)
        {
            try
            {
                var json = JsonConvert.SerializeObject(request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync($"{_baseUrl}/api/certificates/register", content);

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<CertificateResponse>(responseContent);
                    // A body holding the JSON literal null deserializes to null. That case is
                    // turned into a failure response, so callers never get null from a success
                    // status.
                    return result ?? new CertificateResponse { Success = false, Error = "Invalid server response" };
                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    CertificateResponse error = null;
                    // An error body that is not valid JSON is ignored here. The message then falls
                    // back to the status code, for example "Server error: NotFound".
                    try
                    {
                        error = JsonConvert.DeserializeObject<CertificateResponse>(errorContent);
                    }
                    catch (JsonException)
                    {
                    }
                    return new CertificateResponse
                    {
                        Success = false,
                        Error = error?.Error ?? $"Server error: {response.StatusCode}"
                    };
                }
            }
            catch (Exception ex)
            {
                // Catches network failures, timeouts and malformed JSON in a success body. The
                // caller gets a failed response carrying the exception message.
                return new CertificateResponse
                {
                    Success = false,
                    Error = ex.Message
                };
            }
        }

        /// <summary>
        /// Verify a certificate
        /// </summary>
        public async Task<CertificateVerificationData> VerifyCertificateAsync(string certificateId)
        {
            try
            {
                var response = await _httpClient.GetAsync($"{_baseUrl}/api/certificates/verify/{certificateId}");

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<CertificateVerificationData>(responseContent);
                    return result ?? new CertificateVerificationData { IsValid = false, Error = "Invalid server response" };
                }
                else
                {
                    // Unlike registration, the error body is not read here; only the status code
                    // is reported.
                    return new CertificateVerificationData
                    {
                        IsValid = false,
                        Error = $"Verification failed: {response.StatusCode}"
                    };
                }
            }
            catch (Exception ex)
            {
                return new CertificateVerificationData
                {
                    IsValid = false,
                    Error = ex.Message
                };
            }
        }

        /// <summary>
        /// Check if server is reachable
        /// </summary>
        public async Task<bool> IsServerReachableAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync($"{_baseUrl}/api/certificates/health");
                // Any status outside the 2xx range counts as unreachable. So does any exception,
                // such as a timeout or DNS failure.
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Save certificate locally
        /// </summary>
        public void SaveCertificateLocal(CertificateData certificateData)
        {
            try
            {
                var appDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "BribeRo"
                );

                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }

                var filePath = Path.Combine(appDataPath, "certificate.json");
                var json = JsonConvert.SerializeObject(certificateData, Formatting.Indented);
                // Overwrites any earlier file, so only one certificate is kept per user profile.
                // The last save wins.
                File.WriteAllText(filePath, json);
            }
            catch (Exception ex)
            {
                // Failures are reported in a WPF message box instead of being thrown. The method
                // returns normally either way.
                System.Windows.MessageBox.Show($"Error saving certificate locally: {ex.Message}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Load certificate from local storage
        /// </summary>
        public CertificateData? LoadCertificateLocal()
        {
            try
            {
                var appDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "BribeRo"
                );

                var filePath = Path.Combine(appDataPath, "certificate.json");

                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    // A file holding JSON null yields an empty CertificateData. A missing or
                    // unreadable file yields null from the return below.
                    return JsonConvert.DeserializeObject<CertificateData>(json) ?? new CertificateData();
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Check if certificate already registered for current user
        /// </summary>
        public bool HasCertificate(string userId)
        {
            var cert = LoadCertificateLocal();
            // True only for a stored record that is marked registered and whose UserId equals the
            // argument. Because one file is shared, a certificate saved for another user counts as
            // absent.
            return cert != null && cert.IsRegistered && cert.UserId == userId;
        }

        /// <summary>
        /// Get verification URL for a certificate
        /// </summary>
        public string GetVerificationUrl(string certificateId)
        {
            // Points at a /verify page under the base URL, not the /api/certificates/verify
            // endpoint that VerifyCertificateAsync calls.
            return $"{_baseUrl}/verify/{certificateId}";
        }
    }
}
