/*
 * Logs in to the remote service with two chained form posts and keeps the credentials in an
 * encrypted file. Login sends the user's fields and reads a JSON status. On "ok" it repeats the
 * post with the returned session id, so the shared cookie container collects the site's cookies.
 * Results arrive only through LogedSuccessful or LogedError, raised on background task threads.
 */
using MisKuentas.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace MisKuentas.Session
{
    public class Session
    {
        /// <summary>
        /// This is a relative path, resolved against the process's current directory.
        /// </summary>
        private const string SessionFile = "miskuentas.bin";

        public event EventHandler<EventCookietArgs> LogedSuccessful;
        public event EventHandler<EventErrorArgs> LogedError;

        public void Login(User User = null)
        {
            // With no argument, the stored file must hold credentials; callers check ExistSession
            // first, since an empty or missing file leaves nothing to post.
            User user = User ?? GetUser();
            HttpClientHandler handler = new HttpClientHandler();
            HttpClient http = new HttpClient(handler);

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("_rfc", user.Username);
            data.Add("_mobile", "1");
            data.Add("_psw", user.Password);

            // The same handler serves both posts, so cookies set by either reply end up in one
            // container that is read after the second.
            handler.CookieContainer = new CookieContainer();
            handler.UseCookies = true;
            handler.UseDefaultCredentials = true;

            // Unwrap exposes the task that reads the first reply, so the faulted handler sees
            // errors up to parsing; the second post's continuation is not part of that task and
            // reports through its own catch.
            http.PostAsync(Urls.ElnonoContabilidad, new FormUrlEncodedContent(data)).ContinueWith(loginTask =>
            {
                return loginTask.Result.Content.ReadAsStringAsync().ContinueWith(readTask =>
                {
                    ResponseModel response = JsonConvert.DeserializeObject<ResponseModel>(readTask.Result);

                    if (response.Status.ToLower() == "ok")
                    {
                        // This reuses the first request's fields, adding session_id for the second
                        // post.
                        data.Add("session_id", response.Response.SessionId);
                        http.PostAsync(Urls.ServidormkScriptLogin, new FormUrlEncodedContent(data)).ContinueWith(scriptLoginTask =>
                        {
                            // Only cookies whose domain and path match the Urls.Servidormk address
                            // are returned.
                            CookieCollection cookies = handler.CookieContainer.GetCookies(new Uri(Urls.Servidormk));

                            // Credentials are saved only after both requests succeed; a failed
                            // script login or write is reported as a login error instead of success.
                            try
                            {
                                scriptLoginTask.Result.EnsureSuccessStatusCode();
                                StoreSession(user);
                                LogedSuccessful?.Invoke(this, new EventCookietArgs(cookies));
                            }
                            catch (Exception ex)
                            {
                                LogedError?.Invoke(this, new EventErrorArgs(ex.GetBaseException().Message));
                            }
                        });
                    }
                    else
                    {
                        LogedError?.Invoke(this, new EventErrorArgs(response.Msg));
                    }
                });
            }).Unwrap().ContinueWith(failed =>
                // A failed request, or a reply that isn't the expected JSON, ends up here.
                LogedError?.Invoke(this, new EventErrorArgs(failed.Exception.GetBaseException().Message)),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public bool ExistSession()
        {
            try
            {
                byte[] sessionResult = File.ReadAllBytes(SessionFile);

                return sessionResult.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This writes an empty array rather than deleting the file, which ExistSession and GetUser
        /// both read as no stored user.
        /// </summary>
        public void RemoveSession() => File.WriteAllBytes(SessionFile, new byte[] { });

        private User GetUser()
        {
            byte[] sessionResult = File.ReadAllBytes(SessionFile);

            if (sessionResult.Length == 0)
                return null;

            // Decrypt tries DPAPI first, so files written by StoreSession load, and so do bytes
            // the Rijndael path can read.
            return JsonConvert.DeserializeObject<User>(new Cypher().Decrypt(sessionResult));
        }

        private void StoreSession(User user)
        {
            string jsonResult = JsonConvert.SerializeObject(user);

            byte[] encryptUser = new Cypher().Encrypt(jsonResult);

            File.WriteAllBytes(SessionFile, encryptUser);
        }
    }
}
