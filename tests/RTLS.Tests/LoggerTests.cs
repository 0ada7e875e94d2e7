/*
 * Checks Logger's status codes, 0 for success and 1 for failure. It also checks that SetFileName
 * creates a missing folder and that WriteLog appends text in Big5 rather than overwriting it.
 */
using System.IO;
using System.Text;
using LoggerCSharp;
using Xunit;

namespace RTLS.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WriteLogAppendsBig5TextCreatingTheFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Log");
            string file = Path.Combine(dir, "DataRecord_log.txt");
            Logger logger = new Logger();

            Assert.Equal(0u, logger.SetFileName(file));
            Assert.True(Directory.Exists(dir));
            Assert.Equal(0u, logger.WriteLog("標籤 1A05\r\n"));
            Assert.Equal(0u, logger.WriteLog("next\r\n"));
            Assert.Equal("標籤 1A05\r\nnext\r\n", File.ReadAllText(file, Encoding.GetEncoding("big5")));
        }

        [Fact]
        public void WriteLogReturnsOneWhenThePathCannotBeWritten()
        {
            Logger logger = new Logger();
            Assert.Equal(1u, logger.WriteLog("no file set"));
            // SetFileName accepts a folder path and returns 0, so only the later write reports the
            // failure.
            Assert.Equal(0u, logger.SetFileName(Path.GetTempPath()));
            Assert.Equal(1u, logger.WriteLog("a folder"));
        }
    }
}
