/*
 * The library's exception type, built from a message alone; printer callbacks receive it.
 */
using System;

namespace com.dorbeza.meposconnect
{
    public class MePOSException : Exception
    {
        public MePOSException(string message) : base(message)
        {
        }
    }
}
