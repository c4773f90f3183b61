/*
 * Holds the pixel size and font sizes bound to one indicator card; the fonts start at fixed base
 * sizes, and SetSize scales width and height from a base of 160 by 120 according to a zoom
 * percent.
 */
namespace RenveTec.ViewModels.Dashboard
{
    public class IndicatorCardVM : BaseVM
    {
        private int _widthSet;
        private int _heightSet;
        private int _bigFontSize;
        private int _smallFontSize;

        #region Renderer
        public int WidthSet
        {
            get { return _widthSet; }
            set { Set(ref _widthSet, value); }
        }
        public int HeightSet
        {
            get { return _heightSet; }
            set { Set(ref _heightSet, value); }
        }

        public int BigFontSize
        {
            get { return _bigFontSize; }
            set { Set(ref _bigFontSize, value); }
        }

        public int SmallFontSize
        {
            get { return _smallFontSize; }
            set { Set(ref _smallFontSize, value); }
        }
        private int basicBigTextFontSize = 30;
        private int basicSmallTextFontSize = 15;
        private int basicWidth = 160;
        private int basicHeight = 120;
        #endregion

        /// <summary>
        /// Font sizes are set only here; SetSize never changes them.
        /// </summary>
        public IndicatorCardVM()
        {
            BigFontSize = basicBigTextFontSize;
            SmallFontSize= basicSmallTextFontSize;
        }

        /// <summary>
        /// Scales the card to zoomRatio percent of its base size: 150 gives 240 x 180.
        /// </summary>
        public void SetSize(int zoomRatio)
        {
            // Multiplying before dividing keeps precision, and the integer result truncates: a
            // zoom of 33 gives 160 × 33 / 100 = 52 wide and 120 × 33 / 100 = 39 high.
            WidthSet = basicWidth * zoomRatio / 100;
            HeightSet = basicHeight * zoomRatio / 100;
        }
    }
}
