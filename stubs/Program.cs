// Stand-in for two outside services that this machine lacks: the client's WhatsApp gateway and the
// reporting service that renders documents to PDF. It is neither of them: it sends no message and
// renders nothing. The gateway route prints the form it got and answers from it; the reporting
// routes write a small text file, under the name they are given, holding what they were asked to
// render.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace ServiceStandIns
{
    public class Program
    {
        public static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            WebApplication app = builder.Build();
            string documents = app.Configuration["Documents"] ?? "Documents";

            app.MapPost("/HighriseLeadsIntegrationAPI/WhatsAppBulkMessage/HighriseSendMessage", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                Console.WriteLine("Gateway: " + string.Join(", ", form.Select(field => field.Key + "=" + field.Value)));
                string to = form["To_Number"];
                if (string.IsNullOrEmpty(to))
                {
                    return Answer(false, "To_Number is empty");
                }
                string file = form["Types[0].filename"];
                return Answer(true, "Sent to " + to + (string.IsNullOrEmpty(file) ? "" : " with " + file));
            });
            app.MapPost("/HighriseReportingAPI/api/HIghrisePDF/WorkFlowExportToPDF", (ExportRequest body) =>
                Render(documents, body.PdfFileName, body.ReportFileName, "Formula: " + body.RecordSelectionFormula));
            app.MapPost("/HighriseReportingAPI/api/HTMLToPDF/GenerateHighriseCustomReport", (ExportRequest body) =>
                Render(documents, body.FileName, body.HTMLFileName, "Entity type: " + body.Entity_type_Id + ", value: " + body.Entity_Type_Value));
            app.Run();
        }

        private static IResult Render(string documents, string fileName, string reportName, string selection)
        {
            if (string.IsNullOrEmpty(reportName))
            {
                Console.WriteLine("Reporting: no report name for " + fileName);
                return Answer(false, "No report name for " + fileName);
            }
            Directory.CreateDirectory(documents);
            string path = Path.GetFullPath(Path.Combine(documents, fileName));
            File.WriteAllText(path, "Report: " + reportName + Environment.NewLine + selection + Environment.NewLine);
            Console.WriteLine("Reporting: " + reportName + " (" + selection + ") -> " + path);
            return Answer(true, path);
        }

        private static IResult Answer(bool isSuccess, string clientMessage)
        {
            return Results.Json(new { IsSuccess = isSuccess, ClientMessage = clientMessage }, new JsonSerializerOptions());
        }
    }

    /// <summary>The JSON body of either reporting route; each route reads its own fields.</summary>
    public class ExportRequest
    {
        public string ReportFileName { get; set; }
        public string RecordSelectionFormula { get; set; }
        public string PdfFileName { get; set; }
        public string HTMLFileName { get; set; }
        public int Entity_type_Id { get; set; }
        public int Entity_Type_Value { get; set; }
        public string FileName { get; set; }
    }
}
