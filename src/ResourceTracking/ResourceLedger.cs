/*
 * Keeps per-item running totals of amounts collected, used and put into builds for one world and
 * player, and stores them as a tab-separated file. ResourceLedger holds the counts and converts
 * them to and from lines; ResourceLedgerFileStorage writes those lines to a temporary file that
 * then takes the target's name; ResourceLedgerSession binds a ledger to the current world and
 * player's file, tracks unsaved changes and saves before switching. Counts are recorded only after
 * TrySwitch has chosen a file. ResourceRemovalGate hands out one lease at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenvoBex.ResourceTracking {
    internal sealed class ResourceTrackerTotals {
        public long Collected;
        public long Used;
        public long InBuilds;
    }

    internal sealed class ResourceLedger {
        /// <summary>
        /// Keys compare case-insensitively, so "Wood" and "wood" share one row.
        /// </summary>
        private readonly Dictionary<string,ResourceTrackerTotals> _totals=new Dictionary<string,ResourceTrackerTotals>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<KeyValuePair<string,ResourceTrackerTotals>> Entries=>_totals;
        public void Clear()=>_totals.Clear();

        /// <summary>
        /// Amount may be negative; zero, a blank name or an undefined kind return false. Every
        /// "(Clone)" is stripped, so "Wood(Clone)" and "Wood" add up together.
        /// </summary>
        public bool Add(string prefabName,int amount,ResourceTrackerEventKind kind) {
            if(string.IsNullOrWhiteSpace(prefabName)||amount==0||!Enum.IsDefined(typeof(ResourceTrackerEventKind),kind))return false;
            var key=prefabName.Replace("(Clone)","");
            // A name made only of "(Clone)" is blank here and rejected before the dictionary is
            // touched.
            if(string.IsNullOrWhiteSpace(key))return false;
            ResourceTrackerTotals totals;
            if(!_totals.TryGetValue(key,out totals))_totals[key]=totals=new ResourceTrackerTotals();
            switch(kind) {
                case ResourceTrackerEventKind.Collected: totals.Collected=AddClamped(totals.Collected,amount);break;
                case ResourceTrackerEventKind.Used: totals.Used=AddClamped(totals.Used,amount);break;
                case ResourceTrackerEventKind.InBuilds: totals.InBuilds=AddClamped(totals.InBuilds,amount);break;
            }
            return true;
        }

        /// <summary>
        /// Positive amounts stop at long.MaxValue instead of wrapping; negative ones floor at zero,
        /// so 3 plus -5 stores 0.
        /// </summary>
        private static long AddClamped(long current,int amount) {
            if(amount>0&&current>long.MaxValue-amount)return long.MaxValue;
            return Math.Max(0L,current+amount);
        }

        /// <summary>
        /// World 12 and player 34 give world_12_player_34.tsv.
        /// </summary>
        public static string FileName(long worldId,long playerId)=>"world_"+worldId.ToString(CultureInfo.InvariantCulture)+"_player_"+playerId.ToString(CultureInfo.InvariantCulture)+".tsv";

        /// <summary>
        /// Merges into the current entries without clearing them. Comment lines and rows without
        /// exactly four tab fields or with an undecodable name are skipped; a repeated name keeps
        /// its last row.
        /// </summary>
        public void Load(IEnumerable<string> lines) {
            foreach(var rawLine in lines) {
                if(string.IsNullOrWhiteSpace(rawLine)||rawLine.StartsWith("#",StringComparison.Ordinal))continue;
                var parts=rawLine.Split('\t');
                string prefabName;
                if(parts.Length!=4||!TryDecode(parts[0],out prefabName))continue;
                _totals[prefabName]=new ResourceTrackerTotals {
                    Collected=ParseTotal(parts[1]),
                    Used=ParseTotal(parts[2]),
                    InBuilds=ParseTotal(parts[3])
                };
            }
        }

        /// <summary>
        /// The header starts with "#", so Load skips it. Names are Base64 of UTF-8, so tabs or
        /// newlines in a name cannot split a row; all-zero rows are dropped and row order follows
        /// the dictionary.
        /// </summary>
        public string[] SaveLines() {
            var lines=new List<string> {"# FenvoBex ResourceTracker v1"};
            foreach(var entry in _totals) {
                var totals=entry.Value;
                if(totals.Collected==0&&totals.Used==0&&totals.InBuilds==0)continue;
                lines.Add(string.Join("\t",new[] {
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(entry.Key)),
                    totals.Collected.ToString(CultureInfo.InvariantCulture),
                    totals.Used.ToString(CultureInfo.InvariantCulture),
                    totals.InBuilds.ToString(CultureInfo.InvariantCulture)
                }));
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Unparseable text and negative numbers both load as 0.
        /// </summary>
        private static long ParseTotal(string text) {
            long value;
            return long.TryParse(text,NumberStyles.Integer,CultureInfo.InvariantCulture,out value)?Math.Max(0L,value):0L;
        }

        /// <summary>
        /// Only malformed Base64 is caught; a name that decodes to whitespace is also rejected.
        /// </summary>
        private static bool TryDecode(string encoded,out string key) {
            key=string.Empty;
            try {
                key=Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
                return !string.IsNullOrWhiteSpace(key);
            } catch(FormatException) {
                return false;
            }
        }
    }

    internal sealed class ResourceLedgerFileStorage : IResourceLedgerStorage {
        private readonly string _directory;
        public ResourceLedgerFileStorage(string directory)=>_directory=directory;

        /// <summary>
        /// A missing file or directory reads as an empty ledger; other IO errors reach the caller.
        /// </summary>
        public string[] Read(string fileName) {
            try { return System.IO.File.ReadAllLines(System.IO.Path.Combine(_directory,fileName)); }
            catch(System.IO.FileNotFoundException) { return new string[0]; }
            catch(System.IO.DirectoryNotFoundException) { return new string[0]; }
        }

        /// <summary>
        /// Writes a uniquely named temporary file beside the target, flushes it to disk, then
        /// replaces or moves it onto the target name.
        /// </summary>
        public void Write(string fileName,string[] lines) {
            System.IO.Directory.CreateDirectory(_directory);
            var destination=System.IO.Path.Combine(_directory,fileName);
            var temporary=destination+"."+Guid.NewGuid().ToString("N")+".tmp";
            try {
                using(var stream=new System.IO.FileStream(temporary,System.IO.FileMode.CreateNew,System.IO.FileAccess.Write,System.IO.FileShare.None)) {
                    // UTF-8 without a byte order mark; the writer leaves the stream open so the
                    // stream can then be flushed through to disk.
                    using(var writer=new System.IO.StreamWriter(stream,new UTF8Encoding(false),1024,true)) {
                        foreach(var line in lines)writer.WriteLine(line);
                        writer.Flush();
                    }
                    stream.Flush(true);
                }
                // File.Replace needs an existing destination, so a first save moves the file
                // instead.
                if(System.IO.File.Exists(destination))System.IO.File.Replace(temporary,destination,null);else System.IO.File.Move(temporary,destination);
            } finally {
                // Removes the temporary file left by a failed write or swap; delete errors are
                // swallowed so they do not replace the exception already in flight.
                try { if(System.IO.File.Exists(temporary))System.IO.File.Delete(temporary); } catch(System.IO.IOException) { } catch(System.UnauthorizedAccessException) { }
            }
        }
    }

    internal sealed class ResourceLedgerSession {
        private readonly IResourceLedgerStorage _storage;
        public ResourceLedger Ledger { get; private set; }=new ResourceLedger();
        public string ContextFileName { get; private set; }
        public bool IsDirty { get; private set; }

        public ResourceLedgerSession(IResourceLedgerStorage storage)=>_storage=storage;

        /// <summary>
        /// A zero id returns false. The new file is read before the current ledger is saved, and
        /// the ledger changes only after both succeed, so a failure leaves the session on its
        /// previous file with its unsaved data.
        /// </summary>
        public bool TrySwitch(long worldId,long playerId,out Exception error) {
            error=null;
            if(worldId==0||playerId==0)return false;
            var target=ResourceLedger.FileName(worldId,playerId);
            // Switching to the file already in use changes nothing.
            if(string.Equals(target,ContextFileName,StringComparison.Ordinal))return true;
            try {
                var loaded=new ResourceLedger();
                loaded.Load(_storage.Read(target));
                if(!TrySave(out error))return false;
                Ledger=loaded;
                ContextFileName=target;
                return true;
            } catch(Exception exception) when(exception is System.IO.IOException||exception is UnauthorizedAccessException) {
                error=exception;
                return false;
            }
        }

        /// <summary>
        /// Returns false until TrySwitch has chosen a file, so no count is held without a file to
        /// save it to.
        /// </summary>
        public bool Add(string prefabName,int amount,ResourceTrackerEventKind kind) {
            if(ContextFileName==null||!Ledger.Add(prefabName,amount,kind))return false;
            IsDirty=true;
            return true;
        }

        /// <summary>
        /// The next TrySave then writes the cleared state, which is just the header.
        /// </summary>
        public void Clear() {
            if(ContextFileName==null)return;
            Ledger.Clear();
            IsDirty=true;
        }

        /// <summary>
        /// A clean session writes nothing; a failed write leaves IsDirty set so a later call
        /// retries.
        /// </summary>
        public bool TrySave(out Exception error) {
            error=null;
            if(!IsDirty)return true;
            try {
                _storage.Write(ContextFileName,Ledger.SaveLines());
                IsDirty=false;
                return true;
            } catch(Exception exception) when(exception is System.IO.IOException||exception is UnauthorizedAccessException) {
                error=exception;
                return false;
            }
        }
    }

    /// <summary>
    /// TryEnter returns null while a lease is held.
    /// </summary>
    internal sealed class ResourceRemovalGate {
        private Lease _current;
        public bool IsActive=>_current!=null;
        public Lease TryEnter() {
            if(IsActive)return null;
            return _current=new Lease(this);
        }

        internal sealed class Lease:IDisposable {
            private readonly ResourceRemovalGate _owner;
            private bool _disposed;
            internal Lease(ResourceRemovalGate owner)=>_owner=owner;
            /// <summary>
            /// True only for the call that ends the lease; after disposal it returns false.
            /// </summary>
            public bool TryComplete() {
                if(_disposed)return false;
                Dispose();
                return true;
            }
            public void Dispose() {
                if(_disposed)return;
                _disposed=true;
                // Only the gate's current lease clears it, so a stale lease cannot release a newer
                // one.
                if(ReferenceEquals(_owner._current,this))_owner._current=null;
            }
        }
    }
}
