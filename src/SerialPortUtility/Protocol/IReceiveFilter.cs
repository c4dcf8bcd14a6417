/*
 * Base for filters turning received chunks into lists of complete messages.
 */
using System.Collections.Generic;

namespace PritaLia.SerialPortUtility.Protocol
{
    public abstract class IReceiveFilter<T>
    {
        public abstract List<T> Analysis(T data);
    }
}
