/*
 * Holds a per-file comment that is read lazily and saved on request. FileMeta itself only raises
 * the static GetMeta and SaveMeta events. ModelMeta instead reads and writes the Comments property
 * of the summary information stream inside a .max compound file, using OpenMcdf for the container
 * and NPOI's HPSF for the property set. Reading happens on the first Comment get; Update replaces
 * the cached value, and Save pushes it out.
 */
using System;
using System.IO;
using NPOI.HPSF;
using OpenMcdf;

namespace Prinotix.Sweep.IO
{
    public class FileMeta
    {
        /// <summary>
        /// Both events are static, so every handler sees every instance and must use the sender to
        /// tell which file is meant.
        /// </summary>
        public static event EventHandler SaveMeta;
        public static event EventHandler GetMeta;

        protected string _comment;

        public FileMeta(string file)
        {
            FileName = file;
        }

        public string FileName { get; }

        public virtual string Comment
        {
            get
            {
                // While _comment is null, each get triggers another read. Once a read or Update
                // has set it, even to an empty string, the cached value is used.
                if (_comment == null)
                    ReadMeta();

                // The stored text is trimmed on the way out, so a value read back may differ from
                // the one stored.
                return _comment == null ? string.Empty : _comment.Trim();
            }
            protected set { _comment = value; }
        }

        protected virtual void ReadMeta()
        {
            if (GetMeta != null)
                GetMeta.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns whether any SaveMeta handler was attached when the event was raised.
        /// </summary>
        protected bool OnSaveMeta()
        {
            if (SaveMeta != null)
            {
                SaveMeta.Invoke(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public virtual void Update(string newValue)
        {
            // Null becomes an empty string so the getter does not read the file again afterwards.
            if (newValue == null)
                newValue = string.Empty;
            Comment = newValue;
        }

        public virtual bool Save()
        {
            return OnSaveMeta();
        }
    }

    public sealed class ModelMeta : FileMeta
    {
        public ModelMeta(string file) : base(file)
        {
        }

        /// <summary>
        /// Reading Comment here may first load it from the file if it was never read or updated.
        /// The file is written, SaveMeta is raised, and true comes back even if the write failed or
        /// nothing changed.
        /// </summary>
        public override bool Save()
        {
            Update(FileName, Comment);
            OnSaveMeta();
            return true;
        }

        public static bool IsSupportFormat(string file)
        {
            if (string.IsNullOrEmpty(file))
                return false;

            return file.EndsWith(".max", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Leaves Comment untouched when the file cannot be opened or has no summary stream, so the
        /// next get tries again. A stream that cannot be parsed sets it to empty.
        /// </summary>
        protected override void ReadMeta()
        {
            using (CompoundFile compoundFile = GetCompoundFile(FileName))
            {
                if (compoundFile == null) return;

                CFStream summaryStream = GetSummaryInformationStream(compoundFile.RootStorage);
                if (summaryStream == null) return;

                try
                {
                    byte[] data = summaryStream.GetData();

                    if (data != null && data.Length > 0 && PropertySet.IsPropertySetStream(data, 0, data.Length))
                    {
                        var summaryInformation = new SummaryInformation(new PropertySet(data));

                        Comment = summaryInformation.Comments ?? string.Empty;
                    }
                }
                catch
                {
                    Comment = string.Empty;
                }
            }
        }

        /// <summary>
        /// The file's last write time is captured after the file opens and set back once the
        /// compound file is disposed, so writing the comment leaves the timestamp as it was.
        /// </summary>
        void Update(string filePath, string comment)
        {
            DateTime dateLastModified = new DateTime();
            using (CompoundFile compoundFile = GetCompoundFile(filePath, UpdateMode.Update))
            {
                // These early returns leave dateLastModified at its default, which skips the
                // timestamp restore.
                if (compoundFile == null) return;

                CFStream summaryStream = GetSummaryInformationStream(compoundFile.RootStorage);
                if (summaryStream == null) return;

                var fileInfo = new FileInfo(filePath);
                dateLastModified = fileInfo.LastWriteTime;

                try
                {
                    byte[] data = summaryStream.GetData();

                    if (data != null && data.Length > 0 && PropertySet.IsPropertySetStream(data, 0, data.Length))
                    {
                        var summaryInformation = new SummaryInformation(new PropertySet(data));

                        // An unchanged comment returns here, inside the using block, so nothing is
                        // committed and the timestamp is not touched.
                        if(comment == summaryInformation.Comments)
                            return;

                        summaryInformation.Comments = comment;

                        // The property set is serialised to a fresh stream and copied into the
                        // existing stream before Commit writes it into the file.
                        Stream stream = summaryInformation.ToInputStream();
                       
                        summaryStream.SetData(ReadAllBytes(stream));

                        compoundFile.Commit();
                    }
                }
                catch
                {
                }
            }

            // The default DateTime marks that the file was never opened with a summary stream.
            if (dateLastModified != new DateTime())
                File.SetLastWriteTime(filePath, dateLastModified);
        }

        /// <summary>
        /// Visits only the direct children of the given storage. If several share the summary
        /// stream name, the last one visited is returned.
        /// </summary>
        static CFStream GetSummaryInformationStream(CFStorage storage)
        {
            CFStream summaryStream = null;
            storage.VisitEntries(cfStream =>
            {
                if (cfStream.Name != NPOI.HPSF.SummaryInformation.DEFAULT_STREAM_NAME)
                    return;

                summaryStream = (CFStream)cfStream;

            }, false);

            return summaryStream;
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be opened or has no source stream,
        /// so callers need only a null check. After an OverflowException it forces a garbage
        /// collection and waits 50 ms before returning null.
        /// </summary>
        static CompoundFile GetCompoundFile(string filePath, UpdateMode mode = UpdateMode.ReadOnly)
        {
            try
            {
                var compoundFile = new CompoundFile(filePath, mode, false, false);
                if (compoundFile.HasSourceStream)
                    return compoundFile;

            }
            catch (OverflowException)
            {
                GC.Collect();
                System.Threading.Thread.Sleep(50);
            }
            catch (Exception)
            {
            }

            return null;
        }

        static byte[] ReadAllBytes(Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0.
            byte[] buffer = new byte[0x4000];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
