/*
 * Converts 0 to 255 RGB triples into hex, CMYK, HSB and CIE Lab forms, and keeps a running log of
 * picked colors. CalcAllColor gathers every form plus display strings into one AllColorStruct,
 * reusing ConvertRgbToCmyk, RgbToLab and GetHSV. LogNewColor uses the same converters to append a
 * flat row to an in-memory list, and SaveColorRecordToCSV later writes that whole list to a new
 * CSV file. The three reference constants are the D65 white point on a 0 to 100 scale, and the Y
 * value of 100 also serves as the percent scale for HSB.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration.Attributes;

namespace RalneTor
{
    /// <summary>
    /// Immutable CMYK value whose components come out of ConvertRgbToCmyk as fractions from 0 to 1
    /// for inputs in 0 to 255; callers multiply by 100 for percent.
    /// </summary>
    public struct CmykColor
    {
        private readonly float _c, _m, _y, _k;

        public CmykColor(float c, float m, float y, float k)
        {
            _c = c;
            _m = m;
            _y = y;
            _k = k;
        }

        public float C
        {
            get { return _c; }
        }

        public float M
        {
            get { return _m; }
        }

        public float Y
        {
            get { return _y; }
        }

        public float K
        {
            get { return _k; }
        }
    }

    /// <summary>
    /// Hue in degrees 0 to 360; saturation and value (brightness) in percent 0 to 100.
    /// </summary>
    public class HSVColor
    {
        public double Hue;
        public double Saturation;
        public double Value;
    }

    /// <summary>
    /// Filled by CalcAllColor with the numeric forms of one color; the txt fields hold the same
    /// values rounded and joined with two spaces for display.
    /// </summary>
    public class AllColorStruct
    {
        public string Hex;
        public int[] rgb;
        public CmykColor Cmyk;
        public HSVColor Hsb;
        public double[] Lab;

        public string txtRGB;
        public string txtCMYK;
        public string txtHSB;
        public string txtLAB;

    }

    class ColorHelper
    {
        private const double REFX_O2_D65 = 95.047;
        private const double REFY_O2_D65 = 100.000;
        private const double REFZ_O2_D65 = 108.883;


        /// <summary>
        /// Rows added by LogNewColor are never removed here, so each save writes every row logged
        /// since construction.
        /// </summary>
        private List<dynamic> colorRecords;
        private string csvFolder = @"c:\temp";

        public ColorHelper()
        {
            colorRecords = new List<dynamic>();
        }

        /// <summary>
        /// Channels are rounded to whole numbers for the hex and CMYK columns, while Lab and the R,
        /// G, B columns keep the raw doubles. CsvHelper takes the anonymous type's property names
        /// as the CSV header, so renaming a property renames a column.
        /// </summary>
        public void LogNewColor(double iR, double iG, double iB)
        {
            CmykColor mCmyk = ConvertRgbToCmyk(Convert.ToInt32(iR), Convert.ToInt32(iG), Convert.ToInt32(iB));
            double[] mLab = RgbToLab(iR, iG, iB);

            // X2 pads each channel to two uppercase hex digits, so (255, 8, 0) gives #FF0800.
            string curHex = "#" + Convert.ToInt32(iR).ToString("X2") + Convert.ToInt32(iG).ToString("X2") + Convert.ToInt32(iB).ToString("X2");

            colorRecords.Add(new
            {
                Hex = curHex,
                R = iR,
                G = iG,
                B = iB,
                LabL = mLab[0],
                LabA = mLab[1],
                LabB = mLab[2],
                CmykC = Convert.ToInt32(mCmyk.C * 100),
                CmykM = Convert.ToInt32(mCmyk.M * 100),
                CmykY = Convert.ToInt32(mCmyk.Y * 100),
                CmykK = Convert.ToInt32(mCmyk.K * 100),
            });
        }

        /// <summary>
        /// Does nothing when no colors have been logged; otherwise names the file after the local
        /// time to the second, so two saves within one second target the same file.
        /// </summary>
        public void SaveColorRecordToCSV()
        {
            if (colorRecords.Count > 0)
            {
                if (!Directory.Exists(csvFolder))
                {
                    Directory.CreateDirectory(csvFolder);
                }
                string timestamp = DateTime.Now.ToString("yyyy-M-dd_HH-mm-ss");
                using (var writer = new StreamWriter(csvFolder + "\\" + timestamp + ".csv"))
                using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    csv.WriteRecords(colorRecords);
                }

            }
        }

        /// <summary>
        /// Goes from sRGB through XYZ to Lab against the D65 white and returns L, a, b in that
        /// order. White (255, 255, 255) gives X near 95.05, Y 100 and Z near 108.9, each dividing
        /// to about 1, so L is 100 and a and b are near 0.
        /// </summary>
        public double[] RgbToLab(double iR, double iG, double iB)
        {
            double[] LiveLab = new double[3];

            double r, g, b = 0;
            double X, Y, Z = 0;
            double l, a, bb = 0;

            // RGB to XYZ
            r = iR / 255; //R from 0 to 255
            g = iG / 255; //G from 0 to 255
            b = iB / 255; //B from 0 to 255

            // Undoes the sRGB gamma: values at or below 0.04045 lie on the linear segment, the
            // rest use the 2.4 power curve.
            if (r > 0.04045)
            { r = Math.Pow(((r + 0.055) / 1.055), 2.4); }
            else
            { r = r / 12.92; }

            if (g > 0.04045)
            { g = Math.Pow(((g + 0.055) / 1.055), 2.4); }
            else
            { g = g / 12.92; }

            if (b > 0.04045)
            { b = Math.Pow(((b + 0.055) / 1.055), 2.4); }
            else
            { b = b / 12.92; }

            r = r * REFY_O2_D65;
            g = g * REFY_O2_D65;
            b = b * REFY_O2_D65;

            X = r * 0.4124 + g * 0.3576 + b * 0.1805;
            Y = r * 0.2126 + g * 0.7152 + b * 0.0722;
            Z = r * 0.0193 + g * 0.1192 + b * 0.9505;

            // XYZ to Lab
            X /= REFX_O2_D65;
            Y /= REFY_O2_D65;
            Z /= REFZ_O2_D65;

            // Cube root with a linear piece below 0.008856; black gives 16/116 for all three, so L
            // comes out as 0.
            if (X > 0.008856)
                X = Math.Pow(X, ((double)1 / (double)3));
            else
                X = (7.787 * X) + ((double)16 / (double)116);

            if (Y > 0.008856)
                Y = Math.Pow(Y, ((double)1 / (double)3));
            else
                Y = (7.787 * Y) + ((double)16 / (double)116);

            if (Z > 0.008856)
                Z = Math.Pow(Z, ((double)1 / (double)3));
            else
                Z = (7.787 * Z) + ((double)16 / (double)116);

            l = (116 * Y) - 16;
            a = 500 * (X - Y);
            bb = 200 * (Y - Z);

            LiveLab[0] = l;
            LiveLab[1] = a;
            LiveLab[2] = bb;

            return LiveLab;
        }

        /// <summary>
        /// K comes from the brightest channel, and each ink is that channel's complement left after
        /// removing K. Red (255, 0, 0) gives K 0, C 0, M 1, Y 1. For black, K is 1 and each ink is
        /// 0/0, a NaN that ClampCmyk turns into 0.
        /// </summary>
        public CmykColor ConvertRgbToCmyk(int r, int g, int b)
        {
            float c, m, y, k;
            float rs, gs, bs;
            rs = r / 255f;
            gs = g / 255f;
            bs = b / 255f;
            k = ClampCmyk(1 - (Math.Max(Math.Max(rs, gs), bs)));
            c = ClampCmyk(((1 - rs - k) / (1 - k)));
            m = ClampCmyk(((1 - gs - k) / (1 - k)));
            y = ClampCmyk(((1 - bs - k) / (1 - k)));
            return new CmykColor(c, m, y, k);
        }

        private static float ClampCmyk(float value)
        {
            if (value < 0 || float.IsNaN(value))
            {
                value = 0;
            }
            return value;
        }

        /// <summary>
        /// Hue is Color.GetHue in degrees; saturation is 1 minus min/max and value is max/255, both
        /// scaled to percent and rounded to two decimals. (128, 64, 64) gives saturation 50 and
        /// value 50.2, and pure black gets saturation 0 instead of a division by zero.
        /// </summary>
        public static HSVColor GetHSV(Color color)
        {
            HSVColor hsb = new HSVColor();

            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hsb.Hue = Math.Round(color.GetHue(), 2);
            hsb.Saturation = (max == 0 ? 0 : 1d - (1d * min / max)) * REFY_O2_D65;
            hsb.Saturation = Math.Round(hsb.Saturation, 2);
            hsb.Value = Math.Round(max / 255d * REFY_O2_D65, 2);

            return hsb;
        }

        /// <summary>
        /// Color.FromArgb throws for channels outside 0 to 255, so inputs must be in that range.
        /// The display strings round HSB and CMYK to integers and Lab to one decimal.
        /// </summary>
        public AllColorStruct CalcAllColor(int iR, int iG, int iB)
        {
            AllColorStruct retObj = new AllColorStruct();

            CmykColor mCmyk = ConvertRgbToCmyk(iR, iG, iB);
            double[] mLab = RgbToLab(iR, iG, iB);
            string curHex = "#" + iR.ToString("X2") + iG.ToString("X2") + iB.ToString("X2");
            HSVColor mHSB = GetHSV(Color.FromArgb(iR, iG, iB));

            retObj.Hex = curHex;
            retObj.Cmyk = mCmyk;
            retObj.Hsb = mHSB;
            retObj.Lab = mLab;
            retObj.rgb = new int[] { iR, iG, iB };

            retObj.txtRGB = string.Format("{0}  {1}  {2}", iR, iG, iB);
            retObj.txtHSB = string.Format("{0}  {1}  {2}", Convert.ToInt32(mHSB.Hue), Convert.ToInt32(mHSB.Saturation), Convert.ToInt32(mHSB.Value));
            retObj.txtLAB = string.Format("{0}  {1}  {2}", Math.Round(mLab[0], 1), Math.Round(mLab[1], 1), Math.Round(mLab[2], 1));
            retObj.txtCMYK = string.Format("{0}  {1}  {2}  {3}", Convert.ToInt32(mCmyk.C * 100), Convert.ToInt32(mCmyk.M * 100), Convert.ToInt32(mCmyk.Y * 100), Convert.ToInt32(mCmyk.K * 100));


            return retObj;
        }
    }


}
