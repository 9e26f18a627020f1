/*
 * An exception describing a failed web request: whether it was an HTTP error or a network error,
 * its status code, and an optional server message. Only the four-argument constructor sets the
 * flags and status code, since their setters are private, so the other constructors leave them
 * false and zero. ServerMessage is the only publicly settable value.
 */
namespace Proyecto26
{
    using System;

    public class RequestException : Exception
    {
        private bool _isHttpError;
        private bool _isNetworkError;
        private long _statusCode;
        private string _serverMessage;

        public RequestException()
        {
        }

        public RequestException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message is built with string.Format, so the placeholders in format must match args
        /// or construction throws FormatException.
        /// </summary>
        public RequestException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        public RequestException(string message, bool isHttpError, bool isNetworkError, long statusCode) : base(message)
        {
            _isHttpError = isHttpError;
            _isNetworkError = isNetworkError;
            _statusCode = statusCode;
        }

        public bool IsHttpError
        {
            get => _isHttpError;
            private set => _isHttpError = value;
        }

        public bool IsNetworkError
        {
            get => _isNetworkError;
            private set => _isNetworkError = value;
        }

        public long StatusCode
        {
            get => _statusCode;
            private set => _statusCode = value;
        }

        public string ServerMessage
        {
            get => _serverMessage;
            set => _serverMessage = value;
        }
    }
}
