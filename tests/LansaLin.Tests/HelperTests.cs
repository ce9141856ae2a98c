/*
 * Pins the exact results of the rectangle helpers and checks that the settings helpers fall back
 * to a default and save to the app-data folder; the settings tests delete their files first, and
 * the key-binding test clears the static cache by reflection so that reads go back to disk.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LansaLin.Helpers;
using LansaLin.Messaging;
using Xunit;

namespace LansaLin.Tests
{
    public class HelperTests
    {
        [Fact]
        public void FromPointsNormalisesCornersGivenInAnyOrder()
        {
            // (10,5) and (2,8) give left 2, top 5, right 10, bottom 8, whichever point holds which
            // corner.
            Assert.Equal(Rectangle.FromLTRB(2, 5, 10, 8), RectangleHelper.FromPoints(new Point(10, 5), new Point(2, 8)));
        }

        /// <summary>
        /// With a reach of 5 on 100..300 by 100..200, (102,198) is near both left and bottom,
        /// (150,150) is near nothing, and (50,150) flags nothing because it is level with the left
        /// edge but 50 outside it.
        /// </summary>
        [Theory]
        [InlineData(100, 150, Proximity.Left)]
        [InlineData(102, 198, Proximity.Left | Proximity.Bottom)]
        [InlineData(300, 101, Proximity.Right | Proximity.Top)]
        [InlineData(150, 150, Proximity.None)]
        [InlineData(50, 150, Proximity.None)]
        public void DetermineProximityFlagsTheSidesNearThePoint(int x, int y, Proximity expected)
        {
            var rectangle = Rectangle.FromLTRB(100, 100, 300, 200);

            var proximity = RectangleHelper.DetermineProximity(rectangle, new Point(x, y), 5);

            Assert.Equal(expected, proximity);
            Assert.True(proximity.ContainsProximity(expected));
        }

        [Fact]
        public void MoveKeepsTheSizeAndStaysInsideTheBounds()
        {
            var bounds = new Rectangle(0, 0, 100, 100);
            var rectangle = new Rectangle(10, 10, 20, 30);

            // Moving by (200,-50) clamps Y to 0 and X to 79, which leaves the right edge at 99,
            // one inside the bounds' 100; a small move inside the bounds is a plain offset.
            Assert.Equal(new Rectangle(79, 0, 20, 30), RectangleHelper.Move(rectangle, 200, -50, bounds));
            Assert.Equal(new Rectangle(15, 15, 20, 30), RectangleHelper.Move(rectangle, 5, 5, bounds));
        }

        [Fact]
        public void XorGivesTheEightCellsAroundTheInnerRectangle()
        {
            var cells = RectangleHelper.Xor(Rectangle.FromLTRB(10, 20, 30, 40), new Rectangle(0, 0, 100, 50));

            // The cells come row by row with the inner rectangle left out, and their order is part
            // of the check.
            Assert.Equal(new[]
            {
                Rectangle.FromLTRB(0, 0, 10, 20), Rectangle.FromLTRB(10, 0, 30, 20), Rectangle.FromLTRB(30, 0, 100, 20),
                Rectangle.FromLTRB(0, 20, 10, 40), Rectangle.FromLTRB(30, 20, 100, 40),
                Rectangle.FromLTRB(0, 40, 10, 50), Rectangle.FromLTRB(10, 40, 30, 50), Rectangle.FromLTRB(30, 40, 100, 50)
            }, cells);
        }

        [Fact]
        public void GetDataGivesACopyOfTheDefaultUntilDataIsSaved()
        {
            var defaultSettings = new ConnectionSettings { ServerUrl = "http://default" };
            File.Delete(Path.Combine(AppDataHelper.AppDataFolderPath, "test.json"));

            var missing = AppDataHelper.GetData("test.json", defaultSettings);
            AppDataHelper.SetData("test.json", new ConnectionSettings { ServerUrl = "http://saved" });

            Assert.NotSame(defaultSettings, missing);
            Assert.Equal("http://default", missing.ServerUrl);
            Assert.Equal("http://saved", AppDataHelper.GetData("test.json", defaultSettings).ServerUrl);
        }

        [Fact]
        public void SettingAKeyBindingFirstSavesItAndLeavesTheDefault()
        {
            var cache = typeof(SettingsHelper).GetField("_keyBindingSettings", BindingFlags.NonPublic | BindingFlags.Static);
            var filePath = Path.Combine(AppDataHelper.AppDataFolderPath, SettingsHelper.KeyBindingSettingsFileName);
            File.Delete(filePath);
            cache.SetValue(null, null);
            try
            {
                SettingsHelper.RecordVideoKeyBinding = new KeyBinding { Key = Keys.F9, Modifiers = KeyModifier.Alt };
                // Clearing the cache again makes the reads below come from the file, which proves
                // the setter saved it; the default's D5 shows the default was left untouched.
                cache.SetValue(null, null);

                Assert.Equal(Keys.F9, SettingsHelper.RecordVideoKeyBinding.Key);
                Assert.Equal(KeyModifier.Alt, SettingsHelper.RecordVideoKeyBinding.Modifiers);
                Assert.Equal(Keys.D5, SettingsHelper.DefaultKeyBindingSettings.RecordVideo.Key);
            }
            finally
            {
                // Removes the file and the cache so later tests read the default bindings again.
                File.Delete(filePath);
                cache.SetValue(null, null);
            }
        }
    }
}
