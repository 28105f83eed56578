/*
 * Sends requests to the backup web API in two ways. Rest<T> serializes any object to JSON and maps
 * the reply onto T, while BackUpFile posts one file from disk as a multipart form with licence,
 * folder and revision fields. Both block on the asynchronous HttpClient calls until the reply body
 * has been read. Both catch exceptions and log them to the Windows event log under the
 * "BackUp.Service" source instead of rethrowing. Rest<T> then returns a placeholder object and
 * BackUpFile returns false, so callers see failures only through the returned value.
 */
using System;
using Newtonsoft.Json;
using System.Text;
using System.Net.Http;
using System.Net;

namespace BackUp.App.Library
{
   public class ApiRequest
    {
        /// <summary>
        /// Web Api Methods 
        /// </summary>
        public T Rest<T>(object param, string url, HttpMethod httpMethod) where T : new()
        {
            try
            {
                var client = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(httpMethod, url);

                // The parameter is always serialized, and null becomes the JSON text null, but the
                // body is attached only for POST and PUT; other verbs go out with no content.
                var jsonData = JsonConvert.SerializeObject(param);
                var stringContent = new StringContent(jsonData, Encoding.UTF8, "application/json");


                if (httpMethod == HttpMethod.Post || httpMethod == HttpMethod.Put)
                    request.Content = stringContent;


                // SendAsync and ReadAsStringAsync are waited on with GetResult, so the calling
                // thread stays blocked until the whole reply body is in memory.
                var responseMessage = client.SendAsync(request).GetAwaiter().GetResult();

                var jsonString = responseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // An Unauthorized reply is parsed exactly like any other reply, so T must be
                    // able to hold the API's error body as well as its normal body.
                    return JsonConvert.DeserializeObject<T>(jsonString);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    // For 503 the body is ignored and a default-constructed T is returned, which
                    // is why T carries the new() constraint.
                    return new T();
                }
                else
                {
                    return JsonConvert.DeserializeObject<T>(jsonString);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry("BackUp.Service", url + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                // The fallback is built as JSON with Message empty and Content 500 and then parsed
                // into T. Only properties of T named Message and Content receive these values;
                // every other property keeps its default.
                var returnResultString = JsonConvert.SerializeObject(new
                {
                    Message = "",
                    Content = 500
                });

                return JsonConvert.DeserializeObject<T>(returnResultString);
            }

        }

        /// <summary>
        /// Uploads the file at FilePath to the filebackup endpoint and returns true only when the
        /// JSON reply carries status OK.
        /// </summary>
        public static bool BackUpFile(DateTime datemodified,Domain.Settings data, string FilePath, string FolderName,byte[] File,int RevisionCount)
        {
            // Each call waits five seconds before connecting, so uploading n files one after
            // another takes at least 5·n seconds.
            System.Threading.Thread.Sleep(5000);

            bool returnBool = false;

            try
            {
                using (var client = new HttpClient())
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        // The service address comes from the FileVault_Url app setting, with a
                        // built-in default used when that key is absent.
                        client.BaseAddress = new Uri(System.Configuration.ConfigurationManager.AppSettings["FileVault_Url"] ?? "https://api.filevault.example");



                        var fileStreamContent = new ByteArrayContent(File);

                        fileStreamContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
                        {
                            FileName = System.IO.Path.GetFileName(FilePath)
                        };

                        // The uploaded part is read from disk at FilePath, not from the File
                        // array, so the file must still exist and be readable at this point. If
                        // opening it fails, the catch block logs the error and the method returns
                        // false.
                        var fileStream = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        string fileName = System.IO.Path.GetFileNameWithoutExtension(FilePath) + System.IO.Path.GetExtension(FilePath);

                        formData.Add(new StreamContent(fileStream), "file", fileName);
                        formData.Add(new StringContent(data.licenceKey.ToString()), "LicenceKey");
                        formData.Add(new StringContent(data.hardwareKey.ToString()), "HardwareKey");
                        formData.Add(new StringContent(FilePath), "FilePath");
                        formData.Add(new StringContent(FolderName), "FolderName");
                        formData.Add(new StringContent(RevisionCount.ToString()), "RevisionCount");
                        // DateModified is sent as day.month.year followed by a 24-hour time, so
                        // five past nine in the morning reads 09:05:00.
                        formData.Add(new StringContent(datemodified.ToString("dd.MM.yyyy HH:mm:ss")), "DateModified");

                        var response = new Domain.ApiResult();


                        var responseMessage = client.PostAsync("/api/filebackup/filebackup", formData).GetAwaiter().GetResult();

                        var jsonString = responseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                        // The result depends on the status field inside the JSON body, not on the
                        // HTTP status code. An empty body deserializes to null, the next line then
                        // throws, and the catch turns that into false.
                        response = JsonConvert.DeserializeObject<Domain.ApiResult>(jsonString);

                        if (response.status == HttpStatusCode.OK)
                        {
                            returnBool = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnBool = false;
                System.Diagnostics.EventLog.WriteEntry("BackUp.Service", "BackUpFile : " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return returnBool;      
        }

    }
}
