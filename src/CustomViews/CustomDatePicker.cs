/*
 * Adds a nullable date to DatePicker and keeps it in step with Date both ways. Setting
 * NullableDate to a value copies that value into Date, and every change of Date is written back to
 * NullableDate. Setting NullableDate to null leaves Date as it is.
 */
using System;
using Xamarin.Forms;

namespace TELVETO.CustomViews
{
    /// <summary>
    /// Date picker whose date may be unset (NullableDate); it is set once a date is picked.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (newValue is DateTime date)
                    ((CustomDatePicker)bindable).Date = date;
            });

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public string PlaceHolder { get; set; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The round trip stops after one pass, because the date written back equals the one
            // just set and so raises no further change. Date cannot be null, so NullableDate holds
            // a value after the first change of Date.
            if (propertyName == DateProperty.PropertyName)
                NullableDate = Date;
        }
    }
}
