/*
 * Resource paths for the test's images, as compile-time constants that join one folder prefix with
 * a file name; the HUD shows AchsenDiagrammFürDieButtons beside the X, Y and Z buttons.
 */
namespace ObteTia.TouchGestures
{
    public class TestGesturesIcons
    {
        private const string iconsFolder = "IconsMeltalor/";

        public const string ersterScreen = iconsFolder+"0_ersterScreen";
        public const string zweiFinger = iconsFolder+"1_zweiFinger";
        public const string Pinch = iconsFolder+"2_Pinch";
        public const string LongPressDrag = iconsFolder+"3_LongPressDrag";
        public const string DragUndEckeHalten = iconsFolder+"4_DragUndEckeHalten";
        public const string DragMitButtons = iconsFolder+"5_DragMitButtons";
        public const string diagonalerDrag = iconsFolder+"6_diagonalerDrag";
        public const string AchsenDiagrammFürDieButtons = iconsFolder+"AchsenDiagrammFürDieButtons";
    }
}
