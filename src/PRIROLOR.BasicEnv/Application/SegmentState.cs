
namespace PRIROLOR.BasicEnv.Application {
        /// <summary>
        /// There are no explicit values, so None is 0 and is the default for a new segment.
        /// </summary>
        public enum SegmentState {
            None, // Default, segment has never been run
            Running, // Segment is running.
            Paused // Segment is paused.
        }
}
