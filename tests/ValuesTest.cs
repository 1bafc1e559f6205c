/*
 * Checks that Currency, Date and Time print what they parse.
 */
using System;
using de.talviza;
using Xunit;

namespace Tests
{
	// C3: Currency, Date and Time parse and print their text forms.
	public class ValuesTest
	{
		[Fact]
		public void TextFormsRoundTrip()
		{
			Currency c = Currency.parse("1234.5 USD");
			Assert.Equal(1234.5, c.Value);
			Assert.Equal("1234.5 USD", c.ToString());
			// An amount without a currency name gets EUR.
			Assert.Equal("EUR", Currency.parse("12").CurrencyName);
			Assert.Equal("", Currency.NaN.ToString());
			Assert.Equal("2024-3-7", Date.parse("2024-3-7").ToString());
			Assert.Equal("13:5:9", Time.parse("13:5:9").ToString());
			// Day-first text with dots is rejected with a FormatException.
			Assert.ThrowsAny<FormatException>(() => Date.parse("7.3.2024"));
		}
	}
}
