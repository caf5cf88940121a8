/*
 * Holds a user name, password and autodiscover Uri, each settable.
 */
using System;

namespace DorroVo
{
    public class UserCredential
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Uri AutodiscoverUrl { get; set; }
    }
}
