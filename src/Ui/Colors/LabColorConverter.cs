using System;
using System.Drawing;

namespace Ui.Colors
{
    /// <summary>
    /// Помощник для преобразования цветового пространства
    /// XYZ -> LAB
    /// </summary>
    internal static class LabColorConverter
    {

        public static void ToLab(Color IN, out double l, out double a, out double b)
        {
            //ru.wikipedia.org/?oldid=126949809#Цветовые_модели

            double rl = LinearizeChannel(Scale(IN.R));
            double rg = LinearizeChannel(Scale(IN.G));
            double rb = LinearizeChannel(Scale(IN.B));

            // Dividing X and Z by the white point makes pure white give x = y = z = 1, so it maps
            // to L = 100, a = b = 0.
            double x = (0.4124 * rl + 0.3576 * rg + 0.1805 * rb) / X_TH;
            double y = (0.2126 * rl + 0.7152 * rg + 0.0722 * rb);
            double z = (0.0193 * rl + 0.1192 * rg + 0.9505 * rb) / Z_TH;

            // The Y value is pivoted once and reused by all three outputs. Black gives yq =
            // 16/116, so L = 0.
            double yq = LabPivot(y);
            l = 116 * yq - 16;
            a = 500 * (LabPivot(x) - yq);
            b = 200 * (yq - LabPivot(z));
        }

        /// <summary>
        /// constant for X scaling
        /// </summary>
        const double X_TH = 0.95047;
        /// <summary>
        /// constant for Z scaling
        /// </summary>
        const double Z_TH = 1.0888;

        /// <summary>scale up and pow</summary>
        internal static double LinearizeChannel(double t)
        {
            // Values at or below 0.04045 follow a straight line instead of the power curve; for
            // example, 0.02 gives 0.02 / 12.92, about 0.00155.
            return t <= 0.04045 ? t / 12.92 : Math.Pow((t + 0.055) / 1.055, 2.4);
        }

        /// <summary>cube-root if t greater than 0.008856 otherwise a linear function</summary>
        internal static double LabPivot(double t)
        {
            return t > 0.008856 ? Math.Pow(t, 1.0 / 3.0) : (7.787 * t + 16.0 / 116.0);
        }

        /// <summary>scale color parameter 0f0 to 1f0</summary>
        static double Scale(double value)
        {
            return value / 255;
        }
    }
}
