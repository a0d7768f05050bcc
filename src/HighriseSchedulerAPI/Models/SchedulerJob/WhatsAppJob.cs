/*
 * Sends a WhatsApp message for one pending alert by posting to a messaging endpoint under the
 * alert's Client_PostBack_URL, and can describe an attached file listed as JSON metadata in the
 * alert. The public SendWhatsMessage blocks on the multipart-form sender, while
 * SendWhatsMessageAsync sends the same message as a JSON body built from a WhatsAppEnitity. When
 * an expected file is missing and DocType_Id is non-zero, WorkFlowExportToPDF runs first so the
 * reporting service can produce the file, and only then are the file checks repeated and the
 * request built. Both senders log failures and return them as a BaseResponse with IsSuccess false.
 * The reporting call does not catch its own exceptions, so they pass to the sender that awaited
 * it.
 */
using HHighriseWinSchedulerAPI.Models.Response;
using HighriseWinSchedulerAPI.Models.Common;
using HighriseWinSchedulerAPI.Models.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace HighriseSchedulerAPI.Models.SchedulerJob
{
    /// <summary>
    /// Holds no fields: each call creates its own HttpClient and works only from the PendingAlert
    /// passed in.
    /// </summary>
    public class WhatsAppJob
    {
        /// <summary>
        /// Blocks the caller until the multipart send finishes and returns its result. Errors
        /// inside that send are logged and turned into a failed BaseResponse rather than thrown,
        /// but an empty reply body deserializes to null, and that null is returned as is.
        /// </summary>
        public BaseResponse SendWhatsMessage(PendingAlert _PendingAlert)
        {
            return SendWhatsMessageMultipartAsync(_PendingAlert).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends the message as a JSON body. It copies the alert's identifiers into a
        /// WhatsAppEnitity, adds document links to Types, serializes the entity, posts it, and
        /// parses the endpoint's reply as BaseResponse.
        /// </summary>
        private async Task<BaseResponse> SendWhatsMessageAsync(PendingAlert _PendingAlert)
        {
            BaseResponse _WhatsAppResponse = new BaseResponse();
            WhatsAppEnitity _WhatsAppEnitity = new WhatsAppEnitity();
            try
            {
                await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                        $"===== Processing GUID: {_PendingAlert.GUID} =====");
                _WhatsAppEnitity.GUID = _PendingAlert.GUID;
                _WhatsAppEnitity.Account_Id = _PendingAlert.Alert_From;
                _WhatsAppEnitity.Event_Id = _PendingAlert.Event_Id;
                _WhatsAppEnitity.Template_Id = _PendingAlert.WATemplate_Id;
                _WhatsAppEnitity.Ref_Id1 = _PendingAlert.Ref_Id1;
                _WhatsAppEnitity.Ref_Id2 = _PendingAlert.Ref_Id2;
                // The entity takes a list of recipients, and the alert supplies exactly one,
                // Alert_To.
                List<string> To_Number = new List<string>();
                To_Number.Add(_PendingAlert.Alert_To);
                _WhatsAppEnitity.To_Number = To_Number;
                _WhatsAppEnitity.UserName = _PendingAlert.User_Name;
                _WhatsAppEnitity.HostName = _PendingAlert.User_Name;
                _WhatsAppEnitity.UserId = _PendingAlert.UserId;
                List<Documents> lstdocuments = new List<Documents>();

                // Attachments are handled only when Documents holds text. A null or empty string
                // leaves Types as the entity created it, and the message goes without documents.
                if (!string.IsNullOrEmpty(_PendingAlert.Documents))
                {
                    // Documents is a JSON array of FileMetadata. Malformed JSON throws here, and a
                    // literal null yields a null list that fails in the foreach; in both cases
                    // control lands in the catch below and nothing is sent.
                    List<FileMetadata> fileMetadataList = JsonConvert.DeserializeObject<List<FileMetadata>>(_PendingAlert.Documents);
                    // Becomes true once any metadata entry produces a Documents item. Together
                    // with the list count, it decides below whether Types is assigned.
                    bool IsattachmentFile = false;

                    // Loop through each file metadata and append it to the document list
                    foreach (var _file in fileMetadataList)
                    {
                        string _attachmentFile = @"C:\Highrise_Documents\315\EventConfigDocuments\PromoVideo.mp4";

                        // 1. First, check if the physical file exists
                        await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                               $"Checking file: {_attachmentFile}, Exists: {File.Exists(_attachmentFile)}");
                        FileInfo file1 = new FileInfo(_attachmentFile);
                        if (!file1.Exists)
                        {
                            await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                   $"File not found for client {_PendingAlert.GUID}: {_attachmentFile}");
                        }
                        // An existing file becomes a Documents item whose type comes from the file
                        // extension, so a .mp4 file is sent as video.
                        if (file1.Exists)
                        {
                            IsattachmentFile = true;
                            string fileUrl = "https://files.example/HighriseModulesAPI/View/LM0OvW";

                            Documents _Documents = new Documents();
                            _Documents.link = fileUrl;
                            _Documents.filename = "PromoVideo";
                            // GetMediaTypeFromExtension lowercases the extension and strips the
                            // dot, so ".MP4" and "mp4" both yield "video".
                            _Documents.type = GetMediaTypeFromExtension(file1.Extension);

                            await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                    $"✓ File validated - Link: {_Documents.link}, Type: {_Documents.type}, Size: {file1.Length} bytes");

                            lstdocuments.Add(_Documents);
                        }
                        else
                        {
                            // 2. File doesn't exist, try to generate PDF
                            if (_PendingAlert.DocType_Id != 0)
                            {
                                // Reached only for a non-zero DocType_Id. With DocType_Id 0, a
                                // missing file is skipped silently and the loop moves to the next
                                // entry.
                                await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                                                       $"Generating PDF, DocType_Id: {_PendingAlert.DocType_Id}");
                                // WorkFlowExportToPDF blocks on its HTTP calls, so it runs on a
                                // thread-pool thread. Awaiting it keeps the re-check below from
                                // running before the reporting service replies. Its BaseResponse
                                // is discarded, and success is judged only by the file appearing
                                // on disk.
                                await Task.Run(() => WorkFlowExportToPDF(_PendingAlert, _file.Uploaded_File_Name));

                                // 3. Re-check if PDF is now available
                                FileInfo file2 = new FileInfo(_attachmentFile);
                                if (file2.Exists)
                                {
                                    // The link joins the metadata's Virtual_URL and
                                    // Uploaded_File_Name, so "host/files/" and "a.pdf" give
                                    // "host/files/a.pdf". TrimEnd removes trailing slashes so the
                                    // join never doubles the slash.
                                    IsattachmentFile = true;
                                    // 4. Build the File URL from metadata
                                    string fileUrl = _file.Virtual_URL.TrimEnd('/') + '/' + _file.Uploaded_File_Name;

                                    // 5. Test if URL is accessible
                                    bool isUrlAccessible = await TestFileUrlAsync(fileUrl);

                                    // In this branch a generated file is always labelled
                                    // "document", while an existing file gets its type from the
                                    // extension.
                                    Documents _Documents = new Documents();
                                    _Documents.link = fileUrl;
                                    _Documents.filename = _file.Uploaded_File_Name;
                                    _Documents.type = "document";
                                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                                      $"✓ PDF generated and validated - Link: {_Documents.link}");
                                    lstdocuments.Add(_Documents);
                                }
                                else
                                {
                                    // Logged at exception level but not thrown, so this entry is
                                    // dropped and the loop continues with the next metadata item.
                                    await LoggerAsync.GetInstance.LogAsync(LogType.Exception,
                                                                     $"✗ PDF generation failed for: {_attachmentFile}");
                                }
                            }
                        }
                    }
                    // Types is assigned only when at least one entry produced a Documents item.
                    // Otherwise the message goes out with no attachments.
                    if (IsattachmentFile == true && lstdocuments.Count > 0)
                    {
                        _WhatsAppEnitity.Types = lstdocuments;
                        await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                               $"Total documents attached: {lstdocuments.Count}");
                    }
                }
                // Serialization happens after all attachment work, so the payload reflects
                // whatever Types ended up holding, and the full payload is written to the log.
                string objData = JsonConvert.SerializeObject(_WhatsAppEnitity);

                await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                          $"Request Payload: {objData}");

                // The 90-second timeout covers the whole POST, including reading the reply. A
                // timeout surfaces as an exception and is reported through the catch.
                using (HttpClient client = new HttpClient())
                {
                    // Increase timeout
                    client.Timeout = TimeSpan.FromSeconds(90);
                    // The endpoint path is appended to the alert's own Client_PostBack_URL.
                    // Trimming trailing slashes means "host/" and "host" give the same URL. A null
                    // Client_PostBack_URL throws here and ends in the catch.
                    string fullUrl = _PendingAlert.Client_PostBack_URL.TrimEnd('/')
                                     + "/HighriseLeadsIntegrationAPI/WhatsAppBulkMessage/HighriseSendMessage";

                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                        $"Full API URL: {fullUrl}");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // Add User-Agent to avoid blocks
                    client.DefaultRequestHeaders.Add("User-Agent", "HighriseScheduler/1.0");

                    var content = new StringContent(
                        objData,
                        System.Text.Encoding.UTF8,
                        "application/json");

                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                            $"Calling WhatsApp API...");

                    // PostAsync does not throw on a non-success status. The status is only logged,
                    // and the body is parsed either way.
                    HttpResponseMessage response = await client.PostAsync(fullUrl, content);

                    var result = await response.Content.ReadAsStringAsync();

                    // Comprehensive logging
                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                        $"Response Status: {(int)response.StatusCode} {response.StatusCode}");
                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                        $"Response Body: {result}");
                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                        $"IsSuccessStatusCode: {response.IsSuccessStatusCode}");

                    // The reply is parsed whatever the status code. An empty body gives null,
                    // which is returned to the caller, and text that is not JSON throws into the
                    // catch.
                    _WhatsAppResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
                    // This is logged once parsing completes, whatever IsSuccess the reply carries.
                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                        $"✓ SUCCESS for client {_PendingAlert.GUID}");
                }
            }
            catch (Exception ex)
            {
                await LoggerAsync.GetInstance.LogAsync(
                    LogType.Exception,
                    $"✗ EXCEPTION for client {_PendingAlert.GUID}: {ex}");

                // Any failure, from network errors and timeouts to JSON parsing, becomes IsSuccess
                // false with the exception text as ClientMessage.
                _WhatsAppResponse.IsSuccess = false;
                _WhatsAppResponse.ClientMessage = ex.Message;
            }
            return _WhatsAppResponse;
        }
        /// <summary>
        /// Maps the numeric Template_Type code to an upper-case type name. For example, "3" gives
        /// "VIDEO", and any unknown code, including null, falls to the default "TEXT".
        /// </summary>
        private static string MapTemplateType(string code)
        {
            switch (code)
            {
                case "1":
                    return "TEXT";
                case "2":
                    return "IMAGE";
                case "3":
                    return "VIDEO";
                case "4":
                    return "DOCUMENT";
                case "5":
                    return "LOCATION";
                default:
                    return "TEXT";
            }
        }
        /// <summary>
        /// Sends the message as multipart form data. Alert identifiers go as text fields. For the
        /// first metadata entry only, the file's original name, local path and public link are also
        /// sent as text. If the file is missing, generation of the PDF is attempted first. The file
        /// bytes themselves are never uploaded.
        /// </summary>
        private async Task<BaseResponse> SendWhatsMessageMultipartAsync(PendingAlert _PendingAlert)
        {
            BaseResponse _WhatsAppResponse = new BaseResponse();
            try
            {
                await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                    $"===== Processing GUID: {_PendingAlert.GUID} =====");

                // Starts empty rather than null, so an absent Documents string skips the
                // attachment logic. A JSON "null" still yields null, which the check below
                // handles.
                List<FileMetadata> fileMetadataList = new List<FileMetadata>();

                if (!string.IsNullOrEmpty(_PendingAlert.Documents))
                {
                    fileMetadataList = JsonConvert.DeserializeObject<List<FileMetadata>>(_PendingAlert.Documents);
                }

                string actualFilePath = string.Empty;
                string fileName = string.Empty;

                // Only the first metadata entry is used, and any further entries are ignored.
                if (fileMetadataList != null && fileMetadataList.Count > 0)
                {
                    var file = fileMetadataList[0];
                    // The local path joins Default_Location and Uploaded_File_Name, so "D:\docs"
                    // and "a.pdf" give "D:\docs\a.pdf". A null part makes Path.Combine throw into
                    // the catch.
                    actualFilePath = Path.Combine(file.Default_Location, file.Uploaded_File_Name);

                    // If file doesn't exist → try generating PDF
                    if (!File.Exists(actualFilePath))
                    {
                        // With DocType_Id 0 nothing is generated. The File.Exists checks below
                        // then leave out the attachment fields.
                        if (_PendingAlert.DocType_Id != 0)
                        {
                            await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                $"Generating PDF for DocType_Id: {_PendingAlert.DocType_Id}");

                            // Awaited before the form is built, so the File.Exists checks below
                            // can see a newly generated file. The reporting service's reply is
                            // discarded.
                            await Task.Run(() => WorkFlowExportToPDF(_PendingAlert, file.Uploaded_File_Name));
                        }
                    }
                }

                // This client keeps HttpClient's default 100-second timeout, unlike the 90 seconds
                // set in the JSON sender.
                using (HttpClient client = new HttpClient())
                {
                    using (MultipartFormDataContent content = new MultipartFormDataContent())
                    {
                        // The identifier fields are sent for every message. Calling ToString on a
                        // null Alert_To or another null reference-typed field throws, and the send
                        // is abandoned through the catch.
                        content.Add(new StringContent(_PendingAlert.GUID.ToString()), "GUID");
                        content.Add(new StringContent(_PendingAlert.Alert_From.ToString()), "Account_Id");
                        content.Add(new StringContent(_PendingAlert.WATemplate_Id.ToString()), "Template_Id");
                        content.Add(new StringContent(_PendingAlert.Event_Id.ToString()), "Event_Id");
                        content.Add(new StringContent(_PendingAlert.Ref_Id1.ToString()), "Ref_Id1");
                        content.Add(new StringContent(_PendingAlert.Ref_Id2.ToString()), "Ref_Id2");
                        content.Add(new StringContent(_PendingAlert.UserId.ToString()), "UserId");
                        content.Add(new StringContent(_PendingAlert.Alert_To.ToString()), "To_Number");
                        // WATemplate_Id 0 marks a free-form message. The type and text are sent
                        // directly, media fields are added only for image, video or document
                        // types, and coordinates only for location. A non-zero template sends
                        // just the identifiers plus any attachment.
                        if(_PendingAlert.WATemplate_Id == 0)
                        {
                            // Template_Type is sent raw as TemplateType. The same code is then
                            // mapped to a name that decides which extra fields follow.
                            content.Add(new StringContent(_PendingAlert.Template_Type.ToString()), "TemplateType");
                            content.Add(new StringContent(_PendingAlert.Message.ToString()), "Message");
                            // MapTemplateType returns upper-case names. The media and location
                            // checks below compare with OrdinalIgnoreCase, so "IMAGE" matches
                            // "image".
                            string type = MapTemplateType(_PendingAlert.Template_Type.ToString());
                            if (type == "text")
                            {
                                content.Add(new StringContent(_PendingAlert.Message), "Message");
                            }

                            // IMAGE / VIDEO / DOCUMENT
                            if (string.Equals(type, "image", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(type, "video", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(type, "document", StringComparison.OrdinalIgnoreCase))
                            {
                                // Attachment fields are added only when the file exists on disk
                                // after any PDF generation above. If the file is missing, the
                                // message still goes out with Caption but no Types[0] fields.
                                if (!string.IsNullOrWhiteSpace(actualFilePath) && File.Exists(actualFilePath))
                                {
                                    // The indexed Types[0].x field names describe the single
                                    // attachment as separate text parts. A null Original_File_Name
                                    // is sent as an empty value.
                                    content.Add(new StringContent(
                                        fileMetadataList[0].Original_File_Name ?? ""), "Types[0].filename");

                                    content.Add(new StringContent(
                                        actualFilePath), "Types[0].Location");

                                    // This follows the same link rule as the JSON sender:
                                    // Virtual_URL without trailing slashes, then "/", then the
                                    // stored file name. A null Virtual_URL throws into the catch.
                                    string link =
                                        fileMetadataList[0].Virtual_URL.TrimEnd('/') +
                                        "/" + fileMetadataList[0].Uploaded_File_Name;

                                    content.Add(new StringContent(link), "Types[0].link");


                                    content.Add(new StringContent(""), "Types[0].media_id");
                                }

                                // Caption is added for every image, video or document message,
                                // whether or not a file was attached.
                                content.Add(new StringContent(""), "Caption");
                            }

                            // Location messages send coordinates and place details as text. A null
                            // LocationName fails on ToString, and a null Address fails in the
                            // StringContent constructor; either ends the send through the catch.
                            if (string.Equals(type, "location", StringComparison.OrdinalIgnoreCase))
                            {
                                content.Add(new StringContent(_PendingAlert.Latitude.ToString()), "Latitude");
                                content.Add(new StringContent(_PendingAlert.Longitude.ToString()), "Longitude");
                                content.Add(new StringContent(_PendingAlert.LocationName.ToString()), "LocationName");
                                content.Add(new StringContent(_PendingAlert.Address), "Address");
                            }
                        }
                        else
                        {
                            // Templated messages skip the type and text fields and add only the
                            // same first-attachment fields, and only when the file exists.
                            if (!string.IsNullOrWhiteSpace(actualFilePath) && File.Exists(actualFilePath))
                            {
                                content.Add(new StringContent(
                                    fileMetadataList[0].Original_File_Name ?? ""), "Types[0].filename");

                                content.Add(new StringContent(
                                    actualFilePath), "Types[0].Location");

                                string link =
                                    fileMetadataList[0].Virtual_URL.TrimEnd('/') +
                                    "/" + fileMetadataList[0].Uploaded_File_Name;

                                content.Add(new StringContent(link), "Types[0].link");


                                content.Add(new StringContent(""), "Types[0].media_id");
                            }

                        }

                        // Built from Client_PostBack_URL the same way as in the JSON sender, with
                        // trailing slashes trimmed before the fixed path.
                        string url =
                        _PendingAlert.Client_PostBack_URL.TrimEnd('/')
                        + "/HighriseLeadsIntegrationAPI/WhatsAppBulkMessage/HighriseSendMessage";

                        var request = new HttpRequestMessage(HttpMethod.Post, url);
                        request.Headers.Add("Accept", "text/plain");
                        request.Content = content;

                        HttpResponseMessage response = await client.SendAsync(request);
                        // Unlike the JSON sender, a non-success status throws HttpRequestException
                        // here. The body is then never read, and the catch reports the failure
                        // with the status in the exception message.
                        response.EnsureSuccessStatusCode();

                        string result = await response.Content.ReadAsStringAsync();

                        // An empty body gives null, which SendWhatsMessage hands back to its
                        // caller as is.
                        _WhatsAppResponse =
                            JsonConvert.DeserializeObject<BaseResponse>(result);
                    }
                }
            }
            catch (Exception ex)
            {
                await LoggerAsync.GetInstance.LogAsync(
                    LogType.Exception,
                    $"✗ EXCEPTION for client {_PendingAlert.GUID}: {ex}");

                // The response object is still the one created at the top, because parsing is the
                // last step of the try. So a network error, timeout, bad status or parse error
                // each sets IsSuccess false with the exception text.
                _WhatsAppResponse.IsSuccess = false;
                _WhatsAppResponse.ClientMessage = ex.Message;
            }

            return _WhatsAppResponse;
        }
        /// <summary>
        /// Probes a URL with a HEAD request. It returns true for a success status whose
        /// Content-Length is absent or at most 100 MB. It returns false for any other status, an
        /// oversized file, or any exception, including the 15-second timeout.
        /// </summary>
        private async Task<bool> TestFileUrlAsync(string fileUrl)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(15);

                    // Send HEAD request (faster, doesn't download full file)
                    var request = new HttpRequestMessage(HttpMethod.Head, fileUrl);
                    var response = await client.SendAsync(request);

                    await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                              $"URL Test - {fileUrl} - Status: {(int)response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    {
                        // Check Content-Length to ensure file exists
                        if (response.Content.Headers.ContentLength.HasValue)
                        {
                            long fileSize = response.Content.Headers.ContentLength.Value;

                            // Integer division truncates, so 1,572,864 bytes is logged as 1 MB.
                            await LoggerAsync.GetInstance.LogAsync(LogType.Info,
                                                                      $"File size: {fileSize} bytes ({fileSize / 1024 / 1024} MB)");

                            // Check WhatsApp's 100MB limit for documents
                            if (fileSize > 100 * 1024 * 1024)
                            {
                                await LoggerAsync.GetInstance.LogAsync(LogType.Exception,
                                                                          $"File too large: {fileSize} bytes (max 100MB)");
                                return false;
                            }
                        }

                        // A success status without a Content-Length header is treated as
                        // accessible.
                        return true;
                    }

                    await LoggerAsync.GetInstance.LogAsync(LogType.Exception,
                                                              $"URL not accessible: {fileUrl} - Status: {response.StatusCode}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                await LoggerAsync.GetInstance.LogAsync(LogType.Exception,
                                                          $"URL test failed for {fileUrl}: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Lowercases the extension and strips leading dots, then classifies it by fixed lists. For
        /// example, ".JPG" becomes "jpg" and maps to image, while an empty or unlisted extension
        /// falls through to document.
        /// </summary>
        private string GetMediaTypeFromExtension(string extension)
        {
            extension = extension.ToLower().TrimStart('.');

            if (extension == "jpg" || extension == "jpeg" || extension == "png" ||
                extension == "gif" || extension == "bmp" || extension == "webp")
                return "image";

            if (extension == "mp4" || extension == "avi" || extension == "mov" ||
                extension == "wmv" || extension == "mkv" || extension == "3gp")
                return "video";

            if (extension == "mp3" || extension == "wav" || extension == "ogg" ||
                extension == "aac" || extension == "m4a")
                return "audio";

            return "document"; // Default fallback
        }
        /// <summary>
        /// Requests a server-side PDF for the alert's document. The DocType_Id chooses a report
        /// file, a module id and either a record-selection formula or an entity type and value. The
        /// request goes to the report-export endpoint when HTMLPDF is 0 and to the HTML-to-PDF
        /// endpoint otherwise. It blocks on the HTTP call, returns the service's reply parsed as
        /// BaseResponse, and lets exceptions propagate to the caller.
        /// </summary>
        public BaseResponse WorkFlowExportToPDF(PendingAlert _PendingAlert, string PdfFileName)
        {
            string RecordSelectionFormula = string.Empty;
            string ReportFileName = string.Empty;
            int moduleid = 0;
            int DocTypeId = _PendingAlert.DocType_Id;
            int iRefId2 = _PendingAlert.Ref_Id2;
            int iRefId1 = _PendingAlert.Ref_Id1;
            int iTokenId = _PendingAlert.Token_Id;
            int GUID = _PendingAlert.GUID;
            // Convert.ToInt32 yields 0 for null. Display_SrNo selects the record in the sale,
            // project-category and brokerage cases below.
            int iDisplaySrNo = Convert.ToInt32(_PendingAlert.Display_SrNo);
            // Chooses the endpoint below: 0 sends to the formula-based export, and any other value
            // sends to HTML-to-PDF. The brokerage and pay-slip cases force it to 1.
            int HTMLPDF = _PendingAlert.WOHTMLPDF;
            int iEntityTypeId = 0, iEntityValue = 0, CVoucher_Type = 0;

            // A DocType_Id with no matching case leaves the formula and report name empty and
            // moduleid 0, yet the request below is still sent.
            switch (DocTypeId)
            {
                case (int)DocType.WorkOrder:
                    // The formula is built by concatenating integer ids. For example, WO_no 12 and
                    // token 5 give "{WO_Header.WO_no}=12 AND {WO_Detail.WODetail_Status}=-2 and
                    // {WO_Detail.token_Id}=5".
                    RecordSelectionFormula = "{WO_Header.WO_no}=" + iRefId2 + " AND {WO_Detail.WODetail_Status}=-2 and {WO_Detail.token_Id}=" + iTokenId;
                    ReportFileName = "Work Order.rpt";
                    moduleid = 106;
                    // With WOHTMLPDF 1 the work order uses the HTML template, keyed by entity type
                    // and Ref_Id2. The formula set above then goes unused, because the HTML
                    // request does not carry it.
                    if (HTMLPDF == 1)
                    {
                        ReportFileName = "WO.html";
                        iEntityTypeId = (int)EntityTypeId.PrintWorkOrder;
                        iEntityValue = iRefId2;
                    }
                    break;
                case (int)DocType.ContractorRA:
                    RecordSelectionFormula = "{RA_bills.RA_BillNo} = " + iRefId2;
                    ReportFileName = "RABillNew.rpt";
                    moduleid = 106;
                    break;
                case (int)DocType.PurchaseOrder:
                    RecordSelectionFormula = "{PO_header.Po_No} = " + iRefId2 + " And {PO_Header.Project_Id} = " + iRefId1;
                    ReportFileName = "Purchase_Order.rpt";
                    moduleid = 104;
                    break;
                case (int)DocType.LabourRequition:
                    RecordSelectionFormula = "{Labour_Requisition.Token_id} = " + iTokenId + " and {Labour_Requisition.Requisition_Id} = " + iRefId2 + " and {Labour_Requisition.Project_Id} = " + iRefId1 + " and {Requisition.Token_id} = " + iTokenId + " and {Requisition.Project_Id} = " + iRefId1;
                    ReportFileName = "rpt_LabourRequisitionWorkFlow.rpt";
                    moduleid = 106;
                    break;
                case (int)DocType.ServiceRequest:
                    RecordSelectionFormula = "{V_ServiceReq_TokenPDF.Approve_Id}  = " + iRefId2;
                    ReportFileName = "ServiceReq_TokenPDF.rpt";
                    moduleid = 120;
                    break;
                case (int)DocType.ContractorRAPayment:
                case (int)DocType.ContractorAdvancePayment:
                case (int)DocType.ContractorMobilsationAdvanceVoucher:
                case (int)DocType.ContractorRetentionVoucher:
                case (int)DocType.ServiceMobilsationAdvanceVoucher:
                case (int)DocType.ProvisionalAccountVoucher:
                case (int)DocType.ContractorMobilsationAdvanceRecovery:
                    // The grouped voucher cases differ only in the voucher type placed in the
                    // formula. ContractorMobilsationAdvanceRecovery maps to VendorAdjustments.
                    if (DocTypeId == (int)DocType.ContractorRAPayment)
                    {
                        CVoucher_Type = (int)VoucherType.ContractorRAPayment;
                    }
                    else if (DocTypeId == (int)DocType.ContractorAdvancePayment)
                    {
                        CVoucher_Type = (int)VoucherType.ContractorAdvancePayment;
                    }
                    else if (DocTypeId == (int)DocType.ContractorMobilsationAdvanceVoucher)
                    {
                        CVoucher_Type = (int)VoucherType.ContractorMobilsationAdvanceVoucher;
                    }
                    else if (DocTypeId == (int)DocType.ContractorRetentionVoucher)
                    {
                        CVoucher_Type = (int)VoucherType.ContractorRetentionVoucher;
                    }
                    else if (DocTypeId == (int)DocType.ServiceMobilsationAdvanceVoucher)
                    {
                        CVoucher_Type = (int)VoucherType.ServiceMobilsationAdvanceVoucher;
                    }
                    else if (DocTypeId == (int)DocType.ProvisionalAccountVoucher)
                    {
                        CVoucher_Type = (int)VoucherType.ProvisionalAccountsVoucher;
                    }
                    else if (DocTypeId == (int)DocType.ContractorMobilsationAdvanceRecovery)
                    {
                        CVoucher_Type = (int)VoucherType.VendorAdjustments;
                    }
                    // For example, voucher type 7 and Ref_Id2 40 give
                    // "{Cont_Voucher.CVoucher_Type}=7 And {Cont_Voucher.CVoucher_Id}=40".
                    RecordSelectionFormula = "{Cont_Voucher.CVoucher_Type}=" + CVoucher_Type + " And {Cont_Voucher.CVoucher_Id}=" + iRefId2;
                    ReportFileName = "ContVoucherWorkFlow.rpt";
                    moduleid = 106;
                    break;
                case (int)DocType.DMAPayment:
                    RecordSelectionFormula = "{Receipt_header.Receipt_id}  = " + iRefId2;
                    ReportFileName = "Receipt.rpt";
                    moduleid = 108;
                    break;
                case (int)DocType.SaleAgreementDocuments:
                    // The sale-related documents select by Display_SrNo rather than Ref_Id2.
                    RecordSelectionFormula = "{Sale.Sale_Id}  = " + iDisplaySrNo;
                    ReportFileName = "Rpt_BookingForm.rpt";
                    moduleid = 108;
                    break;
                case (int)DocType.PossessionDocuments:
                    RecordSelectionFormula = "{Sale.Sale_Id}  = " + iDisplaySrNo;
                    ReportFileName = "possession.rpt";
                    moduleid = 108;
                    break;
                case (int)DocType.CancelledFlatDocuments:
                    RecordSelectionFormula = "{Sale.Sale_Id}  = " + iDisplaySrNo;
                    ReportFileName = "WFCancelledFlat.rpt";
                    moduleid = 108;
                    break;
                case (int)DocType.FlatTransferDocuments:
                    RecordSelectionFormula = "{Sale.Sale_Id}  = " + iDisplaySrNo;
                    ReportFileName = "WFFlatTransfer.rpt";
                    moduleid = 108;
                    break;
                case (int)DocType.CustomerTransferDocuments:
                    RecordSelectionFormula = "{Sale.Sale_Id}  = " + iDisplaySrNo;
                    ReportFileName = "WFCustomerTransfer.rpt";
                    moduleid = 108;
                    break;
                case (int)DocType.ProjectCategoryDocuments:
                    RecordSelectionFormula = "{Category_Config.Approve_Id}  = " + iDisplaySrNo;
                    ReportFileName = "ProjectCategoryWorkFlow.rpt";
                    moduleid = 103;
                    break;
                case (int)DocType.BrokerageBillPayment:

                    // These HTML-only documents set HTMLPDF to 1 whatever WOHTMLPDF holds, and
                    // they leave the formula empty. The entity value comes from Display_SrNo for
                    // brokerage bills and from Ref_Id2 for pay slips.
                    ReportFileName = "BrokerageBill.html";
                    moduleid = 108;
                    iEntityTypeId = (int)EntityTypeId.Broker;
                    iEntityValue = iDisplaySrNo;
                    HTMLPDF = 1;

                    break;
                case (int)DocType.PaySlip:

                    ReportFileName = "PaySlip.html";
                    moduleid = 107;
                    iEntityTypeId = (int)EntityTypeId.PaySlip;
                    iEntityValue = iRefId2;
                    HTMLPDF = 1;
                    break;
            }

            string API_URL = string.Empty;
            BaseResponse ioutBaseResponse = new BaseResponse();

            if (HTMLPDF == 0)
            {
                // Base_URL is concatenated without a separator, so it needs its own trailing
                // slash: "host/" gives "host/HighriseReportingAPI/...".
                API_URL = _PendingAlert.Base_URL + "HighriseReportingAPI/api/HIghrisePDF/WorkFlowExportToPDF";
                // The log task is started but not awaited, so the request does not wait for the
                // write, and a failure in the write is not observed here.
                LoggerAsync.GetInstance.LogAsync(LogType.Info, "------Email WorkFlowExportToPDF ReprotingUrl ------- " + API_URL).ConfigureAwait(false);

                // Payload keys differ between the two endpoints: ModuleId and DocTypeId here,
                // Module_Id and DocType_Id in the HTML request.
                Dictionary<string, object> crystalData = new Dictionary<string, object>
                            {
                    { "ModuleId", moduleid },
                    { "GUID", GUID },
                    { "ReportFileName", ReportFileName },
                    { "RecordSelectionFormula", RecordSelectionFormula },
                    { "PdfFileName", PdfFileName },
                    { "DocTypeId", DocTypeId }
                };
                string jsonData = JsonConvert.SerializeObject(crystalData);
                LoggerAsync.GetInstance.LogAsync(LogType.Info, "------Email WorkFlowExportToPDF Crystal jsonData------- " + jsonData).ConfigureAwait(false);
                using HttpClient client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, API_URL)
                {
                    Content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json")
                };

                using HttpResponseMessage response = client.SendAsync(request).Result;
                // .Result blocks this thread. Transport failures surface wrapped in
                // AggregateException and propagate to the caller. A non-success status is not
                // checked, so an error body is parsed like any other.
                string result = response.Content.ReadAsStringAsync().Result;
                ioutBaseResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
            }
            else
            {
                API_URL = _PendingAlert.Base_URL + "HighriseReportingAPI/api/HTMLToPDF/GenerateHighriseCustomReport";
                LoggerAsync.GetInstance.LogAsync(LogType.Info, "------Email WorkFlowExportToPDF ReprotingUrl ------- " + API_URL).ConfigureAwait(false);
                // UserName and HostName are sent empty, and WorkFlow_Flag is fixed at 1. The
                // entity type and value take the place of the selection formula.
                Dictionary<string, object> crystalData = new Dictionary<string, object>
                            {
                    { "Module_Id", moduleid },
                    { "GUID", GUID },
                    { "UserName", "" },
                    { "HostName", "" },
                    { "HTMLFileName", ReportFileName },
                    { "Entity_type_Id", iEntityTypeId},
                    { "Entity_Type_Value", iEntityValue },
                    { "WorkFlow_Flag", 1 },
                    { "FileName", PdfFileName },
                    { "DocType_Id", DocTypeId }
                };

                string jsonData = JsonConvert.SerializeObject(crystalData);

                LoggerAsync.GetInstance.LogAsync(LogType.Info, "------Email WorkFlowExportToPDF Html jsonData------- " + jsonData).ConfigureAwait(false);

                using HttpClient client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, API_URL)
                {
                    Content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json")
                };

                using HttpResponseMessage response = client.SendAsync(request).Result;
                string result = response.Content.ReadAsStringAsync().Result;

                // Parsed the same way as in the other branch, so an empty reply body gives null.
                ioutBaseResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
            }
            return ioutBaseResponse;
        }
    }
}
