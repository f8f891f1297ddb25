/*
 * Event payloads for Session results: either the cookies gathered for the site after a successful
 * login, or a message shown to the user on failure.
 */
using System;
using System.Net;

namespace MisKuentas.Session
{
    public class EventCookietArgs : EventArgs
    {
        public CookieCollection Cookies { get; }

        public EventCookietArgs(CookieCollection Cookies) => this.Cookies = Cookies;
    }

    public class EventErrorArgs : EventArgs
    {
        public string Message { get; }

        public EventErrorArgs(string Message) => this.Message = Message;
    }
}
