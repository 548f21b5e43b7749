/*
 * Holds one document version's id, creation time, creator and reason, plus a file list that starts
 * empty and is filled after construction, because only the list itself is mutable.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tools
{
    using System;
    using System.Collections.Generic;

    internal class HistoryData
    {
        public int VersionId { get; private set; }
        public DateTime Created { get; private set; }
        public string Creator { get; private set; }
        public string Reason { get; private set; }
        public List<DFile> Files { get; private set; }

        public HistoryData(int versionId, DateTime created, string creator, string reason)
        {
            VersionId = versionId;
            Created = created;
            Creator = creator;
            Reason = reason;
            Files = new List<DFile>();
        }
    }
}
