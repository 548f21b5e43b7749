/*
 * Receives the errors met during an export. A ConverterException is reported and the export goes
 * on; MainViewModel cancels the export on any other exception. Callers ignore the result.
 */
using System;

namespace Welletec.Pilot.Converter
{
    public interface IExceptionListener
    {
        bool HandleError(Exception ex);
    }
}
