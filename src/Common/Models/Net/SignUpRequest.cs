/*
 * Sign-up payload holding every User field plus an email and a password.
 */
using System;

namespace Common.Models.Net
{
    [Serializable]
    public class SignUpRequest : User
    {
        public string email;
        public string password;
    }
}
