/*
 * Runs WhatsAppJob against FakeServices: each test aims an alert's post-back and base URLs at the
 * fake, sets the fake's answer, calls the job and checks the recorded requests and the
 * BaseResponse. Together the tests pin the gateway's form field names, the reporting route and
 * formula picked per DocType, and failures returned as IsSuccess false instead of thrown. xUnit
 * builds a new instance per test, so each gets its own port and folder.
 */
using HHighriseWinSchedulerAPI.Models.Response;
using HighriseSchedulerAPI.Models.SchedulerJob;
using HighriseWinSchedulerAPI.Models.Common;
using HighriseWinSchedulerAPI.Models.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace HighriseSchedulerAPI.Tests
{
    public class WhatsAppJobTests : IDisposable
    {
        private const string GatewayRoute = "/HighriseLeadsIntegrationAPI/WhatsAppBulkMessage/HighriseSendMessage";
        private readonly FakeServices _services = new FakeServices();

        /// <summary>
        /// GUID 7 and Alert_From 3 are what the first test expects back as GUID and Account_Id.
        /// </summary>
        private PendingAlert Alert(int templateId, int templateType, string message)
        {
            return new PendingAlert
            {
                GUID = 7,
                Alert_From = 3,
                Alert_To = "919800000001",
                WATemplate_Id = templateId,
                Template_Type = templateType,
                Message = message,
                Client_PostBack_URL = _services.Url,
                Base_URL = _services.Url
            };
        }

        [Fact]
        public void FreeFormTextAlert_PostsItsFieldsAndReturnsTheGatewayAnswer()
        {
            _services.Answer = (path, body) => (200, "{\"IsSuccess\":true,\"ClientMessage\":\"queued 42\"}");

            BaseResponse response = new WhatsAppJob().SendWhatsMessage(Alert(0, 1, "Hello"));

            // Single also shows that a plain text alert (template 0, type 1) makes no reporting
            // request.
            var request = Assert.Single(_services.Requests);
            Assert.Equal(GatewayRoute, request.Path);
            Dictionary<string, string> fields = FakeServices.Fields(request.Body);
            Assert.Equal("7", fields["GUID"]);
            Assert.Equal("3", fields["Account_Id"]);
            Assert.Equal("0", fields["Template_Id"]);
            Assert.Equal("919800000001", fields["To_Number"]);
            Assert.Equal("1", fields["TemplateType"]);
            Assert.Equal("Hello", fields["Message"]);
            Assert.True(response.IsSuccess);
            Assert.Equal("queued 42", response.ClientMessage);
        }

        [Fact]
        public void TemplateAlertWithMissingWorkOrder_GeneratesItAndAttachesIt()
        {
            // Template 12, type 4, no message; Ref_Id2 512 and Token_Id 3 both land in the work
            // order's selection formula.
            PendingAlert alert = Alert(12, 4, null);
            alert.DocType_Id = (int)DocType.WorkOrder;
            alert.Ref_Id2 = 512;
            alert.Token_Id = 3;
            // The lone document lives in the fake folder, where WO_512.pdf does not exist yet, and
            // the test expects the job to ask for it to be rendered first.
            alert.Documents = JsonConvert.SerializeObject(new[]
            {
                new FileMetadata { Default_Location = _services.Folder, Uploaded_File_Name = "WO_512.pdf", Original_File_Name = "Work Order 512.pdf", Virtual_URL = _services.Url + "docs/" }
            });
            // Reporting calls get a file written under the PdfFileName they ask for, so the job
            // then finds it to attach; gateway calls just succeed.
            _services.Answer = (path, body) =>
            {
                if (path != GatewayRoute)
                {
                    File.WriteAllText(Path.Combine(_services.Folder, (string)JObject.Parse(body)["PdfFileName"]), "pdf");
                }
                return (200, "{\"IsSuccess\":true,\"ClientMessage\":\"sent\"}");
            };

            BaseResponse response = new WhatsAppJob().SendWhatsMessage(alert);

            Assert.Equal(2, _services.Requests.Count);
            Assert.Equal("/HighriseReportingAPI/api/HIghrisePDF/WorkFlowExportToPDF", _services.Requests[0].Path);
            JObject export = JObject.Parse(_services.Requests[0].Body);
            // Traced: Ref_Id2 512 fills WO_no and Token_Id 3 fills token_Id; the -2 status is
            // fixed text.
            Assert.Equal("{WO_Header.WO_no}=512 AND {WO_Detail.WODetail_Status}=-2 and {WO_Detail.token_Id}=3", (string)export["RecordSelectionFormula"]);
            Assert.Equal("WO_512.pdf", (string)export["PdfFileName"]);
            Dictionary<string, string> fields = FakeServices.Fields(_services.Requests[1].Body);
            // The template alert's form carries no TemplateType field.
            Assert.False(fields.ContainsKey("TemplateType"));
            // filename is Original_File_Name, Location is Default_Location joined with
            // Uploaded_File_Name, and link is Virtual_URL followed by Uploaded_File_Name.
            Assert.Equal("Work Order 512.pdf", fields["Types[0].filename"]);
            Assert.Equal(Path.Combine(_services.Folder, "WO_512.pdf"), fields["Types[0].Location"]);
            Assert.Equal(_services.Url + "docs/WO_512.pdf", fields["Types[0].link"]);
            Assert.True(response.IsSuccess);
        }

        [Fact]
        public void WorkFlowExportToPDF_PicksEndpointAndFormulaByDocType()
        {
            _services.Answer = (path, body) => (200, "{\"IsSuccess\":true,\"ClientMessage\":\"rendered\"}");
            PendingAlert alert = Alert(0, 4, "Pay slip");
            alert.DocType_Id = (int)DocType.PaySlip;
            alert.Ref_Id2 = 9001;
            // This call's response is ignored; only its request, Requests[0], is checked.
            new WhatsAppJob().WorkFlowExportToPDF(alert, "PaySlip_9001.pdf");
            alert.DocType_Id = (int)DocType.ContractorMobilsationAdvanceRecovery;
            alert.Ref_Id2 = 55;

            BaseResponse response = new WhatsAppJob().WorkFlowExportToPDF(alert, "Voucher_55.pdf");

            Assert.Equal("/HighriseReportingAPI/api/HTMLToPDF/GenerateHighriseCustomReport", _services.Requests[0].Path);
            JObject html = JObject.Parse(_services.Requests[0].Body);
            // The pay slip goes to the HTML route with PaySlip.html, EntityTypeId.PaySlip (3) and
            // Ref_Id2 9001 as Entity_Type_Value.
            Assert.Equal(107, (int)html["Module_Id"]);
            Assert.Equal("PaySlip.html", (string)html["HTMLFileName"]);
            Assert.Equal((int)EntityTypeId.PaySlip, (int)html["Entity_type_Id"]);
            Assert.Equal(9001, (int)html["Entity_Type_Value"]);
            Assert.Equal("/HighriseReportingAPI/api/HIghrisePDF/WorkFlowExportToPDF", _services.Requests[1].Path);
            // DocType ContractorMobilsationAdvanceRecovery (12) maps to
            // VoucherType.VendorAdjustments (7), and Ref_Id2 55 becomes CVoucher_Id.
            Assert.Equal("{Cont_Voucher.CVoucher_Type}=" + (int)VoucherType.VendorAdjustments + " And {Cont_Voucher.CVoucher_Id}=55",
                (string)JObject.Parse(_services.Requests[1].Body)["RecordSelectionFormula"]);
            Assert.Equal("rendered", response.ClientMessage);
        }

        [Fact]
        public void LocationAlert_SendsItsCoordinatesAndPlace()
        {
            PendingAlert alert = Alert(0, 5, "Site visit");
            alert.Latitude = 18.5204m;
            alert.Longitude = 73.8567m;
            alert.LocationName = "Site office";
            alert.Address = "Plot 4, Baner Road";

            new WhatsAppJob().SendWhatsMessage(alert);

            Dictionary<string, string> fields = FakeServices.Fields(Assert.Single(_services.Requests).Body);
            // The expected text is the decimal's current-culture ToString(), such as 18.5204 where
            // the separator is a dot.
            Assert.Equal(alert.Latitude.ToString(), fields["Latitude"]);
            Assert.Equal(alert.Longitude.ToString(), fields["Longitude"]);
            Assert.Equal("Site office", fields["LocationName"]);
            Assert.Equal("Plot 4, Baner Road", fields["Address"]);
        }

        [Fact]
        public void Failures_ComeBackAsIsSuccessFalseWithTheirReason()
        {
            _services.Answer = (path, body) => (500, "down");

            // A 500 is expected back as IsSuccess false with the status in ClientMessage, not as
            // an exception.
            BaseResponse refused = new WhatsAppJob().SendWhatsMessage(Alert(0, 1, "Hello"));
            BaseResponse noMessage = new WhatsAppJob().SendWhatsMessage(Alert(0, 1, null));

            Assert.False(refused.IsSuccess);
            Assert.Contains("500", refused.ClientMessage);
            Assert.False(noMessage.IsSuccess);
            // A null Message on a type 1 alert is expected to fail inside the job, with the
            // NullReferenceException's message as ClientMessage.
            Assert.Equal(new NullReferenceException().Message, noMessage.ClientMessage);
            // Only the first call reaches the fake, so the null-message alert fails before
            // anything is posted.
            Assert.Single(_services.Requests);
        }

        public void Dispose()
        {
            _services.Dispose();
        }
    }
}
