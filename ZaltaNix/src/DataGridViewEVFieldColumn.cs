using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Quarevel.Utils;

namespace ZaltaNix
{
    /// <summary>
    /// A grid column of EVField values: a cell shows EVField.ToString ("+1.50") and can be edited
    /// as text ("1.5", "-2 EV", "1/3", "-1 1/3"). The typed number goes on as it was typed, as the
    /// text of a float, which the table's ColumnChanging handler turns into an EVField.
    /// </summary>
    public class DataGridViewEVFieldColumn : DataGridViewColumn
    {
        public DataGridViewEVFieldColumn()
            : base(new DataGridViewEVFieldCell())
        {
        }

        /// <summary>
        /// The EV of a typed text, or null when the text is not a number of stops.
        /// </summary>
        internal static float? ParseEV(string text, IFormatProvider formatProvider)
        {
            string value = text.Replace("EV", "").Trim();
            float ev;
            if (float.TryParse(value, NumberStyles.Float, formatProvider, out ev))
                return ev;
            if (value.IndexOf('/') > 0)
            {
                try
                {
                    return MiscUtils.DetermineValueEV(value);
                }
                catch (FormatException)
                {
                }
            }
            return null;
        }

        private class DataGridViewEVFieldCell : DataGridViewTextBoxCell
        {
            public override Type ValueType
            {
                get { return typeof(EVField); }
            }

            protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
                TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
            {
                if (value is EVField)
                    return value.ToString();
                return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
            }

            public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
                TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
            {
                float? ev = ParseEV(Convert.ToString(formattedValue), cellStyle.FormatProvider ?? CultureInfo.CurrentCulture);
                if (ev == null)
                    throw new FormatException(string.Format("\"{0}\" is not an exposure value.", formattedValue));
                return ev.Value.ToString();
            }
        }
    }
}
