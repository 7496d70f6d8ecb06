// Stand-in for the console of the printer controller's peripherals service, a host program that is
// not rebuilt: it keeps the attributes set on it, with no screen behind it.
using Ixvera.IFace.Peripheralsi;

namespace Controller
{
    public class ControllerConsole : IConsole
    {
        private readonly object mLock = new object();
        private readonly ConsoleAttributes mAttributes = new ConsoleAttributes();
        private readonly int mVersion;
        private readonly int mModel;

        public ControllerConsole(int version, int model)
        {
            mVersion = version;
            mModel = model;
        }

        public int AutoAdjustCount { get; private set; }

        public ConsoleAttributes GetAttributes()
        {
            lock (mLock) return new ConsoleAttributes(mAttributes);
        }

        /// <summary>
        /// Overwrites only the fields that are set.
        /// </summary>
        public void SetAttributes(ConsoleAttributes attributes)
        {
            lock (mLock)
            {
                mAttributes.Brightness = attributes.Brightness ?? mAttributes.Brightness;
                mAttributes.Contrast = attributes.Contrast ?? mAttributes.Contrast;
                mAttributes.Sharpness = attributes.Sharpness ?? mAttributes.Sharpness;
                mAttributes.HorizontalPosition = attributes.HorizontalPosition ?? mAttributes.HorizontalPosition;
                mAttributes.VerticalPosition = attributes.VerticalPosition ?? mAttributes.VerticalPosition;
                mAttributes.HorizontalSize = attributes.HorizontalSize ?? mAttributes.HorizontalSize;
                mAttributes.VerticalSize = attributes.VerticalSize ?? mAttributes.VerticalSize;
                mAttributes.RefreshRate = attributes.RefreshRate ?? mAttributes.RefreshRate;
                mAttributes.DebounceValue = attributes.DebounceValue ?? mAttributes.DebounceValue;
            }
        }

        public void AutoAdjust()
        {
            lock (mLock) AutoAdjustCount++;
        }

        public int GetVersion()
        {
            return mVersion;
        }

        public int GetModel()
        {
            return mModel;
        }
    }
}
