/*
 * Exception types for the messaging layer: MessagingAPIException carries an optional message and
 * inner cause, while InvalidPictureFormat derives from SystemException and always takes both a
 * message and an inner exception.
 */
using System;

namespace Shared.ExtMAPI
{
    public class MessagingAPIException : Exception
    {
        public MessagingAPIException()
        {
        }

        public MessagingAPIException(string message) : base(message)
        {
        }

        public MessagingAPIException(string message, Exception inner) : base(message, inner)
        {
        }

        public static void ThrowIfCondition(string message, bool fcondition = true)
        {
        }
    }

    public class InvalidPictureFormat : SystemException
    {
        public InvalidPictureFormat(string msg, Exception ex) : base(msg, ex)
        {
        }
    }
}
