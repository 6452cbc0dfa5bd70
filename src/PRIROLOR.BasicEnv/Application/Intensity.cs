namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Light intensities of a colour scheme: the key back light and the traffic light.
    /// </summary>
    public struct Intensity
    {
        public int KeysBackLight;
        public int TrafficLight;
    }
}
