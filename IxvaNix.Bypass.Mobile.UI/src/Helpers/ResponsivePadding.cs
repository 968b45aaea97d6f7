/*
 * Derives padding and spacing values from a base step of 2, scaled by App.ScreenWidth, so layouts
 * grow with the screen.
 */
using System;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Helpers
{
    public class ResponsivePadding
    {
        private static double OnePaddingUnit = 2;

        /// <summary>
        /// Scales 2 by ScreenWidth/800 and rounds with Math.Round's default to-even rule. A width
        /// of 1200 gives 3; a width of 1000 gives 2.5, which rounds to 2; a width of 300 gives
        /// 0.75, which rounds to 1.
        /// </summary>
        public static double ResizedPaddingUnit() 
        {
            var unitWidth = App.ScreenWidth / 800d;

            return Math.Round(OnePaddingUnit * unitWidth);
        }

        public static Thickness PaddingStandard => new Thickness(ResizedPaddingUnit());

        public static Thickness PaddingDouble => new Thickness(ResizedPaddingUnit() * 2);

        /// <summary>
        /// The halved values are not rounded again, so a unit of 3 gives 1.5.
        /// </summary>
        public static Thickness PaddingHalf => new Thickness(ResizedPaddingUnit() / 2);

        public static double SpacingStandard => ResizedPaddingUnit();

        public static double SpacingDouble => ResizedPaddingUnit() * 2;

        public static double SpacingHalf => ResizedPaddingUnit() / 2;

        /// <summary>
        /// Every side is a multiple of the rounded unit, recomputed on each access, so values
        /// follow ScreenWidth as it is when they are read.
        /// </summary>
        public static Thickness Padding(double leftUnits = 1.0, double topUnits = 1.0, double rightUnits = 1.0, double bottomUnits = 1.0)
            => new Thickness(
                leftUnits * ResizedPaddingUnit(),
                topUnits * ResizedPaddingUnit(),
                rightUnits * ResizedPaddingUnit(),
                bottomUnits * ResizedPaddingUnit()
                );

        public static Thickness Padding(double horizontalUnits = 1.0, double verticalUnits = 1.0)
            => new Thickness(
                horizontalUnits * ResizedPaddingUnit(),
                verticalUnits * ResizedPaddingUnit()
                );

        public static Thickness Padding(double units = 1.0)
            => new Thickness(
                units * ResizedPaddingUnit()
                );

    }
}
