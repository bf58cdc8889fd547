/*
 * Checks ColorHelper's color text against hand-worked values and its CSV export of logged picks.
 * Each expected string is a fixed value, so a change in rounding or spacing in ColorHelper fails
 * these tests.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace RalneTor.Tests
{
    public class ColorHelperTests
    {
        [Fact]
        public void CalcAllColorGivesEveryColorText()
        {
            // For 100, 100, 255: hex 64 64 FF; K is 0 because blue is full; C and M are 155/255,
            // about 61; hue 240 because blue leads and red equals green; saturation is also
            // 155/255.
            AllColorStruct color = new ColorHelper().CalcAllColor(100, 100, 255);

            Assert.Equal("#6464FF", color.Hex);
            Assert.Equal("100  100  255", color.txtRGB);
            Assert.Equal("61  61  0  0", color.txtCMYK);
            Assert.Equal("240  61  100", color.txtHSB);
            Assert.Equal("50.7  44.5  -77.3", color.txtLAB);
        }

        [Fact]
        public void CalcAllColorHandlesBlackAndWhite()
        {
            ColorHelper helper = new ColorHelper();
            AllColorStruct black = helper.CalcAllColor(0, 0, 0);
            AllColorStruct white = helper.CalcAllColor(255, 255, 255);

            // Black divides 0 by 0 for C, M and Y, which must come out as 0.
            Assert.Equal("0  0  0  100", black.txtCMYK);
            Assert.Equal("0  0  0", black.txtHSB);
            Assert.Equal("0  0  0", black.txtLAB);
            Assert.Equal("0  0  0  0", white.txtCMYK);
            Assert.Equal("0  0  100", white.txtHSB);
            // The precision argument 1 compares after rounding to one decimal place, so white's
            // Lab only has to land near 100, 0, 0.
            Assert.Equal(100, white.Lab[0], 1);
            Assert.Equal(0, white.Lab[1], 1);
            Assert.Equal(0, white.Lab[2], 1);
        }

        /// <summary>
        /// On Linux csvFolder c:\temp is a folder, and the files are named c:\temp\... in the
        /// working directory.
        /// </summary>
        [Fact]
        public void SaveColorRecordToCSVWritesOneRowPerPick()
        {
            // Files left by an earlier run are removed so that Assert.Single can only find the
            // file this run writes.
            foreach (string old in CsvFiles())
            {
                File.Delete(old);
            }
            ColorHelper helper = new ColorHelper();

            // No picks are logged yet, so the save is expected to create no file.
            helper.SaveColorRecordToCSV();
            Assert.Empty(CsvFiles());

            helper.LogNewColor(100, 100, 255);
            helper.LogNewColor(0, 0, 0);
            helper.SaveColorRecordToCSV();

            string csvFile = Assert.Single(CsvFiles());
            string[] lines = File.ReadAllLines(csvFile);
            File.Delete(csvFile);
            // One header row plus one row per logged pick: two picks give three lines.
            Assert.Equal(3, lines.Length);
            Assert.Equal("Hex,R,G,B,LabL,LabA,LabB,CmykC,CmykM,CmykY,CmykK", lines[0]);
            Assert.StartsWith("#6464FF,100,100,255,50.7", lines[1]);
            Assert.EndsWith(",61,61,0,0", lines[1]);
            Assert.Equal("#000000,0,0,0,0,0,0,0,0,0,100", lines[2]);
        }

        private static string[] CsvFiles()
        {
            // Directory.GetFiles searches only the working directory itself, not its subfolders.
            return Directory.GetFiles(".").Where(f => Path.GetFileName(f).StartsWith(@"c:\temp\")).ToArray();
        }
    }
}
