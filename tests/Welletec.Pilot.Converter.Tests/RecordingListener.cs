/*
 * Test listener for errors and progress. Every error and every progress info string is appended to
 * a list for the tests to check, and HandleError answers true each time.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Converter;

namespace Welletec.Pilot.Converter.Tests
{
    /// <summary>
    /// Records what the exporters report: errors and progress.
    /// </summary>
    internal class RecordingListener : IExceptionListener, IProgressUpdateListener
    {
        public List<Exception> Errors { get; } = new List<Exception>();
        public List<string> Progress { get; } = new List<string>();

        public bool HandleError(Exception ex)
        {
            Errors.Add(ex);
            return true;
        }

        public void ProgressUpdated(int allOperations, int progress, string info)
        {
            // Only the info text is kept; the two counts are dropped.
            Progress.Add(info);
        }
    }
}
