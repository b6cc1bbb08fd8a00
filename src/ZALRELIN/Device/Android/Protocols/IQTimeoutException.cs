/*
 * Supplies an async result that is already finished and reports success, plus the two exceptions
 * that IQResponseEventArgs.Exception builds for timeouts and error replies.
 */
using System;

namespace ZALRELIN.Device.Android.Protocols
{
    public class DummyIQAsyncTask : DummyAsyncTask, IIQAsyncResult
    {
        IQResponseEventArgs m_Response;

        public DummyIQAsyncTask(bool result, AsyncCallback callback, object state)
            : base(result, callback, state)
        {
        }

        /// <summary>
        /// Created on first read as a success carrying AsyncState, then reused, so repeated reads
        /// return the same object.
        /// </summary>
        public IQResponseEventArgs Response
        {
            get
            {
                if (m_Response == null)
                {
                    m_Response = new IQResponseEventArgs(ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response, AsyncState);
                }
                return m_Response;
            }
        }
    }

    public class IQTimeoutException : Exception
    {
        public IQTimeoutException() { }
    }

    public class ResponseErrorException : Exception
    {
        int m_ErrorCode;

        /// <summary>
        /// The error text becomes the exception message, and the code is kept alongside it.
        /// </summary>
        public ResponseErrorException(int errorCode, string errorText)
            : base(errorText)
        {
            this.m_ErrorCode = errorCode;
        }

        public int ErrorCode
        {
            get { return this.m_ErrorCode; }
        }
    }
}
