/*
 * Creates a new folder named by a fresh GUID under the temp path and returns its full path.
 */
using System;
using System.IO;

namespace BogUp.Tests
{
    static class TestFolder
    {
        public static string New()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }
    }
}
