/*
 * Lets a binding show one entry of a device's property dictionary, with the entry's key given as
 * the converter parameter; it works one way only.
 */
using System;
using Windows.UI.Xaml.Data;

namespace MozbiiWinSDK
{
    public class GeneralPropertyValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            object result = null;

            // Any other value type, or a null or empty parameter, yields null.
            if (value is System.Collections.Generic.IReadOnlyDictionary<string, object> &&
                parameter is string && !string.IsNullOrEmpty((string)parameter))
            {
                System.Collections.Generic.IReadOnlyDictionary<string, object> attributes =
                    value as System.Collections.Generic.IReadOnlyDictionary<string, object>;

                string propertyName = parameter as string;

                // A key that is absent from the dictionary throws KeyNotFoundException rather than
                // returning null.
                result = (attributes[propertyName]);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
