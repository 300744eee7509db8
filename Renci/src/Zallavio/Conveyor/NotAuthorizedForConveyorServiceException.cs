/*
 * Defines two exception types, each of which only passes the standard message and inner-exception
 * constructors through to Exception and adds no state of its own.
 */
using System;
using System.Net.Sockets;

namespace Zallavio.Conveyor
{
   /// <summary>
   /// Derives directly from Exception, not from ConveyorServiceException, so a handler that catches
   /// ConveyorServiceException does not catch this type.
   /// </summary>
   public class NotAuthorizedForConveyorServiceException : Exception
    {
        public NotAuthorizedForConveyorServiceException() : base() { }
        public NotAuthorizedForConveyorServiceException(string message) : base(message) { }
        public NotAuthorizedForConveyorServiceException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ConveyorServiceException : Exception
    {
        public ConveyorServiceException() : base() { }
        public ConveyorServiceException(string message) : base(message) { }
        public ConveyorServiceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
