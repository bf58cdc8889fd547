/*
 * Checks that Logger sorts picks by their source and appends log text to a file named for the day.
 */
using System;
using System.IO;
using Xunit;

namespace RalneTor.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LogCurrentColorKeepsScreenAndPenPicksApart()
        {
            Logger logger = new Logger();
            logger.ColorRecord = new ColorRecord();

            logger.LogCurrentColor(true, 255, 8, 0);
            logger.LogCurrentColor(false, 100, 100, 255);
            logger.LogCurrentColor(false, 100, 100, 255);

            // The true flag sends 255, 8, 0 to the screen list as "#FF0800".
            Assert.Equal(new[] { "#FF0800" }, logger.ColorRecord.colors_screen);
            Assert.Equal(1, logger.ColorRecord.counter_screen);
            // The repeated pick is kept twice, so the list is not de-duplicated.
            Assert.Equal(new[] { "#6464FF", "#6464FF" }, logger.ColorRecord.colors_device);
            Assert.Equal(2, logger.ColorRecord.counter_device);
        }

        [Fact]
        public void WriteToFileAppendsToTheDaysFile()
        {
            Logger logger = new Logger();
            // A fresh GUID in logID gives a file that no other run shares.
            logger.logID = "test-" + Guid.NewGuid() + "-";
            // The expected path is the day's short date with its slashes turned into underscores.
            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Torvivan\\Logs\\" + logger.logID + DateTime.Now.Date.ToShortDateString().Replace('/', '_') + ".txt";

            logger.WriteToFile("first");
            logger.WriteToFile("second");

            string[] lines = File.ReadAllLines(filepath);
            File.Delete(filepath);
            // Only the last two lines are checked, and they must come in call order.
            Assert.Equal("first", lines[lines.Length - 2]);
            Assert.Equal("second", lines[lines.Length - 1]);
        }
    }
}
