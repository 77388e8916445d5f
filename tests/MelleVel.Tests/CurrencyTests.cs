/*
 * These tests fix how Currency behaves. Arithmetic can mix Currency with plain numbers. A null
 * Currency counts as zero in sums and comparisons but equals only null. The short text form keeps
 * three digits and a magnitude suffix. JSON round trips of very large values are exact.
 * ReactiveCurrency's Display adds the Temporary amount to Value.
 */
using MelleVel.DataTypes;
using Newtonsoft.Json;
using Xunit;

namespace MelleVel.Tests
{
    public class CurrencyTests
    {
        [Fact]
        public void ArithmeticMixesCurrencyAndNumbers()
        {
            Currency a = 1500;
            // 1500 * 2 = 3000, plus 0.5 is 3000.5, minus 1000 is 2000.5.
            Currency b = a * 2 + 0.5 - 1000;
            Assert.Equal(2000.5, b.ToDouble());
            Assert.Equal(750, (a / 2).ToInt());
            Assert.True(Currency.Pow(10, 20) > Currency.Pow(10, 19) * 9);
            Assert.Equal(Currency.Create(1, 30), Currency.Pow(10, 30));
        }

        [Fact]
        public void NullCountsAsZeroButEqualsOnlyNull()
        {
            Currency none = null;
            Assert.True(Currency.IsNull(none));
            Assert.Equal(5, (none + 5).ToInt());
            Assert.True(none < 1);
            Assert.False(none == Currency.ZERO);
        }

        [Fact]
        public void ShortFormCutsToThreeDigitsWithSuffix()
        {
            Assert.Equal("1.5K", new Currency(1500).ToString(true));
            // 999999 is 999.999K and is cut, not rounded, to three digits, so it prints 999K and
            // not 1M.
            Assert.Equal("999K", new Currency(999999).ToString(true));
            Assert.Equal("23.4M", new Currency(23456789).ToString(true));
            Assert.Equal("12", new Currency(12).ToString(true));
        }

        [Fact]
        public void ConverterRoundTripsLargeValuesExactly()
        {
            var value = Currency.Create(1.2345, 40);
            string json = JsonConvert.SerializeObject(value);
            Assert.Equal(value, JsonConvert.DeserializeObject<Currency>(json));
            Assert.Equal(new Currency(42), JsonConvert.DeserializeObject<Currency>("42"));
        }

        [Fact]
        public void ReactiveCurrencyDisplayAddsTemporary()
        {
            var cash = new ReactiveCurrency(100);
            cash.Temporary = 20;
            cash.Value = 300;
            // Display still adds Temporary after Value changes: 300 + 20 = 320.
            Assert.Equal(new Currency(320), cash.Display.Value);
        }
    }
}
