/*
 * Parses one 'format:price' line into a format label and a decimal price, which the two getters
 * read back.
 */
using System;
using System.Windows;

namespace PhotoCenter
{
    internal class MyPrice
    {
        private string m_strFormat = string.Empty;
        private Decimal m_dPrice = 0;
        public MyPrice()
        {
        }

        public string GetFormat()
        {
            return m_strFormat;

        }
        public Decimal GetPrice()
        {
            return m_dPrice;
        }

        /// <summary>
        /// "10x15:0,29" yields "10x15" and 0.29; a line without ':' throws.
        /// </summary>
        public void SetPrice(string strLine)
        {
            string[] field = strLine.Split(':');
            m_strFormat = field[0];
            m_dPrice = Convert.ToDecimal(field[1].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

        }
    }
}
