/*
 * Caches document objects on disk while versions are imported. Each object is serialized with
 * protobuf and written through BinaryRage into a unique folder under the user's application data,
 * keyed by its version id. Every stored id is added to a set shared with the caller, and Dispose
 * removes the whole folder.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Converter.Cache
{
	using System.Collections.Generic;
	using BinaryRage;
	using DataClasses;
	using ProtoBuf;
	using Common;

    internal class ObjectsStorage : IDisposable
	{
		//первая версия с id -2
        int _tempVersionId = -1;
		readonly HashSet<int> _importedVersions;
	    private readonly IExceptionListener _exceptionListener;
	    private readonly string _folder;

	    public ObjectsStorage(HashSet<int> importedVersions, IExceptionListener exceptionListener)
		{
			_importedVersions = importedVersions;
	        _exceptionListener = exceptionListener;
	        _folder =  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Welletec\" + Guid.NewGuid());
		}

		/// <summary>
		/// Decrements before storing, so successive ids go down by one, stay negative and never
		/// clash with positive version ids. The id is recorded in the set even when the write
		/// failed and was only reported.
		/// </summary>
		public int StoreObject(DObject newObject)
		{
			_tempVersionId--;
			StoreObject(_tempVersionId, newObject);
			_importedVersions.Add(_tempVersionId);

			return _tempVersionId;
		}

		public void StoreObject(int versionId, DObject newObject)
		{
		    try
		    {
		        using (var ms = new MemoryStream())
		        {
		            Serializer.Serialize(ms, newObject);
		            ms.Position = 0;

		            // Keys use format D4, so 5 becomes 0005 and -2 becomes -0002. Ids with more
		            // digits are written in full.
		            DB.Insert(versionId.ToString("D4"), ms.ToArray(), _folder);
		            _importedVersions.Add(versionId);
		        }
		    }
		    catch (Exception e)
		    {
		        _exceptionListener.HandleError(new ConverterException(@"Из-за внутренней ошибки StoreObject не смог записать объект в локальное хранилище конвертера. Объект не будет сконвертирован. Version id =" + versionId + e));
		    }
		}

		public HashSet<int> ImportedVersion
		{
			get { return _importedVersions; }
		}

		public DObject RestoreObject(int versionId)
		{
            try
            {
                using (var ms = new MemoryStream(DB.Get<byte[]>(versionId.ToString("D4"), _folder)))
                {
                    return Serializer.Deserialize<DObject>(ms);
                }
            }
            catch (IOException)
            {
                return null;
            }
		    catch (Exception e)
		    {
                _exceptionListener.HandleError(new ConverterException(@"Из-за внутренней ошибки RestoreObject не смог получить объект. Объект не будет сконвертирован. Version id =" + versionId + e));
                return null;
            }
        }

        public void Dispose()
        {
            if(Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }
	}
}
