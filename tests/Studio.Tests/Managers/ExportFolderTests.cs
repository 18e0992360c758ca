/*
 * Points persistent data at a new temporary folder and checks that the default export folder is
 * its Exports subfolder and counts as valid. A subfolder that does not exist is not valid, and the
 * real path is put back afterwards.
 */
using System.IO;
using Studio2.Scripts.Utilities;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    [Collection("Unity")]
    public class ExportFolderTests
    {
        [Fact]
        public void TheDefaultExportFolderIsMadeUnderPersistentData()
        {
            var saved = Application.persistentDataPath;
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var folder = ExportUtilities.GetDefaultExportFolder();
                Assert.Equal(Path.Combine(Application.persistentDataPath, "Exports"), folder);
                Assert.True(ExportUtilities.IsValidExportFolder(folder));
                Assert.False(ExportUtilities.IsValidExportFolder(Path.Combine(folder, "gone")));
            }
            finally { Application.persistentDataPath = saved; }
        }
    }
}
