using System;

namespace EntityTypes.CommandApiTypes {
    /// <summary>The options of a calibration asked through the command API (or the calibration panel).</summary>
    public class CommandAPICalibrationInput : ICloneable {
        public int countdownDelay;
        public bool useCustomPose;
        public bool skipSuit;
        public bool skipGloves;
        public bool skipCoil;
        public bool skipCoil_Y;
        public bool DoRootAlignmentToCoilSpace;
        public bool AutoClearCalibrationState = true;

        public object Clone() => MemberwiseClone();
    }
}
