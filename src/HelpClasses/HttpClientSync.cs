/*
 * Wraps one HttpClient bound to a single request address and exposes blocking calls over it: a
 * status check, text download, stream download and file download. Each call runs its asynchronous
 * request on the thread pool with Task.Run, blocks on Wait, and unwraps an AggregateException so
 * callers see the inner exception instead. GetString and GetStream also record the response
 * Content-Length in ContentLength, which stays -1 until one of them finds that header. Dispose
 * releases the client once, and the finalizer calls it as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Launcher.HelpClasses
{
    internal class HttpClientSync
    {
        public HttpClient BaseClient { get; private set; }

        public Uri RequestUri { get; private set; }

        /// <summary>
        /// -1 means no length is known yet; a later response without the header leaves the previous
        /// value in place.
        /// </summary>
        public Int64 ContentLength { get; private set; } = -1;

        /// <summary>
        /// Together with isDisposed, this lets Dispose run its body only once, whether user code or
        /// the finalizer calls it.
        /// </summary>
        private bool isDisposing = false;
        private bool isDisposed = false;

        public HttpClientSync(Uri uri)
        {
            this.BaseClient = new HttpClient();
            this.RequestUri = uri;

            Init();
        }

        public HttpClientSync(string uri)
        {
            this.BaseClient = new HttpClient();
            this.RequestUri = new Uri(uri);

            Init();
        }

        ~HttpClientSync()
        {
            this.Dispose();
        }

        private void Init()
        {
            // Changes the process-wide ServicePointManager setting, so it affects other
            // connections too; any value other than exactly Tls13 or Tls12, including a combined
            // flag value, is replaced by Tls12.
            if (ServicePointManager.SecurityProtocol != SecurityProtocolType.Tls13 && ServicePointManager.SecurityProtocol != SecurityProtocolType.Tls12)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
        }

        public void Dispose()
        {
            if (this.isDisposed || this.isDisposing) return;

            this.isDisposing = true;
            this.BaseClient.Dispose();
            this.isDisposed = true;
        }

        public bool IsHeadersOK()
        {
            try
            {
                var response = Task.Run(async () =>
                {
                    // ResponseHeadersRead completes as soon as headers arrive, so the body is not
                    // buffered just to check the status.
                    using (HttpResponseMessage response = await this.BaseClient.GetAsync(this.RequestUri, HttpCompletionOption.ResponseHeadersRead))
                    {
                        try
                        {
                            response.EnsureSuccessStatusCode();
                            return true;
                        }
                        catch (Exception)
                        {
                            // Only a non-success status gives false; a failure to get any response
                            // is not caught here and reaches the caller as an exception.
                            return false;
                        }
                    }
                });

                response.Wait();

                return response.Result;
            }
            catch (AggregateException ae)
            {
                // Wait wraps the task's failure, so rethrowing the inner one lets callers catch
                // e.g. HttpRequestException rather than AggregateException.
                throw ae.InnerException;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string GetString()
        {
            try
            {
                var response = Task.Run(async () =>
                {
                    using (HttpResponseMessage response = await this.BaseClient.GetAsync(this.RequestUri, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();

                        IEnumerable<string> headerValues;
                        // Both spellings are tried; a hit on the second overrides the first, and
                        // if neither is present the old value is kept.
                        ContentLength = response.Content.Headers.TryGetValues("Content-Length", out headerValues) ? Convert.ToInt64(headerValues.First<string>()) : this.ContentLength;
                        ContentLength = response.Content.Headers.TryGetValues("content-length", out headerValues) ? Convert.ToInt64(headerValues.First<string>()) : this.ContentLength;

                        return await response.Content.ReadAsStringAsync();
                    }

                });

                response.Wait();

                return response.Result;
            }
            catch (AggregateException ae)
            {
                throw ae.InnerException;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public System.IO.Stream GetStream()
        {
            try
            {
                var response = Task.Run(async () =>
                {
                    // This first request only reads the headers for ContentLength and is disposed
                    // before the body is fetched.
                    using (HttpResponseMessage response = await this.BaseClient.GetAsync(this.RequestUri, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();

                        IEnumerable<string> headerValues;
                        ContentLength = response.Content.Headers.TryGetValues("Content-Length", out headerValues) ? Convert.ToInt64(headerValues.First<string>()) : this.ContentLength;
                        ContentLength = response.Content.Headers.TryGetValues("content-length", out headerValues) ? Convert.ToInt64(headerValues.First<string>()) : this.ContentLength;
                    }

                    // A second GET fetches the body as a stream; the caller owns the returned
                    // stream and must dispose it.
                    return await this.BaseClient.GetStreamAsync(this.RequestUri);

                });

                response.Wait();

                return response.Result;
            }
            catch (AggregateException ae)
            {
                throw ae.InnerException;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike GetString and GetStream, this leaves ContentLength unchanged.
        /// </summary>
        public void DownloadToFile(string path)
        {
            try
            {
                Task response = Task.Run(async () =>
                {
                    using (HttpResponseMessage response = await this.BaseClient.GetAsync(this.RequestUri, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        // FileMode.Create overwrites an existing file, and FileShare.ReadWrite
                        // lets others open it while the copy runs.
                        using var fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
                        response.Content.ReadAsStream().CopyTo(fileStream);
                        fileStream.Close();
                    }
                });

                response.Wait();
            }
            catch (AggregateException ae)
            {
                throw ae.InnerException;
            }
            catch (Exception)
            {
                throw;
            }
        }
    } // Class         

}
