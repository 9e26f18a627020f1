/*
 * Serializable payload carrying the username and password for signing in.
 */
using System;

namespace Common.Models.Net
{
    [Serializable]
    public class SignInRequest
    {
        public string username;
        public string password;
    }
}
