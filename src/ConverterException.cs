/*
 * An error in the converted data that is reported without stopping the export.
 */
using System;

namespace Welletec.Pilot.Converter
{
    public class ConverterException : Exception
    {
        public ConverterException(string message) : base(message)
        {
        }

        public ConverterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ConverterException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
