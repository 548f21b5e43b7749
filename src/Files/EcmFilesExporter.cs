/*
 * Makes the files of a document into file objects below it: one object of the project-file type
 * a file name, holding that file of each exported version, oldest first, stored for the second
 * pass with the document's access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Files
{
    internal class EcmFilesExporter
    {
        private readonly ObjectsStorage _storage;
        private readonly AccessLevelExporter _accessLevelExporter;
        private readonly MType _projectFileType;

        public EcmFilesExporter(ObjectsStorage storage, AccessLevelExporter accessLevelExporter, MType projectFileType, ImportCache cache,
            ExportSettings settings)
        {
            _storage = storage;
            _accessLevelExporter = accessLevelExporter;
            _projectFileType = projectFileType;
        }

        public void ExportFiles(DObject document, IEnumerable<HistoryData> history)
        {
            foreach (var files in history.SelectMany(h => h.Files).GroupBy(f => f.Name))
            {
                var fileObj = new DObject
                {
                    Id = Guid.NewGuid(),
                    CreatorId = document.CreatorId,
                    Created = files.First().Created,
                    TypeId = _projectFileType.Id,
                    ParentId = document.Id
                };
                fileObj.Attributes.Add(MetadataExporter.TitleAttributeName, files.Key);
                fileObj.Files.AddRange(files);
                fileObj.Context.Add(document.Id);
                fileObj.Context.AddRange(document.Context);
                _accessLevelExporter.ExportAccessLevels(0, fileObj, document, document.CreatorId, false);
                document.Children.Add(new DChild { ObjectId = fileObj.Id, TypeId = fileObj.TypeId });
                _storage.StoreObject(fileObj);
            }
        }
    }
}
