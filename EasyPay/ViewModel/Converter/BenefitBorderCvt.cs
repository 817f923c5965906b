/*
 * Maps a benefit package enum to a string key from "1" to "4" for binding. It works one way, and
 * ConvertBack throws.
 */
using EasyPay.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace EasyPay.ViewModel.Converter
{
    class BenefitBorderCvt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a direct unboxing. A null value throws NullReferenceException, and a boxed
            // value of an unrelated type throws InvalidCastException.
            BenefitPackageEnum benefitType = (BenefitPackageEnum)value;
            switch(benefitType)
            {
                case BenefitPackageEnum.PDFToFile:
                    return "1";
                case BenefitPackageEnum.FileToPdf:
                    return "2";
                case BenefitPackageEnum.PdfOperation:
                    return "3";
                case BenefitPackageEnum.PDFEditor:
                    return "4";
                // Undefined enum values fall back to "1", the same key as PDFToFile.
                default:
                    return "1";
            }
        }
    
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
