/*
 * Internal callback signatures. Several share a shape: FooterHandler and HeaderHandler both take a
 * short DSPState, BoolHandler and Busy both take a bool, and DataReset and BufferOverrunHandler
 * take nothing. Each is still a distinct delegate type, so an instance of one cannot be assigned
 * to another without wrapping it. Values arrive as short, except for LRpmHandler, which takes a
 * double.
 */
namespace PRIROLOR.BasicEnv.Application
{
    internal delegate void AllFFTData(short[] rawData, int length);
    internal delegate void BoolHandler(bool value);
    internal delegate void DataReset();
    internal delegate void BufferOverrunHandler();
    internal delegate void DataFreqBoolHandler(FreqWeight freqWeight, bool value);
    internal delegate void DataFreqTimeBoolHandler(FreqWeight freqWeight, TimeWeight timeWeight, bool value);
    internal delegate void IRpmHandler(short value);
    internal delegate void LRpmHandler(double value);
    internal delegate void DataHandler(short value);
    internal delegate void DataFreqHandler(FreqWeight freqWeight, short dB100Value);
    internal delegate void DataFreqTimeHandler(FreqWeight freqWeight, TimeWeight timeWeight, short dB100Value);
    internal delegate void FooterHandler(short DSPState);
    internal delegate void HeaderHandler(short DSPState);
    internal delegate void Busy(bool value);
}
