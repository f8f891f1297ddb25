/*
 * Tests Session's stored-login file and its Login events against an AccountingServer that knows
 * one account and listens at Urls.Servidormk. xUnit builds a new instance for each test, so every
 * test gets a fresh server from the constructor and starts without a session file. Dispose closes
 * the server and deletes the file again. SignIn turns Session's two events into one awaited
 * result, so each test checks either the cookies or the error message. The last test closes the
 * server and puts its own listener at the same address to make the second request fail.
 */
using MisKuentas.Models;
using MisKuentas.Server;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MisKuentas.Tests
{
    /// <summary>
    /// Session as the Login form and MainWindow use it, against the accounting service's
    /// stand-in. The session file is relative to the working directory, so these tests share one
    /// class and never run in parallel.
    /// </summary>
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// The constructor, Dispose and the tests all touch this one file, which Session reads and
        /// writes. File.Delete does nothing when the file is absent.
        /// </summary>
        private const string SessionFile = "miskuentas.bin";
        /// <summary>
        /// The only account the server accepts, so every sign-in meant to succeed must use exactly
        /// this pair.
        /// </summary>
        private const string Rfc = "XAXX010101000";
        private const string Password = "secreto";

        private readonly AccountingServer server;

        public SessionTests()
        {
            // Deleting before the server starts means ExistSession begins false in every test.
            File.Delete(SessionFile);
            server = new AccountingServer(Urls.Servidormk, new Dictionary<string, string> { { Rfc, Password } });
            server.Start();
        }

        public void Dispose()
        {
            // Closing the listener ends the server's accept loop and frees the address for the
            // next test. Deleting afterwards keeps a session stored here out of the next test.
            server.Dispose();
            File.Delete(SessionFile);
        }

        /// <summary>
        /// Runs Login and returns the cookies of LogedSuccessful, or the message of LogedError.
        /// </summary>
        private static EventCookieResult SignIn(User user = null)
        {
            Session.Session session = new Session.Session();
            // TrySetResult keeps only the first event, so a later event cannot overwrite the
            // result.
            TaskCompletionSource<EventCookieResult> result = new TaskCompletionSource<EventCookieResult>();
            session.LogedSuccessful += (sender, e) => result.TrySetResult(new EventCookieResult { Cookies = e.Cookies });
            session.LogedError += (sender, e) => result.TrySetResult(new EventCookieResult { Error = e.Message });

            // A null user makes Session sign in from the stored file. Whether the events fire
            // before or after Login returns, the task holds the first one.
            session.Login(user);

            // Fails the test instead of hanging when neither event comes within 20 seconds.
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(20)), "Login raised no event");
            return result.Task.Result;
        }

        [Fact]
        public void StoredSessionExistsUntilRemoved()
        {
            // Three arbitrary bytes are enough, so ExistSession depends only on the file being
            // there, not on its content.
            File.WriteAllBytes(SessionFile, new byte[] { 1, 2, 3 });
            Session.Session session = new Session.Session();

            Assert.True(session.ExistSession());
            session.RemoveSession();
            Assert.False(session.ExistSession());
        }

        [Fact]
        public void LoginGetsTheCookieAndStoresTheCredentialsEncrypted()
        {
            EventCookieResult result = SignIn(new User { Username = Rfc, Password = Password });

            Assert.Null(result.Error);
            // The server sets this cookie only in the script login's answer, so its presence shows
            // both requests succeeded.
            Assert.NotNull(result.Cookies[AccountingServer.CookieName]);
            Assert.True(new Session.Session().ExistSession());
            // Reads the stored bytes as UTF-8 and passes as long as the password does not appear
            // in them verbatim.
            Assert.DoesNotContain(Password, Encoding.UTF8.GetString(File.ReadAllBytes(SessionFile)));
        }

        [Fact]
        public void LoginWithoutUserUsesTheStoredSession()
        {
            // This first sign-in writes the session file, and the second one, with no user, must
            // take its credentials from it.
            SignIn(new User { Username = Rfc, Password = Password });

            EventCookieResult result = SignIn();

            Assert.Null(result.Error);
            Assert.NotNull(result.Cookies[AccountingServer.CookieName]);
        }

        [Fact]
        public void LoginReadsASessionStoredInTheOlderFormat()
        {
            // Writes the user's JSON encrypted with RijndaelManaged's defaults (CBC, PKCS7
            // padding) and a 32-byte key and 16-byte IV from fixed strings, with nothing else in
            // the file. Login must decrypt this to sign in.
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                rijndael.Key = Encoding.Default.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY!");
                rijndael.IV = Encoding.Default.GetBytes("REPLACE_16CH_IV!");
                byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new User { Username = Rfc, Password = Password }));
                File.WriteAllBytes(SessionFile, rijndael.CreateEncryptor().TransformFinalBlock(json, 0, json.Length));
            }

            EventCookieResult result = SignIn();

            Assert.Null(result.Error);
            Assert.NotNull(result.Cookies[AccountingServer.CookieName]);
        }

        [Fact]
        public void RefusedLoginReportsTheServiceMessageAndStoresNothing()
        {
            // With a wrong password the login API answers status error, and Session must pass its
            // msg through unchanged as the LogedError message.
            EventCookieResult result = SignIn(new User { Username = Rfc, Password = "otra" });

            Assert.Equal("RFC o contraseña incorrectos", result.Error);
            Assert.False(new Session.Session().ExistSession());
        }

        [Fact]
        public void FailedRequestsReportAnErrorAndStoreNothing()
        {
            User user = new User { Username = Rfc, Password = Password };
            // With the listener closed the first request cannot connect, and Login must report
            // that through LogedError.
            server.Dispose();

            Assert.NotNull(SignIn(user).Error);

            // The login API accepts, the script login answers with an error status.
            using (HttpListener listener = new HttpListener())
            {
                // Reuses the server's prefix, which is free again because the server's listener
                // was closed above.
                listener.Prefixes.Add(Urls.Servidormk);
                listener.Start();
                // The loop has no exit of its own. It stops when GetContext throws, after the
                // using block disposes the listener.
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes("{\"status\":\"ok\",\"response\":{\"sessionId\":\"1\"}}");

                        if (context.Request.Url.AbsolutePath == AccountingServer.LoginPath)
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        else
                            context.Response.StatusCode = 500;

                        context.Response.Close();
                    }
                });

                Assert.NotNull(SignIn(user).Error);
            }

            // Neither failure, at the connection or at the script login, may leave a session file
            // behind.
            Assert.False(new Session.Session().ExistSession());
        }

        /// <summary>
        /// Holds whichever event fired, Cookies from LogedSuccessful or Error from LogedError, and
        /// the other stays null.
        /// </summary>
        private class EventCookieResult
        {
            public CookieCollection Cookies { get; set; }
            public string Error { get; set; }
        }
    }
}
