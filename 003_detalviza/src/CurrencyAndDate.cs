/*
 * Converts money amounts and calendar days to and from text. Currency uses fixed separators
 * regardless of machine culture and falls back to EUR. Date uses one year-month-day pattern. Both
 * expose Valid to flag an unset or NaN value.
 */
using System;
using System.Configuration.Install;

namespace de.talviza
{
	public struct Currency {
		public static readonly Currency NaN;
		private static System.Globalization.NumberFormatInfo nfInfo;

		static Currency() {
			NaN = new Currency(double.NaN);
			nfInfo = new System.Globalization.NumberFormatInfo();
			nfInfo.NumberDecimalSeparator = ".";
			nfInfo.NumberGroupSeparator = ",";
		}

		public static Currency parse(string sCurrency) {
			string sValue = sCurrency;
			string sCurr = "";
			// The split is at the last space, so "12.50 USD" yields value "12.50" and name "USD".
			// Text without a space is parsed whole and gets EUR.
			int pos = sCurrency.LastIndexOf(' ');
			if (pos >= 0) {
				sValue = sCurrency.Substring(0, pos);
				sCurr = sCurrency.Substring(pos + 1);
			}
			// Malformed numbers throw rather than producing NaN.
			double value = double.Parse(sValue, nfInfo);
			if (sCurr != "")
				return new Currency(value, sCurr);
			return new Currency(value);
		}

		private double _value;
		private string currencyName;
		
		public Currency(double value) : this(value, "EUR") {}
		
		public Currency(double value, string currencyName) {
			_value = value;
			this.currencyName = currencyName;
		}
		
		public override string ToString() {
			// NaN amounts print as an empty string, not "NaN EUR".
			if (!this.Valid)
				return "";
			return _value.ToString(nfInfo) + " " + currencyName;
		}
		
		public double Value {
			get { return _value; }
			set { _value = value; }
		}
		
		public string CurrencyName {
			get { return currencyName; }
			set { currencyName = value; }
		}
		
		/// <summary>
		/// default(Currency) holds 0, so it counts as valid despite a null name.
		/// </summary>
		public bool Valid {
			get { return !double.IsNaN(_value); }
		}
	}
	
	public struct Date {
		private const string DATE_FORMAT = "yyyy-M-d";
		private System.DateTime dateTime;

		public static Date parse(string sDate) {
			System.DateTime dt = System.DateTime.ParseExact(sDate, DATE_FORMAT, null);
			return new Date(dt);
		}
		
		public Date(System.DateTime dateTime) {
			this.dateTime = dateTime;
		}
		
		public override string ToString() {
			return dateTime.ToString(DATE_FORMAT);
		}
		
		public System.DateTime DateTime {
			get { return dateTime; }
			set { dateTime = value; }
		}
		
		public bool Valid {
			// default(Date) has zero ticks, so an unset Date reports invalid.
			get { return dateTime.Ticks > 0; }
		}
	}
}
