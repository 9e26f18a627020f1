/*
 * Sign-up reply read through the ISerializable constructor: the User fields come through
 * parseUser, and isZeroUserMoney is then read through TryGetValue.
 */
using System;
using System.Runtime.Serialization;
using HackmeGameUtils;

namespace Common.Models.Net
{
    [Serializable]
    public class SignUpResponse : User
    {
        public bool isZeroUserMoney;

        protected SignUpResponse(SerializationInfo info, StreamingContext context)
        {
            parseUser(info, context);
            info.TryGetValue("isZeroUserMoney", out isZeroUserMoney);
        }
    }
}
