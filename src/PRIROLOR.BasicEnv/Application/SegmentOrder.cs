
/*
 * Orders for segments. Manual is 0, and the sixteen direction-named orders from LeftUpRight to
 * DownRightDown take 1 to 16 in turn.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum SegmentOrder {
            Manual = 0, // Order according to ID, i.e. manual order
            LeftUpRight = 1,
            LeftDownRight,
            RightUpLeft,
            RightDownLeft,
            UpLeftDown,
            UpRightDown,
            DownLeftUp,
            DownRightUp,
            /// <summary>
            /// From here on, each name ends on the direction it starts with, as in LeftUpLeft,
            /// instead of the opposite one.
            /// </summary>
            LeftUpLeft,
            LeftDownLeft,
            RightUpRight,
            RightDownRight,
            UpLeftUp,
            UpRightUp,
            DownLeftDown,
            DownRightDown
        }
}
