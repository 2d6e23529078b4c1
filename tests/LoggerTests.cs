/*
 * Checks that Logger writes only after Initialize(true, path), and that both messages and
 * exceptions reach that file.
 */
using System;
using System.IO;
using QuareTia.Core;
using Xunit;

namespace QuareTia.Tests;

public class LoggerTests
{
    [Fact]
    public void WritesOnlyWhenEnabled()
    {
        var logPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            Logger.Initialize(false, logPath);
            Logger.LogMessage("hidden");
            Assert.False(File.Exists(logPath));

            Logger.Initialize(true, logPath);
            Logger.LogMessage("shown");
            Logger.LogException(new InvalidOperationException("broken"));
            var log = File.ReadAllText(logPath);
            // Each entry ends with a newline after a bracketed prefix.
            Assert.Contains("] shown\n", log);
            Assert.Contains("InvalidOperationException: broken", log);
        }
        finally
        {
            // Logger is static, so it is switched off again to keep other tests from writing to
            // the deleted file.
            Logger.Initialize(false, string.Empty);
            File.Delete(logPath);
        }
    }
}
