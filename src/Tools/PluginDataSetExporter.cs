/*
 * Walks a plugin dataset from its first record to the end, calling a row callback for each record
 * and reporting progress. A shared Cancelled flag stops the walk before the next row.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using System;
    using AppPlugin;

    internal class PluginDataSetExporter
    {
        public delegate void ExportRowDelegate(IPluginDataSet ds, params object[] param);

        private bool _cancelled;
        private readonly IProgressUpdateListener _updateListener;

        public PluginDataSetExporter(IProgressUpdateListener updateListener)
        {
            if (updateListener == null)
                throw new ArgumentNullException(nameof(updateListener));

            _updateListener = updateListener;
        }

        public bool Cancelled
        {
            get { return _cancelled; }
            set { _cancelled = value; }
        }

        /// <summary>
        /// An empty dataset calls nothing. Progress reports the zero-based index of the row just
        /// handled, so with 10 records the last report is 9 of 10. A null or empty message skips
        /// reporting. Cancelling leaves the flag set for later calls.
        /// </summary>
        public void ExportDs(IPluginDataSet ds, ExportRowDelegate exportRow, string message, params object[] param)
        {
            var progress = 0;
            if (ds.RecordCount > 0)
            {
                ds.First();
                while (!ds.Eof)
                {
                    if (_cancelled)
                        return;

                    ExporterHelper.DoEvents();
                    exportRow(ds, param);
                    if (!string.IsNullOrEmpty(message))
                    {
                        _updateListener.ProgressUpdated(ds.RecordCount, progress, message);
                    }
                    progress++;
                    ds.Next();
                }
            }
        }
    }
}
