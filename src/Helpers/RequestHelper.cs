/*
 * Sends two kinds of HTTP request through RestSharp: one posts an image, the other asks about
 * updates. Each call builds a fresh client from SettingsHelper's current server URL and API key,
 * so a changed setting applies to the next request. The response is copied into ResponseInfo.
 */
using System;
using System.Net;
using RestSharp;

namespace LansaLin.Helpers
{
    public static class RequestHelper
    {
        public static ResponseInfo SendImage(Version version, ProcessedFile image)
        {
            var client = new RestClient($"{SettingsHelper.ServerUrl}/Post/");
            var request = new RestRequest(Method.POST);

            // The user agent is the fixed prefix followed by the version string.
            client.UserAgent = "LansaLin/Version".Replace("Version", version.ToString());
            request.AddHeader("X-LANSALIN-APIKEY", SettingsHelper.ApiKey);
            // The image bytes travel as a multipart file field named image, with the image's own
            // content type.
            request.AddFileBytes("image", image.Content, "image", image.ContentType);

            // Execute reports transport failures in ResponseStatus and ErrorMessage instead of
            // throwing, so callers must check those as well as StatusCode.
            var response = client.Execute(request);
            return new ResponseInfo
                   {
                       ResponseStatus = response.ResponseStatus,
                       StatusCode = response.StatusCode,
                       Content = response.Content,
                       ErrorMessage = response.ErrorMessage,
                       RawBytes = response.RawBytes
                   };
        }

        public static ResponseInfo CheckForUpdates(Version version)
        {
            var client = new RestClient($"{SettingsHelper.ServerUrl}/CheckForUpdates/");
            var request = new RestRequest(Method.GET);

            client.UserAgent = "LansaLin/Version".Replace("Version", version.ToString());
            request.AddHeader("X-LANSALIN-APIKEY", SettingsHelper.ApiKey);
            // On a GET request this parameter goes into the query string.
            request.AddParameter("version", version.ToString());

            var response = client.Execute(request);
            return new ResponseInfo
                   {
                       ResponseStatus = response.ResponseStatus,
                       StatusCode = response.StatusCode,
                       Content = response.Content,
                       ErrorMessage = response.ErrorMessage,
                       RawBytes = response.RawBytes
                   };
        }
    }

    public class ResponseInfo
    {
        public string Content { get; set; }
        public byte[] RawBytes { get; set; }

        public HttpStatusCode StatusCode { get; set; }
        public ResponseStatus ResponseStatus { get; set; }

        public string ErrorMessage { get; set; }
    }
}
