/*
 * Sends JSON-RPC style calls over HTTP POST and turns the replies into objects or exceptions.
 * Invoke builds a request envelope with CreateJsonRequest, and GetJsonResponse posts it to Url and
 * parses the reply into generic tokens. CheckForError then scans those tokens for error data and
 * throws mapped exceptions, and TryImportResult converts the "result" value to the requested type
 * through ToObject. HttpUploadFile sends the same envelope with a file as multipart form data and
 * applies the same error check. One instance reuses a single cookie container across calls, and
 * StringResponse holds the raw text of the latest reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using Seldavio.Diagnostics.SessionTimer;
using Seldavio.Web.Gms.ObjectModel.Api;
using MyAdminApiLib.FastJSON;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class WebServerInvoker {
        private readonly IWebProxy proxy;
        private readonly int timeout;
        /// <summary>
        /// In milliseconds, as HttpWebRequest.Timeout expects: 300000 ms is five minutes.
        /// </summary>
        protected const int DefaultTimeOut = 300000;
        /// <summary>
        /// Shared by every JSON request this instance sends, so cookies set by one reply are sent
        /// back on later calls.
        /// </summary>
        private CookieContainer cookieContainer = new CookieContainer();
        private readonly IProfiler profiler;

        /// <summary>
        /// Runs once before the type is first used and changes process-wide ServicePointManager
        /// settings, so it affects every HTTP request in the process, not only those sent here. The
        /// certificate callback accepts a server certificate only when there are no SSL policy
        /// errors. Turning off Nagle lets small request packets go out without buffering delay.
        /// </summary>
        static WebServerInvoker()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            {
                return errors == SslPolicyErrors.None;
            };
            ServicePointManager.UseNagleAlgorithm = false;
            // Raises the connection limit to at least 64 but never lowers a higher value.
            if (ServicePointManager.DefaultConnectionLimit < 64)
            {
                ServicePointManager.DefaultConnectionLimit = 64;
            }
        }

        /// <summary>
        /// The endpoint for every Invoke call; it must be set first, because GetJsonResponse passes
        /// it straight to WebRequest.Create.
        /// </summary>
        public string Url {
            get; set;
        }

        /// <summary>
        /// Raw body text of the latest JSON reply. It is reset to null at the start of each
        /// request, so it stays null if a call fails before the body is read.
        /// </summary>
        public string StringResponse {
            get; set;
        }

        /// <summary>
        /// When set, also used to build a Basic Authorization header up front in GetJsonResponse;
        /// HttpUploadFile does not use it.
        /// </summary>
        public ICredentials Credentials {
            get; set;
        }

        public WebServerInvoker(IWebProxy proxy, int timeout = DefaultTimeOut) : this(proxy, null, timeout) {
        }

        /// <summary>
        /// profiler may be null, in which case Profile runs each step directly without recording
        /// it.
        /// </summary>
        internal WebServerInvoker(IWebProxy proxy, IProfiler profiler, int timeout = DefaultTimeOut)
        {
            this.proxy = proxy;
            this.profiler = profiler;
            this.timeout = timeout;
        }

        /// <summary>
        /// Every timed step goes through here, so running with or without a profiler follows the
        /// same code path.
        /// </summary>
        private void Profile(String message, ActionDelegate action)
        {
            if (profiler != null)
            {
                profiler.Record(message, action);
            }
            else
            {
                action.Invoke();
            }
        }

        public object Invoke(string method, params object[] parameters)
        {
            // An empty argument list becomes null, so CreateJsonRequest sends an empty dictionary
            // as params instead of an empty array.
            return Invoke(method, null, (parameters.Length == 0) ? null : parameters);
        }

        /// <summary>
        /// Named parameters: the dictionary goes out as params unchanged, and no result conversion
        /// is requested.
        /// </summary>
        public object Invoke(string method, IDictionary parameters)
        {
            return Invoke(method, null, parameters);
        }

        /// <summary>
        /// Returns the raw parsed reply when it is not a JSON object, or the converted "result"
        /// value when one is present. If there is no "result", it returns the whole reply or null,
        /// depending on whether returnType was given.
        /// </summary>
        public object Invoke(string method, Type returnType, object parameters)
        {
            object result;
            var request = CreateJsonRequest(method, parameters);
            var response = GetJsonResponse(request, Url, method);

            // A null parse result is treated as a failed call, not as a null result.
            if (response == null)
            {
                throw new WebException("Unrecognizable response or page not found: " + Url, WebExceptionStatus.ProtocolError);
            }

            var responseDictionary = response as Dictionary<string, object>;

            if (responseDictionary == null)
            {
                // A top-level array or scalar skips the error check entirely and is returned as
                // parsed.
                return response;
            }

            // Runs before the result is read, so error data in the reply throws even when a result
            // is also present.
            CheckForError(method, responseDictionary);

            if (!responseDictionary.TryGetValue("result", out result))
            {
                // Example: the reply {"id":0} with returnType null comes back as that whole
                // dictionary; with returnType set it gives null.
                return returnType == null ? response : null;
            }

            object resultImported = null;
            Profile("InvokerConvertResponse{" + method + "}...", () => { resultImported = TryImportResult(result, returnType); });

            // When a specific returnType was asked for, strings and value types pass as they are.
            // A reference-type result that is neither returnType, a subclass of it, nor assignable
            // to it is replaced by its ToString() text.
            if (resultImported != null && !(resultImported is string) && returnType != null && returnType != typeof(object))
            {
                var t = resultImported.GetType();

                if (t != returnType && !t.IsValueType && !t.IsSubclassOf(returnType) && !returnType.IsAssignableFrom(t))
                {
                    resultImported = resultImported.ToString();
                }
            }
            return resultImported;
        }

        /// <summary>
        /// Builds the request envelope. id is always 0, and null parameters become an empty
        /// dictionary, so params is never missing.
        /// </summary>
        private static Dictionary<string, object> CreateJsonRequest(string method, object parameters)
        {
            return new Dictionary<string, object>
            {
                ["id"] = 0,
                ["method"] = method,
                ["params"] = parameters ?? new Dictionary<string, object>()
            };
        }

        /// <summary>
        /// Without a returnType the parsed tokens are returned unchanged. A JSONException from
        /// ToObject becomes an InvalidCastException with the original as its inner exception. A
        /// null conversion result raises NotImplementedException, so a non-null input never yields
        /// null here.
        /// </summary>
        private object TryImportResult(object o, Type returnType)
        {
            if (o == null)
            {
                return null;
            }

            if (returnType == null)
            {
                return o;
            }

            try
            {
                var result = ToObject(o, returnType);

                if (result != null)
                {
                    return result;
                }
            }
            catch (JSONException ex)
            {
                throw new InvalidCastException("'" + o + "' To " + returnType, ex);
            }

            throw new NotImplementedException("'" + o + "' To " + returnType);
        }

        private object GetJsonResponse(Dictionary<string, object> jsonRequest, string requestUrl, string method)
        {
            StringResponse = null;

            var webRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
            webRequest.CookieContainer = cookieContainer;

            if (Credentials != null)
            {
                webRequest.Credentials = Credentials;

                // Builds the Basic header by hand from Domain, a backslash, UserName, a colon and
                // Password, encoded with Encoding.Default. This sends the credentials with the
                // first request instead of waiting for a challenge.
                var credential = Credentials.GetCredential(webRequest.RequestUri, "Basic");

                if (credential != null)
                {
                    var credentials = credential.Domain + @"\" + credential.UserName + ":" + credential.Password;
                    credentials = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(credentials));
                    webRequest.Headers["Authorization"] = "Basic " + credentials;
                }
            }

            // Redirects are followed by hand below, so the same JSON body is posted again to the
            // new location.
            webRequest.AllowAutoRedirect = false;
            webRequest.Timeout = timeout;
            webRequest.AutomaticDecompression = DecompressionMethods.Deflate;
            webRequest.Method = "POST";
            // Sends the body at once instead of first waiting for a 100-Continue reply.
            webRequest.ServicePoint.Expect100Continue = false;

            if (proxy != null)
            {
                webRequest.Proxy = proxy;
            }

            // The using block closes the request stream, which has to happen before GetResponse
            // sends the request.
            Profile("InvokerToJSON{" + method + "}...", () => {
                using (var sw = new StreamWriter(webRequest.GetRequestStream()))
                {
                    sw.Write(ToJSON(jsonRequest));
                }
            });

            WebResponse response = null;
            try
            {
                Profile("InvokerGetResponse{" + method + "}...", () => { response = webRequest.GetResponse(); });
            }
            catch (WebException ex)
            {
                // Throws a WebException with the server's error body appended when that body can
                // be read; otherwise the original exception is rethrown unchanged.
                CheckWebException(ex);
                throw;
            }

            using (response)
            {
                var statusCode = ((HttpWebResponse)response).StatusCode;

                // 302 and 301 are handled alike: the Location header is requested with the same
                // envelope through a recursive call, and that call's result is returned.
                if (statusCode == HttpStatusCode.Found || statusCode == HttpStatusCode.MovedPermanently)
                {
                    return GetJsonResponse(jsonRequest, response.Headers["Location"], method);
                }

                // GetResponseStreamReader wraps the stream for gzip or deflate encoding; disposing
                // the reader also closes the wrapped stream.
                using (var sr = new StreamReader(GetResponseStreamReader(response)))
                {
                    StringResponse = sr.ReadToEnd();
                }
            }

            object jsonResult = null;
            // Parses into generic tokens only; Invoke converts them to a type afterwards.
            Profile("InvokerFromJSON{" + method + "}...", () => { jsonResult = JSONDeserializer.JSONToTokens(StringResponse); });

            return jsonResult;
        }

        /// <summary>
        /// Every failure while reading the error body is swallowed, so this method either throws
        /// the enriched exception or returns quietly and lets the caller rethrow. The new exception
        /// keeps the original status and message but has no inner exception and no response.
        /// </summary>
        private static void CheckWebException(WebException webException)
        {
            var detailResponse = webException.Response;

            if (detailResponse != null)
            {
                Stream stream = null;

                try
                {
                    stream = detailResponse.GetResponseStream();
                }
                catch (NotSupportedException)
                {
                }

                if (stream != null)
                {
                    StreamReader reader = null;

                    try
                    {
                        reader = new StreamReader(stream);
                    }
                    catch (ArgumentException)
                    {
                    }

                    if (reader != null)
                    {
                        string detail = null;

                        try
                        {
                            using (reader)
                            {
                                detail = reader.ReadToEnd();
                            }
                        }
                        catch (IOException)
                        {
                        }
                        catch (OutOfMemoryException)
                        {
                        }

                        if (detail != null)
                        {
                            throw new WebException(webException.Message + Environment.NewLine + detail, webException.Status);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a decompressing wrapper from the Content-Encoding header, compared
        /// case-insensitively. Any other encoding, or a response that is not HTTP, gets the raw
        /// stream.
        /// </summary>
        public static Stream GetResponseStreamReader(WebResponse response)
        {
            var responseStream = response.GetResponseStream();
            var httpWebResponse = response as HttpWebResponse;

            if (httpWebResponse != null)
            {
                switch (httpWebResponse.ContentEncoding.ToLowerInvariant())
                {
                    case "gzip":
                        return new GZipStream(responseStream, CompressionMode.Decompress);

                    case "deflate":
                        return new DeflateStream(responseStream, CompressionMode.Decompress);
                }
            }
            return responseStream;
        }

        /// <summary>
        /// Throws when a parsed reply carries error data. It scans the "error" value (a lone string
        /// is wrapped in an array), otherwise the "errors" value, otherwise the whole reply.
        /// Dictionaries met while scanning are checked recursively, and plain values supply the
        /// message. The name, message and stackTrace keys fill the fields used to build the
        /// exception.
        /// </summary>
        private void CheckForError(string method, Dictionary<string, object> jsonResponse)
        {
            object errors;
            // If "error" is present but null, or is neither a string nor enumerable, the second
            // TryGetValue overwrites errors with the "errors" value, or with null when that key is
            // absent too.
            var outer = (jsonResponse.TryGetValue("error", out errors) ? (errors is string ? new[] { errors } : errors as IEnumerable) : null) ??
                        (jsonResponse.TryGetValue("errors", out errors) ? errors as IEnumerable : null) ??
                        jsonResponse;
            var enumerator = outer.GetEnumerator();
            string message = null;
            string stackTrace = null;
            string name = null;

            while (enumerator.MoveNext())
            {
                var e = enumerator.Current;
                var nestedResponse = e as Dictionary<string, object>;

                if (nestedResponse != null)
                {
                    CheckForError(method, nestedResponse);
                    continue;
                }

                string k;
                object v;
                if (e is KeyValuePair<string, object>)
                {
                    var kv = (KeyValuePair<string, object>)e;
                    k = kv.Key;
                    v = kv.Value;
                }
                else if (e is DictionaryEntry)
                {
                    var de = (DictionaryEntry)e;
                    k = de.Key.ToString();
                    v = de.Value;
                }
                else
                {
                    // A plain string error, or a list of strings: the first one is the message.
                    message = message ?? Convert.ToString(e);
                    continue;
                }
                switch (k)
                {
                    // Expects a list of dictionaries. Only the first entry is read, because of the
                    // break after it. Within that entry name is always taken, while message and
                    // stackTrace are taken only if not already found.
                    case "errors":
                        if (v == null) continue;
                        foreach (var error in (List<object>)v)
                        {
                            var errorEnumerator = ((Dictionary<string, object>)error).GetEnumerator();
                            while (errorEnumerator.MoveNext())
                            {
                                var errorField = errorEnumerator.Current;
                                v = Convert.ToString(errorField.Value);
                                switch (errorField.Key) {
                                    case "name":
                                        name = v.ToString();
                                        break;
                                    case "message":
                                        if (message != null)
                                        {
                                            continue;
                                        }
                                        message = v.ToString();
                                        break;
                                    case "stackTrace":
                                        if (stackTrace != null)
                                        {
                                            continue;
                                        }
                                        stackTrace = v.ToString();
                                        break;
                                    default:
                                        continue;
                                }
                            }
                            break;
                        }
                        continue;
                    // Top-level keys overwrite any earlier value, so here the last one seen wins.
                    case "name":
                        name = Convert.ToString(v);
                        continue;
                    case "message":
                        message = Convert.ToString(v);
                        continue;
                    case "stackTrace":
                        stackTrace = Convert.ToString(v);
                        continue;
                    default:
                        continue;
                }
            }
            // Example: method "getUser" with name "ArgumentException" and message "bad id" throws
            // ArgumentException with "WebServerInvoker exception in a call to 'getUser': 'bad
            // id'". Its inner exception has the same text prefixed by "ArgumentException: " and
            // carries the server's stack trace.
            if (!String.IsNullOrEmpty(message))
            {
                var originalMessage = message = string.Format("WebServerInvoker exception in a call to '{0}': '{1}'",
                                                                  method, message);
                if (!String.IsNullOrEmpty(name))
                {
                    originalMessage = name + ": " + originalMessage;
                }
                var innerEx = new WebServerInvokerJSONException(originalMessage, stackTrace);
                throw CheckForError(name, message, innerEx);
            }
            // Reached when error data exists but gives no usable message, for example "error": ""
            // or an object without a message. The error value's ToString() text goes into the
            // message.
            if (errors != null) throw new Exception(string.Format("WebServerInvoker exception in a call to '{0}': '{1}'", method, errors));
        }

        /// <summary>
        /// Maps a server exception name to a local exception type that carries the formatted
        /// message. An unknown or null name returns the inner exception itself, so the
        /// WebServerInvokerJSONException is what gets thrown.
        /// </summary>
        protected virtual Exception CheckForError(string name, string message, Exception innerException)
        {
            switch (name) {
                case "MethodNotFoundException":
                case "MissingMethodException":
                    return new MissingMethodException(message, innerException);
                case "NullReferenceException":
                    return new NullReferenceException(message, innerException);
                case "ArgumentException":
                    return new ArgumentException(message, innerException);
                case "JsonException":
                case "JSONException":
                    return new JSONException(message, innerException);
                case "InvalidCastException":
                    return new InvalidCastException(message, innerException);
                case "SessionExpiredException":
                    return new SessionExpiredException(message, innerException);
                default:
                    return innerException;
            }
        }

        /// <summary>
        /// Every request body, including the upload's form field, is serialized here, so an
        /// override changes both paths.
        /// </summary>
        protected virtual string ToJSON(object obj)
        {
            return JSONSerializer.ObjectToJSON(obj, null, true, true, null);
        }

        /// <summary>
        /// Public and virtual, so callers can reuse, and subclasses can replace, the conversion
        /// Invoke applies to "result".
        /// </summary>
        public virtual object ToObject(object o, Type returnType)
        {
            return JSONDeserializer.TokensToObject(o, returnType, null);
        }

        /// <summary>
        /// Sends one file plus the JSON envelope as multipart form data: a "JSON-RPC" field with
        /// the serialized request, then a "file0" part with the file's name and contentType, then
        /// the closing boundary. Unlike GetJsonResponse, it uses the process's default credentials
        /// and sets no proxy, timeout or cookie container.
        /// </summary>
        public object HttpUploadFile(string url, string file, string contentType, string method, object parameters)
        {
            var request = CreateJsonRequest(method, parameters);

            const string boundaryPadding = "\r\n--";

            var nvc = new System.Collections.Specialized.NameValueCollection {
                {"JSON-RPC", ToJSON(request)}
            };

            //requires ticks for this to be unique
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Each boundary is written as CRLF, two dashes, the boundary and CRLF; the final one
            // ends with two extra dashes instead.
            var boundaryBytes = System.Text.Encoding.ASCII.GetBytes((boundaryPadding + boundary + "\r\n"));

            var uploadRequest = (HttpWebRequest)WebRequest.Create(url);
            uploadRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            uploadRequest.Method = "POST";
            uploadRequest.KeepAlive = true;

            uploadRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;

            var rs = uploadRequest.GetRequestStream();

            // Add other values
            foreach (string key in nvc.Keys)
            {
                rs.Write(boundaryBytes, 0, boundaryBytes.Length);
                var formItem = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", key, nvc[key]);
                var formItemBytes = System.Text.Encoding.UTF8.GetBytes(formItem);
                rs.Write(formItemBytes, 0, formItemBytes.Length);
            }

            rs.Write(boundaryBytes, 0, boundaryBytes.Length);

            const string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            // Can only pass one file at a time.
            var fileKey = "file0";
            // FileInfo.Name drops the directory, so only the bare file name reaches the server.
            var header = string.Format(headerTemplate, fileKey, new FileInfo(file).Name, contentType);
            var fileHeaderBytes = System.Text.Encoding.UTF8.GetBytes(header);
            rs.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

            using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                var buffer = new byte[4096];
                int bytesRead;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    rs.Write(buffer, 0, bytesRead);
                }
            }

            var trailer = System.Text.Encoding.ASCII.GetBytes(boundaryPadding + boundary + "--\r\n");
            rs.Write(trailer, 0, trailer.Length);
            // Closing the stream completes the request body before GetResponse is called.
            rs.Close();

            using (var wresp = uploadRequest.GetResponse())
            {
                var statusCode = ((HttpWebResponse)wresp).StatusCode;
                // On a redirect, the JSON request is re-sent without the file, and that result is
                // returned.
                if (statusCode == HttpStatusCode.Found || statusCode == HttpStatusCode.MovedPermanently)
                {
                    var redirected = GetJsonResponse(request, wresp.Headers["Location"], method) as Dictionary<string, object>;
                    if (redirected != null) CheckForError(method, redirected);
                    return redirected;
                }
                // A reply that parses to anything other than a JSON object comes back as null,
                // since only a dictionary is returned from this branch.
                using (var reader = new StreamReader(GetResponseStreamReader(wresp)))
                {
                    var result = JSONDeserializer.JSONToTokens(reader.ReadToEnd());
                    var jsonResult = result as Dictionary<string, object>;
                    if (jsonResult != null) CheckForError(method, jsonResult);
                    return jsonResult;
                }
            }
        }
    }
}
