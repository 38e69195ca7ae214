using System;

namespace DesktopIntegration.Adapter
{
    /// <summary>
    /// WebSocketServiceException
    /// </summary>
    public class WebSocketServiceException : Exception
    {
        /// <summary>
        /// The parameterless constructor leaves Type at default(WebSocketServiceExceptionType).
        /// </summary>
        private WebSocketServiceExceptionType _type;
        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketServiceException"/> class.
        /// </summary>
        public WebSocketServiceException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketServiceException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.
        ///  If the innerException parameter is not a null reference, the current exception is raised 
        /// in a catch block that handles the inner exception.
        /// </param>
        /// <param name="type">Type of exception.</param>
        public WebSocketServiceException(string message, Exception innerException, WebSocketServiceExceptionType type)
            : base(message, innerException)
        {
            // Reconnect in WebSocketService chooses its recovery path from this value, so every
            // thrower must pass the matching type.
            _type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketServiceException"/> class.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.</param>
        /// <param name="type">Type of Exception.</param>
        public WebSocketServiceException(string message, WebSocketServiceExceptionType type)
            : base(message)
        {
            _type = type;
        }

        /// <summary>
        /// Property type
        /// </summary>
        public WebSocketServiceExceptionType Type
        {
            get
            {
                return _type;
            }
        }
    }
}
