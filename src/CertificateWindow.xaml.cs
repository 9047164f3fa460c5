/*
 * Shows the user's typing stats as a certificate preview, checks whether the certificate server is
 * reachable, and registers a course-completion certificate with it. The user can then save the
 * certificate as a PDF or open its verification link. The constructor fills the stats and restores
 * any matching certificate stored locally, then starts the server check without waiting for it.
 * _generatedCertificate is the shared state: once set, the generate button stays disabled and the
 * download and view handlers have data to work with. LoadUserStats must run before
 * CheckServerStatus, because the online branch of the check re-enables the button only while no
 * certificate is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using BribeRo.Services;
using BribeRo.Models;

namespace BribeRo
{
    public partial class CertificateWindow : Window
    {
        private readonly DataService _dataService;
        private readonly CertificateService _certificateService;
        private readonly User _currentUser;
        /// <summary>
        /// Null until a certificate is restored from local storage or registered. It is set in
        /// ShowGeneratedCertificate and in the successful branch of the generate handler.
        /// </summary>
        private CertificateData _generatedCertificate;

        public CertificateWindow(User user)
        {
            InitializeComponent();
            _dataService = new DataService();
            _certificateService = new CertificateService();
            _currentUser = user;
            
            LoadUserStats();
            // CheckServerStatus is async void, so the constructor returns and the window can show
            // before the reachability result arrives.
            CheckServerStatus();
        }

        private void LoadUserStats()
        {
            // When Stats is null the whole expression is null and "0" is shown. "F1" keeps one
            // decimal, so 42.36 displays as 42.4.
            StatWpmText.Text = _currentUser.Stats?.BestWpm.ToString("F1") ?? "0";
            // When Stats is null, null concatenated with "%" yields just "%", because C# treats a
            // null string operand as empty.
            StatAccuracyText.Text = _currentUser.Stats?.OverallAccuracy.ToString("F1") + "%";
            // The denominator 13 is fixed and matches the level threshold checked in
            // GenerateButton_Click.
            StatLevelsText.Text = $"{_currentUser.CurrentLevel}/13";
            
            PreviewNameText.Text = _currentUser.Name;
            PreviewWpmText.Text = _currentUser.Stats?.BestWpm.ToString("F1") + " WPM";
            PreviewAccuracyText.Text = _currentUser.Stats?.OverallAccuracy.ToString("F1") + "%";
            PreviewLevelsText.Text = $"{_currentUser.CurrentLevel}/13 Levels";
            // Uses today's local date for the preview only. The stored certificate carries its own
            // DateIssued, taken from the request.
            PreviewDateText.Text = $"Issued: {DateTime.Now:MMMM d, yyyy}";
            
            // Check for existing certificate
            var existingCert = _certificateService.LoadCertificateLocal();
            // A stored certificate is reused only when it belongs to this user's Id and was
            // registered with the server; anything else is ignored.
            if (existingCert != null && existingCert.UserId == _currentUser.Id && existingCert.IsRegistered)
            {
                ShowGeneratedCertificate(existingCert);
            }
        }

        private async void CheckServerStatus()
        {
            try
            {
                // After the await, execution resumes on the WPF UI thread, so the controls below
                // can be updated directly.
                var isOnline = await _certificateService.IsServerReachableAsync();
                ServerStatusText.Text = isOnline ? "✅ Online" : "⚠️ Offline";
                ServerStatusText.Foreground = isOnline 
                    ? new SolidColorBrush(Colors.LightGreen) 
                    : new SolidColorBrush(Colors.Orange);
                
                // When the server is online but a certificate is already shown, neither branch
                // runs, so the button and message set by ShowGeneratedCertificate are kept.
                if (!isOnline)
                {
                    StatusMessageText.Text = "⚠️ Server is offline. Certificate cannot be generated.";
                    GenerateButton.IsEnabled = false;
                }
                else if (_generatedCertificate == null)
                {
                    StatusMessageText.Text = "✅ Server online. Ready to generate certificate.";
                    GenerateButton.IsEnabled = true;
                }
            }
            catch
            {
                // Any exception from the reachability check is treated the same as an offline
                // result.
                ServerStatusText.Text = "⚠️ Offline";
                ServerStatusText.Foreground = new SolidColorBrush(Colors.Orange);
                StatusMessageText.Text = "⚠️ Cannot reach server. Please check your internet connection.";
                GenerateButton.IsEnabled = false;
            }
        }

        private async void GenerateButton_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before the first await so that a second click cannot start
            // another registration while this one is pending. The finally block restores it only
            // if no certificate resulted.
            GenerateButton.IsEnabled = false;
            GenerateButton.Content = "⏳ Generating...";
            
            try
            {
                // Check if user has completed all 13 levels
                if (_currentUser.CurrentLevel < 13)
                {
                    var result = MessageBox.Show(
                        $"You've only completed Level {_currentUser.CurrentLevel} of 13.\n\n" +
                        $"You need to complete all 13 levels to generate a certificate.\n\n" +
                        $"Would you like to continue practicing?",
                        "Levels Not Complete",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);
                    
                    if (result == MessageBoxResult.Yes)
                    {
                        // The window is closed before the dashboard opens modally. The return
                        // below still runs the finally block on this closed window.
                        Close();
                        var dashboard = new LessonDashboardWindow(_currentUser);
                        dashboard.ShowDialog();
                    }
                    return;
                }

                // Check if all drills are complete
                if (!_dataService.IsLevelComplete(_currentUser, 13))
                {
                    MessageBox.Show(
                        "You haven't completed all drills in Level 13.\n\n" +
                        "Please complete all drills in Level 13 before generating a certificate.",
                        "Drills Not Complete",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // Check server availability
                var isOnline = await _certificateService.IsServerReachableAsync();
                if (!isOnline)
                {
                    MessageBox.Show(
                        "Cannot reach the certificate server.\n\n" +
                        "Please check your internet connection and try again.",
                        "Server Offline",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                // Check for existing certificate
                var existingCert = _certificateService.LoadCertificateLocal();
                if (existingCert != null && existingCert.UserId == _currentUser.Id && existingCert.IsRegistered)
                {
                    var result = MessageBox.Show(
                        $"You already have a certificate: {existingCert.CertificateId}\n\n" +
                        $"Generating a new certificate will create a new one.\n" +
                        $"The old certificate will still be valid.\n\n" +
                        $"Do you want to generate a new certificate?",
                        "Existing Certificate Found",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    
                    // Answering No shows the stored certificate instead, which sets
                    // _generatedCertificate and so keeps the button disabled after the finally
                    // block. Answering Yes falls through to a new registration.
                    if (result == MessageBoxResult.No)
                    {
                        ShowGeneratedCertificate(existingCert);
                        return;
                    }
                }

                // Build certificate request
                var request = new CertificateRequest
                {
                    UserName = _currentUser.Name,
                    Wpm = _currentUser.Stats?.BestWpm ?? 0,
                    Accuracy = _currentUser.Stats?.OverallAccuracy ?? 0,
                    LevelsCompleted = _currentUser.CurrentLevel,
                    TotalDrillsCompleted = _currentUser.CompletedDrillIds.Count,
                    XP = _currentUser.XP,
                    DateIssued = DateTime.Now.ToString("yyyy-MM-dd"),
                    AppVersion = "1.0.0"
                };

                // Register with server
                var response = await _certificateService.RegisterCertificateAsync(request);

                // Missing Stats send 0 for WPM and accuracy. The date is sent as a year-month-day
                // string, and the version string is fixed in code.
                if (response.Success)
                {
                    // Save certificate locally
                    var certData = new CertificateData
                    {
                        CertificateId = response.CertificateId,
                        UserId = _currentUser.Id,
                        UserName = _currentUser.Name,
                        Wpm = request.Wpm,
                        Accuracy = request.Accuracy,
                        LevelsCompleted = request.LevelsCompleted,
                        TotalDrillsCompleted = request.TotalDrillsCompleted,
                        XP = request.XP,
                        DateIssued = request.DateIssued,
                        VerificationUrl = response.VerificationUrl,
                        IsRegistered = true
                    };
                    
                    // The field is assigned here as well as inside ShowGeneratedCertificate so the
                    // finally block sees a certificate and leaves the button disabled.
                    _certificateService.SaveCertificateLocal(certData);
                    _generatedCertificate = certData;
                    
                    // Update UI
                    ShowGeneratedCertificate(certData);
                    // Replaces the "is ready" message that ShowGeneratedCertificate has just
                    // written.
                    StatusMessageText.Text = $"✅ Certificate {response.CertificateId} generated successfully!";
                    StatusMessageText.Foreground = new SolidColorBrush(Colors.LightGreen);
                }
                else
                {
                    MessageBox.Show(
                        $"Failed to generate certificate:\n\n{response.Error}",
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    
                    // On failure _generatedCertificate stays null, so the finally block re-enables
                    // the button for another attempt.
                    StatusMessageText.Text = $"❌ Error: {response.Error}";
                    StatusMessageText.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error generating certificate:\n\n{ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                // This runs after every return above too, so a refused level or drill check, or an
                // offline server, restores the original button label.
                if (_generatedCertificate == null)
                {
                    GenerateButton.IsEnabled = true;
                    GenerateButton.Content = "🎓 Generate Certificate";
                }
            }
        }

        /// <summary>
        /// This is where the window switches into its "certificate available" state; both startup
        /// restoration and the generate handler go through it.
        /// </summary>
        private void ShowGeneratedCertificate(CertificateData certData)
        {
            _generatedCertificate = certData;
            CertificateDetailsPanel.Visibility = Visibility.Visible;
            GeneratedIdText.Text = $"ID: {certData.CertificateId}";
            GeneratedUrlText.Text = $"URL: {certData.VerificationUrl}";
            PreviewCertIdText.Text = $"ID: {certData.CertificateId}";
            
            // The button stays disabled from here on, since nothing in this window clears
            // _generatedCertificate.
            GenerateButton.IsEnabled = false;
            GenerateButton.Content = "✅ Certificate Generated";
            
            StatusMessageText.Text = $"✅ Certificate {certData.CertificateId} is ready!";
            StatusMessageText.Foreground = new SolidColorBrush(Colors.LightGreen);
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // The status check cannot be awaited, so the handler returns immediately and the
            // labels update when the check completes.
            CheckServerStatus();
        }

        private void DownloadPdfButton_Click(object sender, RoutedEventArgs e)
        {
            if (_generatedCertificate == null)
            {
                MessageBox.Show("No certificate to download. Please generate a certificate first.", 
                    "No Certificate", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The PDF is built in memory before the save dialog opens; cancelling the dialog
                // simply discards the bytes.
                var pdfGenerator = new PdfGenerator();
                var pdfBytes = pdfGenerator.GenerateCertificatePdf(_generatedCertificate);
                
                var dialog = new SaveFileDialog
                {
                    FileName = $"Certificate_{_generatedCertificate.CertificateId}.pdf",
                    Filter = "PDF Files (*.pdf)|*.pdf",
                    DefaultExt = "pdf"
                };
                
                // ShowDialog returns a nullable bool; only true means the user confirmed a file
                // name.
                if (dialog.ShowDialog() == true)
                {
                    // Overwrites any existing file at the chosen path.
                    File.WriteAllBytes(dialog.FileName, pdfBytes);
                    MessageBox.Show($"Certificate saved to:\n{dialog.FileName}", 
                        "Download Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error downloading certificate: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ViewOnlineButton_Click(object sender, RoutedEventArgs e)
        {
            if (_generatedCertificate == null)
            {
                MessageBox.Show("No certificate to view. Please generate a certificate first.", 
                    "No Certificate", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only an absolute http or https address is accepted, so a stored URL with any other
            // scheme, or a relative value, never reaches the shell.
            if (!Uri.TryCreate(_generatedCertificate.VerificationUrl, UriKind.Absolute, out var verificationUri) ||
                (verificationUri.Scheme != Uri.UriSchemeHttp && verificationUri.Scheme != Uri.UriSchemeHttps))
            {
                MessageBox.Show("The certificate's verification link is not a valid web address.", 
                    "Invalid Link", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // UseShellExecute must be true for a URL to open in the default browser; on .NET
                // Core its default is false.
                Process.Start(new ProcessStartInfo
                {
                    FileName = verificationUri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening certificate: {ex.Message}", 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
