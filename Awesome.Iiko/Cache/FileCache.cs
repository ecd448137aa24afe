/*
 * Serves the cache from one dictionary under one lock, loaded from disk only in the constructor
 * and rewritten whole after each Set, each Remove that found its key and each purge that dropped
 * something. Get and GetAll purge expired entries first, so a read can write the file. Disk
 * failures are only logged: an unreadable file gives an empty cache, and a failed write leaves
 * memory ahead of disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Serilog;

namespace Awesome.Iiko.Cache
{
    /// <summary>
    /// Keeps the region's entries in memory and in one JSON file in the folder, read back when the
    /// cache is created; an entry older than the clean interval is dropped.
    /// </summary>
    internal class FileCache<T> : ICache<T>
        where T : class
    {
        private readonly object _sync = new object();
        private readonly string _filePath;
        private readonly TimeSpan _cleanInterval;
        private readonly ILogger _logger;
        private readonly Dictionary<string, Entry> _entries;

        public FileCache(string folderPath, string regionName, TimeSpan cleanInterval, ILogger logger)
        {
            // Folder Cache and region orders give Cache\orders.json on Windows; a null folder
            // makes Path.Combine throw here.
            _filePath = Path.Combine(folderPath, regionName + ".json");
            _cleanInterval = cleanInterval;
            _logger = logger;
            _entries = Read();
        }

        public void Set(string key, T value)
        {
            lock (_sync)
            {
                _entries[key] = new Entry { Value = value, Time = DateTime.UtcNow };
                Write();
            }
        }

        public T Get(string key)
        {
            lock (_sync)
            {
                Clean();
                return _entries.TryGetValue(key, out var entry) ? entry.Value : null;
            }
        }

        public IEnumerable<KeyValuePair<string, T>> GetAll()
        {
            lock (_sync)
            {
                Clean();
                // Copied to a list inside the lock, so callers enumerate a snapshot while other
                // threads go on changing the dictionary.
                return _entries.Select(item => new KeyValuePair<string, T>(item.Key, item.Value.Value)).ToList();
            }
        }

        public void Remove(string key)
        {
            lock (_sync)
            {
                if (_entries.Remove(key))
                {
                    Write();
                }
            }
        }

        private void Clean()
        {
            // Expired means older than the interval, strictly: with ten minutes, an entry set at
            // 12:00 is kept at 12:10 and dropped at 12:10:01. Keys go into a list first, since
            // removing while Where enumerates the dictionary would throw.
            var old = _entries.Where(item => DateTime.UtcNow - item.Value.Time > _cleanInterval).Select(item => item.Key).ToList();
            if (old.Any())
            {
                old.ForEach(key => _entries.Remove(key));
                Write();
            }
        }

        private Dictionary<string, Entry> Read()
        {
            try
            {
                if (File.Exists(_filePath))
                {
                    // A file holding only null deserializes to null and falls through to an empty
                    // cache.
                    var entries = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(_filePath));
                    if (entries != null)
                    {
                        return entries;
                    }
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Cache {FilePath} could not be read: {ErrorMessage}", _filePath, e.Message);
            }
            return new Dictionary<string, Entry>();
        }

        private void Write()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                File.WriteAllText(_filePath, JsonConvert.SerializeObject(_entries));
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Cache {FilePath} could not be written: {ErrorMessage}", _filePath, e.Message);
            }
        }

        private class Entry
        {
            public T Value { get; set; }
            public DateTime Time { get; set; }
        }
    }
}
