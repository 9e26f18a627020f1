/*
 * Serializable payload that pairs a text value with a field name.
 */
using System;

namespace Common.Models.Net
{
    [Serializable]
    public class SpamRequest
    {
        public string text;
        public string field;
    }
}
