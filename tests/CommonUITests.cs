/*
 * Checks the property grid item models without any UI: numeric scaling by a gradient, enum
 * selection, cloning, string-to-bool parsing and an XML round trip of an item tree. Numeric builds
 * the numeric item the tests share, and each test builds its own copy so no state carries over.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;

    using AldaTia.Utilities.Helpers;
    using CommonUI.UserControls.PropertyGrid;
    using Xunit;

    /// <summary>
    /// CommonUI's PropertyGrid item models (they touch no WPF type, so they run under Mono).
    /// </summary>
    public class CommonUITests
    {
        /// <summary>
        /// A raw range of 0 to 1000 with gradient 0.1 gives a shown maximum of 100.
        /// </summary>
        private static PropertyGridItemNumeric<short> Numeric()
        {
            // Raw 250 with gradient 0.1 is shown as 25.
            return new PropertyGridItemNumeric<short>("641", "Speed", 250, "rpm", 1, 0.1, new short[] { 0, 1000 });
        }

        [Fact]
        public void NumericItemScalesValueAndTracksChange()
        {
            var item = Numeric();
            Assert.Equal("Speed[rpm]", item.Name);
            Assert.Equal(25, item.NumericValue, 6);
            Assert.Equal(100, item.MaxValue, 6);
            Assert.False(item.IsValueChanged);

            // The shown 30 divided by gradient 0.1 gives raw 300 as DisplayValue. SettingValue
            // keeps the device's 250, which is how the change is detected.
            item.NumericValue = 30;
            Assert.Equal(300.0, (double)item.DisplayValue, 6);
            Assert.True(item.IsValueChanged);
            Assert.Equal((short)250, item.SettingValue);

            // Back to the device's value, held now as a double: not a change.
            item.DisplayValue = 250.0;
            Assert.False(item.IsValueChanged);
        }

        [Fact]
        public void EnumItemSelectsByDisplayValue()
        {
            var items = new List<PropertyGridItemEnum<byte>.TComboBoxItem>
            {
                new PropertyGridItemEnum<byte>.TComboBoxItem("Off", 0),
                new PropertyGridItemEnum<byte>.TComboBoxItem("On", 1),
            };
            // Display value 1 selects the item whose value is 1.
            var item = new PropertyGridItemEnum<byte>("642", "Mode", 1, items);
            Assert.Equal("On", item.SelectedItem.Name);

            // Selecting Off pushes its value 0 into DisplayValue and marks the item as changed.
            item.SelectedItem = items[0];
            Assert.Equal((byte)0, item.DisplayValue);
            Assert.True(item.IsValueChanged);
        }

        [Fact]
        public void CloneKeepsValueButNotChildren()
        {
            var item = Numeric();
            item.NumericValue = 30;
            item.IsEnabled = false;
            item.Identity = new IOLinkIdentity("Speed", 64, 1, false);
            item.Children = new ObservableCollection<PropertyGridItemBase> { new PropertyGridItemString("0", "Child", "x") };

            // The clone carries the edited value, the original setting value, IsEnabled and
            // Identity, but its Children stay null.
            var clone = (PropertyGridItemNumeric<short>)item.Clone();
            Assert.NotSame(item, clone);
            Assert.Equal("Speed[rpm]", clone.Name);
            Assert.Equal(30, clone.NumericValue, 6);
            Assert.Equal((short)250, clone.SettingValue);
            Assert.True(clone.IsValueChanged);
            Assert.False(clone.IsEnabled);
            Assert.Equal(64, clone.Identity.Index);
            Assert.Null(clone.Children);

            // Editing the clone leaves the source alone.
            clone.NumericValue = 20;
            Assert.Equal(30, item.NumericValue, 6);
        }

        [Theory]
        [InlineData("true", true)]
        [InlineData("1", true)]
        [InlineData("false", false)]
        [InlineData("0", false)]
        public void StringValueToBoolReadsIoddValues(string value, bool expected)
        {
            // "1" and "0" are accepted as well as "true" and "false".
            Assert.Equal(expected, PropertyGridItemBool.StringValueToBool(value));
        }

        [Fact]
        public void ItemTreeSurvivesSerialization()
        {
            // The way BelriNor's IOLinkDevice saves and loads its parameter tree.
            var menu = new PropertyGridItemMenu(string.Empty, "Menu")
            {
                Condition = new PropertyGridCondition("641", 1),
                Children = new ObservableCollection<PropertyGridItemBase> { Numeric(), new PropertyGridItemBool("65", "Flag", false, new Dictionary<bool, string> { { true, "On" } }) },
            };
            // Each run uses a unique temp file, and finally deletes it even when an assertion
            // fails.
            var path = Path.Combine(Path.GetTempPath(), "commonui-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Assert.True(FileHelper.Serialize(new ObservableCollection<PropertyGridItemBase> { menu }, path));
                object result = null;
                // Deserialize returns its result through the ref object, which is cast back to the
                // collection below.
                FileHelper.Deserialize<ObservableCollection<PropertyGridItemBase>>(path, ref result);

                var loaded = Assert.Single((ObservableCollection<PropertyGridItemBase>)result);
                // The condition, the numeric child's scaled value and the bool child's label map
                // all survive the round trip.
                Assert.Equal("641", loaded.Condition.Id);
                var numeric = Assert.IsType<PropertyGridItemNumeric<short>>(loaded.Children[0]);
                Assert.Equal(25, numeric.NumericValue, 6);
                Assert.Equal("On", ((PropertyGridItemBool)loaded.Children[1]).Items[true]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
