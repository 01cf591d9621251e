/*
 * Runs batch copy, move, rename and delete jobs through the Windows shell file-operation API and
 * reports where each source path ended up. Constructors and Delete fill two parallel path lists of
 * sources and destinations, expanded to full paths where possible. A public entry point then sets
 * the operation type and silence flags and calls the private DoOperation. That method packs the
 * lists into null-separated strings, records expected collisions, optionally watches the
 * destination folder, calls the shell, and turns returned name mappings and watcher events into
 * OperationResult. Every public entry point catches exceptions into a message box and, in finally,
 * clears both path lists, so the lists must be loaded again before each further run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep.IO.Shell
{
    public class FileOperation
    {
        /// <summary>
        /// Slots for destinations seen by the watcher, sized to DestFiles.Count at the start of
        /// each run; null slots are free and UpdateDestination fills them in order. When no watcher
        /// is created this holds a copy of DestFiles instead, and FreeMemory sets it back to null
        /// so events arriving after the run are ignored.
        /// </summary>
        private string[] _destinationFiles;
        /// <summary>
        /// Source-to-final-path pairs built by GetResultPaths; DoOperation replaces it with a new
        /// list on each run, and OperationResult hands out a copy.
        /// </summary>
        private List<NameMapping> _operationResult;
        /// <summary>
        /// Parallel lists: entry i of _destFiles is the target of entry i of _sourceFiles, which is
        /// the pairing the shell uses when FOF_MULTIDESTFILES is set.
        /// </summary>
        private readonly List<string> _sourceFiles = new List<string>();
        private readonly List<string> _destFiles = new List<string>();

        #region Initialization and Constructors
        public FileOperation()
        {
            // The defaults are delete with undo, one destination per source, a request for the
            // shell's name-mapping handle, no prompt for creating folders, a warning before
            // permanent removal, and no moving of connected files.
            Operation = FileOperationType.FO_DELETE;
            OperationFlags = FileOperationFlags.FOF_MULTIDESTFILES
                             | FileOperationFlags.FOF_WANTMAPPINGHANDLE
                             | FileOperationFlags.FOF_ALLOWUNDO
                             | FileOperationFlags.FOF_NOCONFIRMMKDIR
                             | FileOperationFlags.FOF_WANTNUKEWARNING
                             | FileOperationFlags.FOF_NO_CONNECTED_ELEMENTS;

            ProgressTitle = string.Empty;
            _operationResult = new List<NameMapping>();
            RenamedMappings = null;
        }

        /// <summary>
        /// Each destination is targetDirectory combined with the name part that
        /// AssetPath.GetFileName returns for the matching source, giving exactly one destination
        /// per source in the same order.
        /// </summary>
        public FileOperation(string[] sourceFiles, string targetDirectory)
            : this()
        {
            SetSourceFiles(sourceFiles);
            var targetPaths = new List<string>(sourceFiles.Length);
            targetPaths.AddRange(sourceFiles.Select(file => Path.Combine(targetDirectory, AssetPath.GetFileName(file))));
            SetDestFiles(targetPaths);
        }

        public FileOperation(NameMapping[] files)
            : this()
        {
            // Mapping pairs are split into the two lists, keeping their order, so pair i stays
            // paired by index.
            SetSourceFiles(files.Select(file => file.OldPath).ToList());
            SetDestFiles(files.Select(file => file.NewPath).ToList());
        }

        public FileOperation(string[] sourceFiles, string[] targetFiles)
            : this()
        {
            SetSourceFiles(sourceFiles);
            SetDestFiles(targetFiles);

            // Lengths must match because the shell pairs sources and destinations by position; the
            // check runs only after both lists have been stored.
            if (sourceFiles.Length != targetFiles.Length)
            {
                throw new ArgumentOutOfRangeException("sourceFiles", targetFiles, "Number of target files must be equals to number of source files");
            }
        }
        #endregion

        #region Public Method

        /// <summary>File deletion operation, Called IFileOperation.DoOperation public method.</summary>
        /// <param name="paths">Source file</param>
        /// <param name="silentMode">Whether bullet window operation dialog</param>
        /// <returns>Returns true if the operation is successful</returns>
        public bool Delete(IEnumerable<string> paths, bool silentMode = false)
        {
            try
            {
                // Unlike Move and the DoOperation overloads, Delete loads its own sources;
                // FreeMemory in finally clears both lists whether the shell call succeeds, fails
                // or throws.
                SetSourceFiles(paths);
                Operation = FileOperationType.FO_DELETE;
                SilentMode = silentMode;
                // IsSucces keeps the last result for later reading; when an exception is caught it
                // keeps its previous value while this method returns false.
                IsSucces = DoOperation();
                return IsSucces;
            }
            catch (Exception ex)
            {
                DisplayExceptionMessage(ex);
                return false;
            }
            finally
            {
                FreeMemory();
            }
        }

        /// <summary> Mobile document Action, Called IFileOperation.DoOperation public method.</summary>
        /// <param name="silentMode">Whether bullet window operation dialog</param>
        /// <returns>Returns true if the operation is successful</returns>
        public bool Move(bool silentMode = false)
        {
            try
            {
                // Move uses the sources and destinations loaded by a constructor; after any
                // earlier public call on this instance they are empty, because FreeMemory cleared
                // them.
                Operation = FileOperationType.FO_MOVE;
                SilentMode = silentMode;
                IsSucces = DoOperation();
                return IsSucces;
            }
            catch (Exception ex)
            {
                DisplayExceptionMessage(ex);
                return false;
            }
            finally
            {
                FreeMemory();
            }
        }

        /// <summary>File handling operations come out, Called IFileOperation.DoOperation public method.</summary>
        /// <param name="operation">Operating Type</param>
        /// <param name="silentMode">Whether bullet window operation dialog</param>
        /// <returns>Returns true if the operation is successful</returns>
        public bool DoOperation(FileOperationType operation, bool silentMode)
        {
            try
            {
                Operation = operation;
                SilentMode = silentMode;
                IsSucces = DoOperation();
                return IsSucces;
            }
            catch (Exception ex)
            {
                DisplayExceptionMessage(ex);
                return false;
            }
            finally
            {
                FreeMemory();
            }
        }

        public bool DoOperationSilent(FileOperationType operation, bool showDialog = false)
        {
            try
            {
                Operation = operation;
                // FOF_SILENT hides the progress window but leaves FOF_NOCONFIRMATION as it was, so
                // SilentMode may still read false and DisplayExceptionMessage may still show
                // errors. The flag stays set for later calls on this instance.
                OperationFlags |= FileOperationFlags.FOF_SILENT;

                if (showDialog)
                {
                    // With showDialog the confirmation prompts are turned back on, and a live
                    // owner window is ensured; the foreground window is used when none is stored
                    // or the stored handle is no longer a window.
                    OperationFlags &= ~FileOperationFlags.FOF_NOCONFIRMATION;

                    if (OwnerWindow == IntPtr.Zero || !User32.IsWindow(OwnerWindow))
                    {
                        OwnerWindow = User32.GetForegroundWindow();
                    }
                }

                IsSucces = DoOperation();
                return IsSucces;
            }
            catch (Exception ex)
            {
                DisplayExceptionMessage(ex);
                return false;
            }
            finally
            {
                FreeMemory();
            }
        }

        /// <summary>Publication method file processing, the deletion operation.</summary>
        /// <param name="operation">Operating Type</param>
        /// <returns>Returns true if the operation is successful</returns>
        public bool DoOperation(FileOperationType operation)
        {
            try
            {
                // Silence is not touched here, so prompts and error boxes follow whatever flags
                // earlier calls left.
                Operation = operation;
                IsSucces = DoOperation();
                return IsSucces;
            }
            catch (Exception ex)
            {
                DisplayExceptionMessage(ex);
                return false;
            }
            finally
            {
                FreeMemory();
            }
        }
        #endregion

        #region Properties

        // Specify the title of the dialog displayed when performing a file operation is used only feature. When you do not have access without this flag window.
        public string ProgressTitle { get; private set; }
        /// <summary>
        /// Shared by all instances; DoOperation resets it to zero after every shell call, so a
        /// value set here applies only to the next operation.
        /// </summary>
        public static IntPtr OwnerWindow { get; set; }
        public bool IsSucces { get; private set; }
        public bool ShowDialog
        {
            // Reflects only FOF_SILENT; confirmation prompts are controlled separately by
            // FOF_NOCONFIRMATION.
            get { return !OperationFlags.HasFlag(FileOperationFlags.FOF_SILENT); }
            set
            {
                if (value) OperationFlags &= ~FileOperationFlags.FOF_SILENT;
                else OperationFlags |= FileOperationFlags.FOF_SILENT;
            }
        }
        /// <summary>
        /// Each read returns a new array, so callers cannot change the stored results.
        /// </summary>
        public NameMapping[] OperationResult { get { return _operationResult.ToArray(); } }
        // To change the name upon collision check
        public bool RenameOnCollision
        {
            // Besides the shell flag, this decides whether CreateSystemWatcher watches the
            // destination folder and whether GetNameMappings reads the shell's mappings.
            get { return OperationFlags.HasFlag(FileOperationFlags.FOF_RENAMEONCOLLISION); }
            set
            {
                if (value) OperationFlags |= FileOperationFlags.FOF_RENAMEONCOLLISION;
                else OperationFlags &= ~FileOperationFlags.FOF_RENAMEONCOLLISION;
            }
        }
        // Investigate at check of the undo function
        public bool AllowUndo
        {
            // On by default from the constructor.
            get { return OperationFlags.HasFlag(FileOperationFlags.FOF_ALLOWUNDO); }
            set
            {
                if (value) OperationFlags |= FileOperationFlags.FOF_ALLOWUNDO;
                else OperationFlags &= ~FileOperationFlags.FOF_ALLOWUNDO;
            }
        }

        private FileOperationType Operation { get; set; }
        public FileOperationFlags OperationFlags { get; set; }
        private List<NameMapping> RenamedMappings { get; set; }
        /// <summary>
        /// Reads true only when both flags are set; setting it changes both, so a silent run also
        /// skips confirmation prompts and the error message box.
        /// </summary>
        private bool SilentMode
        {
            get
            {
                return OperationFlags.HasFlag(FileOperationFlags.FOF_SILENT) &&
                       OperationFlags.HasFlag(FileOperationFlags.FOF_NOCONFIRMATION);
            }
            set
            {
                if (value)
                {
                    OperationFlags |= FileOperationFlags.FOF_SILENT;
                    OperationFlags |= FileOperationFlags.FOF_NOCONFIRMATION;
                }
                else
                {
                    OperationFlags &= ~FileOperationFlags.FOF_SILENT;
                    OperationFlags &= ~FileOperationFlags.FOF_NOCONFIRMATION;
                }
            }
        }
        /// <summary>
        /// Read-only views over the live lists, so they reflect later SetSourceFiles or
        /// SetDestFiles calls and the clears done by FreeMemory.
        /// </summary>
        private ReadOnlyCollection<string> SourceFiles { get { return _sourceFiles.AsReadOnly(); } }
        private ReadOnlyCollection<string> DestFiles { get { return _destFiles.AsReadOnly(); } }
        #endregion

        #region Private Method
        private void FreeMemory()
        {
            // Nulling this makes UpdateDestination ignore watcher events that arrive after the run
            // has ended.
            _destinationFiles = null;
            if (_destFiles != null)
                _destFiles.Clear();
            if (_sourceFiles != null)
                _sourceFiles.Clear();
        }

        // Implementation of shell functions file operations do.
        private bool DoOperation()
        {
            // The request is built, collisions are recorded and the watcher is started before the
            // shell call; afterwards the results are read, and the method returns false when the
            // shell reports a nonzero code.
            var shFileOpStruct = new ShellApi.SHFILEOPSTRUCT();

            // An owner window is attached only when FOF_SILENT is set; a zero or dead stored
            // handle is replaced by the current foreground window.
            if (!ShowDialog)
            {
                if (OwnerWindow == IntPtr.Zero || !User32.IsWindow(OwnerWindow))
                {
                    OwnerWindow = User32.GetForegroundWindow();
                }

                shFileOpStruct.hwnd = OwnerWindow;
            }

            // FO_RENAME can not specify the operation
            shFileOpStruct.wFunc = (uint)(Operation == FileOperationType.FO_RENAME ? FileOperationType.FO_MOVE : Operation);

            // Destinations are built with isDestString true, which can rewrite a destination equal
            // to its source into a " - Copy" name and store it back into DestFiles;
            // GetCollisionFiles, CreateSystemWatcher and GetResultPaths all run later and see the
            // rewritten names.
            string sourceFilesMultiString = StringArrayToMultiString(SourceFiles);
            string destFilesMultiString = StringArrayToMultiString(DestFiles, true);

            // These buffers are unmanaged and are released in the finally block below.
            shFileOpStruct.pFrom = Marshal.StringToHGlobalUni(sourceFilesMultiString);
            shFileOpStruct.pTo = Marshal.StringToHGlobalUni(destFilesMultiString);

            // The flag set is narrowed to 16 bits, the width of the structure's flags field.
            shFileOpStruct.fFlags = (ushort)OperationFlags;

            shFileOpStruct.lpszProgressTitle = ProgressTitle;

            shFileOpStruct.fAnyOperationsAborted = 0;

            // Per-run results are reset here so mappings from an earlier run on this instance do
            // not carry over.
            _operationResult = new List<NameMapping>();
            RenamedMappings = null;

            // Set the destinations to the actual number of destinations
            _destinationFiles = new string[DestFiles.Count];

            // Confirmation of encounter renaming destination file
            List<NameMapping> collisionFiles = GetCollisionFiles();

            // Set event to supervise the automatic generation of files
            FileSystemWatcher systemWatcher = CreateSystemWatcher();

            // Shell The file operation API do.
            int operationResult = ShellApi.ShellFileOperation(ref shFileOpStruct);

            // The watcher is still enabled during this pause and the notification, so events
            // raised in this window can still fill _destinationFiles.
            Thread.Sleep(100);
            // Shell API immediately update in Windows
            ShellApi.SHChangeNotify(0x7fffffff, 3, IntPtr.Zero, IntPtr.Zero);

            // Zero from the shell means success; any other code is traced as its exception form,
            // the watcher is stopped and false is returned without reading mappings.
            var isSucceeded = operationResult == 0;
            OwnerWindow = IntPtr.Zero;
            try
            {
                if (isSucceeded == false)
                {
                    Trace.WriteLine(ShellApi.SHErrorToException(operationResult));
                    if (systemWatcher != null) systemWatcher.EnableRaisingEvents = false;
                    return false;
                }

                // Preparing the file name mapping information
                GetNameMappings(shFileOpStruct);

                // Generate a list of successful copy / move / rename destination (original ：name mapping information，Encounter conflict ：Confirmation，Copy / move normal ：Destination))
                GetResultPaths(collisionFiles);
                // Copy and move also require at least one destination slot; because
                // _destinationFiles is sized to DestFiles.Count, an empty destination list yields
                // false even when the shell succeeded.
                return Operation.Equals(FileOperationType.FO_COPY) || Operation.Equals(FileOperationType.FO_MOVE)
                    ? isSucceeded && _destinationFiles.Length > 0
                    : isSucceeded;
            }
            catch (Exception)
            {
                if (systemWatcher != null) systemWatcher.EnableRaisingEvents = false;
                throw;
            }
            finally
            {
                // Delete never creates a watcher, so this only stops the watcher of the other
                // operations; the path buffers are freed on every exit from the try block,
                // including the early false return and rethrown exceptions.
                if (!Operation.Equals(FileOperationType.FO_DELETE) && systemWatcher != null)
                    systemWatcher.EnableRaisingEvents = false;
                collisionFiles.Clear();
                Marshal.FreeHGlobal(shFileOpStruct.pFrom);
                Marshal.FreeHGlobal(shFileOpStruct.pTo);
            }
        }

        /// <summary>
        /// Returns one mapping per destination for copy, move and rename, and an empty list for
        /// delete. A destination counts as a collision when it repeats later in the list, or
        /// already exists as a file in its folder and no earlier entry has it. Collisions carry the
        /// source's length, or -1 for a folder, for matching against the shell's renamed mappings
        /// later.
        /// </summary>
        private List<NameMapping> GetCollisionFiles()
        {
            var retList = new List<NameMapping>(DestFiles.Count);

            if (Operation != FileOperationType.FO_DELETE)
            {
                List<string> destFiles = DestFiles.ToList();
                List<string> sourceFiles = SourceFiles.ToList();

                if (Operation == FileOperationType.FO_RENAME)
                {
                    // Rename pairs whose source and destination are the same path are dropped,
                    // walking backwards so RemoveAt does not shift unvisited indexes; if none
                    // remain, SilentMode is switched on for the rest of the run and an empty list
                    // is returned.
                    for (int i = sourceFiles.Count - 1; i >= 0; i--)
                    {
                        if (!AssetPath.IsPathEquals(sourceFiles[i], destFiles[i])) continue;
                        sourceFiles.RemoveAt(i);
                        destFiles.RemoveAt(i);
                    }
                    if (destFiles.Count < 1)
                    {
                        SilentMode = true;
                        return retList;
                    }
                }

                // Only the top-level files of each distinct destination folder are listed, with
                // folders compared case-insensitively; folders that already exist at a destination
                // are not in existFiles.
                var uniqueDir = destFiles.Select(file => AssetPath.GetDirectoryName(file)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                var existFiles = new List<string>();

                foreach (string dir in uniqueDir)
                {
                    if (Directory.Exists(dir))
                    {
                        existFiles.AddRange(Directory.GetFiles(dir, "*", SearchOption.TopDirectoryOnly));
                    }
                }
                uniqueDir.Clear();

                {
                    // The inner loop stops at the first later equal path, so duplicationCount is
                    // only 1 or 2; for destinations [a, b, a] it is 2 at index 0 and 1 at both
                    // other indexes.
                    for (int i = 0; i < destFiles.Count; i++)
                    {
                        var duplicationCount = 0;

                        for (int j = i; j < destFiles.Count; j++)
                        {
                            if (j == i)
                            {
                                duplicationCount = 1;
                                continue;
                            }

                            if (AssetPath.IsPathEquals(destFiles[i], destFiles[j]))
                            {
                                duplicationCount++;
                                break;
                            }
                        }

                        // Each iteration adds an entry to retList, so an existing file is marked
                        // only at its first position; for [a, b, a] with file a on disk, index 0
                        // is a collision as a repeat, and index 2 is not, because a is already in
                        // retList.
                        if (duplicationCount > 1 || (!retList.Any(name => AssetPath.IsPathEquals(destFiles[i], name.NewPath)) &&
                            existFiles.Any(file => AssetPath.IsPathEquals(destFiles[i], file))))
                        {
                            // OldFileLength is -1 for a folder source and the source file's byte
                            // length otherwise; non-collision entries keep whatever NameMapping
                            // sets by default.
                            var mapping = new NameMapping(sourceFiles[i], destFiles[i])
                            {
                                OldFileLength = Directory.Exists(sourceFiles[i]) ? -1 : new FileInfo(sourceFiles[i]).Length
                            };
                            retList.Add(mapping);
                        }
                        else
                        {
                            var mapping = new NameMapping(sourceFiles[i], destFiles[i]);
                            retList.Add(mapping);
                        }
                    }
                }

                existFiles.Clear();
            }
            return retList;
        }

        // Create a file listener
        private FileSystemWatcher CreateSystemWatcher()
        {
            // Returns null for delete and for empty destinations. Only the folder of the first
            // destination is watched, and only for a rename or when collisions are renamed;
            // otherwise _destinationFiles is filled straight from DestFiles, so GetResultPaths
            // accepts every planned destination.
            if (DestFiles == null || DestFiles.Count == 0)
            {
                return null;
            }

            FileSystemWatcher systemWatcher = null;
            if (Operation.Equals(FileOperationType.FO_DELETE))
            {
                return null;
            }

            string dirPath = Path.GetDirectoryName(DestFiles[0]);
            if ((RenameOnCollision || Operation == FileOperationType.FO_RENAME) && dirPath != null && Directory.Exists(dirPath))
            {
                systemWatcher = new FileSystemWatcher { Path = dirPath };
                // Created and Changed share one handler; Renamed is subscribed only for rename, so
                // only rename records new names from renames.
                systemWatcher.Changed += systemWatcher_Changed;
                systemWatcher.Created += systemWatcher_Changed;
                if (Operation.Equals(FileOperationType.FO_RENAME))
                    systemWatcher.Renamed += systemWatcher_Renamed;
                systemWatcher.EnableRaisingEvents = true;
            }
            else _destinationFiles = DestFiles.ToArray();

            return systemWatcher;
        }

        /// <summary>The acquisition of file name mapping information by conflict handling and move (rename).</summary>
        /// <param name="fileOpStruct">Shell function to process the file structure of the acquired memory pointers</param>
        private void GetNameMappings(ShellApi.SHFILEOPSTRUCT fileOpStruct)
        {
            // if FO_RENAME was specified or the FOF_RENAMEONCOLLISION flag was used
            if (fileOpStruct.hNameMappings == IntPtr.Zero) return;
            // Mappings are read only for rename or rename-on-collision, because those are the
            // cases where the shell may place items under names other than the requested ones.
            if (!Operation.Equals(FileOperationType.FO_RENAME)
                && !RenameOnCollision) return;

            // The handle points to a count and the address of the first of a contiguous run of
            // SHNAMEMAPPINGSTRUCT entries, walked by adding the marshalled struct size for each
            // entry.
            var mappingInfo =
                (ShellApi.SHNAMEMAPPINGINDEXSTRUCT)
                    Marshal.PtrToStructure(fileOpStruct.hNameMappings, typeof(ShellApi.SHNAMEMAPPINGINDEXSTRUCT));
            RenamedMappings = new List<NameMapping>((int)mappingInfo.Counter);
            IntPtr mappingPtr = mappingInfo.FirstMappingStruct;
            int mappingSize = Marshal.SizeOf(typeof(ShellApi.SHNAMEMAPPINGSTRUCT));
            try
            {
                for (var i = 0; i < mappingInfo.Counter; i++)
                {
                    var mapping =
                        (ShellApi.SHNAMEMAPPINGSTRUCT)
                            Marshal.PtrToStructure(mappingPtr, typeof(ShellApi.SHNAMEMAPPINGSTRUCT));
                    // OldFileLength is taken from the new path, -1 for a folder, which is the same
                    // kind of value GetCollisionFiles stores from the source, so GetResultPaths
                    // can compare the two.
                    var nameMapping = new NameMapping(mapping.pszOldPath, mapping.pszNewPath)
                    {
                        OldFileLength = Directory.Exists(mapping.pszNewPath) ? -1 : new FileInfo(mapping.pszNewPath).Length
                    };
                    RenamedMappings.Add(nameMapping);
                    // The pointer is advanced only between entries, so it never moves past the
                    // last one.
                    if (i < mappingInfo.Counter - 1)
                        mappingPtr = mappingPtr + mappingSize;
                }
            }
            finally
            {
                // The shell's mapping memory is released even when reading a struct or a file
                // length throws.
                ShellApi.SHFreeNameMappings(fileOpStruct.hNameMappings);
            }
        }
        
        private void GetResultPaths(List<NameMapping> collisionFiles)
        {
            // Results follow destination order. A renamed mapping whose old path equals the
            // destination wins and is removed so it matches only once. Otherwise the planned
            // destination is accepted if the watcher recorded it or it exists on disk, and
            // anything else throws.
            if (Operation == FileOperationType.FO_DELETE) return;

            for (int i = 0; i < DestFiles.Count; i++)
            {
                if (RenamedMappings != null)
                {
                    NameMapping mapping = null;
                    foreach (NameMapping m in RenamedMappings)
                    {
                        if (!AssetPath.IsPathEquals(m.OldPath, DestFiles[i])) continue;
                        // When the collision entry has a known length of 0 or more, the mapping
                        // must have the same length; two files of 10 and 20 bytes both sent to
                        // x.txt are each paired with the renamed result of their own size.
                        if (collisionFiles[i].OldFileLength != m.OldFileLength && collisionFiles[i].OldFileLength > -1) continue;

                        mapping = m;
                        break;
                    }
                    if (mapping != null)
                    {
                        _operationResult.Add(new NameMapping(SourceFiles[i], mapping.NewPath));
                        RenamedMappings.Remove(mapping);
                        continue;
                    }
                }

                // Matching against watcher results is case-insensitive; ExistPath is the fallback
                // for destinations the watcher did not see or was not watching.
                if (_destinationFiles.Contains(DestFiles[i], StringComparer.OrdinalIgnoreCase))
                {
                    _operationResult.Add(new NameMapping(SourceFiles[i], DestFiles[i]));
                }
                else if (ExistPath(DestFiles[i]))
                {
                    _operationResult.Add(new NameMapping(SourceFiles[i], DestFiles[i]));
                }
                else
                {
                    // This aborts the whole result; DoOperation rethrows it and the public entry
                    // point shows it and returns false.
                    throw new NullReferenceException("Unknown target Directory or File");
                }
            }
        }

        private static bool ExistPath(string path)
        {
            // Null or empty paths count as missing; folders are checked before files.
            if (string.IsNullOrEmpty(path)) return false;
            if (Directory.Exists(path)) return true;
            return FileEx.Exists(path);
        }

        private string StringArrayToMultiString(IList<string> stringArray, bool isDestString = false)
        {
            // Produces the shell's list format: each path followed by a null character plus one
            // final null, so [a, b] gives a, null, b, null, null. A null list gives an empty
            // string with no terminators.
            if (stringArray == null) return string.Empty;
            string retString = string.Empty;

            if (isDestString)
            {
                // For destinations, a path equal to its own source under ordinal comparison is
                // renamed inside its folder to the base name plus " - Copy" plus the extension for
                // a file, or the name plus " - Copy" for a folder. The rewritten list replaces the
                // stored destinations. Indexing SourceFiles by position needs at least as many
                // sources as destinations.
                var list = DestFiles.ToArray();
                for (int i = 0; i < stringArray.Count; i++)
                {
                    string path = stringArray[i];
                    if (SourceFiles[i] == path && FileEx.Exists(path))
                    {
                        path = AssetPath.Combine(AssetPath.GetDirectoryName(path),
                            AssetPath.GetFileNameWithoutExtension(path) + " - Copy" + Path.GetExtension(path));

                    }
                    else if (SourceFiles[i] == path && Directory.Exists(path))
                    {
                        path = AssetPath.Combine(AssetPath.GetDirectoryName(path), AssetPath.GetFileName(path) + " - Copy");
                    }

                    retString += path + '\0';
                    list[i] = path;
                }

                SetDestFiles(list);
            }
            else
            {
                foreach (string path in stringArray)
                {
                    retString += path + '\0';
                }
            }

            // The extra null ends the list, after the one that ends the last path.
            retString += '\0';
            return retString;
        }

        private void SetSourceFiles(IEnumerable<string> values)
        {
            UpdateFileList(values, _sourceFiles);
        }

        private void SetDestFiles(IEnumerable<string> values)
        {
            UpdateFileList(values, _destFiles);
        }

        private void UpdateFileList(IEnumerable<string> values, List<string> target)
        {
            // The target's old contents are replaced. Each path is expanded to a full path, and a
            // path GetFullPath rejects is kept as given, so one bad entry does not fail the whole
            // list.
            target.Clear();

            foreach (var value in values)
            {
                string filePath;
                try
                {
                    filePath = Path.GetFullPath(value);
                }
                catch
                {
                    filePath = value;
                }
                target.Add(filePath);
            }
        }

        private void DisplayExceptionMessage(Exception ex)
        {
            // Nothing is shown while SilentMode holds. An operation outside the four known types
            // throws from inside the calling catch handler, so that exception escapes the public
            // method.
            if (SilentMode) return;

            string caption;
            switch (Operation)
            {
                case FileOperationType.FO_MOVE:
                    caption = "Move file(s)";
                    break;
                case FileOperationType.FO_COPY:
                    caption = "Copy file(s)";
                    break;
                case FileOperationType.FO_DELETE:
                    caption = "Delete file(s)";
                    break;
                case FileOperationType.FO_RENAME:
                    caption = "Rename file(s)";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            MessageBox.Show(ex.Message, caption);
        }
        #endregion

        // Event that returns the moved destination
        private void UpdateDestination(string newPath)
        {
            if (_destinationFiles == null) return;     // If it is not monitoring obj is return
            if (_destinationFiles.Contains(newPath, StringComparer.OrdinalIgnoreCase)) return;

            // Files are always recorded; a folder is recorded only when its path ends with the
            // name of one of the sources, which filters out unrelated folder events in the watched
            // directory.
            if ((File.GetAttributes(newPath) & FileAttributes.Directory) == FileAttributes.Directory &&
                !SourceFiles.Any(p => newPath.EndsWith(AssetPath.GetFileName(p))))
                return;

            // Each new path takes the first free slot; once all DestFiles.Count slots are filled,
            // further events are dropped.
            int freeSlot = Array.IndexOf(_destinationFiles, null);
            if (freeSlot > -1) _destinationFiles[freeSlot] = newPath;
        }

        private void systemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Only the new name of a renamed item is recorded.
            UpdateDestination(e.FullPath);
        }

        private void systemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Serves both Created and Changed events, which are recorded the same way.
            UpdateDestination(e.FullPath);
        }
    }
}
