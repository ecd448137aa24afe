/*
 * Collects a folder, region name, logger and clean interval through chained setters and passes
 * them to a new FileCache on each GetCache call, which reads the region's file again each time.
 * Without SetCleanInterval no entry is ever dropped, as no age exceeds TimeSpan.MaxValue.
 */
using System;
using Serilog;

namespace Awesome.Iiko.Cache
{
    public class CacheBuilder
    {
        private string _folderPath;
        private string _regionName;
        private ILogger _logger;
        private TimeSpan _cleanInterval = TimeSpan.MaxValue;

        public CacheBuilder SetFolderPath(string folderPath)
        {
            _folderPath = folderPath;
            return this;
        }

        public CacheBuilder SetRegionName(string regionName)
        {
            _regionName = regionName;
            return this;
        }

        public CacheBuilder SetLogger(ILogger logger)
        {
            _logger = logger;
            return this;
        }

        public CacheBuilder SetCleanInterval(TimeSpan cleanInterval)
        {
            _cleanInterval = cleanInterval;
            return this;
        }

        public ICache<T> GetCache<T>()
            where T : class
        {
            return new FileCache<T>(_folderPath, _regionName, _cleanInterval, _logger);
        }
    }
}
