/*
 * Checks that MyPrice splits a line like "10x15:0,19" into format and decimal price, that broken
 * lines throw, and that each line of the shipped Preise.txt gives a positive price.
 */
using System;
using System.IO;
using Xunit;

namespace PhotoCenter.Tests
{
    public class MyPriceTests
    {
        [Fact]
        public void LineWithDecimalCommaGivesFormatAndPrice()
        {
            MyPrice price = new MyPrice();
            price.SetPrice("10x15:0,19");
            Assert.Equal("10x15", price.GetFormat());
            Assert.Equal(0.19m, price.GetPrice());
        }

        [Fact]
        public void BrokenLinesThrow()
        {
            // A line without a colon is expected to throw an index error, and a non-numeric price
            // a format error.
            Assert.Throws<IndexOutOfRangeException>(() => new MyPrice().SetPrice("10x15"));
            Assert.Throws<FormatException>(() => new MyPrice().SetPrice("10x15:abc"));
        }

        [Fact]
        public void ShippedPriceListParses()
        {
            // Read from the test output folder, so Preise.txt has to be copied there.
            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Preise.txt"));
            Assert.NotEmpty(lines);
            foreach (string line in lines)
            {
                MyPrice price = new MyPrice();
                price.SetPrice(line);
                Assert.True(price.GetPrice() > 0, line);
            }
        }
    }
}
