/*
 * Persists a LinkPreferenceTable as a list of MapPairLinks, serialized with JsonSerializer to one
 * file in the user's isolated storage, and rebuilds the table from that file. Saving flattens the
 * table before taking the lock. Loading reads under the lock and rebuilds the matrices after
 * releasing it. Saves, loads and deletes on one instance share the same lock, so they never
 * interleave.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Qualara.Db;
using Qualara.IO;
using NorveRel;
using NorveRel.Plate.Link;
using ServiceStack.Text;

namespace Garvanor.Dao {
    /// <summary>
    /// Stores the user's track link preferences as a JSV file under per-user isolated storage:
    /// one entry a pair of maps, with the linked or unlinked track name pairs of its matrix.
    /// </summary>
    public class IsolatedStorageLinkSettingsDao : NorveRelBase, ILinkSettingsDao {
        /// <summary>
        /// Relative to the isolated store; its directory part is created on save when missing.
        /// </summary>
        const string LINKS_FILE_PATH = "LINKS/links.jsv";

        /// <summary>
        /// An instance field, so two instances of this class do not exclude each other.
        /// </summary>
        readonly object locker = new object();

        public override bool IsAvailable { get { return IsolatedStorageFile.IsEnabled; } }

        public void SaveLinkPreferences(LinkPreferenceTable table) {
            // Each map pair becomes one entry, with its matrix flattened into row name, column
            // name and linked flag per track pair.
            var entries = table.LinksForMaps.Select(t => new MapPairLinks {
                RowMapId = t.Cell.RowMapId.Value,
                ColumnMapId = t.Cell.ColumnMapId.Value,
                Links = t.Cell.Select(c => new TrackPairLink { Row = c.Row, Column = c.Column, Linked = c.Cell }).ToList()
            }).ToList();
            lock (locker) {
                using (var store = IOUtils.GetIsolatedFileStorage()) {
                    var dir = Path.GetDirectoryName(LINKS_FILE_PATH);
                    if (!store.DirectoryExists(dir)) {
                        store.CreateDirectory(dir);
                    }
                    // FileMode.Create truncates any existing file, so each save replaces all
                    // stored preferences rather than merging.
                    using (var file = new IsolatedStorageFileStream(LINKS_FILE_PATH, FileMode.Create, FileAccess.Write, store)) {
                        JsonSerializer.SerializeToStream(entries, file);
                    }
                }
            }
        }

        /// <summary>
        /// With nothing saved yet, an empty table.
        /// </summary>
        public LinkPreferenceTable LoadLinkPreferences() {
            var table = new LinkPreferenceTable();
            List<MapPairLinks> entries = null;
            lock (locker) {
                using (var store = IOUtils.GetIsolatedFileStorage()) {
                    // With no file, entries stays null and the empty table is returned.
                    if (store.FileExists(LINKS_FILE_PATH)) {
                        using (var file = new IsolatedStorageFileStream(LINKS_FILE_PATH, FileMode.Open, FileAccess.Read, store)) {
                            entries = JsonSerializer.DeserializeFromStream<List<MapPairLinks>>(file);
                        }
                    }
                }
            }
            // A null list and null Links both count as empty. An entry without links still
            // registers an empty matrix for its map pair.
            foreach (var entry in entries ?? new List<MapPairLinks>()) {
                var matrix = new TrackLinkMatrix(new NumId(entry.RowMapId), new NumId(entry.ColumnMapId));
                foreach (var link in entry.Links ?? new List<TrackPairLink>()) {
                    matrix.Set(link.Row, link.Column, link.Linked);
                }
                table.SetMapPreferences(matrix.RowMapId, matrix.ColumnMapId, matrix);
            }
            return table;
        }

        public void DeleteUserSettings() {
            lock (locker) {
                using (var store = IOUtils.GetIsolatedFileStorage()) {
                    if (store.FileExists(LINKS_FILE_PATH)) {
                        store.DeleteFile(LINKS_FILE_PATH);
                    }
                }
            }
        }

        /// <summary>
        /// These property names form the stored format; renaming one stops older files from filling
        /// it on load.
        /// </summary>
        public class MapPairLinks {
            public long RowMapId { get; set; }
            public long ColumnMapId { get; set; }
            public List<TrackPairLink> Links { get; set; }
        }

        public class TrackPairLink {
            public string Row { get; set; }
            public string Column { get; set; }
            public bool Linked { get; set; }
        }
    }
}
