// Stand-in for the OpenMcdf 2.x API that 010/Sweep/IO/FileMeta.cs was written for (NuGet serves only 3.3.0):
// only the members it calls, in the OpenMcdf namespace beside 3.3.0's types, each handed on to 3.3.0.
using System;
using System.IO;

namespace OpenMcdf
{
    public enum UpdateMode { ReadOnly, Update }

    public class CFItem
    {
        public string Name { get; protected set; }
    }

    public class CFStream : CFItem
    {
        readonly Storage _parent;

        internal CFStream(Storage parent, string name) { _parent = parent; Name = name; }

        public byte[] GetData()
        {
            using (CfbStream stream = _parent.OpenStream(Name))
            {
                var data = new byte[stream.Length];
                int read = 0, n;
                while (read < data.Length && (n = stream.Read(data, read, data.Length - read)) > 0)
                    read += n;
                return data;
            }
        }

        public void SetData(byte[] data)
        {
            using (CfbStream stream = _parent.OpenStream(Name))
            {
                stream.SetLength(data.Length);
                stream.Write(data, 0, data.Length);
            }
        }
    }

    public class CFStorage : CFItem
    {
        readonly Storage _storage;

        internal CFStorage(Storage storage) { _storage = storage; Name = storage.EntryInfo.Name; }

        public void VisitEntries(Action<CFItem> action, bool recursive)
        {
            foreach (EntryInfo entry in _storage.EnumerateEntries())
            {
                if (entry.Type == EntryType.Stream)
                {
                    action(new CFStream(_storage, entry.Name));
                    continue;
                }
                var storage = new CFStorage(_storage.OpenStorage(entry.Name));
                action(storage);
                if (recursive)
                    storage.VisitEntries(action, true);
            }
        }
    }

    /// <summary>Update mode keeps the changes until Commit, as 2.x did (a 3.x transacted root).</summary>
    public class CompoundFile : IDisposable
    {
        readonly RootStorage _root;

        /// <summary>
        /// sectorRecycle and eraseFreeSectors are ignored here. OpenMcdf 2.x uses them to reuse
        /// freed sectors and to overwrite freed sectors with zeros.
        /// </summary>
        public CompoundFile(string fileName, UpdateMode updateMode, bool sectorRecycle, bool eraseFreeSectors)
        {
            _root = updateMode == UpdateMode.Update
                ? OpenMcdf.RootStorage.Open(fileName, FileMode.Open, FileAccess.ReadWrite, StorageModeFlags.Transacted)
                : OpenMcdf.RootStorage.OpenRead(fileName);
            RootStorage = new CFStorage(_root);
        }

        public CFStorage RootStorage { get; }

        public bool HasSourceStream => _root.BaseStream != null;

        public void Commit() => _root.Commit();

        public void Dispose() => _root.Dispose();
    }
}
