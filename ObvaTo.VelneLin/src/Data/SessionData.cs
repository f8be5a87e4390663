/*
 * Keeps one HTTP session in a single HttpClientHandler with its own cookie container, together
 * with the base address and the login. Every request method builds a new HttpClient over that
 * handler, so they all send and store the same cookies. HasAuth and HasSession look in that
 * container for the authentication and session cookies, and Clear blanks the authentication
 * cookie. BaseURI must be set before the cookie checks run.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObvaTo.VelneLin.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaTo.VelneLin.Data
{
    public class SessionData
    {
        public HttpClientHandler _httpClientHandler { get; private set; }
        public string Login;
        public Uri BaseURI;
        public bool NeedAcceptRules;

        public SessionData()
        {
            CreateHttpClientHandler();
        }

        /// <summary>
        /// Replacing the handler also replaces the cookie container, so a later call drops every
        /// stored cookie.
        /// </summary>
        public void CreateHttpClientHandler()
        {
            _httpClientHandler = new HttpClientHandler();
            _httpClientHandler.CookieContainer = new CookieContainer();
        }

        public void SetSessionData(JObject src, string login)
        {
            if (src == null)
                return;

            // True only when the JSON holds the string "1"; any other value, or a missing key,
            // gives false.
            NeedAcceptRules = src.GetOrDefault("NeedAcceptRules", string.Empty) == "1";
            Login = login;
        }

        /// <summary>
        /// Предыдущее значение наличия авторизации
        /// </summary>
        public bool PreviousHasAuthState { get; private set; }

        /// <summary>
        /// Доступны ли авторизованные части сервера
        /// </summary>
        public bool HasAuth
        {
            // Each read also stores its result in PreviousHasAuthState, so that property holds the
            // outcome of the last check.
            get
            {
                foreach (Cookie cookie in _httpClientHandler.CookieContainer.GetCookies(BaseURI).Cast<Cookie>())
                {
                    // A cookie counts only if its name is .ASPXAUTH, its value is not blank, and
                    // it is HttpOnly.
                    if (cookie.Name == ".ASPXAUTH"
                        && !string.IsNullOrWhiteSpace(cookie.Value) // Куки с данными
                        && cookie.HttpOnly
                    )
                    {
                        return PreviousHasAuthState = true;
                    }
                }
                return PreviousHasAuthState = false;
            }
        }

        /// <summary>
        /// Проверка наличия хоть какой то сесии на сервере
        /// </summary>
        public bool HasSession
        {
            get
            {
                foreach (Cookie cookie in _httpClientHandler.CookieContainer.GetCookies(BaseURI).Cast<Cookie>())
                {
                    // This is the same test as HasAuth but for the ASP.NET_SessionId cookie, and
                    // it stores no state.
                    if (cookie.Name == "ASP.NET_SessionId"
                        && !string.IsNullOrWhiteSpace(cookie.Value) // Куки с данными
                        && cookie.HttpOnly
                    )
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Отправка данных на сервер
        /// </summary>
        /// <param name="partURL"></param>
        /// <param name="bGetElsePost"></param>
        /// <param name="data"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public async Task<string> SendDataAsync(string partURL, bool bGetElsePost, string data, FileData[] files = null)
        {
            // partURL is resolved against BaseURI, and cookies the server returns go into the
            // shared container.
            var client = new HttpClient(_httpClientHandler) { BaseAddress = BaseURI };

            if (bGetElsePost)
            {
                // On GET, data and files are ignored, and GetStringAsync throws
                // HttpRequestException on a non-success status.
                return await client.GetStringAsync(partURL);
            }

            if (files == null || files.Length == 0)
            {
                // On POST, the response body is returned whatever the status code.
                var res = await client.PostAsync(partURL, new StringContent(data));
                return await res.Content.ReadAsStringAsync();
            }

            //----------------------------------------------
            //Подготовка файлов к отправке
            //----------------------------------------------

            var formContent = new MultipartFormDataContent();

            foreach (var fd in files)
            {
                var fileContent = new ByteArrayContent(fd.Content);
                fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(fd.MimeType);

                // Each file becomes a form part named fd.Name with fd.FileName, typed by its
                // MimeType; a MimeType that cannot be parsed throws FormatException.
                formContent.Add(fileContent, fd.Name, fd.FileName);
            }
            //Строковые данные
            formContent.Add(new StringContent(data), "data");

            var resFiles = await client.PostAsync(partURL, formContent);
            return await resFiles.Content.ReadAsStringAsync();
        }

        public string SendDataSync(string partURL, bool bGetElsePost, string data)
        {
            var client = new HttpClient(_httpClientHandler) { BaseAddress = BaseURI };

            if (bGetElsePost)
            {
                // Blocks the calling thread until the response arrives; failures arrive wrapped in
                // AggregateException.
                return client.GetStringAsync(partURL).Result;
            }
            
            var res = client.PostAsync(partURL, new StringContent(data)).Result;
            return res.Content.ReadAsStringAsync().Result;
        }

        public async Task<byte[]> GetFile(string url)
        {
            var client = new HttpClient(_httpClientHandler) { BaseAddress = BaseURI };
            return await client.GetByteArrayAsync(url);
        }

        public void Clear()
        {
            // Only NeedAcceptRules and the first matching .ASPXAUTH cookie are touched; Login and
            // the session cookie stay as they are.
            NeedAcceptRules = false;
            foreach (Cookie cookie in _httpClientHandler.CookieContainer.GetCookies(BaseURI).Cast<Cookie>())
            {
                if (cookie.Name == ".ASPXAUTH"
                    && !string.IsNullOrWhiteSpace(cookie.Value) // Куки с данными
                    && cookie.HttpOnly)
                {
                    cookie.Value = string.Empty;
                    return;
                }
            }
        }
    }
}
