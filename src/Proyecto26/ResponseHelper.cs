/*
 * A serializable holder for a web response's status code, raw bytes, text, error and headers, with
 * ToString rendering it as indented JSON.
 */
namespace Proyecto26
{
    using System.Collections.Generic;
    using UnityEngine;

    [System.Serializable]
    public class ResponseHelper
    {
        private long _statusCode;
        private byte[] _data;
        private string _text;
        private string _error;
        private Dictionary<string, string> _headers;

        public long StatusCode
        {
            get => _statusCode;
            set => _statusCode = value;
        }

        public byte[] Data
        {
            get => _data;
            set => _data = value;
        }

        public string Text
        {
            get => _text;
            set => _text = value;
        }

        public string Error
        {
            get => _error;
            set => _error = value;
        }

        public Dictionary<string, string> Headers
        {
            get
            {
                // Created on first read, and again if it was set to null, so this getter never
                // returns null and callers can add headers directly.
                if (_headers == null)
                {
                    _headers = new Dictionary<string, string>();
                }
                return _headers;
            }
            set => _headers = value;
        }

        public override string ToString()
        {
            return JsonUtility.ToJson(this, true);
        }
    }
}
