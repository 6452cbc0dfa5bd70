
/*
 * Icons numbered from Direct = 0 to MicrophoneWindscreenPart2LongSpacer = 17 in declaration order.
 * NotActive (6) and UnknownMic (7) sit between Accelerometer (5) and MicrophonePart1 (8), so the
 * microphone icons do not form one unbroken range.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum TransducerIcon {
            Direct = 0,
            MicrophoneFreeField,  
            MicrophoneDiffuseField, 
            MicrophoneWindscreenFreeField, 
            MicrophoneWindscreenDiffuseField, 
            Accelerometer, 
            NotActive,
            UnknownMic,
            MicrophonePart1,
            MicrophonePart2,
            MicrophoneWindscreenPart1,
            MicrophoneWindscreenPart2,
            MicrophoneOutdoorFreeField,
            MicrophoneOutdoorDiffuseField,
            MicrophonePart1LongSpacer,
            MicrophonePart2LongSpacer,
            MicrophoneWindscreenPart1LongSpacer,
            MicrophoneWindscreenPart2LongSpacer,
        }
}
