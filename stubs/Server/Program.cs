// Stand-in for the maker's certificate server and update server, with only what BribeRo calls:
// CertificateService (health, register, verify), PdfGenerator (logo.png, signature.png),
// CertificateWindow's View Online (/verify/{id}) and MainMenuWindow's Check Updates (/download/version.txt).
// Certificates are kept in memory only. Serves http://localhost:5000 unless --urls says otherwise.
using System;
using System.Collections.Concurrent;
using System.IO;
using BribeRo.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace BribeRo
{
    public static class CertificateServer
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var certificates = new ConcurrentDictionary<string, CertificateVerificationData>();

            app.MapGet("/api/certificates/health", () => Results.Ok());

            app.MapPost("/api/certificates/register", (CertificateRequest request, HttpRequest http) =>
            {
                if (string.IsNullOrWhiteSpace(request?.UserName))
                {
                    return Results.BadRequest(new CertificateResponse { Success = false, Error = "UserName is required." });
                }

                string id = "BRB-" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
                certificates[id] = new CertificateVerificationData
                {
                    IsValid = true,
                    CertificateId = id,
                    UserName = request.UserName,
                    Wpm = request.Wpm,
                    Accuracy = request.Accuracy,
                    LevelsCompleted = request.LevelsCompleted,
                    DateIssued = request.DateIssued
                };
                return Results.Ok(new CertificateResponse
                {
                    Success = true,
                    CertificateId = id,
                    VerificationUrl = $"{http.Scheme}://{http.Host}/verify/{id}",
                    Message = $"Certificate {id} registered for {request.UserName}."
                });
            });

            IResult Verify(string id) => certificates.TryGetValue(id, out var certificate)
                ? Results.Ok(certificate)
                : Results.NotFound(new CertificateVerificationData { IsValid = false, CertificateId = id, Error = "Certificate not found." });
            app.MapGet("/api/certificates/verify/{id}", Verify);
            app.MapGet("/verify/{id}", Verify);

            app.MapGet("/logo.png", () => Results.File(Path.Combine(AppContext.BaseDirectory, "logo.png"), "image/png"));
            app.MapGet("/signature.png", () => Results.File(Path.Combine(AppContext.BaseDirectory, "signature.png"), "image/png"));
            app.MapGet("/download/version.txt", () => Results.Text(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "version.txt"))));

            return app;
        }
    }
}
